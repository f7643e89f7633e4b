/*
 * Holds, as part of ApiController, the server addresses and route paths for its HTTP calls, plus a
 * few small request-body types and an HTTP verb enum. Two base addresses are kept, one on the
 * local machine and one remote. Each route starts with a slash and carries no host, so a full
 * address is one base string followed by one route. Routes are grouped by resource: clients,
 * branches and cash registers, withdrawals, staff, catalog data, business records, stock,
 * products, login, documents, suppliers and services. Most routes are public; the service and bulk
 * product ones are private, so only code inside this partial class can reach them.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using TMPro;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Base address for an API on this machine; the fixed port has to match the one the local
    /// server listens on.
    /// </summary>
    public readonly string LOCAL_API = "https://localhost:32771";
    /// <summary>
    /// Remote base address, the alternative to the local one above.
    /// </summary>
    public readonly string CLOUD_API = "https://cloud-api.example";
    public readonly string GET_CLIENTES = "/api/Cliente/TraerClientes";
    public readonly string CONSULTA_CLIENTE = "/api/Cliente/ConsultaCliente";
    public readonly string ALTA_CLIENTE_PERSONA = "/api/Cliente/ActualizaClientePersona";
    public readonly string ALTA_CLIENTE_EMPRESA = "/api/Cliente/ActualizaClienteEmpresa";
    public readonly string DATA_PERSONA = "/api/Cliente/ObtenerDatosPersona";
    public readonly string DATA_EMPRESA = "/api/Cliente/ObtenerDatosEmpresa";

    public readonly string GET_SUCURSALES = "/api/Sucursal/TraerSucursales";
    public readonly string ALTA_SUCURSAL = "/api/Sucursal/ActualizarSucursal";
    public readonly string GET_CAJAS_POR_SUCURSAL = "/api/Sucursal/TraerCajasPorSucursal";
    public readonly string ALTA_CAJA = "/api/Sucursal/ActualizarCaja";

    /// <summary>
    /// Withdrawal routes sit under the branch controller path rather than a controller of their
    /// own.
    /// </summary>
    public readonly string GET_RETIROS_MES = "/api/Sucursal/TraerRetirosPorMes";
    public readonly string GET_RETIROS_DIA = "/api/Sucursal/TraerRetirosPorCajaYDia";
    public readonly string ALTA_RETIRO = "/api/Sucursal/IngresarRetiro";

    public readonly string GET_CARGOS = "/api/Cargo/TraerCargos";
    public readonly string GET_COLABORADORES = "/api/Colaborador/TraerColaboradores";
    public readonly string ALTA_COLABORADOR = "/api/Colaborador/AltaOModificarColaborador";

    public readonly string GET_CATEGORIAS = "/api/Categoria/TraerCategoriasConSubcategorias";
    public readonly string ALTA_CATEGORIA = "/api/Categoria/AltaOModificacionCategoria";
    public readonly string ALTA_SUBCATEGORIA = "/api/categoria/AltaOModificacionSubcategoria";

    public readonly string GET_MARCAS = "/api/Marca/TraerMarcas";
    public readonly string ALTA_MARCA = "/api/Marca/AltaOModificacion";

    public readonly string GET_MEDIDAS = "/api/Medida/TraerMedidas";
    public readonly string ALTA_MEDIDA = "/api/Medida/AltaOModificacion";

    public readonly string GET_ORIGENES = "/api/Origen/TraerOrigenes";
    public readonly string ALTA_ORIGEN = "/api/Origen/AltaOModificacion";

    /// <summary>
    /// Business-record routes, including a template route and bulk-load routes next to the
    /// single-record ones.
    /// </summary>
    public readonly string ALTA_NEGOCIO = "/api/Negocio/AltaNegocio";
    public readonly string OBTENER_ULTIMO_NEGOCIO = "/api/Negocio/ObtenerUltimoNegocio";
    public readonly string OBTENER_HISTORIAL_NEGOCIO = "/api/Negocio/ObtenerHistorialNegocio";
    public readonly string POST_CARGA_MASIVA_NEGOCIOS = "/api/Negocio/CargaMasivaNegocios";
    public readonly string GET_PLANILLA_NEGOCIOS = "/api/Negocio/GenerarPlantillaCargaMasivaNegocios";
    public readonly string POST_CARGA_NEGOCIO_FACTURA = "/api/Negocio/CargarNegocioFactura";
    public readonly string OBTENER_ULTIMOS_NEGOCIOS = "/api/Negocio/ObtenerUltimosNegocios";

    public readonly string OBTENER_ULTIMO_STOCK = "/api/Stock/ObtenerUltimoStockPorProductoYUbicacion";
    public readonly string ALTA_MODIFICAR_UBICACION_STOCK = "/api/Stock/AltaOModificarUbicacionStock";
    public readonly string TRAER_UBICACIONES_SUCURSAL = "/api/Stock/TraerUbicacionesPorSucursal";
    public readonly string AGREGAR_STOCK = "/api/Stock/AgregarStock";

    public readonly string TRAER_PRODUCTOS_NEGOCIO = "/api/Producto/TraerProductosNegocio";
    public readonly string ALTA_MODIFICACION_PRODUCTO = "/api/Producto/AltaOModificacionProducto";

    public readonly string PERMISO_ADMIN = "/api/Login/ValidarAdministrador";
    public readonly string LOGIN = "/api/Login/ColaboradorLogin";
    public readonly string GET_PLAZAS = "/api/Plaza/ListarPlazas";
    public readonly string ALTA_PLAZA = "/api/Plaza/AltaOModificacionPlaza";

    public readonly string GET_DOCUMENTOS = "/api/Documento/TraerDocumentosConListaItems";
    public readonly string ALTA_DOCUMENTO = "/api/Documento/CrearOModificarDocumento";

    public readonly string GET_DOCUMENTOS_DIA = "/api/Documento/TraerDocumentosDiaActual";
    public readonly string GET_DOCUMENTOS_SEMANA = "/api/Documento/TraerDocumentosSemanaActual";

    public readonly string ALTA_PAGO = "/api/Documento/RegistrarPagoYActualizarDocumento";

    public readonly string GET_PROVEEDORES_POR_PRODUCTO = "/api/Proveedor/TraerProveedoresPorProducto";

    /// <summary>
    /// Unlike the routes above, these are private, so only members of this partial class can use
    /// them.
    /// </summary>
    private readonly string ALTA_SERVICIO = "/api/Servicio/AltaOModificarServicio";
    private readonly string OBTENER_SERVICIOS = "/api/Servicio/TraerServiciosPorSucursal";

    private readonly string TRAER_TIPOSERVICIO = "/api/Servicio/TraerTodosLosTiposDeServicio";
    private readonly string ALTA_TIPOSERVICIO = "/api/Servicio/AltaOModificarTipoServicio";



    private readonly string GET_PLANILLA_PRODUCTOS = "/api/Producto/GenerarPlantillaCargaMasivaProductos";
    private readonly string CARGA_MASIVA_PRODUCTOS = "/api/Producto/CargaMasivaProductos";

    /// <summary>
    /// Request body carrying a rut as a public field, which both Unity's JsonUtility and
    /// Newtonsoft.Json serialize.
    /// </summary>
    [Serializable]
    public class CredencialesCliente
    {
        public string rut;
    }
    /// <summary>
    /// Same single rut value, but as a property: Newtonsoft.Json serializes it, while Unity's
    /// JsonUtility ignores properties and would emit an empty object.
    /// </summary>
    [Serializable]
    public class ConsultaPersonaViewModel
    {
        public string rut { get; set; }
    }
    /// <summary>
    /// No [Serializable] attribute here; Newtonsoft.Json does not need one, while Unity's
    /// JsonUtility would skip these properties regardless.
    /// </summary>
    public class IdProductoSucursalViewModel
    {
        public int IdProducto { get; set; }
        public int IdSucursal { get; set; }
    }
    public class IdProductoViewModel
    {
        public int IdProducto { get; set; }
    }
    /// <summary>
    /// Explicit values 0 to 3 keep each verb's integer stable wherever the enum is cast or stored
    /// as a number.
    /// </summary>
    public enum RequestType
    {
        GET = 0,
        POST = 1,
        PUT = 2,
        DELETE = 3
    }
}
