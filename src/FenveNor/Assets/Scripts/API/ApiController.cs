/*
 * Sends REST requests for payments, daily and monthly collection totals, and work orders, then
 * turns each JSON reply into model objects. A public method starts a coroutine, which builds a
 * POST with CreateRequestData, waits for the reply and reads a success/error/objetoGenerico
 * envelope. On success it stores the converted data in DataManager.Instance and raises the
 * matching GameEventSO. Any failure is reported through the Modal string event. DEFAULT_API is set
 * once in Awake and prefixes every URL, so Awake must run before any request starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using Newtonsoft.Json;
using SimpleJSON;

public partial class ApiController : MonoBehaviour
{
    #region variables

    // instancia
    public static ApiController Instance;

    #region API URIs

    /// <summary>
    /// Read only in Awake, which picks LOCAL_API or CLOUD_API as the base, so changing it at
    /// runtime does not affect requests.
    /// </summary>
    [Header("API URI's")]
    [Space]
    [SerializeField] private bool useLocalAPI;

    /// <summary>
    /// Base prefix joined to every endpoint path. It is null until Awake runs, and joining a string
    /// to null gives just the relative path.
    /// </summary>
    private string DEFAULT_API;

    #endregion

    #region EndPoints

    #region Stock

    /// <summary>
    /// Each path is appended to DEFAULT_API unchanged and already starts with a slash, so a base B
    /// gives B/api/Stock/ModificarStock and the base must not end in a slash.
    /// </summary>
    private const string MODIFICAR_STOCK = "/api/Stock/ModificarStock";

    #endregion

    #region Ubicacion Stock

    private const string TRAER_UBICACIONES = "/api/Stock/TraerTodasLasUbicacionesStock";

    #endregion

    #region

    /// <summary>
    /// These five are public, unlike the private paths around them, so other classes can read them
    /// and build their own requests with them.
    /// </summary>
    public const string TRAER_TODOS_LOS_ULTIMOS_STOCK = "/api/Stock/TraerTodosLosUltimosStock";
    public const string MOVER_STOCK = "/api/Stock/MoverStock";
    public const string ACTUALIZAR_STOCK_MULTIPLE = "/api/Stock/ActualizarStockMultiple";
    public const string OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL = "/api/Stock/ObtenerHistorialStockPorProductoYSucursal";
    public const string OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL_Y_UBICACION = "/api/Stock/ObtenerHistorialStockPorProductoYSucursalYUbicacion";

    #endregion

    #region Productos

    private const string LISTAR_TODOS_LOS_PRODUCTOS = "/api/Producto/ListarTodosLosProductos";

    #endregion

    #region Documento

    private const string OBTENER_DOCUMENTO = "/api/Documento/ObtenerDocumentoConListaItems";
    private const string UPDATE_STOCK = "/api/Documento/ActualizarStockPorDocumento";
    private const string ASIGNAR_DOCUMENTO_A_ORDEN = "/api/Documento/AsignarDocumentoAOrden";

    /// <summary>
    /// This is a path constant like the others: the HTTP verb comes from the RequestType passed to
    /// CreateRequestData, not from the GET_ prefix.
    /// </summary>
    private const string GET_ITEMS_VENDIDOS = "/api/Documento/ObtenerItemsVendidos";

    #endregion

    #region Pagos
    /// <summary>
    /// ObtenerPagoPorIdDocumentoAPI sends this path as a POST with an IdDocumentoViewModel body.
    /// </summary>
    private const string GET_PAGO = "/api/Documento/ObtenerPagoPorIdDocumento";

    #endregion

    #region Proveedor

    private const string POST_AGREGAR_O_MODIFICAR_PROVEEDOR = "/api/Proveedor/AgregarOModificarProveedor";
    private const string GET_PROVEEDORES = "/api/Proveedor/TraerProveedores";

    #endregion
    #region Servicio

    private const string GET_PLANILLA_SERVICIOS = "/api/Servicio/GenerarPlantillaCargaMasivaServicios";
    private const string POST_CARGA_MASIVA_SERVICIOS = "/api/Servicio/CargaMasivaServicios";

    #endregion

    #region Lista

    private const string LISTA_ITEMS = "/api/Lista/ObtenerListaItemPorId";
    private const string LISTA_ITEMS_POR_SUCURSAL = "/api/Lista/TraerListaItemsConItemsPorSucursal";
    private const string CREAR_MODIFICAR_LISTA_ITEM = "/api/Lista/CrearOModificarListaItem";


    #endregion

    #region Descuentos

    /// <summary>
    /// This path is the same string as LISTA_DESCUENTOS_SUCURSAL, so both names reach the same
    /// server route.
    /// </summary>
    private const string LISTA_DESCUENTOS_ACTIVOS = "/api/Descuento/ObtenerDescuentosActivosPorSucursal";
    private const string LISTA_DESCUENTOS_SERVICIOS_ACTIVOS = "/api/Descuento/ObtenerDescuentosServiciosPorSucursal";
    private const string LISTA_DESCUENTOS_SUCURSAL = "/api/Descuento/ObtenerDescuentosActivosPorSucursal";
    private const string LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS = "/api/Descuento/ObtenerDescuentosProductosPorSucursal";
    private const string LISTA_DESCUENTOS_SERVICIOS_ACTIVOS_PARTICULAR = "/api/Descuento/ObtenerDescuentosActivosPorServicioYSucursal";
    private const string LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS_PARTICULAR = "/api/Descuento/ObtenerDescuentosActivosPorProductoYSucursal";

    private const string BAJA_DESCUENTO = "/api/Descuento/DarBajaDescuento";
    private const string ALTA_DESCUENTO = "/api/Descuento/CrearOModificarDescuento";
    private const string ALTA_DESCUENTO_SUCURSAL = "/api/Descuento/CrearDescuentoSucursal";
    private const string RELACION_PRODUCTO_DESCUENTO = "/api/Descuento/EstablecerRelacionDescuentoProducto";
    private const string RELACION_SERVICIO_DESCUENTO = "/api/Descuento/EstablecerRelacionDescuentoServicio";
    private const string ALTA_DESCUENTO_PRODUCTO = "/api/Descuento/CrearDescuentoYRelacionarProducto";
    private const string ALTA_DESCUENTO_SERVICIO = "/api/Descuento/CrearDescuentoYRelacionarServicio";

    #endregion

    #region Vehiculo
    private const string ALTA_VEHICULO = "/api/Vehiculo/AltaOModificarVehiculo";
    private const string TRAER_VEHICULO_PATENTE = "/api/Vehiculo/TraerVehiculoPorPatente";
    private const string TRAER_VEHICULO_ID = "/api/Vehiculo/TraerVehiculoPorId";

    #endregion

    #region Orden de trabajo
    /// <summary>
    /// CrearOModificarOrdenDeTrabajoAPI posts here. The reply carries the saved order, which goes
    /// through ConvertirJSONAOrden.
    /// </summary>
    private const string ALTA_OT = "/api/OrdenDeTrabajo/CrearOModificarOrdenDeTrabajo";
    /// <summary>
    /// TRAER_OTS_DIA, TRAER_OTS_SEMANA and TRAER_OTS feed the three list coroutines. All three fill
    /// the same DataManager list.
    /// </summary>
    private const string TRAER_OTS_DIA = "/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoDiaActual";
    private const string TRAER_OTS_SEMANA = "/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoSemanaActual";
    private const string TRAER_OTS = "/api/OrdenDeTrabajo/ObtenerOTsPorSucursal";
    private const string TRAER_OPERADORES = "/api/OrdenDeTrabajo/ObtenerOperadoresPorOrdenDeTrabajo";
    private const string TRAER_SERVICIOS_OPERADOR = "/api/OrdenDeTrabajo/ObtenerServiciosPorOperador";
    /// <summary>
    /// ObtenerOTPorIdAPI posts an IdOrdenTrabajoViewModel here and expects a single order object in
    /// objetoGenerico.
    /// </summary>
    private const string TRAER_OT_ID = "/api/OrdenDeTrabajo/ObtenerOTPorId";

    #endregion

    #region Pagos

    /// <summary>
    /// ObtenerPagosPorCajaYDiaAPI posts here. The reply is an array with one row per payment.
    /// </summary>
    private const string TRAER_IMPORTESDIA = "/api/Documento/ObtenerPagosPorCajaYDia";

    /// <summary>
    /// ObtenerTotalesRecaudadosPorDiaAPI posts here. The reply is an array with one total row per
    /// day.
    /// </summary>
    private const string TRAER_IMPORTESDELMES = "/api/Documento/ObtenerTotalesRecaudadosPorDia";

    #endregion

    #region Documento de Compra (Factura)
    private const string TRAER_FACTURAS7 = "/api/Documento/TraerDocumentosConListaItemsTipo7";
    private const string TRAER_FACTURAS8 = "/api/Documento/TraerDocumentosConListaItemsTipo8";

    private const string TRAER_FACTURAS_NEGOCIO = "/api/Documento/ObtenerFacturasPorProductoYSucursal";
    private const string CARGARFACTURACOMPRA = "/api/Documento/CrearOModificarFacturaCompra";

    private const string CARGARSTOCKFACTURASCOMPRA = "/api/Documento/AumentarStockPorDocumento";


    #endregion
    #endregion

    #region Eventos Clientes

    /// <summary>
    /// These event assets are assigned in the Inspector. A coroutine raises its event only after it
    /// has written the data to DataManager, so listeners can read that data straight away.
    /// </summary>
    [Header("Eventos Clientes")]
    [Space]
    public GameEventSO ListaClientesRecibida;
    /// <summary>
    /// The GameEventStringSO fields carry a string payload, as Modal does with error and success
    /// text, while GameEventSO fields carry none.
    /// </summary>
    public GameEventStringSO RespuestaConsultaCliente;
    public GameEventStringSO RespuestaConsultaClientes;

    public GameEventSO RespuestaDatosPersona;

    public GameEventSO RespuestaDatosEmpresa;


    public GameEventSO AltaClientesExitosa;

    #endregion

    #region Eventos Sucursales

    [Header("Eventos Sucursales")]
    [Space]
    public GameEventSO ListaSucursalesRecibida;
    public GameEventSO SucursalModificacionOAltaExitoso;

    public GameEventSO ListaCajasRecibida;

    public GameEventSO CajaModificacionOAltaExitoso;

    public GameEventStringSO RespuestaConsultaSucursales;


    #endregion

    #region Eventos Cargos

    [Header("Eventos Cargos")]
    [Space]
    public GameEventSO ListaCargosRecibida;
    public GameEventStringSO RespuestaConsultaCargos;

    #endregion

    #region Eventos Persona

    [Header("Eventos Persona")]
    [Space]
    public GameEventSO PersonaConsultadaRecibida;
    public GameEventStringSO RespuestaConsultaPersona;

    #endregion

    #region Eventos Colaboradores

    [Header("Eventos Colaboradores")]
    [Space]
    public GameEventSO ListaColaboradoresRecibida;
    public GameEventSO ColaboradorModificacionOAltaExitoso;

    public GameEventSO AdministradorAutorizado;
    public GameEventSO AdministradorAutorizaRetiro;

    public GameEventSO ServiciosOperadorRecibidos;
    #endregion

    #region Eventos Categorías

    [Header("Eventos Categorías")]
    [Space]
    public GameEventSO ListaCategoriasRecibida;
    public GameEventSO CategoriaModificacionOAltaExitoso;
    public GameEventSO SubcategoriaModificacionOAltaExitoso;

    #endregion

    #region Eventos Clasificacion de Productos

    [Header("Eventos Clasificacion de Productos")]
    [Space]
    public GameEventSO ListaMedidasRecibida;
    public GameEventSO MedidaModificacionOAltaExitoso;

    public GameEventSO ListaOrigenesRecibida;
    public GameEventSO OrigenModificacionOAltaExitoso;

    public GameEventSO ListaMarcasRecibida;
    public GameEventSO MarcaModificacionOAltaExitoso;

    #endregion

    #region Eventos Descuentos

    [Header("Eventos Descuentos")]
    [Space]
    public GameEventSO DescuentoCreacionOModificacionExitoso;
    public GameEventSO DescuentoBajaExitosa;
    public GameEventSO DescuentoServicioCreacionOModificacionExitoso;
    public GameEventSO DescuentoProductoCreacionOModificacionExitoso;
    public GameEventSO DescuentosServiciosRecibidos;
    public GameEventSO DescuentosProductosRecibidos;

    public GameEventSO DescuentosServiciosParticularRecibidos;
    public GameEventSO DescuentosProductosParticularRecibidos;

    public GameEventSO StockDocumentoActualizadoConExito;

    public GameEventSO DescuentoSucursalCreacionExitosa;
    public GameEventSO DescuentosSucursalRecibidos;

    #endregion

    #region Eventos Negocio

    [Header("Eventos Negocio")]
    [Space]
    public GameEventSO NegocioModificacionOAltaExitoso;
    public GameEventSO UltimoNegocioRecibido;
    public GameEventSO HistorialNegocioRecibido;
    public GameEventSO NegociosConsultadosRecibido;
    public GameEventStringSO RespuestaConsultaNegocio;

    #endregion

    #region Eventos Stock

    [Header("Eventos Stock")]
    [Space]
    public GameEventSO StockModificacionOAltaExitoso;
    public GameEventSO StockPorProductoRecibido;
    public GameEventSO ListaStockGlobalRecibida;
    public GameEventSO StockRotacionRecibido;
    #endregion

    #region Eventos UbicacionStock

    [Header("Eventos UbicacionStock")]
    [Space]
    public GameEventSO UbicacionStockModificacionOAltaExitoso;
    public GameEventSO ListaUbicacionesRecibida;

    #endregion

    #region Eventos Productos

    [Header("Eventos Productos")]
    [Space]
    public GameEventSO ListaProductosRecibida;
    public GameEventSO ProductoModificacionOAltaExitoso;
    #endregion

    #region Eventos Productos Venta

    [Header("Eventos Productos Venta")]
    [Space]
    public GameEventSO ListaProductosVentaRecibida;
    #endregion

    #region Eventos Plazas

    [Header("Eventos Plazas")]
    [Space]
    [SerializeField] private GameEventSO ListaPlazasRecibida;
    [SerializeField] private GameEventSO PlazaModificacionOAltaExitoso;


    #endregion

    #region Evento Listas

    [Header("Eventos Lista")]
    [Space]
    [SerializeField] private GameEventSO ListaRecibida;

    [SerializeField] private GameEventSO ListasRecibidas;
    [SerializeField] private GameEventSO ListaItemModificacionOAltaExitoso;

    #endregion

    #region Evento Proveedor

    [Header("Eventos Proveedor")]
    [Space]
    public GameEventSO ListaProveedoresProductoRecibida;
    public GameEventSO ProveedorModificacionOAltaExitoso;
    public GameEventSO ListaProveedoresRecibida;


    #endregion

    #region Evento Servicio

    [Header("Eventos Servicios")]
    [Space]
    public GameEventSO ServicioModificacionOAltaExitoso;
    public GameEventSO ServiciosRecibidos;
    public GameEventSO TipoServicioModificacionOAltaExitoso;
    public GameEventSO TiposServiciosRecibidos;

    #endregion

    #region Evento Vehiculo

    [Header("Eventos Vehiculo")]
    [Space]
    public GameEventSO VehiculoModificacionOAltaExitoso;
    public GameEventSO VehiculoRecibido;
    public GameEventStringSO RespuestaConsultaPatente;

    #endregion

    #region Documentos

    [Header("Documentos")]
    [Space]
    public GameEventSO DocumentoModificacionOAltaExitoso;
    public GameEventSO CotizacionRecibida;
    public GameEventSO ReservaDeStockRecibida;

    public GameEventSO FacturaCompraAltaExitosa;
    public GameEventSO DocumentosRecibidos;
    public GameEventSO DocumentosFactura7Recibidos;
    public GameEventSO DocumentosFactura8Recibidos;
    public GameEventSO FacturasPorProductoYSucursalRecibidas;
    public GameEventSO DocumentoRecibido;
    public GameEventSO ItemsVendidosRecibidos;

    #endregion

    #region Evento Ordenes
    [Header("Ordenes")]
    [Space]

    public GameEventSO OrdenModificacionOAltaExitoso;
    public GameEventSO OrdenesRecibidas;
    public GameEventSO OperadoresRecibidos;
    public GameEventSO OrdenRecibida;

    #endregion

    #region Eventos Cargas Masivas
    [Header("Cargas Masivas")]
    [Space]

    public GameEventStringSO CargaMasivaExitosa;

    #endregion

    #region Eventos Pagos

    [Header("Pagos")]
    [Space]
    public GameEventSO PagoExitoso;
    /// <summary>
    /// Raised after importesDelMesPorDia is replaced with the new per-day totals.
    /// </summary>
    public GameEventSO listaRecaudacionesDelMesRecibida;
    /// <summary>
    /// Raised after importesDelDia is replaced with the new per-payment rows.
    /// </summary>
    public GameEventSO ListaRecaudacionDiariaRecibida;

    public GameEventSO RetirosDiariosRecibidos;
    public GameEventSO RetirosMensualesRecibidos;
    public GameEventSO RetiroExitoso;

    #endregion

    #region Eventos Login

    [Header("Eventos Login")]
    [Space]

    public GameEventSO LoginSuccessful;

    #endregion

    #region Eventos de sistema

    /// <summary>
    /// Shows every message from these coroutines: the server's error field, a fixed success text,
    /// or the method name plus an exception message.
    /// </summary>
    public GameEventStringSO Modal;
    /// <summary>
    /// Raised once at the end of each coroutine, on success, on an error envelope and after an
    /// exception, so a loading state shown when the call began is cleared in every case.
    /// </summary>
    public GameEventSO OffCargaScreen;

    #endregion

    #endregion

    public DataManager DataManager;

    /// <summary>
    /// Registers the singleton, then picks the base URL. Both steps happen before any Start, so
    /// other objects can call Instance from Start onward.
    /// </summary>
    private void Awake()
    {
        // Mantener una única instancia
        if (Instance != null && Instance != this)
        {
            // Destroy(this) removes only this component, not its GameObject, and Instance keeps
            // pointing at the first copy.
            Destroy(this);
        }
        else
        {
            Instance = this;
        }

        // Elegir la API a utilizar
        if (useLocalAPI)
        {
            // The return stops the CLOUD_API assignment below from overwriting the local choice.
            DEFAULT_API = LOCAL_API;
            return;
        }

        DEFAULT_API = CLOUD_API;
    }

    #region Eventos Processed
    #region Clientes etc

    /// <summary>
    /// Returns at once. The payment arrives later in DataManager.Instance.pagoConsultado, and the
    /// coroutine runs on this component, so it stops if the component or its GameObject is disabled
    /// or destroyed.
    /// </summary>
    public void ObtenerPagoPorIdDocumento(int idDocumento)
    {
        StartCoroutine(ObtenerPagoPorIdDocumentoAPI(idDocumento));
    }

    /// <summary>
    /// This is the shape every coroutine here follows: build the body, send it, parse the envelope,
    /// branch on success, store the result, notify listeners, clear the loading screen.
    /// </summary>
    private IEnumerator ObtenerPagoPorIdDocumentoAPI(int idDocumento)
    {
        string url = DEFAULT_API + GET_PAGO;

        // Crear un objeto parametro para enviar en el cuerpo de la solicitud
        IdDocumentoViewModel parametro = new IdDocumentoViewModel
        {
            IdDocumento = idDocumento // Asignar el ID recibido
        };

        // The using block owns the request, so it is disposed when the coroutine leaves the block,
        // including after an exception.
        using (UnityWebRequest pagoRequest = CreateRequestData(url, RequestType.POST, parametro))
        {
            // The yield pauses the coroutine until the request finishes. The transport result is
            // not checked, so whatever text came back, even empty text, goes straight to the
            // parser.
            yield return pagoRequest.SendWebRequest();

            string jsonResult = pagoRequest.downloadHandler.text;

            try
            {
                // The explicit cast throws InvalidCastException if the reply's top level is not a
                // JSON object, for example an array. That exception goes to the catch below.
                JSONObject result = (JSONObject)JSON.Parse(jsonResult);

                // Only a reply whose success field reads true reaches the else branch. Any other
                // value shows the server's error text.
                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    JSONNode pagoData = result["objetoGenerico"];
                    // The conversion can throw on a bad date. Nothing has been stored at that
                    // point, so pagoConsultado keeps its previous value.
                    Pago pago = ConvertirJSONAPago(pagoData);

                    // Success is signalled only through Modal here. Listeners must read
                    // pagoConsultado themselves.
                    DataManager.Instance.pagoConsultado = pago;

                    Modal.Raise("Pago obtenido con éxito.");
                }
            }
            catch (Exception e)
            {
                Modal.Raise("Error en ObtenerPagoPorIdDocumentoAPI: " + e.Message);
            }
            finally
            {
                // The loading screen is hidden in finally, so it closes even when parsing or
                // conversion throws.
                OffCargaScreen.Raise();
                pagoRequest.Dispose();
            }
        }
    }


    /// <summary>
    /// Maps the server's snake_case payment keys to a Pago. The keys must match exactly, mixed
    /// casing included, as in id_ListaItem and total_Pagado. A missing numeric key reads as 0, but
    /// a missing or malformed fecha_modificacion makes DateTime.Parse throw, which sends the caller
    /// to its catch.
    /// </summary>
    private Pago ConvertirJSONAPago(JSONNode data)
    {
        // Usar directamente DateTime.Parse sobre el campo de fecha
        return new Pago
        {
            Id = data["id"].AsInt,
            IdDocumento = data["id_documento"].AsInt,
            IdColaborador = data["id_colaborador"].AsInt,
            IdSucursal = data["id_sucursal"].AsInt,
            IdCaja = data["id_caja"].AsInt,
            IdListaItem = data["id_ListaItem"].AsInt,
            IdEstadoPago = data["id_estado_pago"].AsInt,
            FechaModificacion = DateTime.Parse(data["fecha_modificacion"]), // Convertir directamente a DateTime
            TotalPagado = data["total_Pagado"].AsDecimal
        };
    }

    // Método para llamar a la API para registrar un pago y actualizar el documento
    public void RegistrarPagoYActualizarDocumento(PagoViewModel pagoViewModel)
    {
        // The reply holds the updated Documento, not the payment, so the result lands in
        // documentoConsultado rather than pagoConsultado.
        StartCoroutine(RegistrarPagoYActualizarDocumentoAPI(pagoViewModel));
    }

    private IEnumerator RegistrarPagoYActualizarDocumentoAPI(PagoViewModel pagoViewModel)
    {
        // ALTA_PAGO is the endpoint path this coroutine posts the PagoViewModel to.
        string url = DEFAULT_API + ALTA_PAGO;

        using (UnityWebRequest pagoRequest = CreateRequestData(url, RequestType.POST, pagoViewModel))
        {
            yield return pagoRequest.SendWebRequest();

            string jsonResult = pagoRequest.downloadHandler.text;

            try
            {
                JSONObject result = (JSONObject)JSON.Parse(jsonResult);

                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    JSONNode documentoData = result["objetoGenerico"];
                    // If ConvertirJSONADocumento throws, neither the stored document nor
                    // PagoExitoso changes.
                    Documento documento = ConvertirJSONADocumento(documentoData);

                    DataManager.Instance.documentoConsultado = documento;

                    Modal.Raise("Pago registrado y documento actualizado con éxito.");
                    // Raised after the Modal success text and after documentoConsultado is set, so
                    // listeners see the updated document.
                    PagoExitoso.Raise();

                    
                }
            }
            catch (Exception e)
            {
                Modal.Raise("Error en RegistrarPagoYActualizarDocumentoAPI: " + e.Message);
            }
            finally
            {
                OffCargaScreen.Raise();
                pagoRequest.Dispose();
            }
        }
    }

    /// <summary>
    /// Month and year are passed through as given, with no range check, so the server decides what
    /// an out-of-range month means.
    /// </summary>
    public void ObtenerTotalesRecaudadosPorDia(int idSucursal, int mes, int anio)
    {
        StartCoroutine(ObtenerTotalesRecaudadosPorDiaAPI(idSucursal, mes, anio));
    }

    private IEnumerator ObtenerTotalesRecaudadosPorDiaAPI(int idSucursal, int mes, int anio)
    {
        // The month and year go as separate integers in the body, for example sucursal 3, mes 5
        // and the chosen year, rather than as a date.
        TotalesRecaudadosPorMesRequest pagoRequest = new TotalesRecaudadosPorMesRequest
        {
            IdSucursal = idSucursal,
            Mes = mes,
            Anio = anio
        };


        string url = DEFAULT_API + TRAER_IMPORTESDELMES;

        using (UnityWebRequest totalesRequest = CreateRequestData(url, RequestType.POST, pagoRequest))
        {
            yield return totalesRequest.SendWebRequest();

            string jsonResult = totalesRequest.downloadHandler.text;

            try
            {
                // Unlike the payment coroutines, this one hides the loading screen inside both try
                // and catch instead of in finally.
                JSONObject result = (JSONObject)JSON.Parse(jsonResult);

                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    JSONNode totalesData = result["objetoGenerico"];

                    // Conversión de los datos JSONNode a TotalesRecaudadosPorDiaViewModel
                    List<TotalesRecaudadosPorDiaViewModel> totalesPorDia = ConvertirJSONATotalesPorDia(totalesData);

                    // The whole list is replaced at once, so listeners never see a half-built
                    // list. If conversion throws, the previous list stays.
                    DataManager.Instance.importesDelMesPorDia = totalesPorDia;

                    listaRecaudacionesDelMesRecibida.Raise();

                }
                // This line runs both after an error envelope and after success, after the event
                // has already been raised.
                OffCargaScreen.Raise();
            }
            catch (Exception e)
            {
                Modal.Raise("Error en ObtenerTotalesRecaudadosPorDiaAPI: " + e.Message);
                OffCargaScreen.Raise();
            }
            finally
            {
                totalesRequest.Dispose();
            }
        }
    }

    /// <summary>
    /// fecha goes into the request body as a DateTime. How it is written out depends on
    /// CreateRequestData's serializer.
    /// </summary>
    public void ObtenerPagosPorCajaYDia(int idCaja, DateTime fecha)
    {
        StartCoroutine(ObtenerPagosPorCajaYDiaAPI(idCaja, fecha));
    }

    private IEnumerator ObtenerPagosPorCajaYDiaAPI(int idCaja, DateTime fecha)
    {
        string url = DEFAULT_API + TRAER_IMPORTESDIA;

        // Crear el cuerpo de la solicitud
        PagosPorCajaYDiaRequest pagoRequest = new PagosPorCajaYDiaRequest
        {
            IdCaja = idCaja,
            Fecha = fecha
        };

        // The body names a cash register (caja) and a day. The reply lists the individual
        // payments, not a total.
        using (UnityWebRequest pagosRequest = CreateRequestData(url, RequestType.POST, pagoRequest))
        {
            yield return pagosRequest.SendWebRequest();

            string jsonResult = pagosRequest.downloadHandler.text;

            try
            {
                JSONObject result = (JSONObject)JSON.Parse(jsonResult);

                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    JSONNode pagosData = result["objetoGenerico"];

                    // Conversión de los datos JSONNode a PagosPorCajaYDiaViewModel
                    List<PagosPorCajaYDiaViewModel> pagosPorCaja = ConvertirJSONAPagosPorCajaYDia(pagosData);

                    // The list is replaced wholesale, after conversion has finished for every row.
                    DataManager.Instance.importesDelDia = pagosPorCaja;

                    ListaRecaudacionDiariaRecibida.Raise();
                }
                OffCargaScreen.Raise();
            }
            catch (Exception e)
            {
                Modal.Raise("Error en ObtenerPagosPorCajaYDiaAPI: " + e.Message);
                OffCargaScreen.Raise();
            }
            finally
            {
                pagosRequest.Dispose();
            }
        }
    }

    /// <summary>
    /// Builds one row per array element. An empty array gives an empty list, and the event is still
    /// raised. TotalRecaudado is read from its own key, not added up from the payment-method
    /// columns: a row with efectivo 100, cheque 50 and totalRecaudado 120 stays 120. DateTime.Parse
    /// follows the current thread culture, and one unparsable fecha throws and discards the whole
    /// list.
    /// </summary>
    private List<TotalesRecaudadosPorDiaViewModel> ConvertirJSONATotalesPorDia(JSONNode data)
    {
        var totalesPorDia = new List<TotalesRecaudadosPorDiaViewModel>();

        foreach (JSONNode totalNode in data.AsArray)
        {
            totalesPorDia.Add(new TotalesRecaudadosPorDiaViewModel
            {
                Fecha = DateTime.Parse(totalNode["fecha"]),
                TotalRecaudado = totalNode["totalRecaudado"].AsDecimal,
                Efectivo = totalNode["efectivo"].AsDecimal,
                TarjetaCredito = totalNode["tarjetaCredito"].AsDecimal,
                TarjetaDebito = totalNode["tarjetaDebito"].AsDecimal,
                TransferenciaBancaria = totalNode["transferenciaBancaria"].AsDecimal,
                Cheque = totalNode["cheque"].AsDecimal,
                CuentaCorriente = totalNode["cuentaCorriente"].AsDecimal
            });
        }

        return totalesPorDia;
    }

    /// <summary>
    /// Método para convertir el JSON en un objeto PagosPorCajaYDiaViewModel.
    /// </summary>
    private List<PagosPorCajaYDiaViewModel> ConvertirJSONAPagosPorCajaYDia(JSONNode data)
    {
        // Each element becomes one payment row with its amount split by method.
        var pagosPorCaja = new List<PagosPorCajaYDiaViewModel>();

        foreach (JSONNode pagoNode in data.AsArray)
        {
            // A bad fechaHoraPago in any element throws and discards every row, because the list
            // is only handed back after the loop ends.
            pagosPorCaja.Add(new PagosPorCajaYDiaViewModel
            {
                FechaHoraPago = DateTime.Parse(pagoNode["fechaHoraPago"]),
                TotalPagado = pagoNode["totalPagado"].AsDecimal,
                IdDocumento = pagoNode["idDocumento"].AsInt,
                IdSucursal = pagoNode["idSucursal"].AsInt,
                IdColaborador = pagoNode["idColaborador"].AsInt,
                Efectivo = pagoNode["efectivo"].AsDecimal,
                TarjetaCredito = pagoNode["tarjetaCredito"].AsDecimal,
                TarjetaDebito = pagoNode["tarjetaDebito"].AsDecimal,
                TransferenciaBancaria = pagoNode["transferenciaBancaria"].AsDecimal,
                Cheque = pagoNode["cheque"].AsDecimal,
                CuentaCorriente = pagoNode["cuentaCorriente"].AsDecimal,
                NumerosComprobante = pagoNode["numerosComprobante"].Value // Se guarda como string
            });
        }

        return pagosPorCaja;
    }
    #endregion

    #region Orden de trabajo

    /// <summary>
    /// Fetches a single work order, which becomes ordenConsultada. That is the same field
    /// CrearOModificarOrdenDeTrabajo writes, so whichever call finishes last decides its value.
    /// </summary>
    public void ObtenerOTPorId(int idOrdenTrabajo)
    {
        StartCoroutine(ObtenerOTPorIdAPI(idOrdenTrabajo));
    }

    private IEnumerator ObtenerOTPorIdAPI(int idOrdenTrabajo)
    {
        string url = DEFAULT_API + TRAER_OT_ID;

        IdOrdenTrabajoViewModel ordenTrabajo = new IdOrdenTrabajoViewModel
        {
            IdOrdenTrabajo = idOrdenTrabajo
        };

        // The body is an IdOrdenTrabajoViewModel wrapping the id.
        using (UnityWebRequest ordenRequest = CreateRequestData(url, RequestType.POST, ordenTrabajo))
        {
            yield return ordenRequest.SendWebRequest();

            string jsonResult = ordenRequest.downloadHandler.text;

            try
            {
                // A non-object reply throws here, and the catch below reports it.
                JSONObject result = (JSONObject)JSON.Parse(jsonResult);

                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    JSONNode ordenData = result["objetoGenerico"];

                    // Conversión de la orden
                    OrdenDeTrabajo orden = ConvertirJSONAOrden(ordenData);

                    // Guardar la orden en memoria local
                    DataManager.Instance.ordenConsultada = orden;

                    // Mostrar mensaje
                    Modal.Raise("Orden de Trabajo obtenida exitosamente.");
                    // Raised only after ordenConsultada holds the converted order.
                    OrdenRecibida.Raise();
                }

                OffCargaScreen.Raise();
            }
            catch (Exception e)
            {
                // In the catch, the loading screen is hidden before the error modal opens, the
                // reverse of the success path.
                OffCargaScreen.Raise();
                Modal.Raise("Error: " + e.Message);
            }

            // Disposal runs only when the catch finishes normally, and the using block disposes
            // the request in any case.
            ordenRequest.Dispose();
        }
    }

    /// <summary>
    /// The same endpoint serves both create and update. The server's reply, converted, replaces
    /// ordenConsultada, so local state follows what the server saved.
    /// </summary>
    public void CrearOModificarOrdenDeTrabajo(AltaOrdenDeTrabajoViewModel ordenDeTrabajo)
    {
        StartCoroutine(CrearOModificarOrdenDeTrabajoAPI(ordenDeTrabajo));
    }

    private IEnumerator CrearOModificarOrdenDeTrabajoAPI(AltaOrdenDeTrabajoViewModel ordenDeTrabajo)
    {
        string url = DEFAULT_API + ALTA_OT;

        // The view model goes in unchanged as the POST body.
        using (UnityWebRequest ordenRequest = CreateRequestData(url, RequestType.POST, ordenDeTrabajo))
        {
            yield return ordenRequest.SendWebRequest();

            string jsonResult = ordenRequest.downloadHandler.text;

            try
            {
                JSONObject result = (JSONObject)JSON.Parse(jsonResult);

                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    JSONNode ordenData = result["objetoGenerico"];

                    // Conversión de la orden
                    OrdenDeTrabajo orden = ConvertirJSONAOrden(ordenData);

                    // Guardar la orden en memoria local
                    DataManager.Instance.ordenConsultada = orden;

                    // Mostrar mensaje
                    Modal.Raise("Orden de trabajo Guardada.");
                    // Raised after the success modal, once ordenConsultada holds the server's
                    // version of the order.
                    OrdenModificacionOAltaExitoso.Raise();
                }

                OffCargaScreen.Raise();
            }
            catch (Exception e)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Error: " + e.Message);
            }
            ordenRequest.Dispose();
        }
    }

    /// <summary>
    /// ObtenerOrdenesDiaActual, ObtenerOrdenesSemanaActual and ObtenerTodasLasOrdenes differ only
    /// in endpoint. All three refill ordenesConsultadas and raise OrdenesRecibidas, so if two run
    /// together the later reply decides the list and listeners cannot tell which query filled it.
    /// </summary>
    public void ObtenerOrdenesDiaActual(int idSucursal)
    {
        StartCoroutine(ObtenerOrdenesDiaActualAPI(idSucursal));
    }

    public void ObtenerOrdenesSemanaActual(int idSucursal)
    {
        StartCoroutine(ObtenerOrdenesSemanaActualAPI(idSucursal));
    }

    public void ObtenerTodasLasOrdenes(int idSucursal)
    {
        StartCoroutine(ObtenerTodasLasOrdenesAPI(idSucursal));
    }

    /// <summary>
    /// Sends the branch id and loads that day's orders into the shared list.
    /// </summary>
    private IEnumerator ObtenerOrdenesDiaActualAPI(int idSucursal)
    {
        string url = DEFAULT_API + TRAER_OTS_DIA;

        IdSucursalViewModel idSucuVM = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        using (UnityWebRequest ordenRequest = CreateRequestData(url, RequestType.POST, idSucuVM))
        {
            yield return ordenRequest.SendWebRequest();

            string jsonResult = ordenRequest.downloadHandler.text;

            try
            {
                JSONObject result = (JSONObject)JSON.Parse(jsonResult);

                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    // Limpiar la lista antes de asignar nuevos datos
                    DataManager.Instance.ordenesConsultadas.Clear();

                    // The list is cleared before the array is read. On an error envelope the old
                    // list stays untouched, but if an order fails to convert partway through, the
                    // list is left holding only the orders before it and OrdenesRecibidas is not
                    // raised.
                    JSONNode ordenData = result["objetoGenerico"];

                    // Iterar por cada orden en el JSON
                    foreach (JSONNode orden in ordenData.AsArray)
                    {
                        // Conversión de cada orden
                        OrdenDeTrabajo ot = ConvertirJSONAOrden(orden);

                        // Guardar la orden en la lista una por una
                        DataManager.Instance.ordenesConsultadas.Add(ot);
                    }

                    // Raised once after the whole array has been added, not once per order.
                    OrdenesRecibidas.Raise();
                }

                OffCargaScreen.Raise();
            }
            catch (Exception e)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Error en ObtenerOrdenesDiaActualAPI: " + e.Message);
            }
            ordenRequest.Dispose();
        }
    }

    /// <summary>
    /// Same steps as the day query with the week endpoint, including clearing first and the
    /// partial-list risk if a conversion fails.
    /// </summary>
    private IEnumerator ObtenerOrdenesSemanaActualAPI(int idSucursal)
    {
        string url = DEFAULT_API + TRAER_OTS_SEMANA;

        IdSucursalViewModel idSucuVM = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        using (UnityWebRequest ordenRequest = CreateRequestData(url, RequestType.POST, idSucuVM))
        {
            yield return ordenRequest.SendWebRequest();

            string jsonResult = ordenRequest.downloadHandler.text;

            try
            {
                JSONObject result = (JSONObject)JSON.Parse(jsonResult);

                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    // Limpiar la lista antes de asignar nuevos datos
                    DataManager.Instance.ordenesConsultadas.Clear();

                    JSONNode ordenData = result["objetoGenerico"];

                    // Iterar por cada orden en el JSON
                    foreach (JSONNode orden in ordenData.AsArray)
                    {
                        // Conversión de cada orden
                        OrdenDeTrabajo ot = ConvertirJSONAOrden(orden);

                        // Guardar la orden en la lista una por una
                        DataManager.Instance.ordenesConsultadas.Add(ot);
                    }

                    // Listeners get the same event as for the day and full queries.
                    OrdenesRecibidas.Raise();
                }

                OffCargaScreen.Raise();
            }
            catch (Exception e)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Error en ObtenerOrdenesSemanaActualAPI: " + e.Message);
            }
            ordenRequest.Dispose();
        }
    }

    /// <summary>
    /// Same steps with the unfiltered per-branch endpoint. The list is cleared and refilled in
    /// reply order.
    /// </summary>
    private IEnumerator ObtenerTodasLasOrdenesAPI(int idSucursal)
    {
        string url = DEFAULT_API + TRAER_OTS;

        IdSucursalViewModel idSucuVM = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        using (UnityWebRequest ordenRequest = CreateRequestData(url, RequestType.POST, idSucuVM))
        {
            yield return ordenRequest.SendWebRequest();

            string jsonResult = ordenRequest.downloadHandler.text;

            try
            {
                JSONObject result = (JSONObject)JSON.Parse(jsonResult);

                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    // Limpiar la lista antes de asignar nuevos datos
                    DataManager.Instance.ordenesConsultadas.Clear();

                    JSONNode ordenData = result["objetoGenerico"];

                    // Iterar por cada orden en el JSON
                    foreach (JSONNode orden in ordenData.AsArray)
                    {
                        // Conversión de cada orden
                        OrdenDeTrabajo ot = ConvertirJSONAOrden(orden);

                        // Guardar la orden en la lista una por una
                        DataManager.Instance.ordenesConsultadas.Add(ot);
                    }

                    // Raised after every element has been converted and added.
                    OrdenesRecibidas.Raise();
                }

                OffCargaScreen.Raise();
            }
            catch (Exception e)
            {
                OffCargaScreen.Raise();
                // The method name in the text tells these three list coroutines apart, since their
                // catch blocks are otherwise identical.
                Modal.Raise("Error en ObtenerTodasLasOrdenesAPI: " + e.Message);
            }
            ordenRequest.Dispose();
        }
    }

    #endregion
    #endregion
}
