/*
 * Sends the app's stock, supplier and discount requests to the backend as Unity coroutines and
 * turns the JSON replies into shared state and UI events. Each public entry method only starts a
 * coroutine. The coroutine builds a request through CreateRequestData, waits on SendWebRequest,
 * parses the body with SimpleJSON and branches on the reply's `success` flag. Read requests
 * rebuild lists on DataManager.Instance and then raise a "received" event so listeners can read
 * those lists. Write requests raise a success event, and most of them first show the server's
 * `mensaje` in Modal. Every failure path raises OffCargaScreen, and most also report through
 * Modal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;


public partial class ApiController : MonoBehaviour
{
    #region STOCK

    /// <summary>
    /// Returns as soon as the coroutine is started, so the caller learns the outcome only through
    /// the raised events, never through a return value.
    /// </summary>
    public void ActualizarStockMultiple(ListaStockParaActualizarViewModel model)
    {
        StartCoroutine(ActualizarStockMultipleAPI(model));
    }

    private IEnumerator ActualizarStockMultipleAPI(ListaStockParaActualizarViewModel model)
    {
        string uri = DEFAULT_API + ACTUALIZAR_STOCK_MULTIPLE;
        using UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);

        // Suspends the coroutine until the request finishes. The using declaration disposes the
        // request only when the coroutine ends, so downloadHandler.text is still readable below.
        yield return request.SendWebRequest();

        // Only logs the outcome under the last URI segment and does not stop processing, so a
        // transport error still reaches the parse below and is handled there.
        PrintResult(request, uri);

        string jsonResult = request.downloadHandler.text;

        try
        {
            var node = JSON.Parse(jsonResult);

            // When success is false, the coroutine hides the loading screen and stops. No server
            // error text is shown to the user; only a fixed warning is logged.
            if (node["success"].AsBool == false)
            {
                OffCargaScreen.Raise();
                Debug.LogWarning("Problema al Actualizar Stock");
                yield break;
            }

            // On success only StockModificacionOAltaExitoso is raised; this branch does not raise
            // the loading-screen event.
            StockModificacionOAltaExitoso.Raise();
            Debug.LogWarning("StockActualziadoExitosamente");
        }
        catch (Exception ex)
        {
            // Any exception from parsing or from the event calls is logged, hides the loading
            // screen and puts the full exception text, including the stack trace, into Modal.
            Debug.Log($"Error {ex}");
            OffCargaScreen.Raise();
            Modal.Raise($"Error {ex}");
        }
    }

    #endregion

    #region PROVEEDOR

    /// <summary>
    /// Starts the lookup of supplier ids linked to one product; the ids are delivered through
    /// proveedoresProductoConsultados and ListaProveedoresProductoRecibida.
    /// </summary>
    public void TraerProveedoresPorProducto(int idProducto)
    {
        StartCoroutine(TraerProveedoresPorProductoAPI(idProducto));
    }

    private IEnumerator TraerProveedoresPorProductoAPI(int idProducto)
    {
        string uri = DEFAULT_API + GET_PROVEEDORES_POR_PRODUCTO;

        using UnityWebRequest req = CreateRequestData(uri, RequestType.POST, new IdProductoViewModel() { IdProducto = idProducto });

        // The product id travels in a POST body built from IdProductoViewModel, not in the URI.
        yield return req.SendWebRequest();

        // The shared list is emptied before the reply is checked. On any failure it therefore
        // stays empty and does not keep the previous product's suppliers.
        DataManager.Instance.proveedoresProductoConsultados.Clear();

        try
        {
            JSONNode node = JSON.Parse(req.downloadHandler.text);

            if (node["success"].AsBool == false)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)node["error"]);
                yield break;
            }

            // objetoGenerico is expected to be a flat array of supplier ids, and each entry is
            // read with AsInt. For example, [3, 7] adds 3 and then 7 to the list.
            foreach (var item in node["objetoGenerico"].AsArray)
            {
                int id = ((SimpleJSON.JSONNode)item).AsInt;
                DataManager.Instance.proveedoresProductoConsultados.Add(id);
            }

            // Listeners read proveedoresProductoConsultados after this event. This success path
            // does not hide the loading screen.
            ListaProveedoresProductoRecibida.Raise();
            Debug.Log("Rescate de IDs de Proveedores Exitoso");
        }
        catch (Exception ex)
        {
            Debug.Log($"Error {ex}");
            OffCargaScreen.Raise();
            Modal.Raise($"Error {ex}");
        }
    }

    /// <summary>
    /// Sends one supplier for insert or update; the same view model and endpoint serve both cases.
    /// </summary>
    public void AgregarOModificarProveedor(AgregarOModificarProveedorViewModel viewModel)
    {
        StartCoroutine(AgregarOModificarProveedorAPI(viewModel));
    }

    private IEnumerator AgregarOModificarProveedorAPI(AgregarOModificarProveedorViewModel viewModel)
    {
        string uri = DEFAULT_API + POST_AGREGAR_O_MODIFICAR_PROVEEDOR;

        using UnityWebRequest req = CreateRequestData(uri, RequestType.POST, viewModel);

        // The reply body is read right after this wait; no PrintResult logging is done for this
        // request.
        yield return req.SendWebRequest();

        try
        {
            JSONNode node = JSON.Parse(req.downloadHandler.text);

            if (node["success"].AsBool == false)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)node["error"]);
                yield break;
            }
            
            // Only the success event is raised. Nothing from the reply body is stored on
            // DataManager here.
            ProveedorModificacionOAltaExitoso.Raise();
            Debug.Log("Alta o Modificación del Proveedor Exitoso");
        }
        catch (Exception ex)
        {
            Debug.Log($"Error {ex}");
            OffCargaScreen.Raise();
            Modal.Raise($"Error {ex}");
        }
    }

    /// <summary>
    /// Starts TraerTodosLosProveedoresAPI, which rebuilds DataManager.Instance.proveedores from the
    /// full supplier list.
    /// </summary>
    public void ListarProveedores()
    {
        StartCoroutine(TraerTodosLosProveedoresAPI());
    }

    private IEnumerator TraerTodosLosProveedoresAPI()
    {
        string uri = DEFAULT_API + GET_PROVEEDORES;

        using UnityWebRequest req = CreateRequestData(uri, RequestType.GET, null);

        // This is a GET with null data, so CreateRequestData attaches no upload handler and the
        // request has no body.
        yield return req.SendWebRequest();

        // Cleared before parsing, so a failed or malformed reply leaves proveedores empty rather
        // than stale.
        DataManager.Instance.proveedores.Clear();

        try
        {
            JSONNode node = JSON.Parse(req.downloadHandler.text);

            if (node["success"].AsBool == false)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)node["error"]);
                yield break;
            }

            // Each array element becomes one Proveedor, added in the order the server sends them.
            foreach (JSONNode item in node["objetoGenerico"].AsArray)
            {
                // Stays null, not an empty list, when the item has no idProductosProveedor array,
                // so code reading IdProductosProveedor must handle null.
                List<int> idProductos = null;

                // Verificar si idProductosProveedor existe y es un arreglo
                if (item["idProductosProveedor"] != null && item["idProductosProveedor"].IsArray)
                {
                    idProductos = new List<int>();
                    foreach (JSONNode producto in item["idProductosProveedor"].AsArray)
                    {
                        idProductos.Add(producto.AsInt);
                    }
                }

                // The nested empresa, direccion and contacto objects are read by chained indexing,
                // and their string fields use the node's implicit string conversion.
                Proveedor proveedor = new Proveedor
                {
                    Id = item["id"].AsInt,
                    Empresa = new Empresa
                    {
                        rut_empresa = item["empresa"]["rut_empresa"],
                        razon_social = item["empresa"]["razon_social"],
                        giro = item["empresa"]["giro"],
                        direccion = new Direccion
                        {
                            direccion = item["empresa"]["direccion"]["direccion"],
                            comuna = item["empresa"]["direccion"]["comuna"],
                            ciudad = item["empresa"]["direccion"]["ciudad"]
                        },
                        contacto = new Contacto
                        {
                            telefono_principal = item["empresa"]["contacto"]["telefono_principal"],
                            telefono_secundario = item["empresa"]["contacto"]["telefono_secundario"],
                            email = item["empresa"]["contacto"]["email"]
                        }
                    },
                    IdProductosProveedor = idProductos,
                    Estado = item["estado"].AsBool
                };

                DataManager.Instance.proveedores.Add(proveedor);
            }

            // The loading screen is hidden before ListaProveedoresRecibida, so listeners run with
            // the list already filled.
            OffCargaScreen.Raise();
            ListaProveedoresRecibida.Raise();
        }
        catch (Exception ex)
        {
            Debug.Log($"Error {ex}");
            OffCargaScreen.Raise();
            Modal.Raise($"Error {ex}");
        }
        finally
        {
            // Runs after success, after the success=false yield break and after a caught
            // exception, so CompletarTarea is called once for every run of this coroutine.
            DataManager.Instance.CompletarTarea();
        }
    }

    #endregion


    #region Descuentos

    /// <summary>
    /// Loads the discounts active for one branch into DataManager.Instance.descuentosSucursal.
    /// </summary>
    public void ObtenerDescuentosActivosPorSucursal(int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosActivosPorSucursalAPI(idSucursal));
    }

    /// <summary>
    /// The coroutine is public, so other code can also start it directly or yield on it.
    /// </summary>
    public IEnumerator ObtenerDescuentosActivosPorSucursalAPI(int idSucursal)
    {
        // The endpoint path is written inline here instead of coming from a constant as in the
        // other requests.
        string uri = DEFAULT_API + "/api/Descuento/ObtenerDescuentosActivosPorSucursal";

        IdSucursalViewModel viewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        using UnityWebRequest request = CreateRequestData(uri, RequestType.POST, viewModel);
        yield return request.SendWebRequest();
        // Logs the outcome, and on success the whole reply body, before parsing.
        PrintResult(request, uri);
        string jsonResult = request.downloadHandler.text;

        try
        {
            // The root is cast to JSONObject, so a reply that parses to another node type throws
            // InvalidCastException and lands in the catch.
            JSONObject jsonResponse = (JSONObject)JSON.Parse(jsonResult);
            // On success=false the error is shown but descuentosSucursal is left untouched, so the
            // previous list survives; the finally still hides the loading screen.
            if (jsonResponse["success"].AsBool == false)
            {
                Modal.Raise((string)jsonResponse["error"]);
                yield break;
            }

            // Cleared only after success is confirmed, unlike the supplier lists, which are
            // cleared before parsing.
            DataManager.Instance.descuentosSucursal.Clear();
            foreach (var item in jsonResponse["objetoGenerico"].AsArray)
            {
                JSONNode descuentoNode = (JSONNode)item;
                // A JSON null in fechaInicio or fechaTermino becomes a null DateTime?, and any
                // other value goes through AsDateTime. fechaModificacion has no such check and is
                // always converted.
                Descuento descuento = new Descuento
                {
                    Id = descuentoNode["id"].AsInt,
                    IdSucursal = descuentoNode["idSucursal"].AsInt,
                    FechaInicio = !descuentoNode["fechaInicio"].IsNull ? (DateTime?)descuentoNode["fechaInicio"].AsDateTime : null,
                    FechaTermino = !descuentoNode["fechaTermino"].IsNull ? (DateTime?)descuentoNode["fechaTermino"].AsDateTime : null,
                    FechaModificacion = descuentoNode["fechaModificacion"].AsDateTime,
                    SinTermino = descuentoNode["sinTermino"].AsBool,
                    NombreDescuento = descuentoNode["nombreDescuento"],
                    Estado = descuentoNode["estado"].AsBool,
                    PorcentajeDescuento = descuentoNode["porcentajeDescuento"].AsFloat
                };
                DataManager.Instance.descuentosSucursal.Add(descuento);
            }
            // Raised only after every item has been added, so listeners see the complete list.
            DescuentosSucursalRecibidos.Raise();
        }
        catch (Exception ex)
        {
            // Only ex.Message is shown here, not the full exception text used by the stock and
            // supplier requests.
            Modal.Raise($"Error al obtener los descuentos activos por sucursal: {ex.Message}");
        }
        finally
        {
            // The finally hides the loading screen on every exit: success, the success=false yield
            // break, and a caught exception.
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Creates a discount tied to a branch; the outcome arrives through Modal and
    /// DescuentoSucursalCreacionExitosa.
    /// </summary>
    public void CrearDescuentoSucursal(ViewModelDescuentoSucursal model)
    {
        StartCoroutine(CrearDescuentoSucursalAPI(model));
    }

    public IEnumerator CrearDescuentoSucursalAPI(ViewModelDescuentoSucursal model)
    {
        string path = DEFAULT_API + ALTA_DESCUENTO_SUCURSAL;

        using UnityWebRequest request = CreateRequestData(path, RequestType.POST, model);

        yield return request.SendWebRequest();

        string result = request.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(result);
            if (jsonResponse["success"].AsBool == false)
            {
                Modal.Raise((string)jsonResponse["error"]);
                yield break;
            }
            // Shows the server's mensaje and then raises the success event; both happen before the
            // finally hides the loading screen.
            Modal.Raise((string)jsonResponse["mensaje"]);
            DescuentoSucursalCreacionExitosa.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise($"Error al crear el descuento y relacionarlo con la sucursal: {ex.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Creates a discount and links it to a product in one request.
    /// </summary>
    public void CrearDescuentoYRelacionarProducto(CrearDescuentoYRelacionarProductoViewModel model)
    {
        StartCoroutine(CrearDescuentoYRelacionarProductoAPI(model));
    }

    /// <summary>
    /// Follows the same flow as CrearDescuentoSucursalAPI, with ALTA_DESCUENTO_PRODUCTO as the
    /// endpoint and DescuentoProductoCreacionOModificacionExitoso as the success event.
    /// </summary>
    public IEnumerator CrearDescuentoYRelacionarProductoAPI(CrearDescuentoYRelacionarProductoViewModel model)
    {
        string path = DEFAULT_API + ALTA_DESCUENTO_PRODUCTO;

        using UnityWebRequest request = CreateRequestData(path, RequestType.POST, model);

        yield return request.SendWebRequest();

        string result = request.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(result);
            if (jsonResponse["success"].AsBool == false)
            {
                Modal.Raise((string)jsonResponse["error"]);
                yield break;
            }
            Modal.Raise((string)jsonResponse["mensaje"]);
            DescuentoProductoCreacionOModificacionExitoso.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise($"Error al crear el descuento y relacionarlo con el producto: {ex.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Creates a discount and links it to a service in one request.
    /// </summary>
    public void CrearDescuentoYRelacionarServicio(CrearDescuentoYRelacionarServicioViewModel model)
    {
        StartCoroutine(CrearDescuentoYRelacionarServicioAPI(model));
    }

    /// <summary>
    /// Follows the same flow as the product variant, with ALTA_DESCUENTO_SERVICIO as the endpoint
    /// and DescuentoServicioCreacionOModificacionExitoso as the success event.
    /// </summary>
    public IEnumerator CrearDescuentoYRelacionarServicioAPI(CrearDescuentoYRelacionarServicioViewModel model)
    {
        string path = DEFAULT_API + ALTA_DESCUENTO_SERVICIO;

        using UnityWebRequest request = CreateRequestData(path, RequestType.POST, model);

        yield return request.SendWebRequest();

        string result = request.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(result);
            if (jsonResponse["success"].AsBool == false)
            {
                Modal.Raise((string)jsonResponse["error"]);
                yield break;
            }
            Modal.Raise((string)jsonResponse["mensaje"]);
            DescuentoServicioCreacionOModificacionExitoso.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise($"Error al crear el descuento y relacionarlo con el servicio: {ex.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// One entry point serves both creating and changing a discount; the server decides from the
    /// Descuento it receives.
    /// </summary>
    public void CrearOModificarDescuento(Descuento model)
    {
        StartCoroutine(CrearOModificarDescuentoAPI(model));
    }

    /// <summary>
    /// The Descuento itself is the body. Because of NullValueHandling.Ignore, a null FechaInicio or
    /// FechaTermino is left out of the JSON instead of being sent as null.
    /// </summary>
    public IEnumerator CrearOModificarDescuentoAPI(Descuento model)
    {
        string path = DEFAULT_API + ALTA_DESCUENTO;

        using UnityWebRequest request = CreateRequestData(path, RequestType.POST, model);

        yield return request.SendWebRequest();

        string result = request.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(result);
            if (jsonResponse["success"].AsBool == false)
            {
                Modal.Raise((string)jsonResponse["error"]);
                yield break;
            }
            Modal.Raise((string)jsonResponse["mensaje"]);
            DescuentoCreacionOModificacionExitoso.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise($"Error al crear/modificar descuento: {ex.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Deactivates one discount by id; the result is reported through Modal and
    /// DescuentoBajaExitosa.
    /// </summary>
    public void DarBajaDescuento(int idDescuento)
    {
        StartCoroutine(DarBajaDescuentoAPI(idDescuento));
    }

    public IEnumerator DarBajaDescuentoAPI(int idDescuento)
    {
        string path = DEFAULT_API + BAJA_DESCUENTO;

        // The id is wrapped in IdDescuentoViewModel so the body is a JSON object rather than a
        // bare number.
        IdDescuentoViewModel viewModel = new IdDescuentoViewModel { IdDescuento = idDescuento };

        using UnityWebRequest request = CreateRequestData(path, RequestType.POST, viewModel);

        yield return request.SendWebRequest();

        string result = request.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(result);
            if (jsonResponse["success"].AsBool == false)
            {
                Modal.Raise((string)jsonResponse["error"]);
                yield break;
            }
            Modal.Raise((string)jsonResponse["mensaje"]);
            DescuentoBajaExitosa.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise($"Error al dar de baja el descuento: {ex.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Loads the product discounts for one branch into DataManager.Instance.descuentosProductos.
    /// </summary>
    public void ObtenerDescuentosProductosPorSucursal(int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosProductosPorSucursalAPI(idSucursal));
    }

    public IEnumerator ObtenerDescuentosProductosPorSucursalAPI(int idSucursal)
    {
        string path = DEFAULT_API + LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS;

        IdSucursalViewModel viewModel = new IdSucursalViewModel { IdSucursal = idSucursal };

        using UnityWebRequest request = CreateRequestData(path, RequestType.POST, viewModel);

        yield return request.SendWebRequest();

        string result = request.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(result);
            if (jsonResponse["success"].AsBool == false)
            {
                Modal.Raise((string)jsonResponse["error"]);
                yield break;
            }

            // Cleared only after success is confirmed, so a failed reply keeps the previous list.
            DataManager.Instance.descuentosProductos.Clear();
            foreach (JSONNode item in jsonResponse["objetoGenerico"].AsArray)
            {
                // The dates are cast from AsDateTime, so they always hold a value here. Unlike
                // ObtenerDescuentosActivosPorSucursalAPI, a JSON null is not turned into null.
                DescuentoProductoViewModel descuentoProducto = new DescuentoProductoViewModel
                {
                    IdDescuentoProducto = item["idDescuentoProducto"].AsInt,
                    IdDescuento = item["idDescuento"].AsInt,
                    NombreDescuento = item["nombreDescuento"],
                    PorcentajeDescuento = item["porcentajeDescuento"].AsFloat,
                    FechaInicio = (DateTime?)item["fechaInicio"].AsDateTime,
                    FechaTermino = (DateTime?)item["fechaTermino"].AsDateTime,
                    IdProducto = item["idProducto"].AsInt,
                    NombreProducto = item["nombreProducto"],
                    DescripcionProducto = item["descripcionProducto"]
                };
                DataManager.Instance.descuentosProductos.Add(descuentoProducto);
            }
            DescuentosProductosRecibidos.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise($"Error al obtener descuentos de productos: {ex.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Loads the service discounts for one branch into DataManager.Instance.descuentosServicios.
    /// </summary>
    public void ObtenerDescuentosServiciosPorSucursal(int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosServiciosPorSucursalAPI(idSucursal));
    }

    public IEnumerator ObtenerDescuentosServiciosPorSucursalAPI(int idSucursal)
    {
        string path = DEFAULT_API + LISTA_DESCUENTOS_SERVICIOS_ACTIVOS;

        IdSucursalViewModel viewModel = new IdSucursalViewModel { IdSucursal = idSucursal };

        using UnityWebRequest request = CreateRequestData(path, RequestType.POST, viewModel);

        yield return request.SendWebRequest();

        string result = request.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(result);
            if (jsonResponse["success"].AsBool == false)
            {
                Modal.Raise((string)jsonResponse["error"]);
                yield break;
            }
            DataManager.Instance.descuentosServicios.Clear();
            foreach (JSONNode item in jsonResponse["objetoGenerico"].AsArray)
            {
                // Items from this endpoint are read with snake_case keys such as
                // id_descuento_servicio, unlike the camelCase keys read for the product list.
                DescuentoServicioViewModel descuentoServicio = new DescuentoServicioViewModel
                {
                    IdDescuentoServicio = item["id_descuento_servicio"].AsInt,
                    IdDescuento = item["id_descuento"].AsInt,
                    NombreDescuento = item["nombre_descuento"],
                    PorcentajeDescuento = item["porcentaje_descuento"].AsFloat,
                    FechaInicio = (DateTime?)item["fecha_inicio"].AsDateTime,
                    FechaTermino = (DateTime?)item["fecha_termino"].AsDateTime,
                    IdServicio = item["id_servicio"].AsInt,
                    NombreServicio = item["nombre_servicio"],
                    DescripcionServicio = item["descripcion_servicio"]
                };
                DataManager.Instance.descuentosServicios.Add(descuentoServicio);
            }
            DescuentosServiciosRecibidos.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise($"Error al obtener descuentos de servicios: {ex.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Loads the active discounts for one product at one branch into descuentosProductosParticular.
    /// </summary>
    public void ObtenerDescuentosActivosPorProductoYSucursal(int idProducto, int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosActivosPorProductoYSucursalAPI(idProducto, idSucursal));
    }

    public IEnumerator ObtenerDescuentosActivosPorProductoYSucursalAPI(int idProducto, int idSucursal)
    {
        string path = DEFAULT_API + LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS_PARTICULAR;

        // Both ids go in a single POST body object.
        DescuentoProductoSucursalViewModel viewModel = new DescuentoProductoSucursalViewModel
        {
            IdProducto = idProducto,
            IdSucursal = idSucursal
        };

        using UnityWebRequest request = CreateRequestData(path, RequestType.POST, viewModel);

        yield return request.SendWebRequest();

        string result = request.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(result);
            if (jsonResponse["success"].AsBool == false)
            {
                Modal.Raise((string)jsonResponse["error"]);
                yield break;
            }

            DataManager.Instance.descuentosProductosParticular.Clear();
            foreach (JSONNode item in jsonResponse["objetoGenerico"].AsArray)
            {
                // The percentage is read from the key procentajeDescuento. Besides the dates, this
                // view model also keeps sinTermino and fechaModificacion.
                DescuentoActivoProductoViewModel descuentoProducto = new DescuentoActivoProductoViewModel
                {
                    IdDescuentoProducto = item["idDescuentoProducto"].AsInt,
                    IdDescuento = item["idDescuento"].AsInt,
                    NombreDescuento = item["nombreDescuento"],
                    PorcentajeDescuento = item["procentajeDescuento"].AsFloat,
                    FechaInicio = (DateTime?)item["fechaInicio"].AsDateTime,
                    FechaTermino = (DateTime?)item["fechaTermino"].AsDateTime,
                    SinTermino = item["sinTermino"].AsBool,
                    FechaModificacion = item["fechaModificacion"].AsDateTime,
                };
                DataManager.Instance.descuentosProductosParticular.Add(descuentoProducto);
            }
            DescuentosProductosParticularRecibidos.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise($"Error al obtener descuentos activos por producto y sucursal: {ex.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Loads the active discounts for one service at one branch into descuentosServiciosParticular.
    /// </summary>
    public void ObtenerDescuentosActivosPorServicioYSucursal(int idServicio, int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosActivosPorServicioYSucursalAPI(idServicio, idSucursal));
    }

    public IEnumerator ObtenerDescuentosActivosPorServicioYSucursalAPI(int idServicio, int idSucursal)
    {
        string path = DEFAULT_API + LISTA_DESCUENTOS_SERVICIOS_ACTIVOS_PARTICULAR;

        DescuentoServicioSucursalViewModel viewModel = new DescuentoServicioSucursalViewModel
        {
            IdServicio = idServicio,
            IdSucursal = idSucursal
        };

        using UnityWebRequest request = CreateRequestData(path, RequestType.POST, viewModel);

        yield return request.SendWebRequest();

        string result = request.downloadHandler.text;

        try
        {
            JSONObject jsonResponse = (JSONObject)JSON.Parse(result);
            if (jsonResponse["success"].AsBool == false)
            {
                Modal.Raise((string)jsonResponse["error"]);
                yield break;
            }

            DataManager.Instance.descuentosServiciosParticular.Clear();
            foreach (JSONNode item in jsonResponse["objetoGenerico"].AsArray)
            {
                // The percentage is read from the key procentajeDescuento into
                // ProcentajeDescuento; the other fields are read the same way as in the product
                // variant.
                DescuentoActivoServicioViewModel descuentoServicio = new DescuentoActivoServicioViewModel
                {
                    IdDescuentoServicio = item["idDescuentoServicio"].AsInt,
                    IdDescuento = item["idDescuento"].AsInt,
                    NombreDescuento = item["nombreDescuento"],
                    ProcentajeDescuento = item["procentajeDescuento"].AsFloat,
                    FechaInicio = (DateTime?)item["fechaInicio"].AsDateTime,
                    FechaTermino = (DateTime?)item["fechaTermino"].AsDateTime,
                    SinTermino = item["sinTermino"].AsBool,
                    FechaModificacion = item["fechaModificacion"].AsDateTime,
                };
                DataManager.Instance.descuentosServiciosParticular.Add(descuentoServicio);
            }
            DescuentosServiciosParticularRecibidos.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise($"Error al obtener descuentos activos por servicio y sucursal: {ex.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
        }
    }

    #endregion

    /// <summary>
    /// Builds a request that has not been sent yet. The enum name becomes the HTTP verb, so
    /// RequestType.POST gives "POST". A non-null data object is serialized to UTF-8 JSON as the
    /// body.
    /// </summary>
    private UnityWebRequest CreateRequestData(string path, RequestType type = RequestType.POST, System.Object data = null)
    {
        UnityWebRequest request = new UnityWebRequest(path, type.ToString());

        if (data != null)
        {
            // Null properties are left out of the uploaded body.
            byte[] bodyRaw = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            // The log serializes the object again without NullValueHandling.Ignore, so the logged
            // JSON can show null fields that the sent body omits.
            Debug.Log(JsonConvert.SerializeObject(data));
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        }

        // A buffer download handler is always attached, which is what lets every caller read
        // downloadHandler.text after the request completes.
        request.downloadHandler = new DownloadHandlerBuffer();
        // The JSON Content-Type header is set even when there is no body, as in the supplier GET.
        request.SetRequestHeader("Content-Type", "application/json");

        // The caller owns the returned request and must dispose it; every caller here does so with
        // a using declaration.
        return request;
    }

    /// <summary>
    /// Wraps SetRequestHeader; it has to be called before the request is sent for the header to go
    /// out.
    /// </summary>
    private void AttachHeader(UnityWebRequest request, string key, string value)
    {
        request.SetRequestHeader(key, value);
    }


    /// <summary>
    /// Logs a request's outcome and returns the same text, labeled with the last segment of the
    /// URI.
    /// </summary>
    public string PrintResult(UnityWebRequest uwr, string uri)
    {
        string parsedResult = "";
        // For "/api/Descuento/ObtenerDescuentosActivosPorSucursal" the split gives four pieces,
        // number is 3, and the label is "ObtenerDescuentosActivosPorSucursal". A trailing slash
        // would make the label empty.
        string[] pieces = uri.Split('/');
        int number = pieces.Length - 1;
        // A result with no case here, such as InProgress, returns the initial empty string and
        // logs nothing.
        switch (uwr.result)
        {
            case UnityWebRequest.Result.ConnectionError:
            case UnityWebRequest.Result.DataProcessingError:
                {
                    // Connection and data-processing failures share one message and are both
                    // logged as errors.
                    parsedResult = pieces[number] + ": Error: " + uwr.error;
                    Debug.LogError(parsedResult);
                    break;
                }
            // Protocol errors, meaning HTTP error status codes, get their own "HTTP Error" label.
            case UnityWebRequest.Result.ProtocolError:
                parsedResult = pieces[number] + ": HTTP Error: " + uwr.error;
                Debug.LogError(parsedResult);
                break;
            case UnityWebRequest.Result.Success:
                // On success the whole response body is logged, which can be long for list
                // replies.
                parsedResult = pieces[number] + ":\nReceived: " + uwr.downloadHandler.text;
                Debug.Log(parsedResult);
                break;
        }
        return parsedResult;
    }
}
