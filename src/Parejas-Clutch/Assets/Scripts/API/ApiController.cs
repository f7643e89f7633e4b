/*
 * Wraps the backend's product, catalogue (brands, measures, origins) and pricing-deal endpoints as
 * Unity coroutines. Each public method starts a coroutine that builds a request with
 * CreateRequestData from DEFAULT_API plus an endpoint constant, yields until it completes, then
 * parses the body with SimpleJSON. Responses share one envelope read through the success, error,
 * mensaje and objetoGenerico fields. Listing coroutines empty and refill collections on
 * DataManager.Instance, then raise a received event. Create/update coroutines show the server
 * message through Modal and raise a success event. Each request is disposed in a finally block,
 * and the paths shown end by raising OffCargaScreen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using SFB;

public partial class ApiController : MonoBehaviour
{
    #region Productos

    /// <summary>
    /// Has no starter method in this class, so it has to be started elsewhere; it posts the branch
    /// id wrapped in TraerProductosNegocioViewModel and rebuilds the sale product list from the
    /// reply.
    /// </summary>
    private IEnumerator ListarProductosNegocioAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_PRODUCTOS_NEGOCIO;
        TraerProductosNegocioViewModel model = new TraerProductosNegocioViewModel
        {
            IdSucursal = idSucursal,
        };
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();

        // Clearing happens after the response arrives but before parsing, so a failed or
        // unparseable reply leaves productosVenta empty rather than holding the previous branch's
        // products.
        DataManager.Instance.productosVenta.Clear();
        try
        {
            var N = JSON.Parse(request.downloadHandler.text);

            // yield break still runs the finally block, so the request is disposed even on this
            // early exit.
            if (!N["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)N["error"]);
                yield break;
            }
            else
            {
                foreach (var node in N["objetoGenerico"].AsArray)
                {
                    JSONNode productoNode = (JSONNode)node;

                    // JSON null maps to null for most fields, but DescripcionProducto falls back
                    // to an empty string and PermiteDescuentos to true, so {"permite_descuentos":
                    // null} gives true. Oems and NumerosParte copy each child's string value into
                    // new lists. A date DateTime.Parse can't read throws here, and the catch is
                    // reached with the products before it already added.
                    ProductoResultado productoResultado = new ProductoResultado
                    {
                        Id = productoNode["id"].AsInt,
                        CodigoInterno = productoNode["codigoInterno"].IsNull ? null : (string)productoNode["codigoInterno"],
                        CodigoProveedor = productoNode["codigoProveedor"].IsNull ? null : (string)productoNode["codigoProveedor"],
                        CodigoReferencia = productoNode["codigoReferencia"].IsNull ? null : (string)productoNode["codigoReferencia"],
                        NombreCorto = productoNode["nombreCorto"].IsNull ? null : (string)productoNode["nombreCorto"],
                        DescripcionProducto = productoNode["descripcionProducto"].IsNull ? string.Empty : (string)productoNode["descripcionProducto"],
                        IdMarca = productoNode["idMarca"].IsNull ? (int?)null : productoNode["idMarca"].AsInt,
                        IdOrigen = productoNode["idOrigen"].IsNull ? (int?)null : productoNode["idOrigen"].AsInt,
                        IdCategoria = productoNode["idCategoria"].IsNull ? (int?)null : productoNode["idCategoria"].AsInt,
                        IdSubcategoria = productoNode["idSubcategoria"].IsNull ? (int?)null : productoNode["idSubcategoria"].AsInt,
                        FechaAlta = productoNode["fechaAlta"].IsNull ? (DateTime?)null : DateTime.Parse((string)productoNode["fechaAlta"]),
                        FechaModificacion = productoNode["fechaModificacion"].IsNull ? (DateTime?)null : DateTime.Parse((string)productoNode["fechaModificacion"]),
                        Estado = productoNode["estado"].AsBool,
                        Precio = productoNode["precio"].AsDecimal,
                        TotalStock = productoNode["totalStock"].IsNull ? (int?)null : productoNode["totalStock"].AsInt,
                        NombreUbicacion = productoNode["nombreUbicacion"].IsNull ? null : (string)productoNode["nombreUbicacion"],
                        IdUbicacionStock = productoNode["idUbicacionStock"].IsNull ? (int?)null : productoNode["idUbicacionStock"].AsInt,
                        NombreSucursal = productoNode["nombreSucursal"].IsNull ? null : (string)productoNode["nombreSucursal"],
                        Medida = productoNode["medida"].IsNull ? null : (string)productoNode["medida"],
                        Oems = productoNode["oems"].IsNull ? null : new List<string>(productoNode["oems"].AsArray.Children.Select(oemNode => oemNode.Value)),
                        NumerosParte = productoNode["numerosParte"].IsNull ? null : new List<string>(productoNode["numerosParte"].AsArray.Children.Select(numeroParteNode => numeroParteNode.Value)),
                        PermiteDescuentos = productoNode["permite_descuentos"].IsNull ? true : productoNode["permite_descuentos"].AsBool,
                    };

                    DataManager.Instance.productosVenta.Add(productoResultado);
                }

                // The received event fires only after the whole loop, so subscribers read the
                // complete list.
                OffCargaScreen.Raise();
                ListaProductosVentaRecibida.Raise();
            }
        }
        catch (Exception ex)
        {
            // Any exception from parsing or mapping ends here; the loading screen is dismissed and
            // the exception text, not just its message, is shown to the user.
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            request.Dispose();
        }
    }

    /// <summary>
    /// Starts the create-or-update coroutine on this MonoBehaviour, so it stops if the component's
    /// GameObject is disabled or destroyed.
    /// </summary>
    public void AltaOModificarProducto(AltaOModificacionProductoViewModel model)
    {
        StartCoroutine(AltaOModificarProductoAPI(model));
    }

    IEnumerator AltaOModificarProductoAPI(AltaOModificacionProductoViewModel model)
    {
        string uri = DEFAULT_API + ALTA_MODIFICACION_PRODUCTO;
        var productoRequest = CreateRequestData(uri, RequestType.POST, model);

        yield return productoRequest.SendWebRequest();

        // The body is read whatever the transport result, so a network error also goes to the JSON
        // parsing below and usually ends in the catch.
        string result = productoRequest.downloadHandler.text;
        
        try
        {
            var jsonNode = JSON.Parse(result);
            // A reply whose root isn't a JSON object fails here or at the next index, and the
            // catch turns that into a modal.
            var classNode = (JSONObject)jsonNode;
            
            bool success = classNode["success"].AsBool;
            
            if (success)
            {
                string mensaje = classNode["mensaje"].Value;
                
                // A success whose message starts with "Advertencia:" only shows the warning;
                // ProductoModificacionOAltaExitoso is not raised. For example, mensaje
                // "Advertencia: duplicate code" shows the modal and nothing else.
                if (mensaje.StartsWith("Advertencia:"))
                {
                    Modal.Raise(classNode["mensaje"]);
                }
                else
                {
                    // The success event is raised before the confirmation modal, the reverse of
                    // the brand, measure and origin handlers below.
                    ProductoModificacionOAltaExitoso.Raise();
                    Modal.Raise(classNode["mensaje"]);
                }
            }
            else
            {
                string errorMensaje = classNode["error"].Value;
                Modal.Raise(errorMensaje);
            }
            
            // Reached on both the success and error branches, so the loading screen is dismissed
            // once per reply that parses.
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            productoRequest.Dispose();
        }
    }

    /// <summary>
    /// The whole list goes out as one POST body, so the server answers once for the batch and no
    /// per-product result is read here.
    /// </summary>
    public void CargaMasivaProductos(List<Producto> productos)
    {
        StartCoroutine(CargaMasivaProductosAPI(productos));
    }

    IEnumerator CargaMasivaProductosAPI(List<Producto> productos)
    {
        string uri = DEFAULT_API + CARGA_MASIVA_PRODUCTOS;
        var request = CreateRequestData(uri, RequestType.POST, productos);
        yield return request.SendWebRequest();
        // The PrintResult return value is used only as a prefix for the error shown when parsing
        // fails.
        string result = PrintResult(request, uri);

        string content = request.downloadHandler.text;

        try
        {
            var N = JSON.Parse(content);
            var classNode = (JSONObject)N;

            // Success and failure both end with one modal; no event is raised and no local
            // collection is changed after a bulk upload.
            if (!classNode["success"].AsBool)
            {
                Modal.Raise((string)classNode["error"]);
            }
            else
            {
                Modal.Raise((string)classNode["mensaje"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise(result + " CargaMasivaProductosAPI: " + ex);
        }
        finally
        {
            request.Dispose();
        }
    }

    public void DescargarPlantillaProductos()
    {
        StartCoroutine(DescargarPlantillaProductosAPI());
    }

    /// <summary>
    /// Downloads the bulk-upload spreadsheet template and asks where to save it; unlike the JSON
    /// handlers, this one checks request.result before touching the body.
    /// </summary>
    private IEnumerator DescargarPlantillaProductosAPI()
    {
        string uri = DEFAULT_API + GET_PLANILLA_PRODUCTOS;
        var request = CreateRequestData(uri, RequestType.GET, null);
        yield return request.SendWebRequest();

        try
        {
            // Only the transport outcome is checked; on success the raw bytes are written as-is
            // with no envelope parsing.
            if (request.result == UnityWebRequest.Result.Success)
            {
                string path = "";
                path = StandaloneFileBrowser.SaveFilePanel("Seleccionar carpeta de descarga", "", "PlantillaCargaMasivaProductos", "xlsx");

                string filePath;
                // An empty path, as from a dismissed dialog, or a path whose folder doesn't exist
                // falls back to persistentDataPath/PlantillaCargaMasivaProductos.xlsx.
                if (!String.IsNullOrEmpty(path) && Directory.Exists(Path.GetDirectoryName(path)))
                {
                    filePath = path;
                }
                else
                {
                    // Si el usuario no selecciona una carpeta válida, utilizar la ruta predeterminada
                    filePath = Path.Combine(Application.persistentDataPath, "PlantillaCargaMasivaProductos.xlsx");
                    Debug.LogWarning($"Carpeta seleccionada no válida, usando ruta predeterminada: {filePath}");
                    // On the fallback path this modal is followed straight away by the success or
                    // save-error modal below, so the user gets two messages in a row.
                    Modal.Raise("Carpeta no válida. Archivo guardado en la ruta predeterminada.");
                }

                // The inner try keeps a file-system failure (locked file, no permission) apart
                // from download errors, so the user sees the save error with its message.
                try
                {
                    File.WriteAllBytes(filePath, request.downloadHandler.data);
                    Debug.Log($"Archivo guardado en: {filePath}");
                    Modal.Raise("Plantilla descargada exitosamente en: " + filePath);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Error al guardar el archivo: {ex.Message}");
                    Modal.Raise("Error al guardar el archivo: " + ex.Message);
                }                
            }
            else
            {
                Modal.Raise("Error al descargar la plantilla: " + request.error);
            }
        }
        catch (Exception ex)
        {
            Modal.Raise("DescargarPlantillaProductosAPI: " + ex.Message);
        }
        finally
        {
            // Dismissing the loading screen in finally covers success, download failure and both
            // error handlers with one call.
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    #endregion

    #region Sociedad C

    #region Listar Marcas
    /// <summary>
    /// Starts the brand listing; the coroutine is also public so other coroutines can yield on it
    /// directly and wait for the list.
    /// </summary>
    public void ListarMarcas()
    {
        StartCoroutine(ListarMarcasAPI());
    }

    public IEnumerator ListarMarcasAPI()
    {
        string uri = DEFAULT_API + GET_MARCAS;
        var marcaRequest = CreateRequestData(uri, RequestType.GET, null);
        yield return marcaRequest.SendWebRequest();

        // The brand list is emptied once the reply arrives and before parsing, so any failure
        // below leaves it empty.
        DataManager.Instance.LimpiarMarcas();
        try
        {
            var N = JSON.Parse(marcaRequest.downloadHandler.text);

            // objetoGenerico is read before success is checked; on a failed reply it is not
            // iterated because of the early exit.
            var data = N["objetoGenerico"].AsArray;

            if (!N["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)N["error"]);
                yield break;
            }

            // The inner try reports mapping errors with the full exception, while the outer one
            // shows only the message of a parse failure.
            try
            {
                foreach (var dataNode in data)
                {
                    JSONNode node = (JSONNode)dataNode;

                    Marca marca = new Marca
                    {
                        Id = node["id"].AsInt,
                        Nombre = (string)node["nombre"]
                    };
                    // Items are appended in response order, with no check for duplicate ids.
                    DataManager.Instance.marcas.Add(marca);
                }
                OffCargaScreen.Raise();
                ListaMarcasRecibida.Raise();                                
            }
            catch (Exception ex)
            {
                Debug.Log("Error " + ex);
                OffCargaScreen.Raise();
                Modal.Raise("Error " + ex);
            }
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + ex.Message);
        }
        finally
        {
            // CompletarTarea runs in finally, so it is called once per run whether the listing
            // succeeded, failed or left early through yield break.
            DataManager.Instance.CompletarTarea();
            marcaRequest.Dispose();
        }
    }

    public void AltaOModificarMarca(AltaOModificacionMarcaViewModel model)
    {
        StartCoroutine(AltaOModificacionMarcaAPI(model));
    }

    /// <summary>
    /// Shows the server message first and then raises MarcaModificacionOAltaExitoso, so listeners
    /// run while the modal is already up.
    /// </summary>
    public IEnumerator AltaOModificacionMarcaAPI(AltaOModificacionMarcaViewModel model)
    {
        string uri = DEFAULT_API + ALTA_MARCA;
        var marcaRequest = CreateRequestData(uri, RequestType.POST, model);

        yield return marcaRequest.SendWebRequest();

        string result = marcaRequest.downloadHandler.text;
        try
        {
            var N = JSON.Parse(result);
            var classNode = (JSONObject)N;

            if (!classNode["success"].AsBool)
            {
                // The JSONNode is passed straight to Modal.Raise and relies on SimpleJSON's
                // implicit string conversion.
                Modal.Raise(classNode["error"]);
            }
            else
            {
                Modal.Raise(classNode["mensaje"]);
                MarcaModificacionOAltaExitoso.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" AltaOModificacionMarcaAPI " + ex);
        }
        finally
        {
            marcaRequest.Dispose();
        }
    }

    #endregion
    #region Listar Medidas
    public void ListarMedidas()
    {
        StartCoroutine(ListarMedidasAPI());
    }

    /// <summary>
    /// Same flow as the brand listing: empty the measures through LimpiarMedias, refill from
    /// objetoGenerico, then raise ListaMedidasRecibida.
    /// </summary>
    public IEnumerator ListarMedidasAPI()
    {
        string uri = DEFAULT_API + GET_MEDIDAS;
        var medidaRequest = CreateRequestData(uri, RequestType.GET, null);
        yield return medidaRequest.SendWebRequest();

        DataManager.Instance.LimpiarMedias();
        try
        {
            var N = JSON.Parse(medidaRequest.downloadHandler.text);

            var data = N["objetoGenerico"].AsArray;

            if (!N["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)N["error"]);
                yield break;
            }

            try
            {
                foreach (var dataNode in data)
                {
                    JSONNode node = (JSONNode)dataNode;

                    Medida medida = new Medida
                    {
                        Id = node["id"].AsInt,
                        UnidadMedida = (string)node["unidadMedida"]
                    };
                    // Each measure keeps only its id and unidadMedida; other fields in the node
                    // are ignored.
                    DataManager.Instance.medidas.Add(medida);
                }
                OffCargaScreen.Raise();
                ListaMedidasRecibida.Raise();
            }
            catch (Exception ex)
            {
                Debug.Log("Error " + ex);
                OffCargaScreen.Raise();
                Modal.Raise("Error " + ex);
            }

        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            // The finally here disposes the request and does nothing else.
            medidaRequest.Dispose();
        }
    }

    public void AltaOModificarMedida(AltaOModificacionMedidaViewModel model)
    {
        StartCoroutine(AltaOModificacionMedidaAPI(model));
    }

    /// <summary>
    /// Posts a measure to create or update; a false success shows the error and raises no event.
    /// </summary>
    public IEnumerator AltaOModificacionMedidaAPI(AltaOModificacionMedidaViewModel model)
    {
        string uri = DEFAULT_API + ALTA_MEDIDA;
        var medidaRequest = CreateRequestData(uri, RequestType.POST, model);

        yield return medidaRequest.SendWebRequest();

        string result = medidaRequest.downloadHandler.text;

        try
        {
            var N = JSON.Parse(result);
            var classNode = (JSONObject)N;

            if (!classNode["success"].AsBool)
            {
                Modal.Raise(classNode["error"]);
            }
            else
            {
                Modal.Raise(classNode["mensaje"]);
                MedidaModificacionOAltaExitoso.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            // The exception text comes before the method name here, the opposite order to the
            // sibling handlers' messages.
            Modal.Raise(ex + " AltaOModificacionMedidaAPI");
        }
        finally
        {
            medidaRequest.Dispose();
        }
    }
    #endregion
    #region Listar Origenes
    public void ListarOrigenes()
    {
        StartCoroutine(ListarOrigenesAPI());
    }

    /// <summary>
    /// Empties the origins through LimpiarOrigenes once the reply arrives, fills them from
    /// objetoGenerico and raises ListaOrigenesRecibida when every node has been added.
    /// </summary>
    public IEnumerator ListarOrigenesAPI()
    {
        string uri = DEFAULT_API + GET_ORIGENES;
        var origenRequest = CreateRequestData(uri, RequestType.GET, null);
        yield return origenRequest.SendWebRequest();

        DataManager.Instance.LimpiarOrigenes();

        try
        {
            var N = JSON.Parse(origenRequest.downloadHandler.text);

            var data = N["objetoGenerico"].AsArray;

            if (!N["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)N["error"]);
                yield break;
            }

            try
            {

                foreach (var dataNode in data)
                {
                    JSONNode node = (JSONNode)dataNode;

                    Origen origen = new Origen
                    {
                        Id = node["id"].AsInt,
                        Nombre = (string)node["nombre"]
                    };
                    DataManager.Instance.origenes.Add(origen);
                }
                OffCargaScreen.Raise();

                ListaOrigenesRecibida.Raise();

            }
            catch (Exception ex)
            {
                Debug.Log("Error " + ex);
                OffCargaScreen.Raise();
                Modal.Raise("Error " + ex);
            }

        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            // As with brands, CompletarTarea is called from finally, so it runs on every exit path
            // of this listing.
            DataManager.Instance.CompletarTarea();
            origenRequest.Dispose();
        }       
    }

    public void AltaOModificarOrigen(AltaOModificacionOrigenViewModel model)
    {        
        StartCoroutine(AltaOModificacionOrigenAPI(model));
    }

    /// <summary>
    /// Posts an origin to create or update; the error and mensaje nodes are cast to string
    /// explicitly before being shown.
    /// </summary>
    public IEnumerator AltaOModificacionOrigenAPI(AltaOModificacionOrigenViewModel model)
    {
        string uri = DEFAULT_API + ALTA_ORIGEN;        
        var origenRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return origenRequest.SendWebRequest();        
        
        string result = origenRequest.downloadHandler.text;
        try
        {
            var N = JSON.Parse(result);
            var classNode = (JSONObject)N;

            if (!classNode["success"].AsBool)
            {
                Modal.Raise((string)classNode["error"]);
            }
            else
            {
                Modal.Raise((string)classNode["mensaje"]);
                OrigenModificacionOAltaExitoso.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("AltaOModificacionOrigenAPI " + ex);
        }
        finally
        {
            origenRequest.Dispose();
        }
    }
    
    #endregion
    #endregion
    #region Negocio

    public void CargarNegocioFactura(List<NegocioFacturaCargaViewModel> modelos)
    {
        StartCoroutine(CargarNegocioFacturaAPI(modelos));
    }

    /// <summary>
    /// Sends every invoice-deal row as one POST body and shows only the server's single success or
    /// error message.
    /// </summary>
    private IEnumerator CargarNegocioFacturaAPI(List<NegocioFacturaCargaViewModel> modelos)
    {
        string uri = DEFAULT_API + POST_CARGA_NEGOCIO_FACTURA;        
        var request = CreateRequestData(uri, RequestType.POST, modelos);
        yield return request.SendWebRequest();

        string content = request.downloadHandler.text;

        try
        {
            var N = JSON.Parse(content);
            var classNode = (JSONObject)N;

            if (!classNode["success"].AsBool)
            {
                Modal.Raise((string)classNode["error"]);                
            }
            else
            {
                Modal.Raise((string)classNode["mensaje"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("CargarNegocioFacturaAPI: " + ex.Message);
        }
        finally
        {
            request.Dispose();
        }
    }

    public void AltaNegocio(AltaNegocioViewModel model)
    {
        StartCoroutine(AltaNegocioAPI(model));
    }

    /// <summary>
    /// Posts a new deal; on success the modal is shown before NegocioModificacionOAltaExitoso is
    /// raised.
    /// </summary>
    public IEnumerator AltaNegocioAPI(AltaNegocioViewModel model)
    {
        string uri = DEFAULT_API + ALTA_NEGOCIO;
        var negocioRequest = CreateRequestData(uri, RequestType.POST, model);

        yield return negocioRequest.SendWebRequest();

        string result = negocioRequest.downloadHandler.text;
        try
        {
            var N = JSON.Parse(result);
            var classNode = (JSONObject)N;

            if (!classNode["success"].AsBool)
            {
                Modal.Raise(classNode["error"]);
            }
            else
            {
                Modal.Raise(classNode["mensaje"]);
                NegocioModificacionOAltaExitoso.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("AltaNegocioAPI " + ex);
        }
        finally
        {
            negocioRequest.Dispose();
        }
    }

    public void ObtenerUltimoNegocio(int idProducto, int idSucursal)
    {
        StartCoroutine(ObtenerUltimoNegocioAPI(idProducto, idSucursal));
    }

    /// <summary>
    /// Asks for the latest deal for one product in one branch and stores it in
    /// DataManager.Instance.NegocioConsultado.
    /// </summary>
    public IEnumerator ObtenerUltimoNegocioAPI(int idProducto, int idSucursal)
    {
        string uri = DEFAULT_API + OBTENER_ULTIMO_NEGOCIO;
        IdProductoSucursalViewModel model = new IdProductoSucursalViewModel
        {
            IdProducto = idProducto,
            IdSucursal = idSucursal
        };
        var negocioRequest = CreateRequestData(uri, RequestType.POST, model);

        yield return negocioRequest.SendWebRequest();

        // The PrintResult return value is not used later in this coroutine.
        string result = PrintResult(negocioRequest, uri);
        string content = negocioRequest.downloadHandler.text;

        try
        {
            var N = JSON.Parse(content);
            var classNode = (JSONObject)N;

            if (!classNode["success"].AsBool)
            {
                // A server error goes to RespuestaConsultaNegocio instead of Modal, so the
                // requesting screen decides how to show it.
                RespuestaConsultaNegocio.Raise((string)classNode["error"]);
            }
            else if (classNode["objetoGenerico"] != null)
            {
                // SimpleJSON makes missing and JSON-null nodes compare equal to null, so this
                // branch runs only when objetoGenerico holds a value.
                JSONNode node = classNode["objetoGenerico"];

                // Missing amounts default to 0m, missing percentages and the margin to null, a
                // missing date to DateTime.MinValue and permiteDescuentos to false. For example, a
                // node with flete but no fletePorcentaje gives Flete set and FletePorcentaje null.
                Negocio negocio = new Negocio
                {
                    Id = node["id"].AsInt,
                    IdProducto = node["idProducto"].AsInt,
                    IdSucursal = node["idSucursal"].AsInt,
                    Flete = node["flete"] != null ? node["flete"].AsDecimal : 0m,
                    FletePorcentaje = node["fletePorcentaje"] != null ? node["fletePorcentaje"].AsFloat : (float?)null,
                    LeyRep = node["leyRep"] != null ? node["leyRep"].AsDecimal : 0m,
                    LeyRepPorcentaje = node["leyRepPorcentaje"] != null ? node["leyRepPorcentaje"].AsFloat : (float?)null,
                    CreditoPorcentaje = node["creditoPorcentaje"] != null ? node["creditoPorcentaje"].AsFloat : (float?)null,
                    VariacionPorcentaje = node["variacionPorcentaje"] != null ? node["variacionPorcentaje"].AsFloat : (float?)null,
                    OtrosCostos = node["otrosCostos"] != null ? node["otrosCostos"].AsDecimal : 0m,
                    CostoFacturaNeto = node["costoFacturaNeto"] != null ? node["costoFacturaNeto"].AsDecimal : 0m,
                    CostoTotal = node["costoTotal"] != null ? node["costoTotal"].AsDecimal : 0m,
                    Margen = node["margen"] != null ? node["margen"].AsFloat : (float?)null,
                    Neto = node["neto"] != null ? node["neto"].AsDecimal : 0m,
                    Iva = node["iva"] != null ? node["iva"].AsDecimal : 0m,
                    PrecioFinal = node["precioFinal"] != null ? node["precioFinal"].AsDecimal : 0m,
                    FechaRegistro = node["fechaRegistro"] != null ? DateTime.Parse((string)node["fechaRegistro"]) : DateTime.MinValue,
                    PermiteDescuentos = node["permiteDescuentos"] != null ? node["permiteDescuentos"].AsBool : false
                };

                // The deal is stored before UltimoNegocioRecibido is raised, so handlers can read
                // it from DataManager right away.
                DataManager.Instance.NegocioConsultado = negocio;
                UltimoNegocioRecibido.Raise();
            }
            else
            {
                // A success with no objetoGenerico is reported through the same event as a server
                // error, with a fixed no-records message.
                RespuestaConsultaNegocio.Raise("No se encontraron registros para el producto y la sucursal especificada.");
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("ObtenerUltimoNegocioAPI: " + ex.Message);
        }
        finally
        {
            negocioRequest.Dispose();
        }
    }

    /// <summary>
    /// Starts the deal-history coroutine for the given product and branch and passes both ids on
    /// unchanged.
    /// </summary>
    public void ObtenerHistorialNegocio(int idProducto, int idSucursal)
    {
        StartCoroutine(ObtenerHistorialNegocioAPI(idProducto, idSucursal));
    }

    #endregion

}
