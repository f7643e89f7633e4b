/*
 * Shows the stock records of the current branch for a product as a paged list and keeps their
 * summed quantity. SolicitarStock shows a loading panel and asks ApiController for the latest
 * stock. ListarStock reads DataManager.stockConsultado, keeps the current branch's rows, sums them
 * into StockTotal, tells facturasHandler to update and builds a Paginacion before drawing a page.
 * The page buttons, wired in OnEnable, move paginacion and redraw through ActualizarPagina.
 * paginacion exists only after InicializarPaginacion or LimpiarDatosPaginacion has run.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StockNegocioHandler : MonoBehaviour
{
	/// <summary>
	/// Page size handed to every Paginacion this handler creates.
	/// </summary>
	[SerializeField] private int elementosPorPagina = 50;
	/// <summary>
	/// Branch-filtered rows; the only source for the total and for the paged rows.
	/// </summary>
	private List<Stock> StockConsutlado = new List<Stock>();

	[Header("Stock"), Space]
	public GameObject PanelCargaStock;
	public GameObject BotonMoverStock;
	public GameObject BotonRotacionStock;
	public Transform StockContent;
	public FilaStock filaStockProducto;
	public TMP_InputField StockTotalText;
	[SerializeField]
	private TMP_Text StockOutText;

	[Header("Paginacion Servicios"), Space]
	[SerializeField] private TMP_Text paginaActualText;
	[SerializeField] private TMP_Text TotalPaginasText;
	[SerializeField] private TMP_Text totalElementosText;
	[SerializeField] private Button botonPaginaSiguiente;
	[SerializeField] private Button botonPaginaAnterior;
	private Paginacion paginacion;
	public Color oddColor;
	public Color evenColor;
	
	private int StockTotal;
	public FacturasNegocioHandler facturasHandler;

	private void OnEnable()
	{
		StockTotal = 0; //Limpiar total stock
		botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
		botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
	}

	private void OnDisable()
	{
		botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
		botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
	}

	public int GetStockTotal()
	{
		return StockTotal;
	}

	public void SolicitarStock(int id)
	{
		PanelCargaStock.SetActive(true);
		ApiController.Instance.ObtenerUltimoStockPorProducto(id);
	}



	/// <summary>
	/// Rebuilds everything from DataManager; an empty result resets the form and paging instead of
	/// drawing rows.
	/// </summary>
	public void ListarStock()
	{
		LimpiarLista(StockContent);

		if (DataManager.Instance.stockConsultado.Count == 0)
		{
			StockOutText.text = "0 Stocks encontrados.";
			BotonMoverStock.SetActive(false);
			BotonRotacionStock.SetActive(false);
			StockTotal = 0;
			LimpiarFormulatio();
			return;
		}
		else
		{
            // Only rows of the active branch are kept, so a non-empty result can still filter down
            // to zero rows.
            int sucursalActualId = DataManager.Instance.sucursalActual.id;
            StockConsutlado = DataManager.Instance.stockConsultado.FindAll(
                stock => stock.IdSucursal == sucursalActualId
            );
		}

		// The sum is stored before the invoices handler is told to update, so the new total is
		// already in place for it.
		StockTotal = CalcularStockTotal();
		facturasHandler.UpdateValorTotalStock();
		UpdateStockTotal();

		BotonMoverStock.SetActive(true);
		BotonRotacionStock.SetActive(true);
		StockOutText.text = "";

		InicializarPaginacion(StockConsutlado.Count);
		
		ActualizarPagina();
		
		Debug.Log($"Listar Stock");
	}
	
	/// <summary>
	/// Adds Cantidad over StockConsutlado; quantities 3 and 5 give 8, an empty list gives 0.
	/// </summary>
	public int CalcularStockTotal()
	{
		int totalStock = 0;

		// Recorre cada elemento en la lista de Stock
		foreach (var stockItem in StockConsutlado)
		{
			// Suma la cantidad de stock de cada elemento
			totalStock += stockItem.Cantidad;
		}

		Debug.Log($"Stock total calculado: {totalStock}");// Hace algo con el resultado, por ejemplo, imprimirlo en la consola
		
		return totalStock;
	}
	
	/// <summary>
	/// pos is the one-based position in the whole filtered list, not within the page.
	/// </summary>
	private void PopulateDatosStock(int pos, FilaStock f, Stock s) //Rellenar los datos de la fila segun stock
	{
		f.SetId(s.Id);
		f.Numero.text = pos.ToString();
		f.Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(s.IdSucursal);
		f.NombreUbicacion.text = DataManager.Instance.ObtenerNombreUbicacionPorId(s.IdUbicacionStock).ToString();
		f.Cantidad.text = s.Cantidad.ToString();
		f.CantidadCritica.text = s.StockCritico.ToString();
	}

	public void ActualizarPagina()
	{
		// With no rows it clears the form, which also resets paging and disables both buttons.
		if (StockConsutlado.Count == 0)
		{
			LimpiarFormulatio();
			return;
		}

		LimpiarLista(StockContent);
		
		botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
		botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();
		
		// Mathf.Min stops at the last row when the page's end index runs past the list.
		for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), StockConsutlado.Count); i++)
		{
			Stock stock = StockConsutlado[i];
			FilaStock misinfo = Instantiate(filaStockProducto, StockContent);
			// Index 50 shows as row 51, so numbering continues across pages.
			int pos = i + 1;

			PopulateDatosStock(pos, misinfo, stock);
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
	
	public void InicializarPaginacion(int total)
	{
		paginacion = new Paginacion(total, elementosPorPagina);
		totalElementosText.text = total.ToString();  // Mostrar total de elementos
	}

	public void LimpiarFormulatio()
	{
		LimpiarLista(StockContent);
		StockConsutlado = new List<Stock>();
		StockTotal = 0;
		UpdateStockTotal();
		LimpiarDatosPaginacion();
	}
	
	/// <summary>
	/// A zero-item Paginacion keeps paginacion non-null after clearing.
	/// </summary>
	public void LimpiarDatosPaginacion()
	{
		paginacion = new Paginacion(0, elementosPorPagina);  // Limpiar la paginación

		// Reiniciar los textos de paginación
		paginaActualText.text = "0";
		TotalPaginasText.text = "0";
		totalElementosText.text = "0";

		// Desactivar botones de paginación
		botonPaginaSiguiente.interactable = false;
		botonPaginaAnterior.interactable = false;
	}
	
	/// <summary>
	/// Child 0 is kept; Destroy takes effect after the frame, so childCount stays fixed during the
	/// loop.
	/// </summary>
	public void LimpiarLista(Transform content)
	{
		if (content.childCount > 1)
		{
			for (int i = 1; i < content.childCount; i++)
			{
				Destroy(content.GetChild(i).gameObject);
			}
		}
	}
	
	public void UpdateStockTotal()
	{
		// The field is left read-only after the total is written.
		StockTotalText.readOnly = false;
		StockTotalText.text = StockTotal.ToString();
		StockTotalText.readOnly = true;
	}
}
