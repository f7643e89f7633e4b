/*
 * Acts as the app's shared in-memory data store. It keeps lists of catalog and business records,
 * such as branches, products, stock, documents and discounts, plus the currently selected or
 * queried items, and answers id- and name-based lookups over them. On Awake it shows a loading
 * panel and fires ten list requests through ApiController, counting each as a pending task. A
 * coroutine waits until external calls to CompletarTarea bring that count back to zero, then
 * restores the branch and cash register saved in PlayerPrefs and hides the panel. Most lookups
 * fall back to null, a fixed text or a zeroed placeholder when nothing matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Static handle assigned in Awake to the first live instance; a later duplicate removes its
    /// own component instead of replacing this reference.
    /// </summary>
    public static DataManager Instance;
    public GameEventSO OnCargaScreen;
    public GameEventSO OffCargaScreen;
    public GameObject CargaArranquePanel;
    /// <summary>
    /// Used to show loading progress text; EsperarTareas raises an empty string to clear it.
    /// </summary>
    public GameEventStringSO CargaText;
    /// <summary>
    /// Counts list requests still in flight; DatosDeArranque resets it to zero, and EsperarTareas
    /// waits for it to return to zero.
    /// </summary>
    private int tareasPendientes = 0;
    [SerializeField]
    public List<Cliente> clientes = new List<Cliente>();
    [SerializeField]
    public Cliente clienteConsultado = new Cliente();
    [SerializeField]
    public Empresa EmpresaConsultada = new Empresa();
    [SerializeField]
    public DatosParticular ParticularConsultado = new DatosParticular();
    [SerializeField]
    public List<Sucursal> sucursales = new List<Sucursal>();
    [SerializeField]
    public List<Categoria> categorias = new List<Categoria>();
    [SerializeField]
    public List<Medida> medidas = new List<Medida>();
    [SerializeField]
    public List<Origen> origenes = new List<Origen>();
    [SerializeField]
    public List<Marca> marcas = new List<Marca>();
    [SerializeField]
    public List<Plaza> Plazas = new List<Plaza>();
    [SerializeField]
    public List<ProductoResultado> productosVenta = new List<ProductoResultado>();
    [SerializeField]
    public List<Producto> productos = new List<Producto>();
    [SerializeField]
    public List<Colaborador> colaboradores = new List<Colaborador>();
    [SerializeField]
    public List<Cargo> Cargos = new List<Cargo>();
    [SerializeField]
    public List<Negocio> historialNegocios = new List<Negocio>();
    [SerializeField]
    public List<Negocio> negociosConsultados = new List<Negocio>();
    [SerializeField]
    public List<Stock> stockConsultado = new List<Stock>();
    [SerializeField]
    public List<Stock> stockProductos = new List<Stock>();
    [SerializeField]
    public List<Proveedor> proveedores = new List<Proveedor>();
    [SerializeField]
    public List<ListaItem> listas = new List<ListaItem>();
    [SerializeField]
    public ListaItem listaConsultada = new ListaItem();
    [SerializeField]
    public List<UbicacionStock> ubicaciones = new List<UbicacionStock>();
    [SerializeField]
    public List<Documento> documentos = new List<Documento>();
    [SerializeField]
    public List<Documento> factrurasIngresadas = new List<Documento>();
    [SerializeField]
    public Documento documentoConsultado = new Documento();
    [SerializeField]
    public List<DescuentoProductoViewModel> descuentosProductos = new List<DescuentoProductoViewModel>();
    [SerializeField]
    public List<DescuentoServicioViewModel> descuentosServicios = new List<DescuentoServicioViewModel>();
    [SerializeField]
    public List<DescuentoActivoProductoViewModel> descuentosProductosParticular = new List<DescuentoActivoProductoViewModel>();
    [SerializeField]
    public List<DescuentoActivoServicioViewModel> descuentosServiciosParticular = new List<DescuentoActivoServicioViewModel>();
    public AltaOModificacionDocumentoViewModel documentoAEmitir = new AltaOModificacionDocumentoViewModel();
    [SerializeField]
    public Descuento descuentoConsultado = new Descuento();
    [SerializeField]
    public List<Servicio> servicios = new List<Servicio>();
    [SerializeField]
    public Proveedor proveedorConsutlado = new Proveedor();
    [SerializeField]
    public List<UbicacionStock> ubicacionStockConsultado = new List<UbicacionStock>();
    [SerializeField]
    public List<int> proveedoresProductoConsultados = new List<int>();
    [SerializeField]
    public Negocio NegocioConsultado = new Negocio();
    public Persona PersonaConsultada = new Persona();
    public Producto ProductoConsultado = new Producto();
    public Servicio ServicioConsultado = new Servicio();
    public Colaborador ColaboradorConsultado = new Colaborador();
    public CredencialesColaborador Credenciales = new CredencialesColaborador();
    public CredencialesColaborador CredencialesAdmin = new CredencialesColaborador();
    /// <summary>
    /// Starts as an empty Sucursal so name lookups work before any selection; AsignarSucursal can
    /// replace it with null when the id is not in sucursales.
    /// </summary>
    public Sucursal sucursalActual = new Sucursal();
    public Vehiculo VehiculoConsultado = new Vehiculo();
    public Servicio servicioParaDescuento = new Servicio();
    public ProductoResultado productoParaDescuento = new ProductoResultado();
    /// <summary>
    /// Like sucursalActual, AsignarCaja sets this to null when the id is not in cajasConsultadas.
    /// </summary>
    public Caja CajaActual = new Caja();
    public List<Caja> cajasConsultadas = new List<Caja>();
    [SerializeField]
    public List<OrdenDeTrabajo> ordenesConsultadas = new List<OrdenDeTrabajo>();
    public List<OperadorServicio> operadoresConsultados = new List<OperadorServicio>();
    public List<TipoServicio> tiposServicios = new List<TipoServicio>();
    public OrdenDeTrabajo ordenConsultada = new OrdenDeTrabajo();
    public List<PagosPorCajaYDiaViewModel> importesDelDia = new List<PagosPorCajaYDiaViewModel>();
    public List<TotalesRecaudadosPorDiaViewModel> importesDelMesPorDia = new List<TotalesRecaudadosPorDiaViewModel>();
    [SerializeField]
    public List<Descuento> descuentosSucursal = new List<Descuento>();
    [SerializeField]
    public List<StockResultado> stockProductoConsultado = new List<StockResultado>();
    [SerializeField]
    public List<RetiroResultViewModel> retirosDelDia = new List<RetiroResultViewModel>();
    [SerializeField]
    public List<RetiroResultViewModel> retirosDelMes = new List<RetiroResultViewModel>();
    public RetiroResultViewModel retiroIngresado = new RetiroResultViewModel();
    /// <summary>
    /// Fixed company data built when the field is initialized, not loaded through ApiController.
    /// </summary>
    public Empresa CasaMatriz = new Empresa()
    {
        rut_empresa = "11.111.111-1",
        razon_social = "EMPRESA EJEMPLO LIMITADA",
        giro = "SERVITECA, VENTA DE REPUESTOS Y ACCESORIOS DE VEHICULOS",
        direccion = new Direccion
        {
            direccion = "AVENIDA EJEMPLO 100",
            comuna = "COMUNA EJEMPLO",
            ciudad = "CIUDAD EJEMPLO"
        },
        contacto = new Contacto
        {
            telefono_principal = "+56900000000",
            telefono_secundario = "",
            email = "contacto@empresa.example"
        }
    };
    public List<ItemVendidoViewModel> itemsVendidos = new List<ItemVendidoViewModel>();
    public List<Item> ListaActual = new List<Item>();
    public ListaItem CarroActual = new ListaItem();
    public AltaOrdenDeTrabajoViewModel OTActual = new AltaOrdenDeTrabajoViewModel();
    public Pago pagoConsultado = new Pago();
    public int InstanciaOperador = 0;
    /// <summary>
    /// Unity calls Awake before OnEnable, so this runs right after DatosDeArranque has only sent
    /// its requests; sucursales may still be empty, and EsperarTareas repeats the same call once
    /// every task completes.
    /// </summary>
    private void OnEnable()
    {
        // Carga sucursal y caja guardados localmente
        CargarSucursalYCajaSeleccionadas();
    }
    /// <summary>
    /// Restores the branch first, then the cash register, each only when its PlayerPrefs key
    /// exists. A saved id that is not in the current list leaves the field null and the key
    /// untouched.
    /// </summary>
    public void CargarSucursalYCajaSeleccionadas()
    {
        if (PlayerPrefs.HasKey("SucursalSeleccionada"))
        {
            int idSucursalGuardada = PlayerPrefs.GetInt("SucursalSeleccionada");
            AsignarSucursal(idSucursalGuardada);
        }

        if (PlayerPrefs.HasKey("CajaSeleccionada"))
        {
            int idCajaGuardada = PlayerPrefs.GetInt("CajaSeleccionada");
            AsignarCaja(idCajaGuardada);
        }
    }
    /// <summary>
    /// Duplicate instances remove only this component, and DatosDeArranque runs in either case.
    /// ApiController.Instance must already be assigned by this point, or the first request call
    /// throws.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
            Destroy(this);
        else
            Instance = this;

        DatosDeArranque();
    }
    /// <summary>
    /// Precondition: sucursalActual is not null, which is not the case after AsignarSucursal
    /// receives an unknown id.
    /// </summary>
    public string NombreSucursalActual()
    {
        return sucursalActual.Nombre;
    }
    /// <summary>
    /// Looks the plaza up through the sucursales entry with the current id rather than through
    /// sucursalActual.Plaza, so it has the same non-null precondition and returns "Plaza no
    /// encontrada" when that entry or its Plaza is missing.
    /// </summary>
    public string NombrePlazaActual()
    {
        return ObtenerNombrePlazaPorIdSucursal(sucursalActual.id);
    }
    private void Start()
    {
        // Forces a windowed 1920x1080 window at startup, replacing any mode or size chosen
        // earlier.
        Screen.fullScreenMode = FullScreenMode.Windowed;
        Screen.SetResolution(1920, 1080, false);
    }
    /// <summary>
    /// With a location id, this needs both the product id and the location to match. With null, it
    /// takes the first productosVenta entry for the product in any location. For example, if
    /// product 5 is listed in locations 2 and 3, null returns the total of whichever entry comes
    /// first in the list.
    /// </summary>
    public int? ObtenerTotalStockPorId(int id, int? idUbicacionStock)
    {
        ProductoResultado productoEncontrado = new ProductoResultado();
        if (idUbicacionStock != null)
        {
            productoEncontrado = productosVenta.FirstOrDefault(p => p.Id == id && p.IdUbicacionStock == idUbicacionStock);
        }
        else
        {
            productoEncontrado = productosVenta.FirstOrDefault(p => p.Id == id);

        }
        // Null when no entry matches; otherwise the matched entry's TotalStock.
        return productoEncontrado?.TotalStock;
    }
    public Proveedor ObtenerProveedorPorId(int id)
    {
        return proveedores.FirstOrDefault(p => p.Id == id);
    }
    public OrdenDeTrabajo ObtenerOrdenPorId(int id)
    {
        return ordenesConsultadas.FirstOrDefault(o => o.Id == id);
    }
    /// <summary>
    /// Searches stockProductos by product id. When nothing matches, it returns a new zeroed Stock
    /// that is not added to the list, so edits to it are not stored anywhere.
    /// </summary>
    public Stock ObtenerStockProductoPorId(int idProducto)
    {
        Stock stock = stockProductos.FirstOrDefault(s => s.IdProducto == idProducto);
        if (stock == null)
        {
            stock = new Stock();
            stock.Cantidad = 0;
            stock.StockCritico = 0;
            stock.FechaModificacion = DateTime.MinValue;
        }
        return stock;
    }
    /// <summary>
    /// Same fallback as ObtenerStockProductoPorId, but matches the stock record's own Id instead of
    /// IdProducto.
    /// </summary>
    public Stock ObtenerStockPorId(int id)
    {
        Stock stock = stockProductos.FirstOrDefault(s => s.Id == id);
        if (stock == null)
        {
            stock = new Stock();
            stock.Cantidad = 0;
            stock.StockCritico = 0;
            stock.FechaModificacion = DateTime.MinValue;
        }
        return stock;
    }
    /// <summary>
    /// Searches stockConsultado rather than stockProductos, by the stock record's Id; the fallback
    /// is again a detached zeroed Stock.
    /// </summary>
    public Stock ObtenerStocksProductoPorId(int id)
    {
        Stock stock = stockConsultado.FirstOrDefault(s => s.Id == id);
        if (stock == null)
        {
            stock = new Stock();
            stock.Cantidad = 0;
            stock.StockCritico = 0;
            stock.FechaModificacion = DateTime.MinValue;
        }
        return stock;
    }
    /// <summary>
    /// Returns only the first stockConsultado record for the product;
    /// ObtenerCantidadTotalPorIdProducto sums across all of them.
    /// </summary>
    public Stock ObtenerStocksProductoPorIdDeProducto(int id)
    {
        Stock stock = stockConsultado.FirstOrDefault(s => s.IdProducto == id);
        if (stock == null)
        {
            stock = new Stock();
            stock.Cantidad = 0;
            stock.StockCritico = 0;
            stock.FechaModificacion = DateTime.MinValue;
        }
        return stock;
    }
    /// <summary>
    /// Adds up every stockConsultado record for the product, across branches and locations. Records
    /// with quantities 4 and 6 give 10, and no records gives 0.
    /// </summary>
    public int ObtenerCantidadTotalPorIdProducto(int id)
    {
        return stockConsultado.Where(s => s.IdProducto == id).Sum(s => s.Cantidad);
    }
    /// <summary>
    /// Narrows the search to one branch; a product with no record there yields a zeroed Stock
    /// rather than null.
    /// </summary>
    public Stock ObtenerStockSucursalPorIdDeProducto(int id, int idSucursal)
    {
        Stock stock = stockConsultado.FirstOrDefault(s => s.IdProducto == id && s.IdSucursal == idSucursal);
        if (stock == null)
        {
            stock = new Stock();
            stock.Cantidad = 0;
            stock.StockCritico = 0;
            stock.FechaModificacion = DateTime.MinValue;
        }
        return stock;
    }
    /// <summary>
    /// Keeps the order of productos, not of listaIds, and ignores ids that match no product.
    /// </summary>
    public List<Producto> ObtenerProductosPorIds(List<int> listaIds)
    {
        return productos.Where(p => listaIds.Contains(p.Id)).ToList();
    }
    /// <summary>
    /// Substring match in either case; products whose DescripcionProducto is null are skipped.
    /// </summary>
    public List<Producto> ObtenerProductosPorDescripcionFactura(string descripcion)
    {
        return productos
            .Where(p => p.DescripcionProducto != null && p.DescripcionProducto.Contains(
                descripcion, System.StringComparison.OrdinalIgnoreCase))// Ignora mayúsculas/minúsculas
            .ToList();
    }
    /// <summary>
    /// Either code is enough to match. An empty or null code is ignored rather than matching
    /// products with empty codes, so two empty codes return an empty list.
    /// </summary>
    public List<Producto> ObtenerProductosPorCodigo(string codigoInterno, string codigoReferencia)
    {
        return productos.Where(p =>
            (!string.IsNullOrEmpty(codigoInterno) && p.CodigoInterno == codigoInterno) ||
            (!string.IsNullOrEmpty(codigoReferencia) && p.CodigoReferencia == codigoReferencia)
        ).ToList();
    }
    /// <summary>
    /// Returns a fixed text instead of null when the id is unknown, so callers can display the
    /// result directly.
    /// </summary>
    public string GetNombreOrigenById(int id)
    {
        Origen origen = origenes.FirstOrDefault(o => o.Id == id);
        return origen == null ? "Origen no encontrado" : origen.Nombre;
    }
    /// <summary>
    /// Filters ubicaciones by branch id and returns a new list, so changes to the result do not
    /// alter ubicaciones.
    /// </summary>
    public List<UbicacionStock> ObtenerUbicacionesPorSucursal(int idSucursal)
    {
        return ubicaciones.Where(u => u.IdSucursal == idSucursal).ToList();
    }
    /// <summary>
    /// Shows the loading panel, registers ten tasks and starts the wait. Each AgregarTarea comes
    /// before its request, so a request that completes at once cannot push the counter below zero
    /// first.
    /// </summary>
    public void DatosDeArranque()
    {
        // Muestra la pantalla de carga mientras esperamos que todo esté listo
        CargaArranquePanel.SetActive(true);
        CargaText.Raise("Precargando datos...");

        // Reinicia el contador de tareas pendientes
        tareasPendientes = 0;

        // Sucursales
        AgregarTarea();
        ApiController.Instance.ListarSucursales();

        // Cargos
        AgregarTarea();
        ApiController.Instance.ListarCargos();

        // Categorías
        AgregarTarea();
        ApiController.Instance.ListarCategorias();

        // Tipos Servicio
        AgregarTarea();
        ApiController.Instance.ObtenerTiposServicio();

        // Marcas
        AgregarTarea();
        ApiController.Instance.ListarMarcas();

        // Orígenes
        AgregarTarea();
        ApiController.Instance.ListarOrigenes();

        // Colaboradores
        AgregarTarea();
        ApiController.Instance.ListarColaboradores();

        // Proveedores
        AgregarTarea();
        ApiController.Instance.ListarProveedores();

        // Plazas
        AgregarTarea();
        ApiController.Instance.ListarPlazas();

        // Ubicaciones
        AgregarTarea();
        ApiController.Instance.ListarUbicaciones();

        // Iniciar la espera de que todas las tareas se completen
        StartCoroutine(EsperarTareas());
    }

    void AgregarTarea()
    {
        tareasPendientes++;
    }
    /// <summary>
    /// EsperarTareas finishes only after one call here for each AgregarTarea, which means ten calls
    /// for a full DatosDeArranque run. Extra calls push the count below zero, and the wait then
    /// never sees exactly zero.
    /// </summary>
    public void CompletarTarea()
    {
        tareasPendientes--;
    }
    IEnumerator EsperarTareas()
    {
        // WaitUntil checks the condition once per frame and needs the count to equal zero exactly.
        yield return new WaitUntil(() => tareasPendientes == 0);
        // Re-applies the saved selections now that the requested lists, including sucursales, have
        // loaded.
        CargarSucursalYCajaSeleccionadas();
        CargaArranquePanel.SetActive(false);
        CargaText.Raise("");
    }
    /// <summary>
    /// The PlayerPrefs key is written only on a match, but sucursalActual is overwritten even when
    /// nothing matches.
    /// </summary>
    public void AsignarSucursal(int id)
    {
        sucursalActual = sucursales.FirstOrDefault(s => s.id == id);
        if (sucursalActual != null)
        {
            PlayerPrefs.SetInt("SucursalSeleccionada", id);
            PlayerPrefs.Save();
        }

    }
    /// <summary>
    /// DatosDeArranque requests no cash registers, so this finds a match only if cajasConsultadas
    /// already holds one; otherwise CajaActual becomes null.
    /// </summary>
    public void AsignarCaja(int id)
    {
        CajaActual = cajasConsultadas.FirstOrDefault(c => c.Id == id);
        if (CajaActual != null)
        {
            PlayerPrefs.SetInt("CajaSeleccionada", id);
            PlayerPrefs.Save();
        }
    }
    /// <summary>
    /// The Limpiar methods below empty their lists in place and keep the same List objects, while
    /// LimpiarItems swaps listaConsultada for a new empty ListaItem.
    /// </summary>
    public void LimpiarCargos()
    {
        Cargos.Clear();
    }
    public void LimpiarItems()
    {
        listaConsultada = new ListaItem();
    }
    public void LimpiarClientes()
    {
        clientes.Clear();
    }
    public void LimpiarSucursales()
    {
        sucursales.Clear();
    }
    public void LimpiarMarcas()
    {
        marcas.Clear();
    }
    public void LimpiarCategorias()
    {
        categorias.Clear();
    }
    public void LimpiarMedias()
    {
        medidas.Clear();
    }
    public void LimpiarPlazas()
    {
        Plazas.Clear();
    }
    public void LimpiarOrigenes()
    {
        origenes.Clear();
    }
    /// <summary>
    /// When clientes has entries, this returns the exact rut match or null. When clientes is empty,
    /// it returns clienteConsultado without comparing the rut.
    /// </summary>
    public Cliente ObtenerClientePorRut(string idRut)
    {
        if (clientes.Count > 0)
        {
            return clientes.FirstOrDefault(c => c.id_rut == idRut);
        }
        else
        {
            return clienteConsultado;
        }

    }
    /// <summary>
    /// Matches only the location, so with several products in one location it returns the first
    /// record listed; with no match, a detached zeroed Stock.
    /// </summary>
    public Stock ObtenerStockPorIdUbicacionStock(int idUbicacionStock)
    {
        Stock stock = stockConsultado.FirstOrDefault(s => s.IdUbicacionStock == idUbicacionStock);
        if (stock == null)
        {
            stock = new Stock();
            stock.Cantidad = 0;
            stock.StockCritico = 0;
            stock.FechaModificacion = DateTime.MinValue;
        }
        return stock;
    }
    public Sucursal ObtenerSucursalPorId(int _id)
    {
        return sucursales.FirstOrDefault(c => c.id == _id);
    }
    public Colaborador ObtenerColaboradorPorId(int _id)
    {
        return colaboradores.FirstOrDefault(c => c.id == _id);
    }
    public Producto ObtenerProductoPorId(int _id)
    {
        return productos.FirstOrDefault(p => p.Id == _id);
    }
    /// <summary>
    /// GetMedida, GetMarca and GetCategoria return "No ingresada" for an unknown id, so a missing
    /// reference shows as not entered.
    /// </summary>
    public string GetMedida(int id)
    {
        Medida medida = medidas.FirstOrDefault(m => m.Id == id);
        return medida == null ? "No ingresada" : medida.UnidadMedida;
    }
    public string GetMarca(int id)
    {
        Marca marca = marcas.FirstOrDefault(m => m.Id == id);
        return marca == null ? "No ingresada" : marca.Nombre;
    }
    public string GetCategoria(int id)
    {
        Categoria categoria = categorias.FirstOrDefault(c => c.Id == id);
        return categoria == null ? "No ingresada" : categoria.Nombre;
    }
    /// <summary>
    /// Two-level lookup: an unknown category or an unknown subcategory inside it both give "No
    /// ingresada"; the subcategory is searched only within the given category.
    /// </summary>
    public string GetSubcategoria(int idCat, int idSubcat)
    {
        Categoria categoria = categorias.FirstOrDefault(c => c.Id == idCat);
        if (categoria == null) return "No ingresada";
        Subcategoria subcategoria = categoria.Subcategorias.FirstOrDefault(sc => sc.Id == idSubcat);
        return subcategoria == null ? "No ingresada" : subcategoria.Nombre;
    }
    /// <summary>
    /// Keeps the order of the requested ids and skips ids with no match. Repeated ids are repeated
    /// in the output, so [3, 9, 3] with 9 unknown gives provider 3 twice.
    /// </summary>
    public List<Proveedor> ObtenerProveedoresPorIds(List<int> idsProveedores)
    {
        List<Proveedor> proveedoresEncontrados = new List<Proveedor>();

        foreach (int idProveedor in idsProveedores)
        {
            Proveedor proveedorEncontrado = proveedores.FirstOrDefault(p => p.Id == idProveedor);
            if (proveedorEncontrado != null)
            {
                proveedoresEncontrados.Add(proveedorEncontrado);
            }
        }

        return proveedoresEncontrados;
    }

    /// <summary>
    /// Returns null after logging a warning, so callers must check the result before using it.
    /// </summary>
    public Servicio ObtenerServicioPorId(int id)
    {
        // Busca el servicio cuyo Id coincida con el proporcionado
        Servicio servicioEncontrado = servicios.FirstOrDefault(servicio => servicio.Id == id);

        if (servicioEncontrado != null)
        {
            return servicioEncontrado;
        }
        else
        {
            // Opcional: manejar el caso en que no se encuentre el servicio
            Debug.LogWarning($"No se encontró ningún servicio con el ID: {id}");
            return null;
        }
    }
    /// <summary>
    /// Branches without a Plaza are excluded instead of causing an error.
    /// </summary>
    public List<Sucursal> ObtenerSucursalesPorPlaza(int id_plaza)
    {
        return sucursales.Where(s => s.Plaza != null && s.Plaza.Id == id_plaza).ToList();
    }
    public string ObtenerNombreSucursalPorId(int id)
    {
        Sucursal sucursal = sucursales.FirstOrDefault(s => s.id == id);
        return sucursal == null ? "Sucursal no encontrada" : sucursal.Nombre;
    }
    public string ObtenerNombreUbicacionPorId(int id)
    {
        UbicacionStock ubicacion = ubicaciones.FirstOrDefault(u => u.Id == id);
        return ubicacion == null ? "Ubicación no encontrada" : ubicacion.NombreUbicacion;
    }
    /// <summary>
    /// Unlike the nearby name lookups, this returns null rather than a text when the product is
    /// unknown.
    /// </summary>
    public string ObtenerCodigoInternoProductoPorId(int id)
    {
        Producto producto = productos.FirstOrDefault(p => p.Id == id);
        return producto?.CodigoInterno;
    }
    public string ObtenerDescripcionFacturaProductoPorId(int id)
    {
        Producto producto = productos.FirstOrDefault(p => p.Id == id);
        return producto == null ? "Descripción de factura no encontrada" : producto.DescripcionProducto;
    }
    /// <summary>
    /// A branch that exists but has no Plaza gives the same text as a missing branch.
    /// </summary>
    public string ObtenerNombrePlazaPorIdSucursal(int idSucursal)
    {
        Sucursal sucursal = sucursales.FirstOrDefault(s => s.id == idSucursal);
        return sucursal?.Plaza != null ? sucursal.Plaza.NombrePlaza : "Plaza no encontrada";
    }
    /// <summary>
    /// The fallback is a new UbicacionStock with only its name set, so callers can read
    /// NombreUbicacion without a null check.
    /// </summary>
    public UbicacionStock ObtenerUbicacionStockPorId(int idUbicacionStock)
    {
        UbicacionStock ubicacion = ubicaciones.FirstOrDefault(u => u.Id == idUbicacionStock);
        if (ubicacion == null)
        {
            ubicacion = new UbicacionStock();
            ubicacion.NombreUbicacion = "Ubicación no encontrada";
        }
        return ubicacion;
    }
    /// <summary>
    /// A found collaborator must have a non-null Persona; only a missing collaborator gets the
    /// fallback text.
    /// </summary>
    public string ObtenerNombreColaboradorPorId(int idColaborador)
    {
        Colaborador colaborador = ObtenerColaboradorPorId(idColaborador);
        return colaborador == null ? "Sin Operador Asignado!" : colaborador.Persona.nombre_completo;
    }
    /// <summary>
    /// Same pattern as ObtenerServicioPorId: a warning is logged and null is returned.
    /// </summary>
    public Plaza ObtenerPlazaPorId(int id)
    {
        Plaza plazaEncontrada = Plazas.FirstOrDefault(plaza => plaza.Id == id);

        if (plazaEncontrada != null)
        {
            return plazaEncontrada;
        }
        else
        {
            Debug.LogWarning($"No se encontró ninguna plaza con el ID: {id}");
            return null;
        }
    }
    /// <summary>
    /// Scans categories in order and returns the IdCategoria stored on the first matching
    /// subcategory, not the Id of the category being scanned.
    /// </summary>
    public int? ObtenerIdCategoriaPorIdSubcategoria(int idSubcategoria)
    {
        foreach (var categoria in categorias)
        {
            var subcategoria = categoria.Subcategorias.FirstOrDefault(s => s.Id == idSubcategoria);
            if (subcategoria != null)
            {
                return subcategoria.IdCategoria;
            }
        }
        return null;
    }
    /// <summary>
    /// Scans every category's subcategories and returns the first name found, or a fixed text when
    /// the id appears in none of them.
    /// </summary>
    public string GetNombreSubcategoriaById(int idSubcategoria)
    {
        foreach (var categoria in categorias)
        {
            var subcategoria = categoria.Subcategorias.FirstOrDefault(scat => scat.Id == idSubcategoria)
            ;
            if (subcategoria != null)
            {
                return subcategoria.Nombre;
            }
        }
        return "Subcategoría no encontrada";
    }
    /// <summary>
    /// Returns the name of the category whose Subcategorias list contains the id; if the id appears
    /// under several categories, the first in list order wins.
    /// </summary>
    public string GetNombreCategoriaBySubcategoriaId(int idSubcategoria)
    {
        foreach (var categoria in categorias)
        {
            var subcategoria = categoria.Subcategorias.FirstOrDefault(s => s.Id == idSubcategoria);
            if (subcategoria != null)
            {
                return categoria.Nombre;
            }
        }
        return "Categoría no encontrada";
    }
    /// <summary>
    /// Without a location, this returns the first productosVenta entry for the product; the
    /// overload below also requires the location to match.
    /// </summary>
    public ProductoResultado ObtenerProductoResultadoPorId(int id)
    {
        return productosVenta.FirstOrDefault(p => p.Id == id);
    }
    public ProductoResultado ObtenerProductoResultadoPorId(int id, int idUbicacionStock)
    {
        return productosVenta.FirstOrDefault(p => p.Id == id && p.IdUbicacionStock == idUbicacionStock);
    }
    public ListaItem ObtenerListaItemPorId(int idListaItem)
    {
        return listas.FirstOrDefault(lista => lista.IdListaItem == idListaItem);

    }
    public DescuentoActivoProductoViewModel ObtenerDescuentoProductoParticularPorId(int idDescuento)
    {
        return descuentosProductosParticular.FirstOrDefault(d => d.IdDescuento == idDescuento);
    }
    public DescuentoActivoServicioViewModel ObtenerDescuentoServicioParticularPorId(int idDescuento)
    {
        return descuentosServiciosParticular.FirstOrDefault(d => d.IdDescuento == idDescuento);
    }
    public Descuento ObtenerDescuentoSucursalPorId(int idDescuento)
    {
        return descuentosSucursal.FirstOrDefault(d => d.Id == idDescuento);
    }
    public string ObtenerNombreServicioPorId(int idServicio)
    {
        Servicio servicio = servicios.FirstOrDefault(s => s.Id == idServicio);
        return servicio == null ? "Servicio no encontrado" : servicio.Nombre;
    }
    public string ObtenerNombreCategoriaPorId(int idCategoria)
    {
        Categoria categoria = categorias.FirstOrDefault(c => c.Id == idCategoria);
        return categoria == null ? "Categoria no encontrado" : categoria.Nombre;
    }
    public string ObtenerDescripcionServicioPorId(int idServicio)
    {
        Servicio servicio = servicios.FirstOrDefault(s => s.Id == idServicio);
        return servicio == null ? "Descripción no encontrada" : servicio.Descripcion;
    }
    /// <summary>
    /// Searches only documentos; factrurasIngresadas is searched separately by
    /// ObtenerFacturaIngresadaPorId with the same warning-and-null pattern.
    /// </summary>
    public Documento ObtenerDocumentoPorId(int id)
    {
        Documento documentoEncontrado = documentos.FirstOrDefault(doc => doc.Id == id);

        if (documentoEncontrado != null)
        {
            return documentoEncontrado;
        }
        else
        {
            Debug.LogWarning($"No se encontró ningún documento con el ID: {id}");
            return null;
        }
    }
    public Documento ObtenerFacturaIngresadaPorId(int id)
    {
        Documento documentoEncontrado = factrurasIngresadas.FirstOrDefault(doc => doc.Id == id);

        if (documentoEncontrado != null)
        {
            return documentoEncontrado;
        }
        else
        {
            Debug.LogWarning($"No se encontró ningún documento con el ID: {id}");
            return null;
        }
    }
    public string ObtenerNombreTipoServicioPorId(int id)
    {
        TipoServicio tipoServicio = tiposServicios.FirstOrDefault(ts => ts.Id == id);
        return tipoServicio == null ? "Tipo de Servicio no encontrado" : tipoServicio.TipoServicioNombre;
    }
    /// <summary>
    /// Never returns null, so callers can read NombreCaja directly but must treat Id 0 as no match.
    /// </summary>
    public Caja ObtenerCajaPorId(int id)
    {
        Caja cajaEncontrada = cajasConsultadas.FirstOrDefault(c => c.Id == id);

        if (cajaEncontrada != null)
        {
            return cajaEncontrada;
        }
        else
        {
            Debug.LogWarning($"No se encontró ninguna caja con el ID: {id}");
            return new Caja { Id = 0, NombreCaja = "Caja no encontrada", IdSucursal = 0 }; // Devuelve un objeto Caja con un ID por defecto
        }
    }
    /// <summary>
    /// The name lookups below return null for null, empty or whitespace-only input and compare
    /// without regard to case. They return the Id of the first match, so duplicate names resolve to
    /// the earliest entry.
    /// </summary>
    public int? GetIdMarcaByName(string nombre)
    {
        if (string.IsNullOrWhiteSpace(nombre))
            return null;

        return marcas
            .FirstOrDefault(m => m.Nombre.Equals(nombre, System.StringComparison.OrdinalIgnoreCase))
            ?.Id;
    }
    public int? GetIdOrigenByName(string nombre)
    {
        if (string.IsNullOrWhiteSpace(nombre))
            return null;

        return origenes
            .FirstOrDefault(o => o.Nombre.Equals(nombre, System.StringComparison.OrdinalIgnoreCase))
            ?.Id;
    }
    /// <summary>
    /// Flattens all categories before matching, so a name used in two categories returns the
    /// subcategory from the first category in the list.
    /// </summary>
    public int? GetIdSubcategoriaByName(string nombre)
    {
        if (string.IsNullOrWhiteSpace(nombre))
            return null;

        // Buscamos la subcategoría en todas las categorías
        return categorias
            .SelectMany(c => c.Subcategorias)
            .FirstOrDefault(s => s.Nombre.Equals(nombre, System.StringComparison.OrdinalIgnoreCase))
            ?.Id;
    }
    public int? GetIdCategoriaByName(string nombreCategoria)
    {
        // This is the only name lookup that trims its input, so " Frenos " matches "Frenos" here
        // but would not in the other name lookups.
        if (string.IsNullOrWhiteSpace(nombreCategoria))
            return null;

        // Buscamos la categoría directamente por nombre
        return categorias
            .FirstOrDefault(c => c.Nombre.Equals(nombreCategoria.Trim(), System.StringComparison.OrdinalIgnoreCase))
            ?.Id;
    }
    public int? GetIdTipoServicioByName(string nombre)
    {
        if (string.IsNullOrWhiteSpace(nombre))
            return null;

        return tiposServicios
            .FirstOrDefault(ts => ts.TipoServicioNombre.Equals(nombre, System.StringComparison.OrdinalIgnoreCase))
            ?.Id;
    }
    /// <summary>
    /// The match also needs the location to belong to the given branch, so the same location name
    /// in two branches resolves per branch.
    /// </summary>
    public int? GetIdUbicacionStockByName(string nombre, int idSucursal)
    {
        if (string.IsNullOrWhiteSpace(nombre))
            return null;

        return ubicaciones
            .FirstOrDefault(u => u.NombreUbicacion.Equals(nombre, System.StringComparison.OrdinalIgnoreCase) && u.IdSucursal == idSucursal)
            ?.Id;
    }
    public string ObtenerCodigoProveedorPorCodigoInterno(string codigoInterno)
    {
        if (string.IsNullOrEmpty(codigoInterno))
        {
            return null; // Si el código interno es nulo o vacío, devuelve null.
        }

        // Busca un producto en la lista de productos global por su código interno.
        Producto productoEncontrado = productos.FirstOrDefault(p =>
            p.CodigoInterno != null && p.CodigoInterno.Equals(codigoInterno));

        if (productoEncontrado == null)
        {
            // Si no se encuentra el producto, se registra una advertencia.
            Debug.LogWarning($"No se encontró ningún producto con el código interno: {codigoInterno}");
            return null;
        }

        // Si se encuentra el producto, devuelve su código de proveedor.
        return productoEncontrado.CodigoProveedor;
    }
    /// <summary>
    /// Uses the first Negocio in negociosConsultados for the product and returns null when there is
    /// none; ObtenerPrecioFinal reads the same record.
    /// </summary>
    public decimal? ObtenerCostoFacturaNeto(int idProducto)
    {
        var negocio = negociosConsultados.FirstOrDefault(n => n.IdProducto == idProducto); ;
        return negocio?.CostoFacturaNeto;
    }
    public decimal? ObtenerPrecioFinal(int idProducto)
    {
        var negocio = negociosConsultados.FirstOrDefault(n => n.IdProducto == idProducto);
        return negocio?.PrecioFinal;
    }
}
