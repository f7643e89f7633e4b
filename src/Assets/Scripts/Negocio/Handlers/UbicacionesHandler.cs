/*
 * Shows DataManager's stock locations one page at a time. ActualizarStock takes DataManager's list
 * and calls ListarUbicaciones, which builds a new Paginacion with elementosPorPagina items per
 * page and draws the current page. The next and previous buttons are wired in OnEnable and unwired
 * in OnDisable. Each one moves the Paginacion and redraws. A redraw clears the old rows, makes one
 * FilaUbicacion for each index in the page range and alternates the row colours.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UbicacionesHandler : MonoBehaviour
{
	/// <summary>
	/// This is the page size given to Paginacion. A change takes effect on the next
	/// ListarUbicaciones.
	/// </summary>
	[SerializeField] private int elementosPorPagina = 10;

	public List<UbicacionStock> ubicaciones = new List<UbicacionStock>();
	
	public FilaUbicacion filaStock;

	public Transform ColumnTransform;
	public GameEventSO OnCargaScreen;
	public Color oddColor;
	public Color evenColor;
	
	[Header("Paginacion"), Space]
	[SerializeField] private TMP_Text paginaActualText;
	[SerializeField] private TMP_Text TotalPaginasText;
	[SerializeField] private TMP_Text totalElementosText;
	[SerializeField] private Button botonPaginaSiguiente;
	[SerializeField] private Button botonPaginaAnterior;
	private Paginacion paginacion;

	private void OnEnable()
	{
		botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
		botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
	}

	private void OnDisable()
	{
		botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
		botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
	}

	public void LimpiarLista()
	{
		if (ColumnTransform.childCount > 1)
		{
			for (int i = 1; i < ColumnTransform.childCount; i++)
			{
				Destroy(ColumnTransform.GetChild(i).gameObject);
			}
		}
	}
	//Cada vez que se modifique una Ubicacion, se actualiza la grilla llamando a esta función.
	public void ActualizarStock()
	{
		// The field now refers to the same list object as DataManager.Instance.ubicaciones, which
		// ActualizarPagina indexes directly.
		ubicaciones = DataManager.Instance.ubicaciones;
		ListarUbicaciones();
	}

	public void ListarUbicaciones()
	{
		LimpiarLista();

		if (ubicaciones.Count == 0)
		{
			return;
		}

		// Pagination is rebuilt on every full listing, so any earlier page position is dropped.
		InicializarPaginacion(ubicaciones.Count);
		ActualizarPagina();
	}
	
	public void InicializarPaginacion(int total)
	{
		paginacion = new Paginacion(total, elementosPorPagina);
		totalElementosText.text = total.ToString();  // Mostrar total de elementos
	}
	
	public void ActualizarPagina()
	{
		// Clearing here too lets the page buttons redraw without a full relisting.
		LimpiarLista();

		if (ubicaciones.Count == 0)
		{
			return;
		}

		// Button state is worked out again on every redraw from Paginacion's first-page and
		// last-page checks.
		botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
		botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

		int indiceInicio = paginacion.ObtenerIndiceInicio();
		int indiceFinal = paginacion.ObtenerIndiceFinal();

		Debug.Log($"Listar Ubicacion");

		// i indexes the whole list, not the page. So Numero keeps counting across pages, and the
		// even or odd colour follows the absolute position.
		for (int i = indiceInicio; i < indiceFinal; i++)
		{
			UbicacionStock us = DataManager.Instance.ubicaciones[i];

			FilaUbicacion misinfo = Instantiate(filaStock, ColumnTransform);
			int pos = i + 1;
			PopulateDatosStock(pos, misinfo, us);

			if (i % 2 == 0)
			{
				misinfo.Background.color = evenColor;
			}
			else
			{
				misinfo.Background.color = oddColor;
			}
		}
		
		ActualizarTextoPaginacion(); 
	}
	
	private void ActualizarTextoPaginacion()
	{
		paginaActualText.text = paginacion.PaginaActual.ToString();
		TotalPaginasText.text = paginacion.TotalPaginas.ToString();  // Mostrar total de páginas
	}
	
	public void SiguientePagina()
	{
		paginacion.SiguientePagina();
		ActualizarPagina();
	}
	
	public void PaginaAnterior()
	{
		paginacion.PaginaAnterior();
		ActualizarPagina();
	}
	
	private void PopulateDatosStock(int pos, FilaUbicacion f, UbicacionStock s) //Rellenar los datos de la fila segun stock
	{
		f.SetId(s.Id);
		f.Codigo.text = s.Id.ToString();
		f.Numero.text = pos.ToString();
		// The plaza is found from the location's sucursal id, since the location stores no plaza
		// of its own.
		f.Plaza.text = DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(s.IdSucursal);
		f.Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(s.IdSucursal);
		f.NombreUbicacion.text = s.NombreUbicacion;
	}
}
