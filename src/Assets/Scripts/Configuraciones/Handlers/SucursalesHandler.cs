/*
 * Fills three lists (branches, plazas and cajas) from collections held by DataManager. OnEnable
 * asks ApiController for all three, raising OnCargaScreen before each request. The List methods
 * only read DataManager, never the API, so they must run after those collections are filled. Each
 * one clears the old rows, makes one prefab row per item, numbers the rows from 1 and alternates
 * the background colours. RespuestaConsulta logs a message and shows it in OutConsultaText.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SucursalesHandler : MonoBehaviour
{
	public GameEventSO OnCargaScreen;
	
	[SerializeField] public Sucursal sucursalSeleccionada;

	public FilaSucursal sucursalPrefab;
	public FilaPlaza plazaPrefab;
	public FilaCaja cajaPrefab;
	public Transform SucursalesTransform;
	public Transform PlazasTransform;
	public Transform CajasTransform;
	
	public Color oddColor;
	public Color evenColor;
	[SerializeField]
	private TMP_Text OutConsultaText;

	private void OnEnable()
	{
		SolicitarListaSucursales();
		SolicitarPlazas();
		SolicitarCajas();
	}

	public void SolicitarPlazas()
	{
		OnCargaScreen.Raise();
		ApiController.Instance.ListarPlazas();
	}
	
	public void SolicitarCajas()
	{
		OnCargaScreen.Raise();
		// Cajas are requested only for DataManager's current sucursal, so sucursalActual must be
		// set before this handler is enabled.
		ApiController.Instance.TraerCajasPorSucursal(DataManager.Instance.sucursalActual.id);
	}

	public void SolicitarListaSucursales()
	{
		OnCargaScreen.Raise();
		ApiController.Instance.ListarSucursales();
	}

	public void LimpiarLista(Transform t)
	{
		// Child 0 is kept and every later child is destroyed.
		if (t.childCount > 1)
		{
			// Destroy takes effect at the end of the frame, so childCount stays fixed during this
			// loop and every child after the first is reached.
			for (int i = 1; i < t.childCount; i++)
			{
				Destroy(t.GetChild(i).gameObject);
			}
		}
	}
	
	public void ListarCajas()
	{
		LimpiarLista(CajasTransform);

		if (DataManager.Instance.cajasConsultadas.Count == 0)
		{
			return;
		}

		for (int i = 0; i < DataManager.Instance.cajasConsultadas.Count; i++)
		{
			Caja caja = DataManager.Instance.cajasConsultadas[i];
			FilaCaja res = Instantiate(cajaPrefab, CajasTransform);
			int pos = i + 1;

			PopularDatosCaja(pos, res, caja);

			// i is zero-based, so the first row (shown as 1) gets evenColor and the second gets
			// oddColor.
			if (i % 2 == 0)
			{
				res.Background.color = evenColor;
			}
			else
			{
				res.Background.color = oddColor;
			}
		}
	}
	
	public void ListarSucursales()
	{
		LimpiarLista(SucursalesTransform);

		if (DataManager.Instance.sucursales.Count == 0)
		{
			return;
		}

		for (int i = 0; i < DataManager.Instance.sucursales.Count; i++)
		{
			Sucursal sucursal = DataManager.Instance.sucursales[i];
			FilaSucursal res = Instantiate(sucursalPrefab, SucursalesTransform);
			int pos = i + 1;

			PopularDatosSucursal(pos, res, sucursal);

			if (i % 2 == 0)
			{
				res.Background.color = evenColor;
			}
			else
			{
				res.Background.color = oddColor;
			}
		}
	}
	
	private void PopularDatosCaja(int pos, FilaCaja f, Caja c)
	{
		f.Numero.text = pos.ToString();
		f.Nombre.text = c.NombreCaja.ToString();
		// A Caja holds only its sucursal id, so the name shown is looked up in DataManager.
		f.Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(c.IdSucursal);
		f.IdCaja.text = c.Id.ToString();
		f.SetId(c.Id);
	}

	private void PopularDatosSucursal(int pos, FilaSucursal f, Sucursal s)
	{
		f.Numero.text = pos.ToString();
		f.IdSucursal.text = s.id.ToString();
		f.Nombre.text = s.Nombre.ToString();
		f.Email.text = s.Contacto.email;
		f.Telefono.text = s.Contacto.telefono_principal;
		f.Plaza.text = s.Plaza.NombrePlaza;
		f.SetId(s.id);
	}
	
	public void ListarPlazas()
	{
		LimpiarLista(PlazasTransform);

		if (DataManager.Instance.Plazas.Count == 0)
		{
			return;
		}

		for (int i = 0; i < DataManager.Instance.Plazas.Count; i++)
		{
			// The variable name says sucursal, but the item here is a Plaza from
			// DataManager.Plazas.
			Plaza sucursal = DataManager.Instance.Plazas[i];
			FilaPlaza res = Instantiate(plazaPrefab, PlazasTransform);
			int pos = i + 1;

			PopularDatosPlaza(pos, res, sucursal);

			if (i % 2 == 0)
			{
				res.Background.color = evenColor;
			}
			else
			{
				res.Background.color = oddColor;
			}
		}
	}

	private void PopularDatosPlaza(int pos, FilaPlaza f, Plaza p)
	{
		f.Numero.text = pos.ToString();
		f.IdPlaza.text = p.Id.ToString();
		f.Nombre.text = p.NombrePlaza.ToString();
		f.SetId(p.Id);
	}

	public void RespuestaConsulta(string _string)
	{
		Debug.Log("RespuestaConsulta " + _string);
		OutConsultaText.text = _string;
	}

}
