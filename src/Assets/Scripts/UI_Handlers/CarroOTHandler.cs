/*
 * Keeps the item cart of a work order for a Unity screen. ListaActual is the working list. Each
 * item is a product (IdTipoItem 1), a service (2) or an unregistered extra (3). Every edit checks
 * the edit lock, changes ListaActual, flags unsaved changes on OTHandler and calls
 * ActualizarLista. That call destroys and rebuilds the visible rows in two paged panels, one for
 * non-service items and one for services, and then recomputes the totals, which include VAT. The
 * validation methods pack the list into CarroActual for the API. GenerarListaStockParaActualizar
 * compares the snapshot taken on load (stockRecibido) with the list returned for the work order
 * (stockActual) and builds the stock changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CarroOTHandler : MonoBehaviour
{
	/// <summary>
	/// Page size of the non-service panel; it goes to every Paginacion created for that panel.
	/// </summary>
	[UnityEngine.SerializeField]
	private int elementosPorPagina = 50;

	[UnityEngine.SerializeField]
	private int elementosPorPaginaServicios = 50;

	[UnityEngine.SerializeField]
	private TMPro.TMP_Text NetoText;

	[UnityEngine.SerializeField]
	private TMPro.TMP_Text TotalText;

	[UnityEngine.SerializeField]
	private TMPro.TMP_Text TotalDescuentosText;

	[UnityEngine.SerializeField]
	private TMPro.TMP_Text IVAText;

	/// <summary>
	/// IVA, TOTAL, NETO and TOTALDESCUENTOS are written by CalcularTotalesCarro; LimpiarTotales
	/// zeroes the first three.
	/// </summary>
	public decimal IVA;

	public decimal TOTAL;

	public decimal NETO;

	public decimal TOTALDESCUENTOS;

	public GameEventSO OnCargaScreen;

	public Color oddColor;

	public Color evenColor;

	[Header("Paginacion General")]
	[Space]
	public Transform ItemsTransform;

	[UnityEngine.SerializeField]
	private TMPro.TMP_Text paginaActualText;

	[UnityEngine.SerializeField]
	private TMPro.TMP_Text TotalPaginasText;

	[UnityEngine.SerializeField]
	private TMPro.TMP_Text totalElementosTextProductos;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button botonPaginaSiguiente;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button botonPaginaAnterior;

	private Paginacion paginacion;

	[Header("Paginacion Servicios")]
	[Space]
	public Transform ItemsTransformServicios;

	[UnityEngine.SerializeField]
	private TMPro.TMP_Text paginaActualTextServicios;

	[UnityEngine.SerializeField]
	private TMPro.TMP_Text TotalPaginasTextServicios;

	[UnityEngine.SerializeField]
	private TMPro.TMP_Text totalElementosTextServicios;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button botonPaginaSiguienteServicios;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button botonPaginaAnteriorServicios;

	private Paginacion paginacionServicios;

	[UnityEngine.SerializeField]
	private TMPro.TMP_Text totalElementosTextServiciosYProductos;

	/// <summary>
	/// Working list of cart lines. Rows, totals, pagination and the validation methods all read
	/// this list.
	/// </summary>
	public System.Collections.Generic.List<Item> ListaActual = new System.Collections.Generic.List<Item>();

	/// <summary>
	/// Object handed to ApiController. Depending on the path, it is rebuilt, reused from
	/// DataManager or taken from CargarLista.
	/// </summary>
	private ListaItem CarroActual = new ListaItem();

	public FilaItem filaItem;

	public FilaItem filaItemExtra;

	/// <summary>
	/// Remembers the product or service last passed to a discount. The Quitar* methods match rows
	/// against these, not against the current DataManager selection.
	/// </summary>
	public ProductoResultado productoConDescuento = new ProductoResultado();

	public Servicio servicioConDescuento = new Servicio();

	public GameEventStringSO Modal;

	/// <summary>
	/// Validation message text. Validation appends to it, and AltaLista, ModificarLista and their
	/// siblings trim it and show it in the modal.
	/// </summary>
	private string warning;

	public TMPro.TMP_InputField ComentarioLista;

	public GameEventSO ModalGuardarCarro;

	public GameEventSO ModalAltaVoucherCarro;

	public GameEventIntSO RemoverServicioOperario;

	public GameEventIntSO AgregarServicioOperario;

	/// <summary>
	/// Edit lock checked by CheckearEdicion. The row-level lock in ActualizarPagina is separate and
	/// depends on the work order state.
	/// </summary>
	private bool PermitirEdicion = true;

	/// <summary>
	/// stockRecibido is the baseline copied when a list loads. stockActual is set from
	/// CarroActual.Items when the cart is handed out, which is the same list object as ListaActual.
	/// </summary>
	private System.Collections.Generic.List<Item> stockRecibido = new System.Collections.Generic.List<Item>();

	private System.Collections.Generic.List<Item> stockActual = new System.Collections.Generic.List<Item>();

	[Header("Botones")]
	[Space]
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject[] Botones;

	public OTHandler OTHandler;

	/// <summary>
	/// Builds the stock changes with operation type 5, comparing the loaded baseline with the
	/// current items.
	/// </summary>
	public ListaStockParaActualizarViewModel GetStock(int idSucursal, int? numeroDocumento)
	{
		return GenerarListaStockParaActualizar(idSucursal, 5, stockRecibido, stockActual, numeroDocumento);
	}

	/// <summary>
	/// Listeners are added here and removed in OnDisable as matching pairs, so enabling the object
	/// again does not register them twice.
	/// </summary>
	private void OnEnable()
	{
        botonPaginaSiguiente.onClick.AddListener(SiguientePaginaGeneral);
        botonPaginaAnterior.onClick.AddListener(PaginaAnteriorGeneral);
        botonPaginaSiguienteServicios.onClick.AddListener(SiguientePaginaServicios);
        botonPaginaAnteriorServicios.onClick.AddListener(PaginaAnteriorServicios);
    }

	private void OnDisable()
	{
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePaginaGeneral);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnteriorGeneral);
        botonPaginaSiguienteServicios.onClick.RemoveListener(SiguientePaginaServicios);
        botonPaginaAnteriorServicios.onClick.RemoveListener(PaginaAnteriorServicios);
    }

	/// <summary>
	/// Each page handler moves its own Paginacion and then redraws both panels.
	/// </summary>
	public void SiguientePaginaGeneral()
	{
		paginacion.SiguientePagina();
		ActualizarPagina();
	}

	public void PaginaAnteriorGeneral()
	{
		paginacion.PaginaAnterior();
		ActualizarPagina();
	}

	public void SiguientePaginaServicios()
	{
		paginacionServicios.SiguientePagina();
		ActualizarPagina();
	}

	public void PaginaAnteriorServicios()
	{
		paginacionServicios.PaginaAnterior();
		ActualizarPagina();
	}

	/// <summary>
	/// Both counts sum Cantidad rather than count rows. For example, a product with quantity 3 and
	/// one with quantity 2 give totalProductos = 5.
	/// </summary>
	public void InicializarPaginacion()
	{
		int totalProductos = System.Linq.Enumerable.Sum(ListaActual.Where((Item item) => item.IdTipoItem != 2), (Item item) => item.Cantidad);
		int totalServicios = System.Linq.Enumerable.Sum(ListaActual.Where((Item item) => item.IdTipoItem == 2), (Item item) => item.Cantidad);
		int totalGeneral = totalProductos + totalServicios;
		paginacion = new Paginacion(totalProductos, elementosPorPagina, 1);
		totalElementosTextProductos.text = totalProductos.ToString();
		paginacionServicios = new Paginacion(totalServicios, elementosPorPaginaServicios, 1);
		totalElementosTextServicios.text = totalServicios.ToString();
		totalElementosTextServiciosYProductos.text = totalGeneral.ToString();
	}

	public void Start()
	{
		// LimpiarCarro also creates both Paginacion objects, which the page handlers and
		// ActualizarPagina need.
		LimpiarCarro();
	}

	/// <summary>
	/// Resets the cart to an editable empty state. It replaces the list objects rather than
	/// clearing them, so lists handed out earlier keep their contents.
	/// </summary>
	public void LimpiarCarro()
	{
		PermitirEdicion = true;
		ListaActual = new System.Collections.Generic.List<Item>();
		CarroActual = new ListaItem();
		stockActual = new System.Collections.Generic.List<Item>();
		stockRecibido = new System.Collections.Generic.List<Item>();
		ComentarioLista.text = "";
		DesactivarBotones();
		ClearList();
		LimpiarTotales();
		LimpiarListaItemsGeneral();
		LimpiarListaItemsServicios();
		LimpiarDatosPaginacion();
		LimpiarDatosPaginacionServicios();
	}

	public void LimpiarTotales()
	{
		IVA = 0m;
		TOTAL = 0m;
		NETO = 0m;
		NetoText.text = "";
		TotalText.text = "";
		IVAText.text = "";
		TotalDescuentosText.text = "";
	}

	public void BloquearEdicion()
	{
		ComentarioLista.interactable = false;
		PermitirEdicion = false;
	}

	public void HabilitarEdicion()
	{
		ComentarioLista.interactable = true;
		PermitirEdicion = true;
	}

	/// <summary>
	/// Returns the lock state and shows the modal when editing is blocked. Callers return early on
	/// false.
	/// </summary>
	public bool CheckearEdicion()
	{
		if (!PermitirEdicion)
		{
			Modal.Raise("No es posible modificar la los items de una OT Cerrada.");
		}
		return PermitirEdicion;
	}

	/// <summary>
	/// Recomputes every item with CalcularValorItem, so values set earlier by discount methods are
	/// rewritten with the same formula. It needs DescuentoTotal to be non-null on each item.
	/// </summary>
	public void CalcularTotalesCarro()
	{
		decimal total = 0m;
		decimal totalDescuentos = 0m;
		foreach (Item item in ListaActual)
		{
			CalcularValorItem(item);
			total += item.ValorTotal;
			totalDescuentos += item.DescuentoTotal.Value;
		}
		TOTAL = total;
		TOTALDESCUENTOS = totalDescuentos;
		// Prices include 19% VAT, so the net is total / 1.19 rounded to 2 decimals. Example: TOTAL
		// 11900 gives NETO 10000.00 and IVA 1900.00.
		NETO = Math.Round(total / 1.19m, 2);
		IVA = TOTAL - NETO;
		// N0 shows zero decimals, so the rounded cents are not displayed.
		TotalDescuentosText.text = TOTALDESCUENTOS.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
		NetoText.text = NETO.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
		TotalText.text = TOTAL.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
		IVAText.text = IVA.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
	}

	public void ClearList()
	{
		ListaActual.Clear();
	}

	/// <summary>
	/// Products are merged by the pair (Codigo, IdUbicacionStock). The same product from another
	/// stock location becomes a separate line.
	/// </summary>
	public void AgregarItemProducto(int Id, int IdUbicacionStock)
	{
		if (!CheckearEdicion())
		{
			return;
		}
		Item existente = System.Linq.Enumerable.FirstOrDefault(ListaActual, (Item item) => item.Codigo == Id && item.IdTipoItem == 1 && item.IdUbicacionStock == IdUbicacionStock);
		if (existente != null)
		{
			int nuevaCantidad = existente.Cantidad + 1;
			// Stock is checked only when an existing line grows. If stockDisponible is null, the
			// lifted comparison is false and the increment goes ahead.
			int? stockDisponible = DataManager.Instance.ObtenerTotalStockPorId(Id, IdUbicacionStock);
			if (nuevaCantidad > stockDisponible)
			{
				Modal.Raise("Stock Insuficiente");
			}
			else
			{
				existente.Cantidad++;
				CalcularValorItem(existente);
			}
		}
		else
		{
			Item nuevoItem = new Item();
			ProductoResultado productoResultado = DataManager.Instance.ObtenerProductoResultadoPorId(Id, IdUbicacionStock);
			// A new product with a price of zero or less is rejected before anything is added.
			if (productoResultado.Precio <= 0m)
			{
				Modal.Raise("No se puden agregar productos con Precio 0");
				return;
			}
			nuevoItem.Id = null;
			nuevoItem.IdTipoItem = 1;
			nuevoItem.Codigo = productoResultado.Id;
			nuevoItem.CodigoInterno = productoResultado.CodigoInterno;
			nuevoItem.Descripcion = TruncarTexto(productoResultado.DescripcionProducto, 30);
			nuevoItem.Cantidad = 1;
			nuevoItem.PrecioUnitario = productoResultado.Precio;
			nuevoItem.DescuentoTotal = 0m;
			nuevoItem.DescuentoUnitario = 0m;
			// ValorTotal starts at 0 and is filled by CalcularValorItem during the ActualizarLista
			// refresh.
			nuevoItem.ValorTotal = 0m;
			nuevoItem.Estado = true;
			nuevoItem.IdUbicacionStock = productoResultado.IdUbicacionStock;
			ListaActual.Add(nuevoItem);
		}
		OTHandler.CambiosSinGuardar();
		ActualizarLista();
	}

	/// <summary>
	/// Services merge by Codigo alone and have no stock or price check. After the refresh, the
	/// service id is raised so operator assignment can follow.
	/// </summary>
	public void AgregarItemServicio(int id)
	{
		if (!CheckearEdicion())
		{
			return;
		}
		UnityEngine.Debug.Log("AgregarItemServicio");
		Item existente = System.Linq.Enumerable.FirstOrDefault(ListaActual, (Item item) => item.Codigo == id && item.IdTipoItem == 2);
		if (existente != null)
		{
			existente.Cantidad++;
			CalcularValorItem(existente);
		}
		else
		{
			Item nuevoItem = new Item();
			Servicio servicio = DataManager.Instance.ObtenerServicioPorId(id);
			nuevoItem.Id = null;
			nuevoItem.IdTipoItem = 2;
			nuevoItem.Codigo = servicio.Id;
			nuevoItem.CodigoInterno = servicio.Id.ToString();
			nuevoItem.Descripcion = TruncarTexto(servicio.Descripcion, 30);
			nuevoItem.Cantidad = 1;
			nuevoItem.PrecioUnitario = servicio.Precio;
			nuevoItem.DescuentoTotal = 0m;
			nuevoItem.DescuentoUnitario = 0m;
			nuevoItem.ValorTotal = 0m;
			nuevoItem.Estado = true;
			nuevoItem.IdUbicacionStock = null;
			ListaActual.Add(nuevoItem);
		}
		OTHandler.CambiosSinGuardar();
		ActualizarLista();
		AgregarServicioOperario.Raise(id);
	}

	/// <summary>
	/// Every call adds a new line; extras never merge. The amount is an int, so the price has no
	/// cents. The description is kept untruncated.
	/// </summary>
	public void AgregarItemExtraNoRegistrado(int monto, string descripcion)
	{
		if (!CheckearEdicion())
		{
			return;
		}
		UnityEngine.Debug.Log("AgregarItemServicio");
		Item item = new Item();
		item.Id = null;
		item.IdTipoItem = 3;
		item.Codigo = null;
		item.CodigoInterno = "";
		item.Descripcion = descripcion;
		item.Cantidad = 1;
		item.PrecioUnitario = monto;
		item.DescuentoTotal = 0m;
		item.DescuentoUnitario = 0m;
		item.ValorTotal = 0m;
		item.Estado = true;
		item.IdUbicacionStock = null;
		ListaActual.Add(item);
		OTHandler.CambiosSinGuardar();
		ActualizarLista();
	}

	/// <summary>
	/// Example: a 45-character description with maxLength 30 returns its first 30 characters. Null
	/// or empty returns an empty string.
	/// </summary>
	private string TruncarTexto(string texto, int maxLength)
	{
		if (string.IsNullOrEmpty(texto))
		{
			return string.Empty;
		}
		if (texto.Length <= maxLength)
		{
			return texto;
		}
		return texto.Substring(0, maxLength);
	}

	/// <summary>
	/// Shows the loading screen and starts the API request. PopulateLista reads the result from
	/// DataManager.Instance.listaConsultada.
	/// </summary>
	public void SolicitarLista(int idLista)
	{
		OnCargaScreen.Raise();
		ApiController.Instance.ObtenerListaPorId(idLista);
	}

	public void PopulateLista()
	{
		ListaActual = new System.Collections.Generic.List<Item>();
		stockActual = new System.Collections.Generic.List<Item>();
		CarroActual = new ListaItem();
		// CarroActual becomes the same object as listaConsultada, so later edits to it change the
		// DataManager copy.
		CarroActual = DataManager.Instance.listaConsultada;
		// The baseline holds Item.Clone results. ListaActual is a new list over the same Item
		// objects as listaConsultada.Items, so changing quantities in the cart does not touch
		// stockRecibido.
		stockRecibido = DataManager.Instance.listaConsultada.Items.Select((Item item) => item.Clone()).ToList();
		ListaActual = new System.Collections.Generic.List<Item>(DataManager.Instance.listaConsultada.Items);
		ComentarioLista.text = CarroActual.Comentario;
		ActualizarLista();
		DesactivarBotones();
		// Tells OTHandler the load step is finished after the rows are drawn.
		OTHandler.CompletarTarea();
	}

	/// <summary>
	/// ListaActual is the same list instance as CarroActual.Items, so adds and removes in the cart
	/// change that ListaItem directly. The stock lists are not reset.
	/// </summary>
	public void CargarLista(int id)
	{
		ListaActual = new System.Collections.Generic.List<Item>();
		CarroActual = new ListaItem();
		CarroActual = DataManager.Instance.ObtenerListaItemPorId(id);
		ListaActual = CarroActual.Items;
		ComentarioLista.text = CarroActual.Comentario;
		ActualizarLista();
		DesactivarBotones();
	}

	public void CargarLista(ListaItem _carroActual)
	{
		ListaActual = new System.Collections.Generic.List<Item>();
		CarroActual = new ListaItem();
		CarroActual = _carroActual;
		ListaActual = CarroActual.Items;
		ComentarioLista.text = CarroActual.Comentario;
		ActualizarLista();
		DesactivarBotones();
	}

	/// <summary>
	/// Null slots in Botones are skipped.
	/// </summary>
	public void DesactivarBotones()
	{
		GameObject[] botones = Botones;
		foreach (GameObject boton in botones)
		{
			if (boton != null)
			{
				boton.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Applies a percentage to every product line with the selected Codigo, across all stock
	/// locations. Example: price 10000 at 15% with quantity 2 gives DescuentoUnitario 1500,
	/// DescuentoTotal 3000 and ValorTotal 17000.
	/// </summary>
	public void AplicarDescuentoProducto(int idDescuento)
	{
		productoConDescuento = DataManager.Instance.productoParaDescuento;
		DescuentoActivoProductoViewModel descuentoActivoProductoViewModel = System.Linq.Enumerable.FirstOrDefault(DataManager.Instance.descuentosProductosParticular, (DescuentoActivoProductoViewModel d) => d.IdDescuento == idDescuento);
		if (descuentoActivoProductoViewModel == null)
		{
			// The lookups throw instead of showing the modal, so callers see an exception when the
			// discount or product is missing.
			throw new System.Exception("El descuento no se encontró.");
		}
		System.Collections.Generic.List<Item> items = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(ListaActual, (Item i) => i.Codigo == productoConDescuento.Id && i.IdTipoItem == 1));
		if (items.Count == 0)
		{
			throw new System.Exception("El producto no se encuentra en la lista actual.");
		}
		decimal porcentaje = (decimal)descuentoActivoProductoViewModel.PorcentajeDescuento;
		foreach (Item item in items)
		{
			item.DescuentoUnitario = item.PrecioUnitario * porcentaje / 100m;
			item.DescuentoTotal = item.DescuentoUnitario * item.Cantidad;
			item.ValorTotal = item.PrecioUnitario * item.Cantidad - item.DescuentoTotal.Value;
			// A percentage over 100 makes the value negative. Lines handled earlier in the loop
			// already carry the new discount when this throws.
			if (item.ValorTotal < 0)
			{
				throw new System.Exception("El valor total no puede ser negativo.");
			}
		}
		OTHandler.CambiosSinGuardar();
		ActualizarLista();
	}

	/// <summary>
	/// Clears the discount on the lines of the product last passed to AplicarDescuentoProducto.
	/// Without an earlier apply, it matches the default ProductoResultado's Id.
	/// </summary>
	public void QuitarDescuentoProducto()
	{
		System.Collections.Generic.List<Item> items = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(ListaActual, (Item i) => i.Codigo == productoConDescuento.Id && i.IdTipoItem == 1));
		if (items.Count == 0)
		{
			throw new System.Exception("El producto no se encuentra en la lista actual.");
		}
		foreach (Item item in items)
		{
			item.DescuentoUnitario = 0m;
			item.DescuentoTotal = 0m;
			item.ValorTotal = item.PrecioUnitario * item.Cantidad;
			if (item.ValorTotal < 0)
			{
				throw new System.Exception("El valor total no puede ser negativo.");
			}
		}
		OTHandler.CambiosSinGuardar();
		ActualizarLista();
	}

	public void QuitarDescuentoServicio()
	{
		// Only the first matching service line changes. AgregarItemServicio merges services by
		// Codigo.
		Item item = System.Linq.Enumerable.FirstOrDefault(ListaActual, (Item i) => i.Codigo == servicioConDescuento.Id && i.IdTipoItem == 2);
		if (item == null)
		{
			throw new System.Exception("El servicio no se encuentra en la lista actual.");
		}
		item.DescuentoUnitario = 0m;
		item.DescuentoTotal = 0m;
		item.ValorTotal = item.PrecioUnitario * item.Cantidad - item.DescuentoTotal.Value;
		if (item.ValorTotal < 0)
		{
			throw new System.Exception("El valor total no puede ser negativo.");
		}
		OTHandler.CambiosSinGuardar();
		ActualizarLista();
	}

	/// <summary>
	/// Same formula as the product discount, applied to one service line. Example: price 20000 at
	/// 10% with quantity 1 gives a discount of 2000 and ValorTotal 18000.
	/// </summary>
	public void AplicarDescuentoServicio(int idDescuento)
	{
		servicioConDescuento = DataManager.Instance.servicioParaDescuento;
		DescuentoActivoServicioViewModel descuentoActivoServicioViewModel = System.Linq.Enumerable.FirstOrDefault(DataManager.Instance.descuentosServiciosParticular, (DescuentoActivoServicioViewModel d) => d.IdDescuento == idDescuento);
		if (descuentoActivoServicioViewModel == null)
		{
			throw new System.Exception("El descuento no se encontró.");
		}
		Item item = System.Linq.Enumerable.FirstOrDefault(ListaActual, (Item i) => i.Codigo == servicioConDescuento.Id && i.IdTipoItem == 2);
		if (item == null)
		{
			throw new System.Exception("El servicio no se encuentra en la lista actual.");
		}
		decimal porcentaje = (decimal)descuentoActivoServicioViewModel.ProcentajeDescuento;
		item.DescuentoUnitario = item.PrecioUnitario * porcentaje / 100m;
		item.DescuentoTotal = item.DescuentoUnitario * item.Cantidad;
		item.ValorTotal = item.PrecioUnitario * item.Cantidad - item.DescuentoTotal.Value;
		if (item.ValorTotal < 0)
		{
			throw new System.Exception("El valor total no puede ser negativo.");
		}
		OTHandler.CambiosSinGuardar();
		ActualizarLista();
	}

	/// <summary>
	/// Extras fall in the non-service group, so they are paged and shown with products.
	/// </summary>
	public void ListarItems()
	{
		System.Collections.Generic.List<Item> productos = System.Linq.Enumerable.ToList(ListaActual.Where((Item item) => item.IdTipoItem != 2));
		System.Collections.Generic.List<Item> servicios = System.Linq.Enumerable.ToList(ListaActual.Where((Item item) => item.IdTipoItem == 2));
		// With no items left, pagination and totals reset to zero instead of drawing an empty
		// page.
		if (productos.Count == 0 && servicios.Count == 0)
		{
			RespuestaConsulta("0 Items encontrados.");
			DesactivarBotones();
			LimpiarTotales();
			LimpiarDatosPaginacion();
			LimpiarDatosPaginacionServicios();
		}
		else
		{
			InicializarPaginacion();
			ActualizarPagina();
		}
	}

	public void ActualizarPagina()
	{
		LimpiarListaItemsGeneral();
		LimpiarListaItemsServicios();
		bool edicionPermitida = true;
		int idEstadoOT = OTHandler.IdEstadoOT();
		// Work order states 3 and 4 lock every row. Any other value, including -1, leaves rows
		// editable. This lock is separate from PermitirEdicion.
		switch (idEstadoOT)
		{
		case -1:
		default:
			edicionPermitida = true;
			break;
		case 3:
		case 4:
			edicionPermitida = false;
			break;
		}
		System.Collections.Generic.List<Item> productos = ListaActual.Where((Item item) => item.IdTipoItem != 2).ToList();
		// The loop runs from the page's start index to its end, capped by the list size, so the
		// last page can be partial.
		for (int i = paginacion.ObtenerIndiceInicio(); i < UnityEngine.Mathf.Min(paginacion.ObtenerIndiceFinal(), productos.Count); i++)
		{
			Item itemProducto = productos.ElementAt(i);
			CalcularValorItem(itemProducto);
			// Extras use their own prefab and get only a remove callback, with no quantity
			// buttons.
			if (itemProducto.IdTipoItem == 3)
			{
				FilaItem filaExtra = UnityEngine.Object.Instantiate(filaItemExtra, ItemsTransform);
				filaExtra.cantidadItem = itemProducto.Cantidad;
				PopularDatosItem(filaExtra, itemProducto);
				EstablecerStockDisponible(itemProducto, filaExtra);
				// Row color follows the item's index in the whole group, not its position on the
				// page.
				EstablecerColorFila(i, filaExtra);
				filaExtra.thisItem = itemProducto;
				filaExtra.OnRemoverItem = EliminarItemDelCarro;
				if (!edicionPermitida)
				{
					filaExtra.BloquearEdicion();
				}
				continue;
			}
			FilaItem fila = UnityEngine.Object.Instantiate(this.filaItem, ItemsTransform);
			fila.cantidadItem = itemProducto.Cantidad;
			PopularDatosItem(fila, itemProducto);
			EstablecerStockDisponible(itemProducto, fila);
			EstablecerColorFila(i, fila);
			fila.thisItem = itemProducto;
			fila.OnRemoverItem = EliminarItemDelCarro;
			fila.OnIncrement = IncrementarCantidad;
			fila.OnDecrement = DecrementarCantidad;
			if (!edicionPermitida)
			{
				fila.BloquearEdicion();
			}
		}
		paginaActualText.text = paginacion.PaginaActual.ToString();
		TotalPaginasText.text = paginacion.TotalPaginas.ToString();
		// Services are paged independently, drawn into their own container with the standard row
		// prefab.
		System.Collections.Generic.List<Item> servicios = ListaActual.Where((Item item) => item.IdTipoItem == 2).ToList();
		for (int j = paginacionServicios.ObtenerIndiceInicio(); j < UnityEngine.Mathf.Min(paginacionServicios.ObtenerIndiceFinal(), servicios.Count); j++)
		{
			Item itemServicio = servicios.ElementAt(j);
			CalcularValorItem(itemServicio);
			FilaItem filaServicio = UnityEngine.Object.Instantiate(this.filaItem, ItemsTransformServicios);
			filaServicio.cantidadItem = itemServicio.Cantidad;
			PopularDatosItem(filaServicio, itemServicio);
			EstablecerStockDisponible(itemServicio, filaServicio);
			EstablecerColorFila(j, filaServicio);
			filaServicio.thisItem = itemServicio;
			filaServicio.OnRemoverItem = EliminarItemDelCarro;
			filaServicio.OnIncrement = IncrementarCantidad;
			filaServicio.OnDecrement = DecrementarCantidad;
			if (!edicionPermitida)
			{
				filaServicio.BloquearEdicion();
			}
		}
		paginaActualTextServicios.text = paginacionServicios.PaginaActual.ToString();
		TotalPaginasTextServicios.text = paginacionServicios.TotalPaginas.ToString();
		// Totals are recomputed over the whole list, not just the visible page.
		CalcularTotalesCarro();
	}

	/// <summary>
	/// Child 0 of the container is kept; only later children are destroyed. Unity destroys them at
	/// the end of the frame, so rows created in the same frame are placed after them.
	/// </summary>
	public void LimpiarListaItemsGeneral()
	{
		if (ItemsTransform.childCount > 1)
		{
			for (int indice = ItemsTransform.childCount - 1; indice >= 1; indice--)
			{
				UnityEngine.Object.Destroy(ItemsTransform.GetChild(indice).gameObject);
			}
		}
	}

	public void LimpiarListaItemsServicios()
	{
		if (ItemsTransformServicios.childCount > 1)
		{
			for (int indice = ItemsTransformServicios.childCount - 1; indice >= 1; indice--)
			{
				UnityEngine.Object.Destroy(ItemsTransformServicios.GetChild(indice).gameObject);
			}
		}
	}

	/// <summary>
	/// ActualizarPagina clears the containers again; destroying an object already marked for
	/// destruction is harmless.
	/// </summary>
	public void ActualizarLista()
	{
		LimpiarListaItemsGeneral();
		LimpiarListaItemsServicios();
		ListarItems();
	}

	/// <summary>
	/// Type letters: 1 gives P, 2 gives S, 3 gives E, anything else NN. It requires non-null
	/// DescuentoUnitario and DescuentoTotal on the item.
	/// </summary>
	private void PopularDatosItem(FilaItem f, Item i)
	{
		f.thisItem = i;
		if (i.IdTipoItem == 1)
		{
			f.Tipo.text = "P";
		}
		else if (i.IdTipoItem == 2)
		{
			f.Tipo.text = "S";
		}
		else if (i.IdTipoItem == 3)
		{
			f.Tipo.text = "E";
		}
		else
		{
			f.Tipo.text = "NN";
		}
		f.CodInterno.text = i.CodigoInterno;
		f.Descripcion.text = i.Descripcion;
		f.PrecioUnitario.text = i.PrecioUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
		f.cantidad.text = i.Cantidad.ToString();
		f.Valor.text = i.ValorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
		decimal descuentoUnitario = i.DescuentoUnitario.Value;
		decimal descuentoTotal = i.DescuentoTotal.Value;
		f.Descuento.text = descuentoUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
		f.DescuentoTotal.text = descuentoTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
	}

	/// <summary>
	/// Only products ask DataManager for stock, falling back to 99 when the result is null. Every
	/// other type gets 99.
	/// </summary>
	private void EstablecerStockDisponible(Item item, FilaItem fila)
	{
		fila.stockDisponible = item.IdTipoItem switch
		{
			1 => DataManager.Instance.ObtenerTotalStockPorId(item.Codigo.GetValueOrDefault(), item.IdUbicacionStock) ?? 99,
			2 => 99,
			3 => 99,
			_ => 99,
		};
	}

	private void EstablecerColorFila(int index, FilaItem fila)
	{
		fila.Background.color = ((index % 2 == 0) ? evenColor : oddColor);
	}

	/// <summary>
	/// This is a row callback and does not call CheckearEdicion. For a service, the
	/// operator-removal event is raised before the line is dropped.
	/// </summary>
	private void EliminarItemDelCarro(Item item)
	{
		if (item.IdTipoItem == 2)
		{
			RemoverServicioOperario.Raise(item.Codigo.Value);
		}
		ListaActual.Remove(item);
		OTHandler.CambiosSinGuardar();
		ActualizarLista();
	}

	/// <summary>
	/// No stock check happens here, unlike AgregarItemProducto. The location filter applies only
	/// when idUbicacionStock has a value. Unsaved changes are flagged even when nothing matched.
	/// </summary>
	public void IncrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
	{
		if (!CheckearEdicion())
		{
			return;
		}
		Item encontrado = (idUbicacionStock.HasValue ? System.Linq.Enumerable.FirstOrDefault(ListaActual, (Item item) => item.Codigo == idItem && item.IdTipoItem == tipo && item.IdUbicacionStock == idUbicacionStock) : System.Linq.Enumerable.FirstOrDefault(ListaActual, (Item item) => item.Codigo == idItem && item.IdTipoItem == tipo));
		if (encontrado != null)
		{
			encontrado.Cantidad++;
			CalcularValorItem(encontrado);
			ActualizarLista();
			if (encontrado.IdTipoItem == 2)
			{
				AgregarServicioOperario.Raise(encontrado.Codigo.Value);
			}
		}
		OTHandler.CambiosSinGuardar();
	}

	/// <summary>
	/// Mirrors IncrementarCantidad and raises the operator-removal event for services.
	/// </summary>
	public void DecrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
	{
		if (!CheckearEdicion())
		{
			return;
		}
		Item encontrado = (idUbicacionStock.HasValue ? System.Linq.Enumerable.FirstOrDefault(ListaActual, (Item item) => item.Codigo == idItem && item.IdUbicacionStock == idUbicacionStock) : System.Linq.Enumerable.FirstOrDefault(ListaActual, (Item item) => item.Codigo == idItem && item.IdTipoItem == tipo));
		if (encontrado != null)
		{
			encontrado.Cantidad--;
			CalcularValorItem(encontrado);
			ActualizarLista();
			if (encontrado.IdTipoItem == 2)
			{
				RemoverServicioOperario.Raise(encontrado.Codigo.Value);
			}
		}
		OTHandler.CambiosSinGuardar();
	}

	private void ActualizarTextoPaginacion()
	{
		paginaActualText.text = paginacion.PaginaActual.ToString();
		TotalPaginasText.text = paginacion.TotalPaginas.ToString();
	}

	/// <summary>
	/// Same removal as LimpiarListaItemsGeneral for the non-service container.
	/// </summary>
	public void LimpiarListaItems()
	{
		if (ItemsTransform.childCount > 1)
		{
			for (int indice = ItemsTransform.childCount - 1; indice >= 1; indice--)
			{
				UnityEngine.Object.Destroy(ItemsTransform.GetChild(indice).gameObject);
			}
		}
	}

	/// <summary>
	/// Example: price 5000, DescuentoUnitario 500, Cantidad 3 gives DescuentoTotal 1500 and
	/// ValorTotal 13500. A null DescuentoUnitario throws InvalidOperationException.
	/// </summary>
	public void CalcularValorItem(Item item)
	{
		decimal precioConDescuento = item.PrecioUnitario - item.DescuentoUnitario.Value;
		item.DescuentoTotal = item.DescuentoUnitario.Value * item.Cantidad;
		item.ValorTotal = precioConDescuento * item.Cantidad;
	}

	public void SwipeToModifyMode()
	{
		DesactivarBotones();
	}

	public void RespuestaConsulta(string mensaje)
	{
	}

	/// <summary>
	/// Overload that resets only the non-service pagination from a given total; the service
	/// pagination is left as it is.
	/// </summary>
	public void InicializarPaginacion(int total)
	{
		paginacion = new Paginacion(total, elementosPorPagina, 1);
		totalElementosTextProductos.text = total.ToString();
	}

	public void ModalGuardarLista()
	{
		ModalGuardarCarro.Raise();
	}

	/// <summary>
	/// Builds a new ListaItem with a null IdListaItem for saving. Items points to the same list as
	/// ListaActual. The warning text is reset here.
	/// </summary>
	public bool ValidarGuardarLista()
	{
		bool valido = true;
		warning = "Revisar los siguientes valores : ";
		CarroActual = new ListaItem();
		CarroActual.IdListaItem = null;
		string comentario = ComentarioLista.text;
		CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;
		if (ListaActual.Count > 0)
		{
			CarroActual.Items = ListaActual;
		}
		else
		{
			warning += "Debe haber al menos un item en el carro,";
			valido = false;
		}
		if (comentario != "")
		{
			CarroActual.Comentario = comentario;
		}
		else
		{
			// An empty comment is replaced with today's date in dd-MM-yyyy format.
			CarroActual.Comentario = DateTime.Now.ToString("dd-MM-yyyy");
		}
		return valido;
	}

	/// <summary>
	/// Writes the branch, comment and items into DataManager.Instance.listaConsultada itself and
	/// returns true.
	/// </summary>
	public bool ValidarCarroParaOT()
	{
		bool result = true;
		string comentario = ComentarioLista.text;
		CarroActual = DataManager.Instance.listaConsultada;
		CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;
		CarroActual.Comentario = comentario;
		CarroActual.Items = ListaActual;
		return result;
	}

	public bool ValidarCarroConItems()
	{
		bool result = true;
		if (ListaActual.Count > 0)
		{
			string comentario = ComentarioLista.text;
			CarroActual = DataManager.Instance.listaConsultada;
			CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;
			CarroActual.Comentario = comentario;
			CarroActual.Items = ListaActual;
		}
		else
		{
			warning += "Debe haber al menos un item en el carro,";
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Keeps the CarroActual set by the last load, including its IdListaItem, and only replaces its
	/// items.
	/// </summary>
	public bool ValidarModificarLista()
	{
		bool result = true;
		if (ListaActual.Count > 0)
		{
			CarroActual.Items = ListaActual;
		}
		else
		{
			warning += "Debe haber al menos un item en el carro,";
			result = false;
		}
		return result;
	}

	public void AltaLista()
	{
		if (ValidarGuardarLista())
		{
			ApiController.Instance.CrearOModificarListaItem(CarroActual);
			return;
		}
		// Example: "Revisar los siguientes valores : Debe haber al menos un item en el carro,"
		// becomes "...item en el carro." before it is shown.
		warning = warning.TrimEnd(',') + ".";
		Modal.Raise(warning);
	}

	public void ModificarLista()
	{
		if (ValidarModificarLista())
		{
			ApiController.Instance.CrearOModificarListaItem(CarroActual);
			return;
		}
		warning = warning.TrimEnd(',') + ".";
		Modal.Raise(warning);
	}

	/// <summary>
	/// Sets stockActual to CarroActual.Items, which is ListaActual, so GetStock compares the
	/// baseline with the live cart.
	/// </summary>
	public ListaItem ObtenerListaActual()
	{
		if (ValidarCarroParaOT())
		{
			stockActual = CarroActual.Items;
			return CarroActual;
		}
		warning = warning.TrimEnd(',') + ".";
		Modal.Raise(warning);
		return null;
	}

	public ListaItem ValidarListaConItems()
	{
		if (ValidarCarroConItems())
		{
			stockActual = CarroActual.Items;
			return CarroActual;
		}
		warning = warning.TrimEnd(',') + ".";
		Modal.Raise(warning);
		return null;
	}

	/// <summary>
	/// Sums ValorTotal of service lines as last computed; it does not recompute them.
	/// </summary>
	public decimal CalcularTotalServicios()
	{
		if (ListaActual == null || !System.Linq.Enumerable.Any(ListaActual))
		{
			return 0m;
		}
		return System.Linq.Enumerable.Sum(ListaActual.Where((Item item) => item.IdTipoItem == 2), (Item item) => item.ValorTotal);
	}

	public int ContarServicios()
	{
		if (ListaActual == null || !System.Linq.Enumerable.Any(ListaActual))
		{
			return 0;
		}
		return System.Linq.Enumerable.Count(ListaActual, (Item item) => item.IdTipoItem == 2);
	}

	/// <summary>
	/// Only products with a code and a stock location count. The method returns null when there is
	/// nothing to report.
	/// </summary>
	public ListaStockParaActualizarViewModel GenerarListaStockParaActualizar(int idSucursal, int idTipoOperacion, System.Collections.Generic.List<Item> stockRecibido, System.Collections.Generic.List<Item> stockActual, int? idDocumento = null)
	{
		System.Collections.Generic.List<Item> recibidos = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(stockRecibido, (Item x) => x.IdTipoItem == 1 && x.Codigo.HasValue && x.IdUbicacionStock.HasValue));
		System.Collections.Generic.List<Item> actuales = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(stockActual, (Item x) => x.IdTipoItem == 1 && x.Codigo.HasValue && x.IdUbicacionStock.HasValue));
		if (recibidos.Count == 0 && actuales.Count == 0)
		{
			UnityEngine.Debug.LogWarning("Ambas Listas Vacias");
			return null;
		}
		UnityEngine.Debug.LogWarning("Elementos Recibidos " + recibidos.Count.ToString() + " Elementos Actuales " + actuales.Count.ToString());
		ListaStockParaActualizarViewModel listaStockParaActualizarViewModel = new ListaStockParaActualizarViewModel();
		// With no baseline, every current product is reported at its full quantity.
		if (recibidos.Count == 0)
		{
			{
				foreach (Item item in actuales)
				{
					listaStockParaActualizarViewModel.ListaStock.Add(new ItemStockViewModel
					{
						Codigo = item.Codigo.Value,
						Cantidad = item.Cantidad,
						IdUbicacionStock = item.IdUbicacionStock.Value,
						IdSucursal = idSucursal,
						IdTipoOperacion = idTipoOperacion,
						IdDocumento = idDocumento
					});
				}
				if (listaStockParaActualizarViewModel.ListaStock.Count <= 0)
				{
					return null;
				}
				return listaStockParaActualizarViewModel;
			}
		}
		// ToDictionary throws ArgumentException if two lines share a (Codigo, IdUbicacionStock)
		// pair. AgregarItemProducto merges lines on that same pair.
		System.Collections.Generic.Dictionary<System.ValueTuple<int, int>, Item> newItem = System.Linq.Enumerable.ToDictionary(recibidos, (Item x) => new System.ValueTuple<int, int>(x.Codigo.Value, x.IdUbicacionStock.Value), (Item x) => x);
		System.Collections.Generic.Dictionary<System.ValueTuple<int, int>, Item> oldItem = System.Linq.Enumerable.ToDictionary(actuales, (Item x) => new System.ValueTuple<int, int>(x.Codigo.Value, x.IdUbicacionStock.Value), (Item x) => x);
		foreach (System.ValueTuple<int, int> clave in oldItem.Keys)
		{
			int codigo = clave.Item1;
			int idUbicacion = clave.Item2;
			int cantidadActual = oldItem[clave].Cantidad;
			if (newItem.TryGetValue(clave, out var recibido))
			{
				int cantidadRecibida = recibido.Cantidad;
				// The change is current minus received. Example: received 3 and now 5 gives +2;
				// received 5 and now 3 gives -2; equal quantities are skipped.
				int diferencia = cantidadActual - cantidadRecibida;
				if (diferencia != 0)
				{
					listaStockParaActualizarViewModel.ListaStock.Add(new ItemStockViewModel
					{
						Codigo = codigo,
						Cantidad = diferencia,
						IdUbicacionStock = idUbicacion,
						IdSucursal = idSucursal,
						IdTipoOperacion = idTipoOperacion,
						IdDocumento = idDocumento
					});
				}
			}
			else
			{
				listaStockParaActualizarViewModel.ListaStock.Add(new ItemStockViewModel
				{
					Codigo = codigo,
					Cantidad = cantidadActual,
					IdUbicacionStock = idUbicacion,
					IdSucursal = idSucursal,
					IdTipoOperacion = idTipoOperacion,
					IdDocumento = idDocumento
				});
			}
		}
		// Keys found only in the baseline were removed from the cart and are reported negated.
		// Example: received 4 and now absent gives -4.
		foreach (System.ValueTuple<int, int> clave in newItem.Keys)
		{
			if (!oldItem.ContainsKey(clave))
			{
				int codigo = clave.Item1;
				int idUbicacion = clave.Item2;
				int cantidadRecibida = newItem[clave].Cantidad;
				listaStockParaActualizarViewModel.ListaStock.Add(new ItemStockViewModel
				{
					Codigo = codigo,
					Cantidad = -cantidadRecibida,
					IdUbicacionStock = idUbicacion,
					IdSucursal = idSucursal,
					IdTipoOperacion = idTipoOperacion,
					IdDocumento = idDocumento
				});
			}
		}
		if (listaStockParaActualizarViewModel.ListaStock.Count == 0)
		{
			return null;
		}
		return listaStockParaActualizarViewModel;
	}

	/// <summary>
	/// Reports each valid product line at its full quantity, with no baseline comparison.
	/// </summary>
	public ListaStockParaActualizarViewModel ConvertirListaAStockParaActualizar(int idSucursal, int idTipoOperacion, System.Collections.Generic.List<Item> items, int? idDocumento = null)
	{
		System.Collections.Generic.List<Item> validos = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(items, (Item x) => x.IdTipoItem == 1 && x.Codigo.HasValue && x.IdUbicacionStock.HasValue));
		if (validos.Count == 0)
		{
			UnityEngine.Debug.LogWarning("Lista de ítems vacía");
			return null;
		}
		ListaStockParaActualizarViewModel listaStockParaActualizarViewModel = new ListaStockParaActualizarViewModel();
		foreach (Item item in validos)
		{
			listaStockParaActualizarViewModel.ListaStock.Add(new ItemStockViewModel
			{
				Codigo = item.Codigo.Value,
				Cantidad = item.Cantidad,
				IdUbicacionStock = item.IdUbicacionStock.Value,
				IdSucursal = idSucursal,
				IdTipoOperacion = idTipoOperacion,
				IdDocumento = idDocumento
			});
		}
		return listaStockParaActualizarViewModel;
	}

	/// <summary>
	/// A Paginacion with zero items keeps the page handlers working on an empty cart.
	/// </summary>
	public void LimpiarDatosPaginacion()
	{
		paginacion = new Paginacion(0, elementosPorPagina, 1);
		paginaActualText.text = "0";
		TotalPaginasText.text = "0";
		totalElementosTextProductos.text = "0";
	}

	public void LimpiarDatosPaginacionServicios()
	{
		paginacionServicios = new Paginacion(0, elementosPorPaginaServicios, 1);
		paginaActualTextServicios.text = "0";
		TotalPaginasTextServicios.text = "0";
		totalElementosTextServicios.text = "0";
	}
}
