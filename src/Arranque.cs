/*
 * Builds the program's whole set of components in code and then hands control to Host.Run. Main
 * calls CrearEscena, which loads each component through Cargar and registers it by type name in
 * the shared escena dictionary. It then fills in the fields that link components to each other,
 * and last creates one listener GameObject per entry of Escuchas. Pantallas drives the bulk
 * loading of inactive screens, and each Escuchas string is split by Partes into event name, target
 * key and method or SetActive flag. Formulario, Encabezados and BuscadorRut repeat the same setup
 * across many screens. Every key read from escena must be registered before it is read, because
 * the dictionary indexer throws KeyNotFoundException on a missing name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

// Arranque del programa: hace lo que hacía la escena principal (administradores, pantallas y escuchas)
public static class Arranque
{
    // Pantallas de los trabajos: cada una en su GameObject, inactiva hasta abrirla
    static readonly Type[] Pantallas =
    {
        // Sucursales, plazas, cajas y colaboradores
        typeof(SucursalesHandler), typeof(VistaSucursal), typeof(VistaPlaza), typeof(VistaCaja),
        typeof(ColaboradoresHandler), typeof(VistaColaborador), typeof(CambioDeSucursal), typeof(CambioDeCaja), typeof(ModalAdmin),
        // Clientes, proveedores y servicios
        typeof(ClientesHandler), typeof(VistaClienteParticular), typeof(VistaClienteEmpresa),
        typeof(ProveedoresHandler), typeof(VistaProveedor), typeof(ServiciosHandler), typeof(VistaServicio), typeof(VistaCategoriaServicios),
        // Clasificaciones, productos y planillas Excel
        typeof(ClasificacionesHandler), typeof(VistaCategoriaySubcategorias), typeof(VistaMarcas), typeof(VistaMedidas),
        typeof(ProductosHandler), typeof(VistaProducto), typeof(VistaDettalleProducto), typeof(ExcelFileLoader),
        // Stock, negocios y facturas
        typeof(StockHandler), typeof(UbicacionesHandler), typeof(VistaStock), typeof(VistaUbicacionStock), typeof(MoverStock), typeof(RotacionStockHandler),
        typeof(VistaNegocio), typeof(StockNegocioHandler), typeof(FacturasNegocioHandler), typeof(NegocioFacturaHandler), typeof(FacturaHandler), typeof(DocumentoFacturaHandler),
        // Venta y descuentos
        typeof(PosHandler), typeof(POSProductosHandler), typeof(POSServiciosHandler), typeof(VistaCargoExtra), typeof(VistaDocumento), typeof(VistaListaDescuentos),
        typeof(AplicarDescuentoSucursal), typeof(VoucherHandler), typeof(POSVoucherHandler), typeof(PagoHandler), typeof(DocumentoViewer), typeof(VistaImpresionDocumento),
        typeof(DescuentosSucursalHandler), typeof(VistaDescuentoSucursal), typeof(DescuentosProductosHandler), typeof(VistaDescuento), typeof(DescuentoNegocioHandler),
        // Órdenes de trabajo
        typeof(OTHandler), typeof(ClienteOTHandler), typeof(VehiculoHandler), typeof(CarroOTHandler), typeof(ServicioOperadorHandler),
        typeof(ListasOTHandler), typeof(VistaListas), typeof(ServiciosOperadorHandler), typeof(VistaOperadorServicio), typeof(VistaSupervisor),
        // Reportes, retiros e impresión
        typeof(ReporteDelDia), typeof(ReporteDelMes), typeof(ReporteDeVentaHandler), typeof(VistaRetiro),
        // Configuración
        typeof(Configuracion),
    };

    // Escuchas que tenía la escena: "Evento -> Clase.Metodo" o "Evento -> Clase.SetActive(true|false)"
    static readonly string[] Escuchas =
    {
        "Modal -> ModalHandler.SetActive(true)",
        "Modal -> ModalHandler.UpdateOutText",
        "OnCargaScreen -> TextUpdater.SetActive(true)",
        "OffCargaScreen -> TextUpdater.SetActive(false)",
        "CargaText -> TextUpdater.ChangeText",
        "LoginSuccessful -> SucursalesHandler.SolicitarCajas", // se oye después de Landing (el evento llama a sus escuchas del último al primero)
        "LoginSuccessful -> LoginHandler.SetActive(false)",
        "LoginSuccessful -> HomeHandler.SetActive(true)",
        "LoginSuccessful -> HomeHandler.Landing",
        "LoginSuccessful -> Desabiltiadora.VerificarCredenciales",
        // Sucursales, plazas, cajas y colaboradores
        "ListaSucursalesRecibida -> SucursalesHandler.ListarSucursales",
        "ListaPlazasRecibida -> SucursalesHandler.ListarPlazas",
        "ListaCajasRecibida -> SucursalesHandler.ListarCajas",
        "RespuestaConsultaSucursales -> SucursalesHandler.RespuestaConsulta",
        "SucursalModificacionOAltaExitoso -> SucursalesHandler.SolicitarListaSucursales",
        "PlazaModificacionOAltaExitoso -> SucursalesHandler.SolicitarPlazas",
        "CajaModificacionOAltaExitoso -> SucursalesHandler.SolicitarCajas",
        "modificarSucursal -> VistaSucursal.FormularioModificarSucursal",
        "modificarSucursal -> VistaSucursal.SetActive(true)",
        "ListaPlazasRecibida -> VistaSucursal.PopulateDropdownPlazas",
        "modificarPlaza -> VistaPlaza.FormularioModificarPlaza",
        "modificarPlaza -> VistaPlaza.SetActive(true)",
        "modificarCaja -> VistaCaja.ModificarCaja",
        "modificarCaja -> VistaCaja.SetActive(true)",
        "ListaSucursalesRecibida -> VistaCaja.PopulateDropdownSucursales",
        "ListaColaboradoresRecibida -> ColaboradoresHandler.ListarColaboradores",
        "ColaboradorModificacionOAltaExitoso -> ColaboradoresHandler.SolicitarListaColaboradores",
        "RespuestaConsultaCargos -> ColaboradoresHandler.RespuestaConsulta",
        "modificarColaborador -> VistaColaborador.ModificarColaborador",
        "modificarColaborador -> VistaColaborador.SetActive(true)",
        "ListaCargosRecibida -> VistaColaborador.PopulateDropdownCargos",
        "ListaSucursalesRecibida -> VistaColaborador.PopulateDropdownSucursales",
        "PersonaConsultadaRecibida -> VistaColaborador.PersonaEcontrada",
        "RespuestaConsultaPersona -> BuscadorRut.RespuestaConsulta",
        "CambioDeSucursalExitoso -> HomeHandler.MostrarCredenciales",
        "CambioDeSucursalExitoso -> SucursalesHandler.SolicitarCajas",
        "ListaCajasRecibida -> DataManager.CargarSucursalYCajaSeleccionadas",
        "ListaCajasRecibida -> CambioDeCaja.PopulateDropdownCajas",
        "AdministradorAutorizado -> ModalAdmin.SetActive(false)",
        "AdministradorAutorizaRetiro -> ModalAdmin.SetActive(false)",
        // Clientes, proveedores y servicios
        "ListaClientesRecibida -> ClientesHandler.ListarClientes",
        "RespuestaConsultaClientes -> ClientesHandler.RespuestaConsulta",
        "AltaClientesExitosa -> ClientesHandler.SolicitarListaCliente",
        "modificarCliente -> ClientesHandler.ConsutlarMasDatosCliente",
        "RespuestaDatosPersona -> VistaClienteParticular.FormularioModificarPersonaCliente",
        "RespuestaDatosPersona -> VistaClienteParticular.SetActive(true)",
        "RespuestaDatosEmpresa -> VistaClienteEmpresa.FormularioModificarEmpresaCliente",
        "RespuestaDatosEmpresa -> VistaClienteEmpresa.SetActive(true)",
        "ListaProveedoresRecibida -> ProveedoresHandler.ListarProveedores",
        "ProveedorModificacionOAltaExitoso -> ProveedoresHandler.SolicitarListaProveedores",
        "modificarProveedor -> VistaProveedor.FormularioModificarProveedor",
        "modificarProveedor -> VistaProveedor.SetActive(true)",
        "agregarProductoProveedor -> VistaProveedor.AgregarProductoAProveedor",
        "quitarProductoProveedor -> VistaProveedor.QuitarProductoAProveedor",
        "RespuestaDatosEmpresa -> VistaProveedor.PopulateEmpresa",
        "RespuestaConsultaCliente -> BuscarEmpresa.RespuestaConsulta",
        "ServiciosRecibidos -> ServiciosHandler.ListarServicios",
        "ServicioModificacionOAltaExitoso -> ServiciosHandler.SolicitarListaDeServicios",
        "TipoServicioModificacionOAltaExitoso -> ServiciosHandler.SolicitarTipoDeServicios",
        "TiposServiciosRecibidos -> ServiciosHandler.ListarServicios",
        "TiposServiciosRecibidos -> VistaServicio.PopulateDropdownTipoServico",
        "modificarServicio -> VistaServicio.FormularioModificarServicio",
        "modificarServicio -> VistaServicio.SetActive(true)",
        "DescuentosServiciosParticularRecibidos -> VistaServicio.ListarDescuentos",
        // Clasificaciones, productos y planillas Excel
        "ListaMarcasRecibida -> ClasificacionesHandler.ListarMarcas",
        "ListaCategoriasRecibida -> ClasificacionesHandler.ListarCategorias",
        "MarcaModificacionOAltaExitoso -> ClasificacionesHandler.RecargarMarcas",
        "CategoriaModificacionOAltaExitoso -> ClasificacionesHandler.RecargarCategorias",
        "SubcategoriaModificacionOAltaExitoso -> ClasificacionesHandler.RecargarCategorias",
        "MedidaModificacionOAltaExitoso -> ClasificacionesHandler.RecargarMedidas",
        "ListaCategoriasRecibida -> VistaCategoriaySubcategorias.RecargarDropdowns",
        "ListaMarcasRecibida -> VistaMarcas.PopulateDropdownMarca",
        "ListaMedidasRecibida -> VistaMedidas.PopulateDropdownMedidas",
        "ListaProductosRecibida -> ProductosHandler.ActualizarListaProductos",
        "ListaCategoriasRecibida -> ProductosHandler.ActualizarDropdowns",
        "ProductoModificacionOAltaExitoso -> ProductosHandler.SolicitarListaProductos",
        "modificarProducto -> VistaProducto.ModificarProducto", // se oye después de abrirla (el evento llama a sus escuchas del último al primero)
        "modificarProducto -> VistaProducto.SetActive(true)",
        "ListaProveedoresProductoRecibida -> VistaProducto.ListarProveedores",
        "ListaCategoriasRecibida -> VistaProducto.PopulateDropdownCategoria",
        "ListaMarcasRecibida -> VistaProducto.PopulateDropdownMarca",
        "ListaOrigenesRecibida -> VistaProducto.PopulateDropdownOrigen",
        "VistaDetalle -> VistaDettalleProducto.PopularDatos", // se oye después de abrirla (el evento llama a sus escuchas del último al primero)
        "VistaDetalle -> VistaDettalleProducto.SetActive(true)",
        "StockPorProductoRecibido -> VistaDettalleProducto.ListarStock",
        // Stock, negocios y facturas
        "ListaStockGlobalRecibida -> StockHandler.ActualizarStock",
        "StockModificacionOAltaExitoso -> StockHandler.SoliciartStock",
        "ListaUbicacionesRecibida -> UbicacionesHandler.ActualizarStock",
        "UbicacionStockModificacionOAltaExitoso -> ApiController.ListarUbicaciones",
        "modificarStock -> VistaStock.FormularioModificarStock",
        "modificarNegocio -> VistaNegocio.ModificarNegocio",
        "UltimoNegocioRecibido -> VistaNegocio.PopulateNegocio",
        "RespuestaConsultaNegocio -> VistaNegocio.RespuestaNegocio",
        "NegocioModificacionOAltaExitoso -> VistaNegocio.SolicitarNegocioProducto",
        "StockModificacionOAltaExitoso -> VistaNegocio.SolicitarStock",
        "StockPorProductoRecibido -> StockNegocioHandler.ListarStock",
        "FacturasPorProductoYSucursalRecibidas -> FacturasNegocioHandler.ListarFacturas",
        "VerRotacionStock -> RotacionStockHandler.SolicitarRotacionStockProducto",
        "VerRotacionStock -> RotacionStockHandler.SetActive(true)",
        "StockRotacionRecibido -> RotacionStockHandler.RotacionStockRecibida",
        "DocumentosFactura7Recibidos -> DocumentoFacturaHandler.ActualizarFacturas",
        "DocumentosFactura8Recibidos -> DocumentoFacturaHandler.ActualizarFacturas",
        "StockDocumentoActualizadoConExito -> DocumentoFacturaHandler.SoliciartFacturasGuardadas",
        "FacturaCompraAltaExitosa -> DocumentoFacturaHandler.SoliciartFacturasGuardadas",
        "FacturaCompraAltaExitosa -> FacturaHandler.PopulateFacturaDocumentoConsultado",
        "SeleccionarDocumentoFactura -> FacturaHandler.PopulateFacturaSeleccionada",
        "NegociosConsultadosRecibido -> NegocioFacturaHandler.NegociosRecibidos",
        // Venta y descuentos
        "ListaProductosVentaRecibida -> POSProductosHandler.ActualizarListaProductos",
        "ServiciosRecibidos -> POSServiciosHandler.ActualizarListaServicios",
        "AgregarProductoACarro -> PosHandler.AgregarItemProducto",
        "agregarServico -> PosHandler.AgregarItemServicio",
        "CargoExtra -> PosHandler.AgregarItemExtraNoRegistrado",
        "ListaRecibida -> PosHandler.PopulateLista",
        "EditarLista -> PosHandler.SolicitarLista",
        "DocumentoModificacionOAltaExitoso -> PosHandler.LimpiarCarro",
        "CotizacionRecibida -> PosHandler.LimpiarCarro",
        "AplicarDescuentoProducto -> PosHandler.AplicarDescuentoProducto",
        "AplicarDescuentoServicio -> PosHandler.AplicarDescuentoServicio",
        "QuitarDescuentoProducto -> PosHandler.QuitarDescuentoProducto",
        "QuitarDescuentoServicio -> PosHandler.QuitarDescuentoServicio",
        "ModalAltaVoucherCarro -> VistaDocumento.FormularioAltaVoucher", // se oye después de abrirla
        "ModalAltaVoucherCarro -> VistaDocumento.SetActive(true)",
        "ModalAltaCotizacionCarro -> VistaDocumento.FormularioCotizacion",
        "ModalAltaCotizacionCarro -> VistaDocumento.SetActive(true)",
        "PersonaConsultadaRecibida -> VistaDocumento.PopulateClientePersonaData",
        "DocumentoModificacionOAltaExitoso -> VistaDocumento.SetActive(false)",
        "CotizacionRecibida -> VistaDocumento.SetActive(false)",
        "BuscarDescuentoProducto -> VistaListaDescuentos.SolicitarDescuentosProducto",
        "BuscarDescuentoProducto -> VistaListaDescuentos.SetActive(true)",
        "BuscarDescuentoServicio -> VistaListaDescuentos.SolicitarDescuentosServicio",
        "BuscarDescuentoServicio -> VistaListaDescuentos.SetActive(true)",
        "DescuentosProductosParticularRecibidos -> VistaListaDescuentos.ListarDescuentosProducto",
        "DescuentosServiciosParticularRecibidos -> VistaListaDescuentos.ListarDescuentosServicio",
        "DescuentosSucursalRecibidos -> AplicarDescuentoSucursal.ActualizarListaDescuentos",
        "EditarDescuento -> AplicarDescuentoSucursal.AplicarDescuento",
        "AdministradorAutorizado -> AplicarDescuentoSucursal.DescuentoValido",
        "ListaCajasRecibida -> VoucherHandler.UpdateCajaActual",
        "DocumentosRecibidos -> VoucherHandler.ActualizarListaVoucher",
        "SeleccionarVoucher -> VoucherHandler.CargarVoucher",
        "PagoExitoso -> VoucherHandler.VaciarVoucher",
        "DocumentosRecibidos -> POSVoucherHandler.ActualizarListaVoucher",
        "SeleccionarVoucher -> POSVoucherHandler.CargarVoucher",
        "DocumentoRecibido -> DocumentoViewer.PopulateDocumentoRecibido",
        "DescuentosSucursalRecibidos -> DescuentosSucursalHandler.ActualizarListaDescuentos",
        "DescuentoSucursalCreacionExitosa -> DescuentosSucursalHandler.SolicitarListaDescuentosSucursal",
        "DescuentoCreacionOModificacionExitoso -> DescuentosSucursalHandler.SolicitarListaDescuentosSucursal",
        "EditarDescuento -> VistaDescuentoSucursal.FormularioModificarDescuentoSucursal",
        "DescuentosProductosRecibidos -> DescuentosProductosHandler.ActualizarListaProductos",
        "DescuentoProductoCreacionOModificacionExitoso -> DescuentosProductosHandler.SolicitarListaDescuentosProductos",
        "ModificarDescuento -> VistaDescuento.FormularioModificarDescuentoProducto",
        "ModificarDescuento -> VistaDescuento.SetActive(true)",
        "DescuentosProductosParticularRecibidos -> DescuentoNegocioHandler.ListarDescuentos",
        "QuitarDescuento -> DescuentoNegocioHandler.DarBajaDescuento",
        "DescuentoBajaExitosa -> VistaNegocio.SolicitarDescuentos",
        "DescuentoProductoCreacionOModificacionExitoso -> VistaNegocio.SolicitarDescuentos",
        "DescuentoCreacionOModificacionExitoso -> VistaNegocio.SolicitarDescuentos",
        "DescuentoServicioCreacionOModificacionExitoso -> VistaServicio.SolicitarDescuentos",
        "DescuentoCreacionOModificacionExitoso -> VistaServicio.SolicitarDescuentos",
        "DescuentoBajaExitosa -> VistaServicio.SolicitarDescuentos",
        "ModificarDescuentoServicio -> VistaDescuento.FormularioModificarDescuentoServicio",
        "ModificarDescuentoServicio -> VistaDescuento.SetActive(true)",
        "BajaDescuentoServicio -> VistaServicio.DarBajaDescuento",
        // Órdenes de trabajo
        "OrdenRecibida -> OTHandler.PopulateOT",
        "OrdenModificacionOAltaExitoso -> OTHandler.PopulateOT",
        "EditarOrden -> OTHandler.SolicitarOTPorId",
        "EditarOrden -> OTHandler.SetActive(true)",
        "EditarOrden -> ListasOTHandler.SetActive(false)",
        "VerOT -> OTHandler.SolicitarOTPorId",
        "VerOT -> OTHandler.SetActive(true)",
        "VerOT -> ServiciosOperadorHandler.SetActive(false)",
        "ActualizarSupervisor -> OTHandler.AsignarSupervisor",
        "ActualizarSupervisor -> VistaSupervisor.SetActive(false)",
        "ConsultarRutPersona -> ApiController.ConsultarRutPersona",
        "ConsultarRutEmpresa -> ApiController.ConsultarDatosEmpresa",
        "PersonaConsultadaRecibida -> ClienteOTHandler.PopulateClientePersonaData",
        "RespuestaDatosEmpresa -> ClienteOTHandler.PopulateClienteEmpresaData",
        "VehiculoRecibido -> VehiculoHandler.PopulateVehiculo",
        "RespuestaConsultaPatente -> VehiculoHandler.RespuestaConsulta",
        "RespuestaConsultaCliente -> ClienteOTHandler.RespuestaConsulta",
        "ListaRecibida -> CarroOTHandler.PopulateLista",
        "AgregarProductoACarro -> CarroOTHandler.AgregarItemProducto",
        "agregarServico -> CarroOTHandler.AgregarItemServicio",
        "CargoExtra -> CarroOTHandler.AgregarItemExtraNoRegistrado",
        "EditarLista -> CarroOTHandler.CargarLista",
        "OperadoresRecibidos -> ServicioOperadorHandler.ActualizarListaOperadores",
        "RemoverServicioOperario -> ServicioOperadorHandler.RemoverOperadorServicio",
        "AgregarServicioOperario -> ServicioOperadorHandler.AgregarItemOperadorServicio",
        "ActualizarEstadoOT -> ServicioOperadorHandler.ActualizarEstadoServicio",
        "AsignarOperarioServicio -> ServicioOperadorHandler.AsignarOperarioAServicio",
        "AsignarOperarioServicio -> VistaOperadorServicio.SetActive(false)",
        "AsignarOperador -> VistaOperadorServicio.FormularioAsignarColaborador",
        "AsignarOperador -> VistaOperadorServicio.SetActive(true)",
        "OrdenesRecibidas -> ListasOTHandler.ActualizarListaOrdenes",
        "ListasRecibidas -> VistaListas.ActualizarListaCarros",
        "ListaItemModificacionOAltaExitoso -> VistaListas.SolicitarListas",
        "ServiciosOperadorRecibidos -> ServiciosOperadorHandler.ServiciosOperadorRecibido",
        "VerServicosRealizados -> ServiciosOperadorHandler.SolicitarServiciosPorOperador",
        "VerServicosRealizados -> ServiciosOperadorHandler.SetActive(true)",
        "AdministradorAutorizado -> OTHandler.HabilitarOT",
        // Reportes, retiros e impresión
        "ListaRecaudacionDiariaRecibida -> ReporteDelDia.ActualizarListaVentas",
        "RetirosDiariosRecibidos -> ReporteDelDia.SumarTotalEnRetiros",
        "listaRecaudacionesDelMesRecibida -> ReporteDelMes.ActualizarListaVentas",
        "RetirosMensualesRecibidos -> ReporteDelMes.SumarTotalEnRetiros",
        "ItemsVendidosRecibidos -> ReporteDeVentaHandler.ListarItemsReporte",
        "AdministradorAutorizaRetiro -> VistaRetiro.GenerarRetiro",
        "RetiroExitoso -> PrinterSelector.FormularioImprimirRetiro",
        "DocumentoModificacionOAltaExitoso -> PrinterSelector.FormularioImprimirVoucher",
        "CotizacionRecibida -> PrinterSelector.FormularioImprimirCotizacion",
        "PagoExitoso -> PrinterSelector.FormularioImprimirComprobantePago",
        "ImprimirFleje -> PrinterSelector.FormularioFlejeProducto",
        "VerFactura -> DocumentoViewer.SetActive(true)",
        "VerFactura -> DocumentoViewer.SolicitarDocumento",
    };

    /// <summary>
    /// Maps a key to the one component loaded for it. The key is the type's simple name from
    /// Cargar, or the name passed to BuscadorRut. A second registration under the same key
    /// overwrites the first. All nameof and string lookups in CrearEscena and in the listener loop
    /// resolve through this dictionary.
    /// </summary>
    static readonly Dictionary<string, Component> escena = new Dictionary<string, Component>();

    /// <summary>
    /// Entry point: all components and listeners are created before Host.Run is called.
    /// </summary>
    public static void Main()
    {
        // Must finish first, because everything Host.Run starts with is what CrearEscena put in
        // place.
        CrearEscena();
        Host.Run();
    }

    /// <summary>
    /// Works in a fixed sequence: managers, always-visible UI, every screen of Pantallas, per-area
    /// wiring, and finally the listeners. The listener loop comes last because it resolves each
    /// target through escena. It also reads event field types from the components already loaded.
    /// </summary>
    public static void CrearEscena()
    {
        // Emptied so a repeated call registers fresh instances under the same keys; objects from
        // an earlier call are not destroyed here.
        escena.Clear();
        // Administradores, en el orden que pide su Awake
        ApiController api = Cargar<ApiController>(false);
        // Sets the private useLocalAPI flag by reflection before the GameObject is activated, so
        // activation already sees it. If the field were renamed, GetField would return null and
        // SetValue would throw NullReferenceException.
        typeof(ApiController).GetField("useLocalAPI", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(api, true);
        // Activated only after the flag is set; the DataManager link is assigned at 281, after
        // this activation.
        api.gameObject.SetActive(true);
        // Loaded before DataManager because DataManager needs this GameObject as its
        // CargaArranquePanel.
        TextUpdater carga = Cargar<TextUpdater>(false);
        DataManager datos = Cargar<DataManager>(false);
        // Both references are set while DataManager is still inactive; it is only switched on at
        // 282.
        datos.CargaArranquePanel = carga.gameObject;
        api.DataManager = datos;
        // Activated last, after CargaArranquePanel and ApiController.DataManager already point to
        // the right objects.
        datos.gameObject.SetActive(true);

        // Lo que siempre está en pantalla
        Cargar<ModalHandler>(false);
        // Kept in a variable because UIManager needs its GameObject as LoginPanel below.
        LoginHandler login = Cargar<LoginHandler>(false);
        Cargar<HomeHandler>(false);
        // El menú de administración solo lo ve el cargo Administrador
        SOCargo administrador = Host.Asset<SOCargo>("Administrador");
        // The asset's Cargo text is overwritten with "Administrador" before the asset becomes the
        // only entry in Desabiltiadora.cargosPermitidos.
        administrador.Cargo = "Administrador";
        // Desabiltiadora and PrinterSelector are the only components here loaded active (true);
        // everything else starts inactive.
        Cargar<Desabiltiadora>(true).cargosPermitidos = new[] { administrador };
        Cargar<PrinterSelector>(true);
        // Loaded inactive so LoginPanel can be assigned before activation.
        UIManager ui = Cargar<UIManager>(false);
        ui.LoginPanel = login.gameObject;
        ui.gameObject.SetActive(true);

        // Each screen type is loaded inactive and registered under its Type.Name, so later code
        // can reach it with nameof.
        foreach (Type pantalla in Pantallas)
        {
            Cargar(pantalla, false);
        }
        // Sucursales, plazas, cajas y colaboradores: la fila de títulos de las listas, los Campos de cada formulario
        // (con el largo que la escena les daba) y el buscador de RUT de la vista de colaborador
        SucursalesHandler sucursales = (SucursalesHandler)escena[nameof(SucursalesHandler)];
        // Each of these lists gets an empty placeholder child through Encabezados.
        Encabezados(sucursales.SucursalesTransform, sucursales.PlazasTransform, sucursales.CajasTransform, ((ColaboradoresHandler)escena[nameof(ColaboradoresHandler)]).ColumnTransform);
        // Looked up by string key, so these names must match the registered Type.Name exactly.
        foreach (string vista in new[] { "VistaSucursal", "VistaPlaza", "VistaCaja", "VistaColaborador" }) Formulario(escena[vista]);
        VistaColaborador colaborador = (VistaColaborador)escena[nameof(VistaColaborador)];
        // The search box that came with the view is destroyed; Object.Destroy takes effect at the
        // end of the frame. The field is then pointed at a box built by BuscadorRut, whose event
        // is answered by ApiController.ConsultarRutPersona.
        UnityEngine.Object.Destroy(colaborador.BuscadorRut);
        // After this, the view's private Estado dropdown gets its options replaced, not appended:
        // index 0 is "De Alta" and index 1 is "De Baja".
        colaborador.BuscadorRut = BuscadorRut(colaborador, "BuscadorRut", "ConsultarRutPersona").gameObject;
        ((TMPro.TMP_Dropdown)typeof(VistaColaborador).GetField("Estado", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(colaborador)).options =
            new List<TMPro.TMP_Dropdown.OptionData> { new TMPro.TMP_Dropdown.OptionData("De Alta"), new TMPro.TMP_Dropdown.OptionData("De Baja") };
        // Clientes, proveedores y servicios: Campos[] y Botones[] de cada formulario (con el largo que la escena daba a los campos),
        // las sugerencias de comuna y ciudad sobre sus campos, el buscador de empresa del proveedor y la fila de títulos de las listas
        foreach (Component vista in new[] { "VistaClienteParticular", "VistaClienteEmpresa", "VistaProveedor", "VistaServicio", "VistaCategoriaServicios" }.Select(n => escena[n]))
        {
            // The full field list returned by Formulario is reused below to find buttons,
            // dropdowns and their target fields.
            FieldInfo[] campos = Formulario(vista);
            // Only views that declare a Botones field are changed. It is filled with whichever of
            // BotonAlta, BotonGuardar and BotonModificar the view declares, in the order
            // reflection returns the fields, not the order of the name list. Each such field must
            // hold a GameObject, or the cast throws.
            campos.FirstOrDefault(f => f.Name == "Botones")?.SetValue(vista, campos.Where(f => new[] { "BotonAlta", "BotonGuardar", "BotonModificar" }.Contains(f.Name)).Select(f => (GameObject)f.GetValue(vista)).ToArray());
            foreach (FieldInfo f in campos.Where(f => f.FieldType == typeof(CustomDropdownWithScroll)))
            {
                CustomDropdownWithScroll sugerencias = (CustomDropdownWithScroll)f.GetValue(vista);
                // The column name is the field name with "Dropdown" removed. For example, a field
                // ComunaDropdown gives columnName "Comuna", and the lookup below searches for a
                // field named comuna_field.
                sugerencias.columnName = f.Name.Replace("Dropdown", "");
                // The dropdown's own input box is destroyed, because it will type into the form's
                // matching Campo instead.
                UnityEngine.Object.Destroy(sugerencias.inputField.gameObject);
                // First throws InvalidOperationException when the view has no field named after
                // the lowercased column plus "_field".
                sugerencias.inputField = ((Campo)campos.First(c => c.Name == sugerencias.columnName.ToLower() + "_field").GetValue(vista)).Contenido;
                // The suggestion content is moved under the scroll rect's transform.
                sugerencias.content.SetParent(sugerencias.scrollRect.transform);
            }
        }
        // The supplier view gets the same replacement as the collaborator view, but its box
        // forwards to ApiController.ConsultarDatosEmpresa. It is registered as BuscarEmpresa, the
        // key used by the RespuestaConsultaCliente entry.
        VistaProveedor proveedor = (VistaProveedor)escena[nameof(VistaProveedor)];
        UnityEngine.Object.Destroy(proveedor.BuscarEmpresa);
        proveedor.BuscarEmpresa = BuscadorRut(proveedor, "BuscarEmpresa", "ConsultarDatosEmpresa").gameObject;
        // Las filas de descuento del servicio levantan sus propios eventos (los de las filas del producto abren su formulario y su baja)
        VistaServicio servicio = (VistaServicio)escena[nameof(VistaServicio)];
        // The row template for service discounts is taken from Host.Prefab and then changed in
        // place below.
        servicio.filaDescuentoProducto = Host.Prefab<FilaDescuentoProducto>();
        // Each pair is a private field name on FilaDescuentoProducto and the event asset placed in
        // it. QuitarDescuento gets BajaDescuentoServicio and ModificarDescuento gets
        // ModificarDescuentoServicio.
        foreach (string[] evento in new[] { new[] { "QuitarDescuento", "BajaDescuentoServicio" }, new[] { "ModificarDescuento", "ModificarDescuentoServicio" } })
            typeof(FilaDescuentoProducto).GetField(evento[0], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(servicio.filaDescuentoProducto, Host.Asset<GameEventIntSO>(evento[1]));
        // One placeholder header per list, including the two product lists inside the supplier
        // view and the service's discount list.
        Encabezados(((ClientesHandler)escena[nameof(ClientesHandler)]).ColumnTransform, ((ProveedoresHandler)escena[nameof(ProveedoresHandler)]).ColumnTransform,
            proveedor.ProductosTransform, proveedor.ProductosProveedorTransform, ((ServiciosHandler)escena[nameof(ServiciosHandler)]).ColumnTransform, servicio.descuentoContent);
        // Stock, negocios y facturas: paneles que van dentro de otra pantalla (la grilla de ubicaciones en la de stock; stock y facturas
        // del producto en la de negocio), los Campos de cada formulario (con el largo que la escena les daba), la fila de títulos de
        // las listas y las entradas de las filas de factura cableadas a sus métodos
        foreach (string[] panel in new[] { new[] { "UbicacionesHandler", "StockHandler" }, new[] { "StockNegocioHandler", "VistaNegocio" }, new[] { "FacturasNegocioHandler", "VistaNegocio" } })
        {
            // Each pair is child first, host screen second. The child is reparented under the host
            // screen.
            escena[panel[0]].transform.SetParent(escena[panel[1]].transform);
            // Activating the child leaves it hidden while its inactive host is closed; it shows
            // once the host opens.
            escena[panel[0]].gameObject.SetActive(true);
        }
        foreach (string vista in new[] { "VistaStock", "VistaUbicacionStock", "VistaNegocio", "FacturaHandler" }) Formulario(escena[vista]);
        FacturaHandler factura = (FacturaHandler)escena[nameof(FacturaHandler)];
        NegocioFacturaHandler negocioFactura = (NegocioFacturaHandler)escena[nameof(NegocioFacturaHandler)];
        Encabezados(((StockHandler)escena[nameof(StockHandler)]).ColumnTransform, ((UbicacionesHandler)escena[nameof(UbicacionesHandler)]).ColumnTransform,
            ((StockNegocioHandler)escena[nameof(StockNegocioHandler)]).StockContent, ((RotacionStockHandler)escena[nameof(RotacionStockHandler)]).StockContent, factura.ItemsTransform,
            ((FacturasNegocioHandler)escena[nameof(FacturasNegocioHandler)]).facturasContent, ((DocumentoFacturaHandler)escena[nameof(DocumentoFacturaHandler)]).FacturasTransform, negocioFactura.ItemsTransform);
        // Each entry is "field:method", split on ':'. For example, "Cantidad_Input:UpdateCantidad"
        // reads the public Cantidad_Input of the invoice row template and adds an onEndEdit
        // listener calling UpdateCantidad on that template. GetField without flags finds only
        // public fields.
        foreach (string entrada in new[] { "Cantidad_Input:UpdateCantidad", "PrecioUnitario_Input:UpdatePrecioUnitario", "Descuento_Input:UpdateDescuento" })
            ((TMPro.TMP_InputField)typeof(FilaFactura).GetField(entrada.Split(':')[0]).GetValue(factura.filaItemFactura)).onEndEdit.AddPersistentListener(factura.filaItemFactura, entrada.Split(':')[1]);
        // Eight pairs, in the same "field:method" form, for the business invoice row template.
        foreach (string entrada in new[] { "flete_Input:updateFlete", "credito_Input:updateCredito", "leyRep_Input:updateLeyRep", "margen_Input:updateMargen", "variacion_Input:updateVariacion",
            "flete_valor_Input:updateFleteValor", "leyRep_valor_Input:updateLeyRepValor", "precioFinal_Input:updatePrecioFinal" })
            ((TMPro.TMP_InputField)typeof(FilaNegocioFactura).GetField(entrada.Split(':')[0]).GetValue(negocioFactura.filaNegocio)).onEndEdit.AddPersistentListener(negocioFactura.filaNegocio, entrada.Split(':')[1]);
        // Clasificaciones, productos y planillas Excel: los Campos de cada formulario (con el largo que la escena les daba)
        foreach (string vista in new[] { "VistaMarcas", "VistaCategoriaySubcategorias", "VistaMedidas", "VistaProducto" }) Formulario(escena[vista]);
        // The OEM and part-number inputs are private fields, read by reflection through the campo
        // helper.
        VistaProducto producto = (VistaProducto)escena[nameof(VistaProducto)];
        Func<string, TMPro.TMP_InputField> campo = n => (TMPro.TMP_InputField)typeof(VistaProducto).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(producto);
        // Range(1, 4) yields 1 through 4, so the list holds OEM_1 to OEM_4 in that order. NParte_1
        // to NParte_4 are gathered the same way on the next line. A missing field makes the cast
        // of null succeed but leaves a null entry.
        producto.OEMs = Enumerable.Range(1, 4).Select(i => campo("OEM_" + i)).ToList();
        producto.NPartes = Enumerable.Range(1, 4).Select(i => campo("NParte_" + i)).ToList();
        // The third list belongs to the product detail view rather than VistaProducto.
        Encabezados(((ProductosHandler)escena[nameof(ProductosHandler)]).ColumnTransform, producto.ProveedoresTransform, ((VistaDettalleProducto)escena[nameof(VistaDettalleProducto)]).StockContent);
        // Venta y descuentos: la fila de títulos de cada lista, los Campos de los formularios (con el largo que la escena les daba),
        // el buscador de RUT del cliente del documento, el panel de descuentos en la vista de negocio, el pedido de clave de
        // administrador, los campos cableados por la escena y las opciones de sus listas desplegables
        foreach (Component vista in Pantallas.SkipWhile(t => t != typeof(PosHandler)).Take(17).Select(t => escena[t.Name]))
        {
            // The loop covers the 17 Pantallas types starting at PosHandler, which runs through
            // DescuentoNegocioHandler, the whole sales group. Reordering Pantallas changes which
            // screens it touches. Every public Transform field of each view gets a placeholder
            // child, whether or not that transform is a list.
            Encabezados(vista.GetType().GetFields().Where(f => f.FieldType == typeof(Transform)).Select(f => (Transform)f.GetValue(vista)).ToArray());
            Formulario(vista);
        }
        // The buyer search box is only registered in escena as BuscadorRutDocumento and parented
        // to VistaDocumento; no field of the view is assigned here.
        BuscadorRut(escena[nameof(VistaDocumento)], "BuscadorRutDocumento", "ConsultarRutPersona");
        // The discount panel lives inside the business view and is activated, so it shows whenever
        // that view is open.
        escena[nameof(DescuentoNegocioHandler)].transform.SetParent(escena[nameof(VistaNegocio)].transform);
        escena[nameof(DescuentoNegocioHandler)].gameObject.SetActive(true);
        // Raising this event first shows the ModalAdmin GameObject, then calls its ValidarOtros.
        // The AdministradorAutorizado entries in Escuchas later close the modal and call
        // AplicarDescuentoSucursal.DescuentoValido.
        UnityEngine.Events.UnityEvent pideAdmin = ((AplicarDescuentoSucursal)escena[nameof(AplicarDescuentoSucursal)]).ModalAdmin;
        pideAdmin.AddPersistentListener(escena[nameof(ModalAdmin)].gameObject, "SetActive", true);
        pideAdmin.AddPersistentListener(escena[nameof(ModalAdmin)], "ValidarOtros");
        VistaCargoExtra cargoExtra = (VistaCargoExtra)escena[nameof(VistaCargoExtra)];
        // UpdateDescripcion runs on every change of the description text, not only when editing
        // ends.
        cargoExtra.descripccionInput.Contenido.onValueChanged.AddPersistentListener(cargoExtra, "UpdateDescripcion");
        FilaImporte importe = ((PagoHandler)escena[nameof(PagoHandler)]).filaImporte;
        // One six-item list is shared by both dropdowns. AddOptions appends to any existing
        // options, so Efectivo sits at index 0 only if the dropdown starts empty.
        List<string> tiposPago = new List<string> { "Efectivo", "Tarjeta de Crédito", "Tarjeta de Débito", "Transferencia Bancaria", "Cheque", "Cuenta Corriente" };
        importe.TipoPago.AddOptions(tiposPago);
        factura.TipoPago.AddOptions(tiposPago);
        // Appended in this order, so Afecto comes first among the added entries.
        factura.TipoAfecto.AddOptions(new List<string> { "Afecto", "Exento", "Mixto", "No Gravado" });
        // Each of the three client-type dropdowns gets Empresa before Persona.
        foreach (TMPro.TMP_Dropdown tipoCliente in new[] { ((VistaDocumento)escena[nameof(VistaDocumento)]).TipoCliente, ((VoucherHandler)escena[nameof(VoucherHandler)]).TipoCliente, factura.TipoCliente })
            tipoCliente.AddOptions(new List<string> { "Empresa", "Persona" });
        // The payment row template reacts to type changes and to every keystroke in the voucher
        // and amount inputs.
        importe.TipoPago.onValueChanged.AddPersistentListener(importe, "OnDropdownTipoPagoChange");
        importe.ComprobanteInput.onValueChanged.AddPersistentListener(importe, "UpdateComprobante");
        importe.AbonoInput.onValueChanged.AddPersistentListener(importe, "UpdateAbono");
        ((VistaDescuentoSucursal)escena[nameof(VistaDescuentoSucursal)]).AltaOBaja.AddOptions(new List<string> { "Alta", "Baja" });
        ((VistaDescuento)escena[nameof(VistaDescuento)]).AltaOBaja.AddOptions(new List<string> { "Alta", "Baja" });
        // Órdenes de trabajo: la pantalla de OT lleva dentro sus paneles (cliente, vehículo, carro, operadores) y su TabNavigation;
        // los Campos de cada panel, las opciones de los dropdowns, el buscador de RUT cableado y la fila de títulos de las listas
        OTHandler ot = (OTHandler)escena[nameof(OTHandler)];
        // A TabNavigation is added to the OT screen, and its private inputFields is set to an
        // empty array rather than left unset.
        typeof(TabNavigation).GetField("inputFields", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ot.gameObject.AddComponent(typeof(TabNavigation)), new TMPro.TMP_InputField[0]);
        // The OT screen itself stays where it is. Its four panels are moved under it and
        // activated, so they show only while the OT screen is open.
        foreach (Component panel in new Component[] { ot, ot.ClienteOTH, ot.Vehiculo, ot.POS, ot.ServicioOperador })
        {
            // Formulario still runs on the OT screen itself, because the loop only skips the
            // reparenting for it.
            if (panel != ot) { panel.transform.SetParent(ot.transform); panel.gameObject.SetActive(true); }
            Formulario(panel);
        }
        // Splits a '|' list into dropdown options. For example, "Particular|Empresa" gives two
        // options at indices 0 and 1. Assigning .options replaces rather than appends.
        Func<string, List<TMPro.TMP_Dropdown.OptionData>> opciones = t => t.Split('|').Select(o => new TMPro.TMP_Dropdown.OptionData(o)).ToList();
        // The index order here is Sin Iniciar 0, Iniciado 1, Cerrado 2, Cancelado 3.
        ot.EstadoOT.options = opciones("Sin Iniciar|Iniciado|Cerrado|Cancelado");
        ot.ClienteOTH.TipoCliente.options = opciones("Particular|Empresa");
        // The client lookup's own type dropdown is destroyed, and its reference is pointed at the
        // client panel's dropdown, so both read one selection.
        ConsultarCliente rutCliente = ot.ClienteOTH.consultarCliente;
        UnityEngine.Object.Destroy(rutCliente.TipoCliente.gameObject);
        rutCliente.TipoCliente = ot.ClienteOTH.TipoCliente;
        // The lookup's private Contenido input is wired like a BuscadorRut box: CheckRut on each
        // change and AssingStringValue when editing ends.
        TMPro.TMP_InputField rutIngresado = (TMPro.TMP_InputField)typeof(ConsultarCliente).GetField("Contenido", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rutCliente);
        rutIngresado.onValueChanged.AddPersistentListener(rutCliente, "CheckRut");
        rutIngresado.onEndEdit.AddPersistentListener(rutCliente, "AssingStringValue");
        Fila_ServicioOperador filaOperador = ot.ServicioOperador.filaServicioOperador;
        // Row template states in index order Sin Iniciar 0, En Progreso 1, En Pausa 2, Realizado
        // 3. Any change calls ActualizarEstadoServicio on the row.
        filaOperador.EstadoServicio.options = opciones("Sin Iniciar|En Progreso|En Pausa|Realizado");
        filaOperador.EstadoServicio.onValueChanged.AddPersistentListener(filaOperador, "ActualizarEstadoServicio");
        // Same admin prompt as for branch discounts. The AdministradorAutorizado entries include
        // OTHandler.HabilitarOT.
        ot.ModalAdmin.AddPersistentListener(escena[nameof(ModalAdmin)].gameObject, "SetActive", true);
        ot.ModalAdmin.AddPersistentListener(escena[nameof(ModalAdmin)], "ValidarOtros");
        Encabezados(ot.POS.ItemsTransform, ot.POS.ItemsTransformServicios, ot.ServicioOperador.ItemsTransform, ((ListasOTHandler)escena[nameof(ListasOTHandler)]).ColumnTransform,
            ((VistaListas)escena[nameof(VistaListas)]).CarrosTransform, ((ServiciosOperadorHandler)escena[nameof(ServiciosOperadorHandler)]).StockContent);
        // Reportes, retiros e impresión: el retiro pide la clave de un administrador en ModalAdmin; sus Campos (con el largo
        // que la escena les daba) y la fila de títulos de las listas de los informes
        VistaRetiro retiro = (VistaRetiro)escena[nameof(VistaRetiro)];
        // The withdrawal opens the same modal but calls ValidarRetiro. The
        // AdministradorAutorizaRetiro entries then run VistaRetiro.GenerarRetiro and close the
        // modal.
        retiro.ModalAdmin.AddPersistentListener(escena[nameof(ModalAdmin)].gameObject, "SetActive", true);
        retiro.ModalAdmin.AddPersistentListener(escena[nameof(ModalAdmin)], "ValidarRetiro");
        // Only the withdrawal form of this group gets its Campo fields collected.
        Formulario(retiro);
        ReporteDeVentaHandler reporteVentas = (ReporteDeVentaHandler)escena[nameof(ReporteDeVentaHandler)];
        // Both report screens expose a field named ventasTransform, and the sales report adds two
        // lists of its own.
        Encabezados(((ReporteDelDia)escena[nameof(ReporteDelDia)]).ventasTransform, ((ReporteDelMes)escena[nameof(ReporteDelMes)]).ventasTransform, reporteVentas.ItemsTransform, reporteVentas.CategoriasTransform);
        // Configuración: las resoluciones de la ventana, en el orden en que las lee GetResolucionSeleccionada
        ((Configuracion)escena[nameof(Configuracion)]).resolucionDropdown.AddOptions(new List<string> { "1280x720", "1366x768", "1920x1080", "3840x2160" });

        // Solo la escucha que abre una pantalla (con las del mismo evento) queda fuera de ella; las demás viven dentro, como en la escena
        // (y las que piden las cajas de la sucursal elegida al entrar o al cambiarla, con la pantalla de sucursales cerrada)
        HashSet<string> aperturas = new HashSet<string>(Escuchas.Where(e => e.Contains(".SetActive(true)")).Select(e => Partes(e)[0] + " " + Partes(e)[1]))
            { "LoginSuccessful SucursalesHandler", "CambioDeSucursalExitoso SucursalesHandler" };
        // aperturas holds an "Event Class" key for every entry containing ".SetActive(true)". For
        // example, "modificarSucursal -> VistaSucursal.SetActive(true)" yields "modificarSucursal
        // VistaSucursal", so both modificarSucursal entries for VistaSucursal stay at the root.
        // The two SucursalesHandler keys are added by hand. A listener whose key is not in the set
        // becomes a child of its target and is inactive in the hierarchy while that target is
        // inactive.
        foreach (string escucha in Escuchas)
        {
            // p[0] is the event name, p[1] is the escena key of the target and p[2] is the method
            // name or the SetActive text.
            string[] p = Partes(escucha);
            // Throws KeyNotFoundException if the target named in the entry was never registered.
            Component destino = escena[p[1]];
            // The GameObject is named after the whole entry string. The loop that follows this one
            // finds the VistaCliente listeners by that name and moves them under ClientesHandler.
            GameObject go = new GameObject(escucha);
            // Created inactive so its listener component is fully configured before the object is
            // activated at 449.
            go.SetActive(false);
            if (!aperturas.Contains(p[0] + " " + p[1])) go.transform.SetParent(destino.transform);
            // Looks for a field named after the event, first on the loaded components' types, then
            // on every type in this assembly. The first such field whose type derives from
            // ScriptableObject gives the event type; when none is found, GameEventIntSO is used.
            Type evento = escena.Values.Select(c => c.GetType()).Concat(typeof(Arranque).Assembly.GetTypes()) // las filas también levantan eventos
                .Select(t => t.GetField(p[0], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)).FirstOrDefault(f => f != null && typeof(ScriptableObject).IsAssignableFrom(f.FieldType))
                ?.FieldType ?? typeof(GameEventIntSO); // los eventos propios de las filas de descuento del servicio
            // Picks the first type in GameEventListener's assembly whose public Event field has
            // exactly that event type. First throws InvalidOperationException if there is none.
            Type tipoEscucha = typeof(GameEventListener).Assembly.GetTypes().First(t => t.GetField("Event")?.FieldType == evento);
            Component escuchador = go.AddComponent(tipoEscucha);
            // The Event field gets the asset named like the event, loaded with the type found
            // above.
            tipoEscucha.GetField("Event").SetValue(escuchador, Host.Asset(evento, p[0]));
            // A fresh Response object is created with the exact type the listener's Response field
            // declares.
            UnityEngine.Events.UnityEventBase respuesta = (UnityEngine.Events.UnityEventBase)Activator.CreateInstance(tipoEscucha.GetField("Response").FieldType);
            // Only the exact text "SetActive(true)" gives true; "SetActive(false)", or any other
            // text starting with "SetActive(", gives false.
            if (p[2].StartsWith("SetActive("))
                respuesta.AddPersistentListener(destino.gameObject, "SetActive", p[2] == "SetActive(true)");
            else
                respuesta.AddPersistentListener(destino, p[2]);
            // Response is stored only after its listener has been added.
            tipoEscucha.GetField("Response").SetValue(escuchador, respuesta);
            // Switched on last, once Event and Response are both set.
            go.SetActive(true);
        }
        // Clientes, proveedores y servicios: los formularios de cliente se abren con los datos pedidos desde la pantalla de clientes
        // (sus escuchas viven en ella; así la búsqueda de empresa de un proveedor no los abre)
        foreach (string respuesta in new[] { "RespuestaDatosPersona", "RespuestaDatosEmpresa" })
            foreach (GameEventListener escucha in ((List<GameEventListener>)typeof(GameEventSO).GetField("eventListeners", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.Asset<GameEventSO>(respuesta))).ToList())
                if (escucha.name.Contains("VistaCliente")) escucha.transform.SetParent(escena[nameof(ClientesHandler)].transform);
    }

    // Sucursales, plazas, cajas y colaboradores: un buscador de RUT (ConsultarRutCliente) dentro de una vista, con su propio
    // evento ConsultarRut (respondido por ApiController.consulta) y su campo cableado como en la escena
    static ConsultarRutCliente BuscadorRut(Component vista, string nombre, string consulta)
    {
        ConsultarRutCliente buscador = Host.Load<ConsultarRutCliente>(false);
        buscador.name = nombre;
        buscador.transform.SetParent(vista.transform);
        // Registered under nombre, not the type name. This is what lets the entries
        // "RespuestaConsultaPersona -> BuscadorRut…" and "RespuestaConsultaCliente ->
        // BuscarEmpresa…" resolve. The call must happen before the listener loop in CrearEscena.
        escena[nombre] = buscador;
        // The RUT input is a private field read by reflection: CheckRut runs on every change and
        // AssingStringValue when editing ends.
        TMPro.TMP_InputField rut = (TMPro.TMP_InputField)typeof(ConsultarRutCliente).GetField("Contenido", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(buscador);
        rut.onValueChanged.AddPersistentListener(buscador, "CheckRut");
        rut.onEndEdit.AddPersistentListener(buscador, "AssingStringValue");
        // Each box raises its own event asset, named like the box, so BuscadorRut, BuscarEmpresa
        // and BuscadorRutDocumento do not trigger one another's queries.
        buscador.ConsultarRut = Host.Asset<GameEventStringSO>(nombre);
        // The string listener sits on the box's own GameObject and forwards the event to the
        // ApiController method named by consulta, for example ConsultarRutPersona.
        GameEventStringListener escucha = (GameEventStringListener)buscador.gameObject.AddComponent(typeof(GameEventStringListener));
        escucha.Event = buscador.ConsultarRut;
        escucha.Response = new StringEvent();
        escucha.Response.AddPersistentListener(escena[nameof(ApiController)], consulta);
        // Returned active; callers that replace a destroyed view field store its GameObject.
        buscador.gameObject.SetActive(true);
        return buscador;
    }

    // La fila de títulos que conservan las listas (su limpieza empieza en el hijo 1)
    static void Encabezados(params Transform[] listas)
    {
        // Each list gets one empty child named "Encabezado". SetParent appends it at the end, so
        // it becomes child 0 only when the list has no children yet. A null entry throws
        // NullReferenceException.
        foreach (Transform lista in listas) new GameObject("Encabezado").transform.SetParent(lista);
    }

    // Los Campos de un formulario, en su lista Campo[] y con el largo que la escena les daba
    static FieldInfo[] Formulario(Component vista)
    {
        // Takes the view's own public and private instance fields; private fields declared in base
        // classes are not returned by this call.
        FieldInfo[] campos = vista.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        // Every field typed Campo is collected, including ones still holding null.
        Campo[] propios = campos.Where(f => f.FieldType == typeof(Campo)).Select(f => (Campo)f.GetValue(vista)).ToArray();
        // Only the first Campo[] field found receives the array; views without one are left
        // unchanged.
        campos.FirstOrDefault(f => f.FieldType == typeof(Campo[]))?.SetValue(vista, propios);
        // Every collected Campo gets the same 60-character limit; a null entry would throw here.
        foreach (Campo c in propios) c.maxCharacters = 60;
        // Returned so callers can keep wiring buttons and dropdowns from the same field list.
        return campos;
    }

    /// <summary>
    /// For example, "Modal -&gt; ModalHandler.UpdateOutText" gives ["Modal", "ModalHandler",
    /// "UpdateOutText"]. "X -&gt; C.SetActive(true)" gives "SetActive(true)" as the third part.
    /// </summary>
    static string[] Partes(string escucha)
    {
        // Without " -> " there is no lados[1], and reading it throws IndexOutOfRangeException.
        string[] lados = escucha.Split(new[] { " -> " }, StringSplitOptions.None);
        // Splits at the first dot only. Without a dot, IndexOf returns -1 and Substring throws
        // ArgumentOutOfRangeException.
        int punto = lados[1].IndexOf('.');
        return new[] { lados[0], lados[1].Substring(0, punto), lados[1].Substring(punto + 1) };
    }

    /// <summary>
    /// A typed wrapper over the non-generic overload; the cast cannot fail, because the registered
    /// component is the one loaded for typeof(T).
    /// </summary>
    static T Cargar<T>(bool activo) where T : Component
    {
        return (T)Cargar(typeof(T), activo);
    }

    /// <summary>
    /// The activo flag goes straight to Host.Load.
    /// </summary>
    static Component Cargar(Type tipo, bool activo)
    {
        Component c = Host.Load(tipo, activo);
        // Keyed by the simple type name, so two types sharing a name in different namespaces would
        // overwrite each other, and the last one wins.
        escena[tipo.Name] = c;
        return c;
    }
}
