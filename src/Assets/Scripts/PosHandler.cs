using TMPro;
using UnityEngine;
using System.Collections.Generic; // Para List<>
using System.Linq;
using System;
using UnityEngine.UI; // Necesario para manejar eventos de botones, etc.
using System.Globalization;



/// <summary>
/// Point-of-sale cart. It holds the lines in ListaActual, draws them in pages of elementosPorPagina
/// rows, keeps the IVA-included totals, and builds the list, voucher, quote and stock payloads.
/// </summary>
public class PosHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text SucursalActual;
    [SerializeField] private TMP_Text PlazaActual;
    [SerializeField] private TMP_Text DescuentoAdicionalText;
    [SerializeField] private TMP_Text NetoText;
    [SerializeField] private TMP_Text TotalText;
    [SerializeField] private TMP_Text TotalDescuentosText;
    [SerializeField] private TMP_Text IVAText;
    public decimal IVA;
    public decimal TOTAL;
    public decimal NETO;
    public decimal TOTALDESCUENTOS;
    public GameEventSO OnCargaScreen;
    public Color oddColor;
    // Color for even rows
    public Color evenColor;

    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    [SerializeField] private int elementosPorPagina = 50;
    public List<Item> ListaActual = new List<Item>();
    private ListaItem CarroActual = new ListaItem();
    private Paginacion paginacion; // Manejar la paginación
    public ProductoResultado productoConDescuento = new ProductoResultado();
    public Servicio servicioConDescuento = new Servicio();
    private bool PermitirEdicion = true;
    private List<Item> stockRecibido = new List<Item>();
    private List<Item> stockActual = new List<Item>();
    private ListaStockParaActualizarViewModel ListaStock = new ListaStockParaActualizarViewModel();
    public FilaItem filaItem;
    public FilaItem filaItemExtra;
    public Transform ItemsTransform;
    public GameEventStringSO Modal;
    private string warning;
    public TMP_InputField ComentarioLista;
    public GameEventSO ModalGuardarCarro;
    public GameEventSO ModalAltaVoucherCarro;
    public GameEventSO ModalAltaCotizacionCarro;
    public GameEventIntSO RemoverServicioOperario;
    public GameEventIntSO AgregarServicioOperario;
    private AltaOModificacionDocumentoViewModel documentoActualizado = new AltaOModificacionDocumentoViewModel();
    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAltaCarro;
    [SerializeField] private GameObject BotonCotizacion;
    [SerializeField] private GameObject BotonGenerarVoucher;
    [SerializeField] private GameObject BotonModificarVoucher;
    /// <summary>
    /// A percentage of the unit price, where 0 means no extra discount is applied.
    /// </summary>
    private float DescuentoAdicional = 0f; // Variable para almacenar el descuento adicional actual
    /// <summary>
    /// Keyed by item. It holds exactly the per-unit amount each item received from the current
    /// extra percentage, so that amount can be subtracted again later.
    /// </summary>
    private Dictionary<Item, decimal> descuentoAdicionalAplicado = new Dictionary<Item, decimal>(); // Descuento adicional unitario aplicado por ítem

    public GameObject DescuentoAdicionalPanel;

    public ListaStockParaActualizarViewModel GetStock(int idSucursal, int? numeroDocumento = null)
    {
        // Compares the loaded baseline against the cart as of the last ValidarDocumento, using
        // operation type 5. If both hold no product lines, the result is null.
        return GenerarListaStockParaActualizar(idSucursal, 5, stockRecibido, stockActual, numeroDocumento);
    }

    //Retorna el porcentaje de descuento adicional operativo actual
    public float GetDescuentoAdicional()
    {
        return DescuentoAdicional;
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so repeated enable cycles do not register
    /// duplicate handlers.
    /// </summary>
    private void OnEnable()
    {
        UpdateSucursalText();
        // Agregar eventos de paginación
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        // Remover eventos de paginación
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SiguientePagina()
    {
        // paginacion exists only after InicializarPaginacion or LimpiarDatosPaginacion has run.
        paginacion.SiguientePagina();
        LimpiarListaItems();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        LimpiarListaItems();
        ActualizarPagina();
    }

    public void Start()
    {
        LimpiarCarro();
    }

    /// <summary>
    /// Resets the cart to a new, editable, empty state with the creation buttons shown. The stock
    /// baseline and current snapshot are emptied too.
    /// </summary>
    public void LimpiarCarro()
    {
        PermitirEdicion = true;
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();
        stockActual = new List<Item>();
        stockRecibido = new List<Item>();
        ComentarioLista.text = "";
        DesactivarBotones();
        if (BotonAltaCarro != null)
        {
            BotonAltaCarro.SetActive(true);
        }
        if (BotonGenerarVoucher != null)
        {
            BotonGenerarVoucher.SetActive(true);
        }
        if (BotonCotizacion != null)
        {
            BotonCotizacion.SetActive(true);
        }

        if (BotonModificarVoucher != null)
        {
            BotonModificarVoucher.SetActive(false);
        }
        ClearList();
        LimpiarTotales();
        LimpiarListaItems(); // Limpia la lista visual
    }

    public void LimpiarTotales()
    {
        IVA = 0m;
        TOTAL = 0m;
        NETO = 0m;
        DescuentoAdicional = 0f;
        // DescuentoAdicionalText is optional. The other total labels must be assigned.
        if (DescuentoAdicionalText != null) DescuentoAdicionalText.text = "";
        NetoText.text = "";
        TotalText.text = "";
        IVAText.text = "";
        TotalDescuentosText.text = "";
    }

    public bool CheckearEdicion()
    {
        if (PermitirEdicion == false)
        {
            Modal.Raise("No es posible modificar la los items de una OT Cerrada.");
        }
        return PermitirEdicion;
    }

    /*Calcula y actualiza los totales de un carro/lista de items*/
    public void CalcularTotalesCarro()
    {
        decimal totalPreAjuste = 0m;
        decimal descuentosPreAjuste = 0m;

        foreach (var item in ListaActual)
        {
            CalcularValorItem(item);
            totalPreAjuste += item.ValorTotal;
            // DescuentoTotal is non-null here because CalcularValorItem has just set it.
            descuentosPreAjuste += item.DescuentoTotal.Value;
        }
        TOTAL = totalPreAjuste;
        TOTALDESCUENTOS = descuentosPreAjuste;
        // Prices are taken as IVA-included at 19%. NETO is rounded to 2 decimals and IVA is the
        // remainder, so NETO + IVA always equals TOTAL. For example, TOTAL 1000 gives NETO 840.34
        // and IVA 159.66, and TOTAL 11900 gives NETO 10000 and IVA 1900.
        NETO = Math.Round((totalPreAjuste / 1.19m), 2);
        IVA = TOTAL - NETO;

        // N0 with es-ES shows whole numbers with dot thousand separators. For example, 11900 shows
        // as "11.900" and 159.66 as "160".
        TotalDescuentosText.text = TOTALDESCUENTOS.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        NetoText.text = NETO.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalText.text = TOTAL.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        IVAText.text = IVA.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        if (DescuentoAdicionalText != null) DescuentoAdicionalText.text = DescuentoAdicional.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    /// <summary>
    /// The percentage is applied to PrecioUnitario and added on top of any product or service
    /// discount already present. For example, precio 10000 with 1000 already off plus 10% gives a
    /// unit discount of 2000.
    /// </summary>
    public void AgregarDescuentoAdicional(float porcentaje)
    {
        // Si ya hay un descuento adicional aplicado, revertirlo antes de aplicar el nuevo
        if (DescuentoAdicional > 0)
        {
            // The previous extra percentage is reverted first, so percentages never stack on top
            // of each other.
            QuitarDescuentoAdicional();
        }

        // Actualizar la variable con el nuevo porcentaje de descuento
        DescuentoAdicional = porcentaje;

        // Aplicar el descuento adicional a todos los ítems
        foreach (Item item in ListaActual)
        {
            // Calcular el descuento adicional en base al precio unitario
            decimal descuentoAdicionalUnitario = item.PrecioUnitario * ((decimal)porcentaje / 100);
            // The amount is added to the unit discount before recalculating, because
            // CalcularValorItem derives both totals from it.
            item.DescuentoUnitario += descuentoAdicionalUnitario;
            descuentoAdicionalAplicado[item] = descuentoAdicionalUnitario;

            // Recalcular el valor del ítem
            CalcularValorItem(item);
        }

        // Actualizar los totales y la lista visual
        ActualizarLista();
        CalcularTotalesCarro();
    }

    public void QuitarDescuentoAdicional()
    {
        foreach (Item item in ListaActual)
        {
            // Revertir el descuento adicional
            if (!descuentoAdicionalAplicado.TryGetValue(item, out decimal descuentoAdicionalUnitario)) { continue; }
            item.DescuentoUnitario -= descuentoAdicionalUnitario;

            // Evitar valores negativos en el descuento unitario
            if (item.DescuentoUnitario < 0)
            {
                item.DescuentoUnitario = 0;
            }

            // Recalcular el valor del ítem
            CalcularValorItem(item);
        }

        // Limpiar el descuento operativo actual
        DescuentoAdicional = 0f;
        descuentoAdicionalAplicado.Clear();

        // Actualizar los totales y la lista visual
        ActualizarLista();
        CalcularTotalesCarro();
    }


    public void ClearList()
    {
        ListaActual.Clear();
    }

    public void AgregarItemProducto(int Id, int IdUbicacionStock)
    {
        if (CheckearEdicion() == false) { return; }
        // Product lines are split by stock location, so the same product taken from two locations
        // makes two lines.
        var item = ListaActual.FirstOrDefault(item =>
            item.Codigo == Id &&
            item.IdTipoItem == 1 &&
            item.IdUbicacionStock == IdUbicacionStock);

        if (item != null)
        {
            // The stock check compares against a nullable value. If ObtenerTotalStockPorId returns
            // null, the comparison is false and the quantity is increased.
            int stockRequerido = item.Cantidad + 1;
            int? stockDisponible = DataManager.Instance.ObtenerTotalStockPorId(Id, IdUbicacionStock);

            if (stockRequerido > stockDisponible)
            {
                Modal.Raise("Stock Insuficiente");
            }
            else
            {
                item.Cantidad += 1;
                CalcularValorItem(item);
            }
        }
        else
        {
            Item newItem = new Item();
            ProductoResultado productoResultado = DataManager.Instance.ObtenerProductoResultadoPorId(Id, IdUbicacionStock);
            // Only products are rejected at a zero or negative price. Services and extra items are
            // added with whatever price they carry.
            if (productoResultado.Precio <= 0m)
            {
                Modal.Raise("No se puden agregar productos con Precio 0");
                return;
            }
            newItem.Id = null;
            newItem.IdTipoItem = 1;
            newItem.Codigo = productoResultado.Id;
            newItem.CodigoInterno = productoResultado.CodigoInterno;
            // Descriptions are cut to 30 characters. A null or empty description becomes an empty
            // string.
            newItem.Descripcion = TruncarTexto(productoResultado.DescripcionProducto, 30);
            newItem.Cantidad = 1;
            newItem.PrecioUnitario = productoResultado.Precio;
            newItem.DescuentoTotal = 0m;
            newItem.DescuentoUnitario = 0m;
            newItem.ValorTotal = 0m;
            newItem.Estado = true;
            newItem.IdUbicacionStock = productoResultado.IdUbicacionStock;

            ListaActual.Add(newItem);
        }
        ActualizarLista();
    }

    public void AgregarItemServicio(int id)
    {
        if (CheckearEdicion() == false) { return; }
        Debug.Log("AgregarItemServicio");
        var item = ListaActual.FirstOrDefault(item => item.Codigo == id && item.IdTipoItem == 2);

        if (item != null)
        {
            item.Cantidad++;
            CalcularValorItem(item);
        }
        else
        {
            Item newItem = new Item();
            Servicio servicioDetalle = DataManager.Instance.ObtenerServicioPorId(id);
            newItem.Id = null;
            newItem.IdTipoItem = 2;
            newItem.Codigo = servicioDetalle.Id;
            newItem.CodigoInterno = servicioDetalle.Id.ToString();
            newItem.Descripcion = TruncarTexto(servicioDetalle.Descripcion, 30);
            newItem.Cantidad = 1;
            newItem.PrecioUnitario = servicioDetalle.Precio;
            newItem.DescuentoTotal = 0m;
            newItem.DescuentoUnitario = 0m;
            newItem.ValorTotal = 0m;
            newItem.Estado = true;
            newItem.IdUbicacionStock = null;
            ListaActual.Add(newItem);
        }
        ActualizarLista();
    }

    // Método para agregar un ítem extra (no registrado en BD) con monto y descripción
    public void AgregarItemExtraNoRegistrado(int monto, string descripcion)
    {
        if (CheckearEdicion() == false) { return; }
        Debug.Log("AgregarItemServicio");
        Item newItem = new Item();
        newItem.Id = null;
        newItem.IdTipoItem = 3;
        newItem.Codigo = null;
        newItem.CodigoInterno = ("");
        newItem.Descripcion = descripcion;
        newItem.Cantidad = 1;
        newItem.PrecioUnitario = monto;
        newItem.DescuentoTotal = 0m;
        newItem.DescuentoUnitario = 0m;
        newItem.ValorTotal = 0m;
        newItem.Estado = true;
        newItem.IdUbicacionStock = null;
        ListaActual.Add(newItem);
        ActualizarLista();
    }

    private string TruncarTexto(string texto, int maxLength)
    {
        if (string.IsNullOrEmpty(texto))
        {
            return string.Empty;
        }

        // Text shorter than or equal to maxLength is returned as is.
        return texto.Length <= maxLength ? texto : texto.Substring(0, maxLength);
    }

    public void SolicitarLista(int idLista)
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerListaPorId(idLista);
    }

    public void PopulateLista()
    {
        Debug.LogWarning("LimpiarCarro !");
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();
        CarroActual = DataManager.Instance.listaConsultada;
        // ListaActual becomes the same list object as CarroActual.Items, so cart edits go straight
        // into the loaded list.
        ListaActual = CarroActual.Items;
        ComentarioLista.text = CarroActual.Comentario;
        ActualizarLista();
        DesactivarBotones();
        if (BotonGenerarVoucher != null)
        {
            BotonGenerarVoucher.SetActive(true);
        }
        if (BotonCotizacion != null)
        {
            BotonCotizacion.SetActive(true);
        }
    }


    public void CargarLista(int id)
    {
        Debug.LogWarning("LimpiarCarro !");
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();

        CarroActual = DataManager.Instance.ObtenerListaItemPorId(id);
        ListaActual = CarroActual.Items;
        ComentarioLista.text = CarroActual.Comentario;
        ActualizarLista();
        DesactivarBotones();
        if (BotonGenerarVoucher != null)
        {
            BotonGenerarVoucher.SetActive(true);
        }
        if (BotonCotizacion != null)
        {
            BotonCotizacion.SetActive(true);
        }
    }

    public void CargarLista(ListaItem _carroActual)
    {
        Debug.LogWarning("LimpiarCarro !");
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();
        // Crear una copia profunda de cada Item
        stockRecibido = new List<Item>();
        // The baseline is built from Clone results rather than the live items. ListaActual below
        // becomes this very same Items list, and later edits to it must not move the comparison
        // base.
        stockRecibido = _carroActual.Items.Select(item => item.Clone()).ToList();
        CarroActual = _carroActual;
        ListaActual = CarroActual.Items;
        ComentarioLista.text = CarroActual.Comentario;
        ActualizarLista();
        DesactivarBotones();
    }

    public void AplicarDescuentoProducto(int idDescuento)
    {
        productoConDescuento = DataManager.Instance.productoParaDescuento;
        // Busca el descuento aplicado en la lista de descuentos activos
        DescuentoActivoProductoViewModel descuentoAplicado = DataManager.Instance.descuentosProductosParticular
            .FirstOrDefault(d => d.IdDescuento == idDescuento);

        if (descuentoAplicado == null)
        {
            // Manejo de error si el descuento con el ID especificado no se encuentra.
            throw new Exception("El descuento no se encontró.");
        }

        // Busca todos los ítems correspondientes al producto por ID
        List<Item> itemsProducto = ListaActual.Where(i => i.Codigo == productoConDescuento.Id && i.IdTipoItem == 1).ToList();

        if (itemsProducto.Count == 0)
        {
            // Manejo de error si el ítem no se encuentra en la lista actual.
            throw new Exception("El producto no se encuentra en la lista actual.");
        }

        // Obtiene el porcentaje de descuento
        decimal descuento = (decimal)descuentoAplicado.PorcentajeDescuento;

        // Aplica el descuento a cada ítem en la lista
        foreach (Item item in itemsProducto)
        {
            // This is a percentage of the unit price. For example, precio 5000 at 20% gives 1000
            // per unit.
            item.DescuentoUnitario = item.PrecioUnitario * descuento / 100;
            // The product discount replaces the whole unit discount, including any extra
            // percentage. The stored extra amount is dropped so that a later
            // QuitarDescuentoAdicional does not subtract it a second time.
            descuentoAdicionalAplicado.Remove(item);
            item.DescuentoTotal = item.DescuentoUnitario * item.Cantidad;
            item.ValorTotal = item.PrecioUnitario * item.Cantidad - item.DescuentoTotal.GetValueOrDefault();

            if (item.ValorTotal < 0)
            {
                // Manejo de error si el valor total no es válido.
                throw new Exception("El valor total no puede ser negativo.");
            }
        }

        ActualizarLista();
    }

    public void QuitarDescuentoProducto()
    {
        // Busca todos los ítems correspondientes al producto por ID
        List<Item> itemsProducto = ListaActual.Where(i => i.Codigo == productoConDescuento.Id && i.IdTipoItem == 1).ToList();

        if (itemsProducto.Count == 0)
        {
            // Manejo de error si el ítem no se encuentra en la lista actual.
            throw new Exception("El producto no se encuentra en la lista actual.");
        }

        // Quita el descuento a cada ítem en la lista
        foreach (Item item in itemsProducto)
        {
            item.DescuentoUnitario = 0;
            item.DescuentoTotal = 0;
            item.ValorTotal = item.PrecioUnitario * item.Cantidad;

            if (item.ValorTotal < 0)
            {
                // Manejo de error si el valor total no es válido.
                throw new Exception("El valor total no puede ser negativo.");
            }
        }

        ActualizarLista();
    }

    public void QuitarDescuentoServicio()
    {
        // Busca el ítem correspondiente al servicio por ID
        Item itemServicio = ListaActual.FirstOrDefault(i => i.Codigo == servicioConDescuento.Id && i.IdTipoItem == 2);

        if (itemServicio == null)
        {
            // Manejo de error si el ítem no se encuentra en la lista actual.
            throw new Exception("El servicio no se encuentra en la lista actual.");
        }

        // Quita el descuento al ítem
        itemServicio.DescuentoUnitario = 0;
        itemServicio.DescuentoTotal = 0;
        itemServicio.ValorTotal = itemServicio.PrecioUnitario * itemServicio.Cantidad - itemServicio.DescuentoTotal.GetValueOrDefault();

        if (itemServicio.ValorTotal < 0)
        {
            // Manejo de error si el valor total no es válido.
            throw new Exception("El valor total no puede ser negativo.");
        }

        ActualizarLista();
    }

    public void AplicarDescuentoServicio(int idDescuento)
    {
        servicioConDescuento = DataManager.Instance.servicioParaDescuento;
        // Busca el descuento aplicado en la lista de descuentos activos
        DescuentoActivoServicioViewModel descuentoAplicado = DataManager.Instance.descuentosServiciosParticular
            .FirstOrDefault(d => d.IdDescuento == idDescuento);

        if (descuentoAplicado == null)
        {
            // Manejo de error si el descuento con el ID especificado no se encuentra.
            throw new Exception("El descuento no se encontró.");
        }

        // Busca el ítem correspondiente al servicio por ID
        Item itemServicio = ListaActual.FirstOrDefault(i => i.Codigo == servicioConDescuento.Id && i.IdTipoItem == 2);

        if (itemServicio == null)
        {
            // Manejo de error si el ítem no se encuentra en la lista actual.
            throw new Exception("El servicio no se encuentra en la lista actual.");
        }

        // Obtiene el porcentaje de descuento
        decimal descuento = (decimal)descuentoAplicado.ProcentajeDescuento;

        // Aplica el descuento al ítem
        itemServicio.DescuentoUnitario = itemServicio.PrecioUnitario * descuento / 100;
        // Same reason as for products: the service discount overwrites the unit discount, so the
        // extra amount is forgotten.
        descuentoAdicionalAplicado.Remove(itemServicio);
        itemServicio.DescuentoTotal = itemServicio.DescuentoUnitario * itemServicio.Cantidad;
        itemServicio.ValorTotal = itemServicio.PrecioUnitario * itemServicio.Cantidad - itemServicio.DescuentoTotal.GetValueOrDefault();

        if (itemServicio.ValorTotal < 0)
        {
            // Manejo de error si el valor total no es válido.
            throw new Exception("El valor total no puede ser negativo.");
        }

        ActualizarLista();
    }

    public void DesactivarBotones()
    {

        foreach (GameObject boton in Botones)
        {
            if (boton != null)
            {
                boton.SetActive(false);
            }
        }
    }

    public void ActualizarLista()
    {
        LimpiarListaItems();
        ListarItems();
    }


    public void ListarItems()
    {
        // An empty cart resets everything through LimpiarCarro, including the buttons and the
        // totals. LimpiarCarro does not call back into ListarItems, so this does not recurse.
        if (ListaActual.Count == 0)
        {
            RespuestaConsulta("0 Items encontrados.");
            LimpiarCarro();
            return;
        }
        // The pager is rebuilt from the current count on every refresh.
        InicializarPaginacion(ListaActual.Count); // Inicializar la paginación con el total de productos
        ActualizarPagina(); // Actualizar la página con los datos paginados

    }

    public void ActualizarPagina()
    {
        if (ListaActual.Count == 0)
        {
            RespuestaConsulta("No hay Items disponibles.");
            LimpiarCarro();
            return; // Evitar procesar si no hay productos para evitar excepciones.
        }

        // Actualizar el estado de los botones de paginación
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Asegúrate de no exceder el límite de la lista
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), ListaActual.Count); i++)
        {
            Item item = ListaActual[i];
            CalcularValorItem(item);
            // Extra items only get a remove handler. Their quantity stays at 1.
            if (item.IdTipoItem == 3)
            {
                FilaItem filaExtra = Instantiate(filaItemExtra, ItemsTransform);
                filaExtra.cantidadItem = item.Cantidad;
                PopularDatosItem(filaExtra, item); // Poblar datos en la fila
                EstablecerStockDisponible(item, filaExtra); // Establecer stock disponible
                EstablecerColorFila(i, filaExtra); // Establecer color de la fila
                filaExtra.thisItem = item;
                filaExtra.OnRemoverItem = EliminarItemDelCarro; // Método para eliminar el ítem
            }
            else
            {
                FilaItem fila = Instantiate(filaItem, ItemsTransform);
                fila.cantidadItem = item.Cantidad;
                PopularDatosItem(fila, item); // Poblar datos en la fila
                EstablecerStockDisponible(item, fila); // Establecer stock disponible
                EstablecerColorFila(i, fila); // Establecer color de la fila
                fila.thisItem = item;
                fila.OnRemoverItem = EliminarItemDelCarro; // Método para eliminar el ítem
                fila.OnIncrement = IncrementarCantidad;
                fila.OnDecrement = DecrementarCantidad;
            }


        }

        ActualizarTextoPaginacion(); // Actualizar número de página y total
        CalcularTotalesCarro();
    }

    // Método para poblar los datos del Item en el FilaItem
    private void PopularDatosItem(FilaItem f, Item i)
    {
        f.thisItem = i;
        // Asignar valores a los componentes de la fila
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
        decimal unitarioDescuento = i.DescuentoUnitario.Value;
        decimal totalDescuento = i.DescuentoTotal.Value;
        f.Descuento.text = unitarioDescuento.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.DescuentoTotal.text = totalDescuento.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    // Método para establecer el stock disponible en el FilaItem
    private void EstablecerStockDisponible(Item item, FilaItem fila)
    {
        // Non-products, and products with no stock figure, get a ceiling of 99.
        fila.stockDisponible = item.IdTipoItem == 1 ? DataManager.Instance.ObtenerTotalStockPorId(item.Codigo ?? 0, item.IdUbicacionStock) ?? 99 : 99;
    }

    // Método para establecer el color de la fila
    private void EstablecerColorFila(int index, FilaItem fila)
    {
        // Uses the index in ListaActual rather than the row position on the page, so the colour
        // alternation carries across pages.
        fila.Background.color = (index % 2 == 0) ? evenColor : oddColor;
    }

    private void EliminarItemDelCarro(Item item)
    {
        // Raised once per removed line, with the service code.
        if (item.IdTipoItem == 2)
        {
            RemoverServicioOperario.Raise(item.Codigo.Value);
        }
        ListaActual.Remove(item); // Remover de la lista actual
        ActualizarLista(); // Actualizar lista y recalcular totales
    }

    public void IncrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
    {
        if (CheckearEdicion() == false) { return; }
        Debug.LogWarning("Incrementar Cantidad IdItem : " + idItem + " IdUbicacion : " + idUbicacionStock);
        Item itemExistente = new Item();
        if (idUbicacionStock != null)
        {
            itemExistente = ListaActual.FirstOrDefault(item =>
                item.Codigo == idItem &&
                item.IdTipoItem == tipo &&
                item.IdUbicacionStock == idUbicacionStock);
        }
        else
        {
            Debug.LogWarning("idUbicacionStock NULL");
            itemExistente = ListaActual.FirstOrDefault(item =>
                item.Codigo == idItem &&
                item.IdTipoItem == tipo);
        }

        if (itemExistente != null)
        {
            Debug.LogWarning("Nuevo Item");
            itemExistente.Cantidad++;
            CalcularValorItem(itemExistente);
            ActualizarLista();
            // The operator event is raised only for services, after the list has been redrawn.
            if (itemExistente.IdTipoItem == 2)
            {
                AgregarServicioOperario.Raise(itemExistente.Codigo.Value);
            }
        }

    }

    public void DecrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
    {
        if (CheckearEdicion() == false) { return; }
        Item itemExistente = new Item();
        if (idUbicacionStock != null)
        {
            itemExistente = ListaActual.FirstOrDefault(item =>
                item.Codigo == idItem &&
                item.IdUbicacionStock == idUbicacionStock);
        }
        else
        {
            itemExistente = ListaActual.FirstOrDefault(item =>
                item.Codigo == idItem &&
                item.IdTipoItem == tipo);

        }

        if (itemExistente != null)
        {
            Debug.Log("POS DecrementarCantidad");
            itemExistente.Cantidad--;
            CalcularValorItem(itemExistente);
            ActualizarLista();
            if (itemExistente.IdTipoItem == 2)
            {
                RemoverServicioOperario.Raise(itemExistente.Codigo.Value);
            }

        }


    }

    private void ActualizarTextoPaginacion()
    {
        // Actualiza los textos de paginación
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }


    public void LimpiarListaItems()
    {
        // Destruir todas las filas actuales excepto la plantilla (si está asignada)
        if (ItemsTransform.childCount > 1)
        {
            // Starting at 1 keeps child 0, the row template. Destroy takes effect at the end of
            // the frame, so childCount does not shrink while this loop runs.
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Destroy(ItemsTransform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// DescuentoUnitario must not be null, or .Value throws InvalidOperationException. For example,
    /// PrecioUnitario 10000, DescuentoUnitario 1500 and Cantidad 3 give DescuentoTotal 4500 and
    /// ValorTotal 25500.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        decimal unitarioSinDescuento = item.PrecioUnitario - item.DescuentoUnitario.Value;
        item.DescuentoTotal = item.DescuentoUnitario.Value * item.Cantidad;
        item.ValorTotal = unitarioSinDescuento * item.Cantidad;
    }

    public void UpdateSucursalText()
    {
        SucursalActual.text = $"SUCURSAL : {DataManager.Instance.NombreSucursalActual()}";
        PlazaActual.text = $"PLAZA : {DataManager.Instance.NombrePlazaActual()}";
    }

    public void SwipeToModifyMode()
    {
        DesactivarBotones();
        BotonGenerarVoucher.SetActive(true);
        if (BotonCotizacion != null)
        {
            BotonCotizacion.SetActive(true);
        }
    }


    #region PAGINACION


    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log(mensaje);
    }


    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();

    }
    #endregion

    #region ALTA LISTA
    public void ModalGuardarLista()
    {
        ModalGuardarCarro.Raise();
    }
    // Método público que valida los datos en Canvas.
    // Si se puede generar la lista retorna true, caso contrario retorn false.

    public bool ValidarGuardarLista()
    {
        bool isValid = true;
        warning = "Revisar los siguientes valores : ";
        // A fresh ListaItem with a null IdListaItem, so saving through this path always creates a
        // new list.
        CarroActual = new ListaItem();
        CarroActual.IdListaItem = null;
        string comentarioLista = ComentarioLista.text;

        CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;
        if (ListaActual.Count > 0)
        {
            CarroActual.Items = ListaActual;
        }
        else
        {
            warning += "Debe haber al menos un item en el carro,";
            isValid = false;
        }

        if (comentarioLista != "")
        {
            CarroActual.Comentario = comentarioLista;
        }
        else
        {
            // An empty comment is replaced by today's date in dd-MM-yyyy form.
            CarroActual.Comentario = System.DateTime.Now.ToString("dd-MM-yyyy");
        }
        return isValid;
    }

    public void AltaLista()
    {
        if (ValidarGuardarLista())
        {
            ApiController.Instance.CrearOModificarListaItem(CarroActual);
        }
        else
        {
            // Removes the comma after the last warning and closes the sentence. For example,
            // "...carro," becomes "...carro.".
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    public void ModificarLista()
    {
        if (ValidarModificarLista())
        {
            ApiController.Instance.CrearOModificarListaItem(CarroActual);
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    #endregion

    #region ALTA DOCUMENTO
    // Método Invocado desde un botón en el Canvas.
    // Valida los datos en Canvas mediante una llamada al método ValidarGuardarCarro.
    public void GenerarVoucher()
    {
        if (ValidarDocumento())
        {
            ModalAltaVoucherCarro.Raise();
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    public void ModificarVoucher()
    {
        // Order matters. ValidarDocumento must fill CarroActual.Items before PopulateDocumento
        // attaches CarroActual to the document, and && skips PopulateDocumento when validation
        // fails.
        if (ValidarDocumento() && PopulateDocumento())
        {
            int idSucursal = DataManager.Instance.sucursalActual.id;
            int? numeroDocumento = null; // null
            ListaStockParaActualizarViewModel ListaStock = GetStock(idSucursal, numeroDocumento);

            if (ListaStock != null)
            {
                int idSucursallogger = DataManager.Instance.sucursalActual.id;
                int? numeroDocumentologger = null; // null
                Debug.Log(GetStock(idSucursallogger, numeroDocumentologger));
                // Stock movements are sent before the document itself.
                ApiController.Instance.ActualizarStockMultiple(GetStock(DataManager.Instance.sucursalActual.id, null));
            }
            else
            {
                Debug.LogWarning("Lista sin cambios!");
            }
            ApiController.Instance.CrearOModificarDocumento(documentoActualizado);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    public bool PopulateDocumento()
    {

        Documento documentoOriginal = DataManager.Instance.documentoConsultado;
        if (documentoOriginal == null)
        {
            warning += "Voucher cosultado no disponle para modificacion.";
            return false;
        }
        //Se actualiza numero de Documento
        documentoActualizado.Id = documentoOriginal.Id;
        documentoActualizado.RutEmisor = documentoOriginal.RutEmisor;
        documentoActualizado.NombreEmisor = documentoOriginal.NombreEmisor;
        documentoActualizado.RutReceptor = documentoOriginal.RutReceptor;
        documentoActualizado.NombreReceptor = documentoOriginal.NombreReceptor;
        documentoActualizado.GiroEmisor = documentoOriginal.GiroEmisor;
        documentoActualizado.GiroReceptor = documentoOriginal.GiroReceptor;
        documentoActualizado.ComunaEmisor = documentoOriginal.ComunaEmisor;
        documentoActualizado.ComunaReceptor = documentoOriginal.ComunaReceptor;
        documentoActualizado.CiudadEmisor = documentoOriginal.CiudadEmisor;
        documentoActualizado.CiudadReceptor = documentoOriginal.CiudadReceptor;
        documentoActualizado.DireccionEmisor = documentoOriginal.DireccionEmisor;
        documentoActualizado.DireccionReceptor = documentoOriginal.DireccionReceptor;
        documentoActualizado.EmailEmisor = documentoOriginal.EmailEmisor;
        documentoActualizado.EmailReceptor = documentoOriginal.EmailReceptor;
        documentoActualizado.TelefonoEmisor = documentoOriginal.TelefonoEmisor;
        documentoActualizado.TelefonoReceptor = documentoOriginal.TelefonoReceptor;
        documentoActualizado.IdVendedor = documentoOriginal.IdVendedor;
        documentoActualizado.NombreVendedor = documentoOriginal.NombreVendedor;
        documentoActualizado.Comentarios = documentoOriginal.Comentarios;
        // The totals are the values last computed by CalcularTotalesCarro, not recalculated here.
        documentoActualizado.TotalDescuentos = TOTALDESCUENTOS;
        documentoActualizado.Neto = NETO;
        documentoActualizado.Total = TOTAL;
        documentoActualizado.Iva = IVA;
        documentoActualizado.IdTipoDocumento = documentoOriginal.IdTipoDocumento;
        documentoActualizado.IdSucursal = DataManager.Instance.documentoConsultado.IdSucursal;
        documentoActualizado.IdTipoCliente = documentoOriginal.IdTipoCliente;
        documentoActualizado.ListaItem = CarroActual;

        return true;
    }

    // Método público que valida los datos en Canvas.
    // Si se puede generar el Voucher, retorna true y además establece los valores
    // de la lista en las variables documentoActual y carroActual, vaciando los campos invalidos.
    // Si no se puede retorna false.
    public bool ValidarDocumento()
    {
        bool isValid = true;
        warning = "Revisar los siguientes valores : ";
        string comentarioLista = ComentarioLista.text;

        CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;
        CarroActual.Comentario = comentarioLista;
        if (ListaActual.Count > 0)
        {
            CarroActual.Items = ListaActual;
            // This assigns the list itself, not a copy. From here on, stockActual follows every
            // later change to the cart.
            stockActual = ListaActual;
        }
        else
        {
            warning += "Debe haber al menos un item en el carro,";
            isValid = false;
        }

        // DataManager receives the same CarroActual instance, not a copy.
        DataManager.Instance.CarroActual = CarroActual;

        DataManager.Instance.OTActual.ListaItem = CarroActual;
        return isValid;
    }

    /// <summary>
    /// Keeps the loaded CarroActual, so its IdListaItem and Comentario are sent with the
    /// modification.
    /// </summary>
    public bool ValidarModificarLista()
    {
        bool isValid = true;


        if (ListaActual.Count > 0)
        {
            CarroActual.Items = ListaActual;
        }
        else
        {
            warning += "Debe haber al menos un item en el carro,";
            isValid = false;
        }
        return isValid;
    }
    #endregion

    #region ALTA COTIZACION
    // Método Invocado desde un botón en el Canvas.
    // Valida los datos en Canvas mediante una llamada al método ValidarGuardarCarro.
    public void GenerarCotizacion()
    {
        if (ValidarDocumento())
        {
            ModalAltaCotizacionCarro.Raise();
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }
    #endregion
    public ListaItem ObtenerListaActualizada()
    {
        if (ValidarModificarLista())
        {
            return CarroActual;
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
            return null;
        }
    }

    /// <summary>
    /// Sums ValorTotal as last calculated, which is the amount after discounts.
    /// </summary>
    public decimal CalcularTotalServicios()
    {
        // Validar que la lista no sea null o vacía
        if (ListaActual == null || !ListaActual.Any())
        {
            Debug.LogWarning("La lista de ítems está vacía o no ha sido inicializada.");
            return 0m; // Retorna 0 si no hay datos
        }

        // Filtrar ítems con IdTipoItem igual a 2 y sumar el ValorTotal
        decimal totalServicios = ListaActual
            .Where(item => item.IdTipoItem == 2)
            .Sum(item => item.ValorTotal);

        // Retornar el total encontrado
        Debug.Log($"El total de servicios es: {totalServicios}");
        return totalServicios;
    }

    public int ContarServicios()
    {
        // Validar que la lista no sea null o vacía
        if (ListaActual == null || !ListaActual.Any())
        {
            return 0; // Retorna 0 si no hay datos
        }

        // Filtrar ítems con IdTipoItem igual a 2 y contar la cantidad
        int cantidadServicios = ListaActual
            .Count(item => item.IdTipoItem == 2);

        // Retornar el total encontrado
        return cantidadServicios;
    }

    /// <summary>
    /// Builds the stock movements between the baseline (stockRecibido) and the current cart
    /// (stockActual). Only product lines (IdTipoItem 1) with both Codigo and IdUbicacionStock
    /// count. Each movement is the current quantity minus the baseline quantity. For example,
    /// baseline 3 and current 5 gives +2, and a line present only in the baseline with 4 units
    /// gives -4. Returns null when there is nothing to send.
    /// </summary>
    public ListaStockParaActualizarViewModel GenerarListaStockParaActualizar(int idSucursal, int idTipoOperacion, List<Item> stockRecibido, List<Item> stockActual, int? idDocumento = null)
    {
        // Filtrar ítems válidos
        List<Item> itemsRecibidosFiltrados = stockRecibido.Where(x => x.IdTipoItem == 1 && x.Codigo != null && x.IdUbicacionStock != null).ToList();
        List<Item> itemsActualesFiltrados = stockActual.Where(x => x.IdTipoItem == 1 && x.Codigo != null && x.IdUbicacionStock != null).ToList();

        // Si ambas listas están vacías, retornar null
        if (itemsRecibidosFiltrados.Count == 0 && itemsActualesFiltrados.Count == 0)
        {
            Debug.LogWarning("Ambas Listas Vacias");
            return null;
        }
        Debug.LogWarning("Elementos Recibidos " + itemsRecibidosFiltrados.Count + " Elementos Actuales " + itemsActualesFiltrados.Count);

        // Inicializar la lista de actualización
        ListaStockParaActualizarViewModel listaActualizarStock = new ListaStockParaActualizarViewModel();

        // Si la lista de elementos recibidos está vacía, tratar todos los elementos actuales como eliminados
        if (itemsRecibidosFiltrados.Count == 0)
        {
            foreach (var itemActual in itemsActualesFiltrados)
            {
                listaActualizarStock.ListaStock.Add(new ItemStockViewModel
                {
                    Codigo = itemActual.Codigo.Value,
                    Cantidad = itemActual.Cantidad, // Todo fue eliminado
                    IdUbicacionStock = itemActual.IdUbicacionStock.Value,
                    IdSucursal = idSucursal,
                    IdTipoOperacion = idTipoOperacion,
                    IdDocumento = idDocumento
                });
            }

            // Retornar la lista solo si hay elementos eliminados
            return listaActualizarStock.ListaStock.Count > 0 ? listaActualizarStock : null;
        }

        // Crear diccionarios para optimizar las búsquedas
        var itemsRecibidosDict = itemsRecibidosFiltrados.ToDictionary(
            x => (x.Codigo.Value, x.IdUbicacionStock.Value),
            x => x
        );

        var itemsActualesDict = itemsActualesFiltrados.ToDictionary(
            x => (x.Codigo.Value, x.IdUbicacionStock.Value),
            x => x
        );

        // Comparar los elementos actuales con los recibidos
        foreach (var itemActual in itemsActualesDict.Keys)
        {
            int codigo = itemActual.Item1;
            int idUbicacionStock = itemActual.Item2;
            int cantidadActual = itemsActualesDict[itemActual].Cantidad;



            if (itemsRecibidosDict.TryGetValue(itemActual, out var itemRecibido))
            {
                int cantidadRecibida = itemRecibido.Cantidad;
                // Positive means more units are in the cart now than in the baseline, and negative
                // means fewer. Equal quantities emit nothing.
                int diferencia = cantidadActual - cantidadRecibida;

                // Agregar solo si hay diferencia
                if (diferencia != 0)
                {
                    listaActualizarStock.ListaStock.Add(new ItemStockViewModel
                    {
                        Codigo = codigo,
                        Cantidad = diferencia, // Diferencia en las cantidades
                        IdUbicacionStock = idUbicacionStock,
                        IdSucursal = idSucursal,
                        IdTipoOperacion = idTipoOperacion,
                        IdDocumento = idDocumento
                    });
                }
            }
            else
            {
                // Si el elemento no estaba entre los recibidos, registrar la cantidad actual
                listaActualizarStock.ListaStock.Add(new ItemStockViewModel
                {
                    Codigo = codigo,
                    Cantidad = cantidadActual,
                    IdUbicacionStock = idUbicacionStock,
                    IdSucursal = idSucursal,
                    IdTipoOperacion = idTipoOperacion,
                    IdDocumento = idDocumento
                });
            }
        }

        // Detectar nuevos elementos en itemsRecibidos no presentes en itemsActuales
        foreach (var itemRecibido in itemsRecibidosDict.Keys)
        {
            if (!itemsActualesDict.ContainsKey(itemRecibido))
            {
                int codigo = itemRecibido.Item1;
                int idUbicacionStock = itemRecibido.Item2;
                int cantidadRecibida = itemsRecibidosDict[itemRecibido].Cantidad;

                listaActualizarStock.ListaStock.Add(new ItemStockViewModel
                {
                    Codigo = codigo,
                    Cantidad = -cantidadRecibida,
                    IdUbicacionStock = idUbicacionStock,
                    IdSucursal = idSucursal,
                    IdTipoOperacion = idTipoOperacion,
                    IdDocumento = idDocumento
                });
            }
        }

        // Retornar null si la lista de stock está vacía
        return listaActualizarStock.ListaStock.Count > 0 ? listaActualizarStock : null;
    }



    public ListaItem ObtenerListaActual()
    {
        if (ValidarDocumento())
        {
            return CarroActual;
        }

        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
            return null;
        }
    }

    /// <summary>
    /// Unlike GenerarListaStockParaActualizar, this sends full quantities rather than differences.
    /// Non-product lines and lines without a code or location are skipped.
    /// </summary>
    public ListaStockParaActualizarViewModel ConvertirListaAStockParaActualizar(int idSucursal, int? idDocumento, int idTipoOperacion, List<Item> items)
    {
        // Filtrar los ítems válidos (solo productos con códigos e ubicaciones válidos)
        List<Item> itemsFiltrados = items.Where(x => x.IdTipoItem == 1 && x.Codigo != null && x.IdUbicacionStock != null).ToList();

        // Si la lista está vacía, retornar null
        if (itemsFiltrados.Count == 0)
        {
            Debug.LogWarning("Lista de ítems vacía");
            return null;
        }

        // Crear la lista para stock
        ListaStockParaActualizarViewModel listaS = new ListaStockParaActualizarViewModel();

        // Convertir cada ítem en un StockViewModel
        foreach (var item in itemsFiltrados)
        {
            listaS.ListaStock.Add(new ItemStockViewModel
            {
                Codigo = item.Codigo.Value,
                Cantidad = item.Cantidad,
                IdUbicacionStock = item.IdUbicacionStock.Value,
                IdSucursal = idSucursal,
                IdTipoOperacion = idTipoOperacion,
                IdDocumento = idDocumento
            });
        }

        return listaS;
    }
    /// <summary>
    /// Resets the pager to zero elements and shows 0 in all three counters.
    /// </summary>
    public void LimpiarDatosPaginacion()
    {
        // Reiniciar los datos de paginación
        paginacion = new Paginacion(0, elementosPorPagina, 1); // Usar el constructor con parámetros necesarios
        paginaActualText.text = "0";  // Limpia el texto de la página actual
        TotalPaginasText.text = "0";  // Limpia el texto del total de páginas
        totalElementosText.text = "0";  // Limpia el texto del total de productos
    }
}
