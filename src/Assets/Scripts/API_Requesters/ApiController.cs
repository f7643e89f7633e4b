/*
 * Wraps the backend's business-deal, stock-movement and stock-rotation endpoints as Unity
 * coroutines on the partial ApiController. Each public wrapper starts a private coroutine, except
 * ObtenerHistorialNegocioAPI, which callers run as a coroutine themselves. Each coroutine builds a
 * request with CreateRequestData, yields until SendWebRequest finishes, parses the reply with
 * SimpleJSON and branches on its "success" flag. Read endpoints clear and refill a list on
 * DataManager.Instance and then raise a received event so listeners read the fresh list. Write
 * endpoints raise a success event and show the server's "mensaje" through Modal, and failures show
 * "error". OffCargaScreen closes the loading screen on most paths, and each request is disposed
 * after its reply is handled.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using UnityEngine;
using UnityEngine.Networking;

public partial class ApiController : MonoBehaviour
{

    #region NEGOCIO
    /// <summary>
    /// Returns an IEnumerator with no StartCoroutine wrapper here, so the caller must run it as a
    /// coroutine. Iterating it as a plain enumerator would not wait for the web request to finish.
    /// </summary>
    public IEnumerator ObtenerHistorialNegocioAPI(int idProducto, int idSucursal)
    {
        string uri = DEFAULT_API + OBTENER_HISTORIAL_NEGOCIO;


        // The product and branch ids go in the POST body, not the query string.
        IdProductoSucursalViewModel model = new IdProductoSucursalViewModel
        {
            IdProducto = idProducto,
            IdSucursal = idSucursal
        };

        UnityWebRequest negocioRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return negocioRequest.SendWebRequest();
        // Reads the body before the try, so a transport failure is not treated separately. An
        // empty or non-JSON body surfaces below as a parse or cast exception and goes to the
        // catch.
        string result = negocioRequest.downloadHandler.text;

        try
        {
            // The cast throws if the reply is valid JSON but not an object, for example a bare
            // array. That exception lands in the catch like any other parse failure.
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                // The list is emptied before any entry is parsed. A DateTime.Parse failure partway
                // through leaves it holding only the entries added so far, and
                // HistorialNegocioRecibido is not raised.
                DataManager.Instance.historialNegocios.Clear();
                foreach (KeyValuePair<string, JSONNode> pair in jsonResult["objetoGenerico"].AsArray)
                {
                    JSONNode negocioNode = (JSONNode)pair;

                    // Only the percentage fields and Margen are nullable and fall back to null
                    // when their node reads as null. The decimal fields and FechaRegistro are read
                    // directly, so a missing or bad fechaRegistro throws and aborts the whole
                    // list.
                    Negocio negocio = new Negocio
                    {
                        Id = negocioNode["id"].AsInt,
                        IdProducto = negocioNode["idProducto"].AsInt,
                        IdSucursal = negocioNode["idSucursal"].AsInt,
                        Flete = negocioNode["flete"].AsDecimal,
                        FletePorcentaje = negocioNode["fletePorcentaje"] != null ? negocioNode["fletePorcentaje"].AsFloat : (float?)null,
                        LeyRep = negocioNode["leyRep"].AsDecimal,
                        LeyRepPorcentaje = negocioNode["leyRepPorcentaje"] != null ? negocioNode["leyRepPorcentaje"].AsFloat : (float?)null,
                        CreditoPorcentaje = negocioNode["creditoPorcentaje"] != null ? negocioNode["creditoPorcentaje"].AsFloat : (float?)null,
                        OtrosCostos = negocioNode["otrosCostos"].AsDecimal,
                        CostoFacturaNeto = negocioNode["costoFacturaNeto"].AsDecimal,
                        CostoTotal = negocioNode["costoTotal"].AsDecimal,
                        Margen = negocioNode["margen"] != null ? negocioNode["margen"].AsFloat : (float?)null,
                        Neto = negocioNode["neto"].AsDecimal,
                        Iva = negocioNode["iva"].AsDecimal,
                        PrecioFinal = negocioNode["precioFinal"].AsDecimal,
                        FechaRegistro = DateTime.Parse(negocioNode["fechaRegistro"]),
                        PermiteDescuentos = negocioNode["permiteDescuentos"].AsBool,
                    };

                    DataManager.Instance.historialNegocios.Add(negocio);
                }

                // Raised only after the loop completes, so listeners always see the fully rebuilt
                // historialNegocios.
                HistorialNegocioRecibido.Raise();
            }

            // Reached on both the success and the server-error branch. The catch raises it too, so
            // the loading screen closes on every handled outcome.
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error: " + ex.Message);
        }
        finally
        {
            negocioRequest.Dispose();
        }
    }
    /// <summary>
    /// Entry point for the template download. It takes no arguments because the branch comes from
    /// DataManager.Instance.sucursalActual at send time.
    /// </summary>
    public void DescargarPlantillaNegocios()
    {
        StartCoroutine(DescargarPlantillaNegociosAPI());
    }

    private IEnumerator DescargarPlantillaNegociosAPI()
    {
        string uri = DEFAULT_API + GET_PLANILLA_NEGOCIOS;

        IdSucursalViewModel model = new IdSucursalViewModel
        {
            IdSucursal = DataManager.Instance.sucursalActual.id,
        };

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);
        // Called before SendWebRequest, so it sees the request as built, before any response
        // exists.
        PrintResult(request, uri);
        yield return request.SendWebRequest();
        try
        {


            // Only a Success result writes a file. Any other result shows request.error instead.
            if (request.result == UnityWebRequest.Result.Success)
            {
                string folderPath = "";

                // Despite the folder wording, SaveFilePanel returns a full file path, with "xlsx"
                // as the extension filter and "PlantillaCargaMasivaNegocios" as the suggested
                // name. It returns an empty string when the user cancels.
                folderPath = SFB.StandaloneFileBrowser.SaveFilePanel("Seleccionar carpeta de descarga", "", "PlantillaCargaMasivaNegocios", "xlsx");

                string filePath;
                // Accepts the chosen path only if its parent directory exists. For example
                // "C:/Docs/Plantilla.xlsx" passes when C:/Docs exists, while a cancel (empty
                // string) or a missing folder falls through to the default path.
                if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(Path.GetDirectoryName(folderPath)))
                {
                    filePath = folderPath;
                }
                else
                {
                    // The fallback saves under Application.persistentDataPath. Cancelling the
                    // dialog still writes the file there and shows the modal below, rather than
                    // aborting.
                    filePath = Path.Combine(Application.persistentDataPath, "PlantillaCargaMasivaNegocios.xlsx");
                    Debug.LogWarning("Carpeta seleccionada no válida, usando ruta predeterminada: " + filePath);
                    Modal.Raise("Carpeta no válida. Archivo guardado en la ruta predeterminada.");
                }

                // The inner try keeps file-system errors, such as a locked or read-only target,
                // separate from the outer catch. Only the save fails, and the user sees which step
                // went wrong.
                try
                {
                    // Writes the raw response bytes as-is. The file is only a valid workbook if
                    // the server returned one.
                    File.WriteAllBytes(filePath, request.downloadHandler.data);
                    Debug.Log("Archivo guardado en: " + filePath);
                    Modal.Raise("Plantilla descargada exitosamente en: " + filePath);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Error al guardar el archivo: " + ex.Message);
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
            Modal.Raise("DescargarPlantillaNegociosAPI: " + ex.Message);
        }
        finally
        {
            // The loading screen is closed in finally here, unlike most coroutines in this class,
            // so it closes whether or not the download or save succeeded.
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    /// <summary>
    /// The whole list is sent in a single POST, so the server accepts or rejects the batch in one
    /// reply.
    /// </summary>
    public void CargaMasivaNegocios(List<NegocioCargaViewModel> negocios)
    {
        StartCoroutine(CargaMasivaNegociosAPI(negocios));
    }

    private IEnumerator CargaMasivaNegociosAPI(List<NegocioCargaViewModel> negocios)
    {
        string uri = DEFAULT_API + POST_CARGA_MASIVA_NEGOCIOS;

        // The list itself is the request body, with no wrapper view model around it.
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, negocios);

        yield return request.SendWebRequest();
        // Keeps PrintResult's return value so the catch can add it to the error text shown to the
        // user.
        var requestValue = PrintResult(request, uri);
        string result = request.downloadHandler.text;

        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                // Success only shows the server's message. Nothing is refreshed on DataManager, so
                // callers that need updated data must request it again.
                Modal.Raise(jsonResult["mensaje"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            // Uses the full exception, stack trace included, rather than ex.Message, so the modal
            // text can be long.
            Modal.Raise(requestValue + " CargaMasivaNegociosAPI: " + ex);
        }
        finally
        {
            request.Dispose();
        }
    }

    /// <summary>
    /// Sends the caller-built filter model unchanged. What it selects is decided by the server.
    /// </summary>
    public void ObtenerUltimosNegocios(NegociosPorSucursalYProductosViewModel model)
    {
        StartCoroutine(ObtenerUltimosNegociosAPI(model));
    }

    private IEnumerator ObtenerUltimosNegociosAPI(NegociosPorSucursalYProductosViewModel model)
    {
        string uri = DEFAULT_API + OBTENER_ULTIMOS_NEGOCIOS;

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();
        string result = request.downloadHandler.text;
        PrintResult(request, uri);

        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                // The list is cleared only on a successful reply, so a server-side error keeps the
                // previous results visible.
                DataManager.Instance.negociosConsultados.Clear();
                foreach (KeyValuePair<string, JSONNode> pair in jsonResult["objetoGenerico"].AsArray)
                {
                    JSONNode negocioNode = (JSONNode)pair;
                    // Unlike the history parser, every field here has a fallback when its node
                    // reads as null. Decimals fall back to 0, percentages to null, FechaRegistro
                    // to DateTime.MinValue and PermiteDescuentos to false, so partial records
                    // don't abort the list. This parser also reads VariacionPorcentaje.
                    Negocio negocio = new Negocio
                    {
                        Id = negocioNode["id"].AsInt,
                        IdProducto = negocioNode["idProducto"].AsInt,
                        IdSucursal = negocioNode["idSucursal"].AsInt,
                        Flete = negocioNode["flete"] != null ? negocioNode["flete"].AsDecimal : 0,
                        FletePorcentaje = negocioNode["fletePorcentaje"] != null ? negocioNode["fletePorcentaje"].AsFloat : (float?)null,
                        LeyRep = negocioNode["leyRep"] != null ? negocioNode["leyRep"].AsDecimal : 0,
                        LeyRepPorcentaje = negocioNode["leyRepPorcentaje"] != null ? negocioNode["leyRepPorcentaje"].AsFloat : (float?)null,
                        CreditoPorcentaje = negocioNode["creditoPorcentaje"] != null ? negocioNode["creditoPorcentaje"].AsFloat : (float?)null,
                        VariacionPorcentaje = negocioNode["variacionPorcentaje"] != null ? negocioNode["variacionPorcentaje"].AsFloat : (float?)null,
                        OtrosCostos = negocioNode["otrosCostos"] != null ? negocioNode["otrosCostos"].AsDecimal : 0,
                        CostoFacturaNeto = negocioNode["costoFacturaNeto"] != null ? negocioNode["costoFacturaNeto"].AsDecimal : 0,
                        CostoTotal = negocioNode["costoTotal"] != null ? negocioNode["costoTotal"].AsDecimal : 0,
                        Margen = negocioNode["margen"] != null ? negocioNode["margen"].AsFloat : (float?)null,
                        Neto = negocioNode["neto"] != null ? negocioNode["neto"].AsDecimal : 0,
                        Iva = negocioNode["iva"] != null ? negocioNode["iva"].AsDecimal : 0,
                        PrecioFinal = negocioNode["precioFinal"] != null ? negocioNode["precioFinal"].AsDecimal : 0,
                        FechaRegistro = negocioNode["fechaRegistro"] != null ? DateTime.Parse(negocioNode["fechaRegistro"]) : DateTime.MinValue,
                        PermiteDescuentos = negocioNode["permiteDescuentos"] != null && negocioNode["permiteDescuentos"].AsBool
                    };

                    DataManager.Instance.negociosConsultados.Add(negocio);
                }
                // Listeners are expected to read DataManager.Instance.negociosConsultados after
                // this event.
                NegociosConsultadosRecibido.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("ObtenerUltimosNegociosAPI: " + ex.Message);
        }
        finally
        {
            request.Dispose();
        }
    }
    #endregion

    #region MOVIMIENTO DE STOCK

    /// <summary>
    /// Updates an existing stock record. AgregarStock takes the same StockViewModel but posts to a
    /// different route.
    /// </summary>
    public void ModificarStock(StockViewModel model)
    {
        StartCoroutine(ModificarStockAPI(model));
    }

    private IEnumerator ModificarStockAPI(StockViewModel model)
    {
        string uri = DEFAULT_API + MODIFICAR_STOCK;

        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return stockRequest.SendWebRequest();
        string result = stockRequest.downloadHandler.text;
        try
        {
            var jsonResult = JSON.Parse(result);
            if (!jsonResult["success"].AsBool)
            {
                // Only the failure and exception paths raise OffCargaScreen in this coroutine. The
                // success path raises StockModificacionOAltaExitoso and the modal only.
                OffCargaScreen.Raise();
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                // Raised before the modal, so listeners can start refreshing while the message is
                // still on screen.
                StockModificacionOAltaExitoso.Raise();
                Modal.Raise(jsonResult["mensaje"]);
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            stockRequest.Dispose();
        }
    }

    public void TraerTodosLosUltimosStock()
    {
        StartCoroutine(TraerTodosLosUltimosStockAPI());
    }

    private IEnumerator TraerTodosLosUltimosStockAPI()
    {
        string uri = DEFAULT_API + TRAER_TODOS_LOS_ULTIMOS_STOCK;

        // A GET with no body, so the server returns the latest stock for every product and branch.
        UnityWebRequest request = CreateRequestData(uri, RequestType.GET);
        yield return request.SendWebRequest();
        // Cleared right after the response arrives and before parsing, so any failure below,
        // server error or exception, leaves stockProductos empty rather than stale.
        DataManager.Instance.stockProductos.Clear();
        try
        {
            var result = JSON.Parse(request.downloadHandler.text);
            if (!result["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(result["error"]);
            }
            else
            {
                foreach (KeyValuePair<string, JSONNode> pair in result["objetoGenerico"].AsArray)
                {
                    JSONNode stockNode = (JSONNode)pair;
                    Stock stock = new Stock
                    {
                        Id = stockNode["id"].AsInt,
                        IdUbicacionStock = stockNode["idUbicacionStock"].AsInt,
                        IdProducto = stockNode["idProducto"].AsInt,
                        IdSucursal = stockNode["idSucursal"].AsInt,
                        Cantidad = stockNode["cantidad"].AsInt,
                        StockCritico = stockNode["stockCritico"].AsInt,
                        FechaModificacion = DateTime.Parse(stockNode["fechaModificacion"])
                    };
                    DataManager.Instance.stockProductos.Add(stock);
                }
                // The loading screen is closed before ListaStockGlobalRecibida is raised, so
                // listeners run with it already hidden.
                OffCargaScreen.Raise();
                ListaStockGlobalRecibida.Raise();
                Debug.Log("Lista de últimos stock recibida con éxito.");
            }
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            request.Dispose();
        }
    }

    /// <summary>
    /// The public name differs from its coroutine TraerTodasLasUbicacionesAPI, which fetches all
    /// stock locations with a GET.
    /// </summary>
    public void ListarUbicaciones()
    {
        StartCoroutine(TraerTodasLasUbicacionesAPI());
    }
    private IEnumerator TraerTodasLasUbicacionesAPI()
    {
        string uri = DEFAULT_API + TRAER_UBICACIONES;

        UnityWebRequest ubicacionRequest = CreateRequestData(uri, RequestType.GET);
        yield return ubicacionRequest.SendWebRequest();
        // As with the global stock list, ubicaciones is emptied before parsing, so any failure
        // leaves it empty.
        DataManager.Instance.ubicaciones.Clear();
        try
        {
            var result = JSON.Parse(ubicacionRequest.downloadHandler.text);
            if (!result["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(result["error"]);
            }
            else
            {
                foreach (KeyValuePair<string, JSONNode> pair in result["objetoGenerico"].AsArray)
                {
                    JSONNode ubivacionNode = (JSONNode)pair;
                    UbicacionStock ubicacion = new UbicacionStock()
                    {
                        Id = ubivacionNode["id"].AsInt,
                        NombreUbicacion = ubivacionNode["nombreUbicacion"],
                        IdSucursal = ubivacionNode["idSucursal"].AsInt,
                        Estado = ubivacionNode["estado"].AsBool,
                    };
                    DataManager.Instance.ubicaciones.Add(ubicacion);
                }
                // The success path does not raise OffCargaScreen here, and neither does the
                // finally block.
                ListaUbicacionesRecibida.Raise();
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            // Every exception, including parse or cast errors from a reply that did arrive, is
            // reported to the user as a connection problem.
            Modal.Raise("Problema de Conexion, verifique la red.");
        }
        finally
        {
            // CompletarTarea runs in finally, so it is called exactly once per run whether parsing
            // succeeded, the server reported an error or an exception was caught.
            DataManager.Instance.CompletarTarea();
        }
        // Dispose sits after the finally block rather than inside it. It still runs once the
        // try/catch/finally completes normally.
        ubicacionRequest.Dispose();
    }

    public void ObtenerUltimoStockPorProducto(int idProducto)
    {
        StartCoroutine(ObtenerUltimoStockPorProductoAPI(idProducto));
    }

    private IEnumerator ObtenerUltimoStockPorProductoAPI(int idProducto)
    {
        string uri = DEFAULT_API + OBTENER_ULTIMO_STOCK;

        IdProductoViewModel model = new IdProductoViewModel
        {
            IdProducto = idProducto
        };

        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return stockRequest.SendWebRequest();

        // Cleared before parsing, so a failed request leaves stockConsultado empty.
        DataManager.Instance.stockConsultado.Clear();
        try
        {
            var result = JSON.Parse(stockRequest.downloadHandler.text);

            if (!result["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(result["error"]);
            }
            else
            {
                // objetoGenerico is parsed as an array even for one product, since the reply can
                // hold one record per stock location.
                foreach (KeyValuePair<string, JSONNode> pair in result["objetoGenerico"].AsArray)
                {
                    JSONNode stockNode = (JSONNode)pair;
                    Stock stock = new Stock
                    {
                        Id = stockNode["id"].AsInt,
                        IdUbicacionStock = stockNode["idUbicacionStock"].AsInt,
                        IdProducto = stockNode["idProducto"].AsInt,
                        IdSucursal = stockNode["idSucursal"].AsInt,
                        Cantidad = stockNode["cantidad"].AsInt,
                        StockCritico = stockNode["stockCritico"].AsInt,
                        FechaModificacion = DateTime.Parse(stockNode["fechaModificacion"])
                    };
                    DataManager.Instance.stockConsultado.Add(stock);
                }
                // Listeners read DataManager.Instance.stockConsultado after this event.
                StockPorProductoRecibido.Raise();
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            stockRequest.Dispose();
        }
    }

    /// <summary>
    /// One route serves both create and update. Which one happens is decided server-side from the
    /// model's contents.
    /// </summary>
    public void AltaOModificarUbicacionStock(UbicacionStockViewModel model)
    {
        StartCoroutine(AltaOModificarUbicacionStockAPI(model));
    }

    private IEnumerator AltaOModificarUbicacionStockAPI(UbicacionStockViewModel model)
    {
        string uri = DEFAULT_API + ALTA_MODIFICAR_UBICACION_STOCK;

        UnityWebRequest ubicacionRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return ubicacionRequest.SendWebRequest();
        string result = ubicacionRequest.downloadHandler.text;
        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                // Raised before the modal. OffCargaScreen then runs after both branches.
                UbicacionStockModificacionOAltaExitoso.Raise();
                Modal.Raise(jsonResult["mensaje"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            ubicacionRequest.Dispose();
        }
    }

    public void TraerUbicacionesPorSucursal(int idSucursal)
    {
        StartCoroutine(TraerUbicacionesPorSucursalAPI(idSucursal));
    }

    private IEnumerator TraerUbicacionesPorSucursalAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_UBICACIONES_SUCURSAL;

        IdSucursalViewModel model = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest ubicacionRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return ubicacionRequest.SendWebRequest();
        // Fills ubicacionStockConsultado, not ubicaciones, and the list is cleared before parsing,
        // so failures leave it empty.
        DataManager.Instance.ubicacionStockConsultado.Clear();
        try
        {
            var result = JSON.Parse(ubicacionRequest.downloadHandler.text);
            if (!result["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(result["error"]);
            }
            else
            {
                foreach (KeyValuePair<string, JSONNode> pair in result["objetoGenerico"].AsArray)
                {
                    JSONNode ubivacionNode = (JSONNode)pair;
                    UbicacionStock ubicacion = new UbicacionStock()
                    {
                        Id = ubivacionNode["id"].AsInt,
                        NombreUbicacion = ubivacionNode["nombreUbicacion"],
                        IdSucursal = ubivacionNode["idSucursal"].AsInt,
                        Estado = ubivacionNode["estado"].AsBool,
                    };

                    DataManager.Instance.ubicacionStockConsultado.Add(ubicacion);
                }

                // This is the same event that TraerTodasLasUbicacionesAPI raises after filling
                // ubicaciones. Listeners cannot tell from the event alone which of the two lists
                // was just refreshed.
                ListaUbicacionesRecibida.Raise();
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            ubicacionRequest.Dispose();
        }
    }

    public void AgregarStock(StockViewModel model)
    {
        StartCoroutine(AgregarStockAPI(model));
    }

    /// <summary>
    /// Same flow as AltaOModificarUbicacionStockAPI. The server's message is shown, and
    /// StockModificacionOAltaExitoso fires on success, the same event ModificarStockAPI and
    /// MoverStockAPI raise.
    /// </summary>
    private IEnumerator AgregarStockAPI(StockViewModel model)
    {
        string uri = DEFAULT_API + AGREGAR_STOCK;

        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return stockRequest.SendWebRequest();
        string result = stockRequest.downloadHandler.text;
        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                StockModificacionOAltaExitoso.Raise();
                Modal.Raise(jsonResult["mensaje"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            stockRequest.Dispose();
        }
    }

    public void MoverStock(MoverStockViewModel model)
    {
        StartCoroutine(MoverStockAPI(model));
    }

    /// <summary>
    /// Sends a MoverStockViewModel in one POST. Whatever source and destination it carries are
    /// applied by the server in that single call.
    /// </summary>
    private IEnumerator MoverStockAPI(MoverStockViewModel model)
    {
        string uri = DEFAULT_API + MOVER_STOCK;

        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return stockRequest.SendWebRequest();
        string result = stockRequest.downloadHandler.text;
        try
        {
            var jsonResult = JSON.Parse(result);
            if (!jsonResult["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                StockModificacionOAltaExitoso.Raise();
                Modal.Raise(jsonResult["mensaje"]);
            }
            // Runs after either branch. On a server error it follows the OffCargaScreen raised in
            // the failure branch above.
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            stockRequest.Dispose();
        }
    }
    #endregion

    #region CONSULTA DE ROTACIÓN

    public void ObtenerStockPorProductoYSucursal(int idProducto, int idSucursal)
    {
        StartCoroutine(ObtenerStockPorProductoYSucursalAPI(idProducto, idSucursal));
    }

    /// <summary>
    /// Queries stock history for one product in one branch. Each record is mapped by
    /// ConvertirJSONAStockResultado into stockProductoConsultado.
    /// </summary>
    private IEnumerator ObtenerStockPorProductoYSucursalAPI(int idProducto, int idSucursal)
    {
        string uri = DEFAULT_API + OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL;

        IdProductoSucursalViewModel model = new IdProductoSucursalViewModel
        {
            IdProducto = idProducto,
            IdSucursal = idSucursal
        };

        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return stockRequest.SendWebRequest();
        PrintResult(stockRequest, uri);
        string result = stockRequest.downloadHandler.text;

        try
        {
            var jsonResult = JSON.Parse(result);
            // Cleared inside the try and only after JSON.Parse returns, so a parse exception
            // leaves the previous results in place. The server-error branch still clears them.
            DataManager.Instance.stockProductoConsultado.Clear();

            if (!jsonResult["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                foreach (KeyValuePair<string, JSONNode> pair in jsonResult["objetoGenerico"].AsArray)
                {
                    JSONNode stockNode = (JSONNode)pair;
                    var stockResultado = ConvertirJSONAStockResultado(stockNode);
                    DataManager.Instance.stockProductoConsultado.Add(stockResultado);
                }
                // The same event is raised by the by-location query below. Both write the same
                // list, so whichever reply arrives last wins.
                StockRotacionRecibido.Raise();
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error al asginar stock: " + ex.Message);
        }
        finally
        {
            stockRequest.Dispose();
        }
    }

    public void ObtenerStockPorProductoYSucursalYUbicacion(int idProducto, int idSucursal, int idUbicacionStock)
    {
        StartCoroutine(ObtenerStockPorProductoYSucursalYUbicacionAPI(idProducto, idSucursal, idUbicacionStock));
    }

    /// <summary>
    /// Narrows the rotation query to one stock location. It shares the list, the event and the
    /// converter with ObtenerStockPorProductoYSucursalAPI and differs only in the extra
    /// IdUbicacionStock in the body.
    /// </summary>
    private IEnumerator ObtenerStockPorProductoYSucursalYUbicacionAPI(int idProducto, int idSucursal, int idUbicacionStock)
    {
        string uri = DEFAULT_API + OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL_Y_UBICACION;

        IdProductoSucursalUbicacionViewModel model = new IdProductoSucursalUbicacionViewModel
        {
            IdProducto = idProducto,
            IdSucursal = idSucursal,
            IdUbicacionStock = idUbicacionStock
        };

        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return stockRequest.SendWebRequest();
        PrintResult(stockRequest, uri);
        string result = stockRequest.downloadHandler.text;

        try
        {
            var jsonResult = JSON.Parse(result);
            DataManager.Instance.stockProductoConsultado.Clear();

            if (!jsonResult["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                foreach (KeyValuePair<string, JSONNode> pair in jsonResult["objetoGenerico"].AsArray)
                {
                    JSONNode stockNode = (JSONNode)pair;
                    var stockResultado = ConvertirJSONAStockResultado(stockNode);
                    DataManager.Instance.stockProductoConsultado.Add(stockResultado);
                }
                StockRotacionRecibido.Raise();
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error al obtener stock: " + ex.Message);
        }
        finally
        {
            stockRequest.Dispose();
        }
    }

    /// <summary>
    /// Maps one stock-history node to a StockResultado. Optional text and document fields are
    /// checked both for a missing key (!= null) and for a JSON null literal (IsNull) before
    /// reading. For example, "idDocumento": null gives IdDocumento = null, while "idDocumento": 12
    /// gives 12. The integer fields are read without checks, and DateTime.Parse throws on a missing
    /// or malformed fechaModificacion, which aborts the caller's whole loop into its catch.
    /// </summary>
    private StockResultado ConvertirJSONAStockResultado(JSONNode stockNode)
    {
        var stockResultado = new StockResultado
        {
            Id = stockNode["id"].AsInt,
            IdUbicacionStock = stockNode["idUbicacionStock"].AsInt,
            UbicacionStockNombre = stockNode["ubicacionStockNombre"] != null && !stockNode["ubicacionStockNombre"].IsNull ? stockNode["ubicacionStockNombre"].Value : null,
            IdProducto = stockNode["idProducto"].AsInt,
            IdSucursal = stockNode["idSucursal"].AsInt,
            Cantidad = stockNode["cantidad"].AsInt,
            StockCritico = stockNode["stockCritico"].AsInt,
            FechaModificacion = DateTime.Parse(stockNode["fechaModificacion"]),
            CantidadModificada = stockNode["cantidadModificada"].AsInt,
            CantidadAnterior = stockNode["cantidadAnterior"].AsInt,
            IdTipoOperacion = stockNode["idTipoOperacion"].AsInt,
            NombreOperacion = stockNode["nombreOperacion"] != null && !stockNode["nombreOperacion"].IsNull ? stockNode["nombreOperacion"].Value : null,
            IdDocumento = stockNode["idDocumento"] != null && !stockNode["idDocumento"].IsNull ? stockNode["idDocumento"].AsInt : (int?)null,
            NumeroDocumento = stockNode["numeroDocumento"] != null && !stockNode["numeroDocumento"].IsNull ? stockNode["numeroDocumento"].AsInt : (int?)null,
            NombreDocumento = stockNode["nombreDocumento"] != null && !stockNode["nombreDocumento"].IsNull ? stockNode["nombreDocumento"].Value : null
        };

        // Builds a new object per node, so entries added to stockProductoConsultado never share an
        // instance.
        return stockResultado;
    }

    #endregion
}
