/*
 * Talks to a backend web API for withdrawals, services, service types, categories and clients,
 * using one pattern throughout: a public void method starts a coroutine, the coroutine builds a
 * UnityWebRequest with CreateRequestData from DEFAULT_API plus a route constant, waits for it,
 * then reads the reply. Most replies are parsed with SimpleJSON as an object carrying "success",
 * "error", "mensaje" and "objetoGenerico"; the data under "objetoGenerico" is copied into
 * DataManager. Results reach the rest of the app through raised events: Modal shows text,
 * OffCargaScreen hides the loading screen, and per-operation events announce new data. Several
 * listing coroutines also call DataManager.Instance.CompletarTarea in a finally block.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using TMPro;
using System.IO;
using ExcelDataReader;
using System;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using System.Collections.Generic;
using SFB;
using UnityEngine.UI;
using Newtonsoft.Json;
using SimpleJSON;
using UnityEngine.Assertions.Comparers;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Packs branch, month and year into a request body and starts the coroutine that fetches that
    /// month's withdrawals; the method returns at once, and results arrive later through
    /// RetirosMensualesRecibidos or Modal.
    /// </summary>
    public void TraerRetirosPorMes(int idSucursal, int mes, int anio)
    {
        // The totals-per-month request type is reused here as the body, so the three fields are
        // all the withdrawal route receives.
        TotalesRecaudadosPorMesRequest request = new TotalesRecaudadosPorMesRequest()
        {
            IdSucursal = idSucursal,
            Mes = mes,
            Anio = anio
        };
        // The coroutine is owned by this component, so it stops if the component's GameObject is
        // destroyed or deactivated before the reply arrives.
        StartCoroutine(TraerRetirosPorMesAPI(request));
    }

    /// <summary>
    /// POSTs the month filter, replaces DataManager.Instance.retirosDelMes with the parsed list and
    /// raises RetirosMensualesRecibidos; on any failure it raises Modal instead, and the loading
    /// screen is always hidden in finally.
    /// </summary>
    IEnumerator TraerRetirosPorMesAPI(TotalesRecaudadosPorMesRequest request)
    {
        string uri = DEFAULT_API + GET_RETIROS_MES;
        UnityWebRequest retirosRequest = CreateRequestData(uri, RequestType.POST, request);
        // Suspends the coroutine until the request finishes or fails; the code after this runs on
        // a later frame.
        yield return retirosRequest.SendWebRequest();
        // request.result is not checked, so a transport failure shows up only through the parse
        // below or the success flag.
        string result = retirosRequest.downloadHandler.text;
        // The shared list is emptied before parsing, so after a failed call no withdrawals from an
        // earlier month remain visible.
        DataManager.Instance.retirosDelMes.Clear();
            try
            {
            // A body that is not a JSON object either fails this cast or fails the first index
            // below, and both end in the catch.
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);
            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
                // Leaving the iterator here still runs the finally block, so the loading screen is
                // hidden and the request disposed on this path too.
                yield break;
            }

            List<RetiroResultViewModel> retirosMes = ConvertirJSONARetiros(jsonResult["objetoGenerico"]);
            // Assigns a new list instead of filling the cleared one, so code holding the old list
            // reference keeps seeing it empty.
            DataManager.Instance.retirosDelMes = retirosMes;
            RetirosMensualesRecibidos.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise($"Error en TraerRetirosPorMesAPI: {e.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
            retirosRequest.Dispose();
        }
    }

    /// <summary>
    /// Turns the JSON array of withdrawals into view models in the order the server sent them; an
    /// exception here is not caught locally and reaches the catch in TraerRetirosPorMesAPI.
    /// </summary>
    List<RetiroResultViewModel> ConvertirJSONARetiros(JSONNode data)
    {
        List<RetiroResultViewModel> lista = new();
        foreach (JSONNode retiroResult in data.AsArray)
        {
            // DateTime.Parse uses the current culture and throws FormatException on an unreadable
            // "fecha", which aborts the whole conversion rather than skipping the one entry.
            RetiroResultViewModel retiro = new()
            {
                Id = retiroResult["id"].AsInt,
                IdCaja = retiroResult["idCaja"].AsInt,
                IdCajero = retiroResult["idCajero"].AsInt,
                IdSucursal = retiroResult["idSucursal"].AsInt,
                IdAdministrador = retiroResult["idAdministrador"].AsInt,
                Comentario = retiroResult["comentario"],
                Documento = retiroResult["documento"].AsInt,
                Fecha = DateTime.Parse(retiroResult["fecha"]),
                Monto = retiroResult["monto"].AsDecimal,
                Receptor = retiroResult["receptor"],
                NombreAdministrador = retiroResult["nombreAdministrador"],
                NombreCajero = retiroResult["nombreCajero"],
                NombreCaja = retiroResult["nombreCaja"],
                NombreSucursal = retiroResult["nombreSucursal"],
            };
            lista.Add(retiro);
        }
        return lista;
    }

    /// <summary>
    /// Starts the coroutine that creates or updates a service from the given model.
    /// </summary>
    public void AltaServicio(AltaModificarServicioViewModel model)
    {
        StartCoroutine(AltaServicioAPI(model));
    }

    /// <summary>
    /// POSTs the service model; on success it shows the server's "mensaje" and raises
    /// ServicioModificacionOAltaExitoso, otherwise it shows "error". PrintResult runs first with
    /// the request and its URI, before the body is parsed.
    /// </summary>
    public IEnumerator AltaServicioAPI(AltaModificarServicioViewModel model)
    {
        string uri = DEFAULT_API + ALTA_SERVICIO;
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);

        yield return request.SendWebRequest();

        PrintResult(request, uri);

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
                Modal.Raise(jsonResult["mensaje"]);
                ServicioModificacionOAltaExitoso.Raise();
            }

            // Raised on both the error and success branches, and again in the catch, so the
            // loading screen is hidden whichever way the call ends.
            OffCargaScreen.Raise();
        }       
        catch (Exception e) 
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        // Reached after both the try and the catch, since every exception in the block is caught.
        request.Dispose();
    }

    /// <summary>
    /// Starts the coroutine that loads the services of one branch into
    /// DataManager.Instance.servicios.
    /// </summary>
    public void ObtenerServicios(int idSucursal)
    {
        StartCoroutine(ObtenerServiciosAPI(idSucursal));
    }

    /// <summary>
    /// POSTs the branch id wrapped in TraerServiciosViewModel and rebuilds the shared service list
    /// from "objetoGenerico".
    /// </summary>
    public IEnumerator ObtenerServiciosAPI(int idSucursal)
    {
        string uri = DEFAULT_API + OBTENER_SERVICIOS;

        TraerServiciosViewModel model = new TraerServiciosViewModel()
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);

        yield return request.SendWebRequest();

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
                // Cleared only on success, so when the server reports an error the list keeps
                // whatever it held before.
                DataManager.Instance.servicios.Clear();

                foreach (JSONNode servicio in jsonResult["objetoGenerico"].AsArray)
                {
                    // Missing numeric fields are read through SimpleJSON's AsInt and AsDecimal
                    // rather than parsed by hand, so the server's field names must match these
                    // keys exactly.
                    var item = new Servicio()
                    {
                        Id = servicio["id"].AsInt,
                        Nombre = servicio["nombre"],
                        Descripcion = servicio["descripcion"],
                        Precio = servicio["precio"].AsDecimal,
                        IdSucursal = servicio["idSucursal"].AsInt,
                        Minutos = servicio["minutos"].AsInt,
                        IdTipoServicio = servicio["idTipoServicio"].AsInt,
                    };
                    DataManager.Instance.servicios.Add(item);
                }

            }
            OffCargaScreen.Raise();
            // Raised after both branches, so listeners run even after a server error, seeing the
            // unchanged list from before.
            ServiciosRecibidos.Raise();
        }  
        catch (Exception e) 
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        request.Dispose();
    }
    
    /// <summary>
    /// Starts the coroutine that creates or updates a service type.
    /// </summary>
    public void AltaTipoServicio(AltaModificarTipoServicioViewModel model)
    {
        StartCoroutine(AltaTipoServicioAPI(model));
    }

    /// <summary>
    /// Same flow as AltaServicioAPI on the service-type route: "mensaje" plus
    /// TipoServicioModificacionOAltaExitoso on success, "error" otherwise, loading screen hidden
    /// either way.
    /// </summary>
    public IEnumerator AltaTipoServicioAPI(AltaModificarTipoServicioViewModel model)
    {
        string uri = DEFAULT_API + ALTA_TIPOSERVICIO;

        UnityWebRequest tipoServicioRequest = CreateRequestData(uri, RequestType.POST, model);

        yield return tipoServicioRequest.SendWebRequest();
        string result = tipoServicioRequest.downloadHandler.text;
        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                Modal.Raise(jsonResult["mensaje"]);
                TipoServicioModificacionOAltaExitoso.Raise();
            }

            OffCargaScreen.Raise();
        }        
        catch (Exception e) 
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        tipoServicioRequest.Dispose();
    }
    
    /// <summary>
    /// Starts the coroutine that loads all service types.
    /// </summary>
    public void ObtenerTiposServicio()
    {
        StartCoroutine(ObtenerTiposServicioAPI());
    }

    /// <summary>
    /// GETs the service types and rebuilds DataManager.Instance.tiposServicios; unlike the service
    /// list, TiposServiciosRecibidos is raised only on success.
    /// </summary>
    public IEnumerator ObtenerTiposServicioAPI()
    {
        string uri = DEFAULT_API + TRAER_TIPOSERVICIO;

        UnityWebRequest Request = CreateRequestData(uri, RequestType.GET, null);

        yield return Request.SendWebRequest();

        string result = Request.downloadHandler.text;
        
        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);
            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                DataManager.Instance.tiposServicios.Clear();

                foreach (JSONNode tipoServicio in jsonResult["objetoGenerico"].AsArray)
                {
                    var item = new TipoServicio()
                    {
                        Id = tipoServicio["id"].AsInt,
                        TipoServicioNombre = tipoServicio["tipoServicioNombre"],
                    };
                    DataManager.Instance.tiposServicios.Add(item);
                }
                TiposServiciosRecibidos.Raise();
            }
            OffCargaScreen.Raise();
        }  
        catch (Exception e) 
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // Runs after success, server error or exception alike, so DataManager is told this
            // task finished whatever the outcome.
            DataManager.Instance.CompletarTarea();
        }

        Request.Dispose();
    }
    
    /// <summary>
    /// Starts the coroutine that downloads the bulk-load spreadsheet template and saves it where
    /// the user chooses.
    /// </summary>
    public void DescargarPlantillaServicios()
    {
        StartCoroutine(DescargarPlantillaServiciosAPI());
    }

    /// <summary>
    /// GETs the template bytes, asks for a save location through StandaloneFileBrowser and writes
    /// the file there, falling back to the persistent data folder when no usable folder was chosen.
    /// </summary>
    private IEnumerator DescargarPlantillaServiciosAPI()
    {
        string uri = DEFAULT_API + GET_PLANILLA_SERVICIOS;

        UnityWebRequest request = CreateRequestData(uri, RequestType.GET, null);

        yield return request.SendWebRequest();
        try
        {
            // Only the transport result is checked here; the body is treated as raw file bytes and
            // never parsed as JSON.
            if (request.result == UnityWebRequest.Result.Success)
            {
                string path = "";
                // The panel opens after the download completes; cancelling it yields an empty
                // path.
                path = StandaloneFileBrowser.SaveFilePanel("Seleccionar carpeta de descarga", "", "PlantillaCargaMasivaServicios", "xlsx");

                string finalPath;
                // Example: the user cancels, path is empty, and the file goes to
                // Application.persistentDataPath/PlantillaCargaMasivaServicios.xlsx; a path whose
                // folder no longer exists takes the same fallback.
                if (!string.IsNullOrEmpty(path) && Directory.Exists(Path.GetDirectoryName(path)))
                {
                    finalPath = path;
                }
                else
                {
                    finalPath = Path.Combine(Application.persistentDataPath, "PlantillaCargaMasivaServicios.xlsx");
                    Debug.LogWarning("Carpeta seleccionada no válida, usando ruta predeterminada: " + finalPath);
                    // On this path two Modal messages are raised in a row: this notice, then the
                    // success message with the final path.
                    Modal.Raise("Carpeta no válida. Archivo guardado en la ruta predeterminada.");
                }

                // Write errors are caught here so they are reported with their own message, while
                // the outer finally still hides the loading screen and disposes the request.
                try
                {
                    File.WriteAllBytes(finalPath, request.downloadHandler.data);
                    Debug.Log("Archivo guardado en: " + finalPath);

                    Modal.Raise("Plantilla descargada exitosamente en: " + finalPath);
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
        catch (Exception e)
        {
            Modal.Raise($"DescargarPlantillaServiciosAPI: {e.Message}");
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    /// <summary>
    /// Starts the coroutine that sends a whole list of services in one request.
    /// </summary>
    public void CargaMasivaServicios(List<Servicio> servicios)
    {
        StartCoroutine(CargaMasivaServiciosAPI(servicios));
    }

    /// <summary>
    /// POSTs the list as the body and reports success or failure through Debug and Modal; no list
    /// in DataManager is refreshed here.
    /// </summary>
    private IEnumerator CargaMasivaServiciosAPI(List<Servicio> servicios)
    {
        string uri = DEFAULT_API + POST_CARGA_MASIVA_SERVICIOS;
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, servicios);
        yield return request.SendWebRequest();

        try
        {
            // Success means only that the HTTP exchange succeeded; the reply body is not read, so
            // a "success": false inside it would still be reported as a successful load.
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Carga masiva de servicios exitosa.");
                Modal.Raise("Carga masiva de servicios exitosa.");
            }
            else
            {
                Debug.LogError("Error en la carga masiva de servicios: " + request.error);
                Modal.Raise("Error en la carga masiva de servicios: " + request.error);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Excepción durante la carga masiva de servicios: " + ex.Message);
            Modal.Raise("Excepción durante la carga masiva de servicios: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }
    
    /// <summary>
    /// Starts the coroutine that loads categories together with their subcategories.
    /// </summary>
    public void ListarCategorias()
    {
        StartCoroutine(ListarCategoriasAPI());
    }

    /// <summary>
    /// GETs the category tree, rebuilds DataManager.Instance.categorias with each category's
    /// subcategories nested inside it, then raises ListaCategoriasRecibida.
    /// </summary>
    public IEnumerator ListarCategoriasAPI()
    {
        string uri = DEFAULT_API + GET_CATEGORIAS;

        UnityWebRequest categoriaRequest = CreateRequestData(uri, RequestType.GET, null);

        yield return categoriaRequest.SendWebRequest();

        // Categories are cleared before parsing, so a failed call leaves the collection empty
        // rather than stale.
        DataManager.Instance.LimpiarCategorias();
        try
        {
            JSONNode jsonResult = JSON.Parse(categoriaRequest.downloadHandler.text);
            // Read before the success check; on an error reply this value is simply unused.
            JSONArray categorias = jsonResult["objetoGenerico"].AsArray;

            if (!jsonResult["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                try
                {
                    foreach (JSONNode categoria in categorias)
                    {
                        Categoria categoriaData = new Categoria()
                        {
                            Id = categoria["id"].AsInt,
                            Nombre = categoria["nombre"],
                        };
                        // Subcategorias is added to without being assigned, so Categoria must
                        // already hold a list there when constructed.
                        foreach (JSONNode subcategoria in categoria["subcategorias"].AsArray)
                        {
                            Subcategoria subcategoriaData = new Subcategoria()
                            {
                                Id = subcategoria["id"].AsInt,
                                Nombre = subcategoria["nombre"],
                                IdCategoria = subcategoria["idCategoria"].AsInt,
                            };
                            categoriaData.Subcategorias.Add(subcategoriaData);
                        }
                        // Each category is added as soon as it is built, so an exception on a
                        // later entry leaves the earlier categories in DataManager even though the
                        // inner catch reports an error.
                        DataManager.Instance.categorias.Add(categoriaData);


                    }
                    OffCargaScreen.Raise();
                    ListaCategoriasRecibida.Raise();
                }
                


                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    OffCargaScreen.Raise();
                    Modal.Raise("Error " + e);
                }
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // Signals DataManager that the task is done on every outcome, including the error and
            // exception paths.
            DataManager.Instance.CompletarTarea();
        }

        categoriaRequest.Dispose();
    }

    /// <summary>
    /// Starts the coroutine that creates or updates a category.
    /// </summary>
    public void AltaOModificarCategoria(AltaOModificacionCategoriaViewModel model)
    {
        StartCoroutine(AltaOModificacionCategoriaAPI(model));
    }
    /// <summary>
    /// POSTs the category model; "mensaje" and CategoriaModificacionOAltaExitoso on success,
    /// "error" otherwise, and CompletarTarea in finally whatever the result.
    /// </summary>
    public IEnumerator AltaOModificacionCategoriaAPI(AltaOModificacionCategoriaViewModel model)
    {
        string uri = DEFAULT_API + ALTA_CATEGORIA;

        UnityWebRequest categoriaRequest = CreateRequestData(uri, RequestType.POST, model);

        yield return categoriaRequest.SendWebRequest();

        string result = categoriaRequest.downloadHandler.text;
        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                Modal.Raise(jsonResult["mensaje"]);
                CategoriaModificacionOAltaExitoso.Raise();
            }

            OffCargaScreen.Raise();
        }       
        catch (Exception e) 
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            DataManager.Instance.CompletarTarea();
        }

        categoriaRequest.Dispose();
    }

    /// <summary>
    /// Starts the coroutine that creates or updates a subcategory.
    /// </summary>
    public void AltaOModificarSubcategoria(AltaOModificacionSubcategoriaViewModel model)
    {
        StartCoroutine(AltaOModificacionSubcategoriaAPI(model));
    }
    /// <summary>
    /// Same flow as the category version on the subcategory route, raising
    /// SubcategoriaModificacionOAltaExitoso on success; this one does not call CompletarTarea.
    /// </summary>
    public IEnumerator AltaOModificacionSubcategoriaAPI(AltaOModificacionSubcategoriaViewModel model)
    {
        string uri = DEFAULT_API + ALTA_SUBCATEGORIA;

        UnityWebRequest subcategoriaRequest = CreateRequestData(uri, RequestType.POST, model);

        yield return subcategoriaRequest.SendWebRequest();

        string result = subcategoriaRequest.downloadHandler.text;
        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);
            }
            else
            {
                Modal.Raise(jsonResult["mensaje"]);
                SubcategoriaModificacionOAltaExitoso.Raise();
            }

            OffCargaScreen.Raise();
        }       
        catch (Exception e) 
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        subcategoriaRequest.Dispose();
    }

    /// <summary>
    /// Overload without arguments that loads clients from the GET_CLIENTES route through the
    /// coroutine overload below.
    /// </summary>
    public void ListarClientes()
    {
        StartCoroutine(ListarClientes(GET_CLIENTES));
    }

    /// <summary>
    /// GETs a client list from any route under DEFAULT_API and rebuilds this.DataManager.clientes;
    /// server errors are reported through RespuestaConsultaClientes instead of Modal.
    /// </summary>
    public IEnumerator ListarClientes(string route)
    {
        string uri = DEFAULT_API + route;

        UnityWebRequest ClientesRequest = CreateRequestData(uri, RequestType.GET, null);

        yield return ClientesRequest.SendWebRequest();

        // Clients are cleared before the reply is parsed, so any failure leaves the list empty.
        this.DataManager.LimpiarClientes();

        try
        {
            JSONNode jsonResult = JSON.Parse(ClientesRequest.downloadHandler.text);
            JSONArray clientes = jsonResult["objetoGenerico"].AsArray;

            if (!jsonResult["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaClientes.Raise(jsonResult["error"]);
            }
            else
            {
                try
                {
                    foreach (JSONNode cliente in clientes)
                    {
                        Cliente clienteData = new Cliente()
                        {
                            id = cliente["id"],
                            id_rut = cliente["id_rut"],
                            nombre = cliente["nombre"],
                            fecha_alta = cliente["fecha_alta"],
                            fecha_baja = cliente["fecha_baja"],
                            estado = cliente["estado"].AsBool,
                            posee_credito = cliente["posee_credito"].AsBool,
                            id_credito = cliente["id_credito"],
                            id_tipoCliente = cliente["id_tipoCliente"],
                            email = cliente["email"],
                            telefono_principal = cliente["telefono_principal"],
                            id_direccion = cliente["id_direccion"],
                            id_contacto = cliente["id_contacto"]
                        };

                        this.DataManager.clientes.Add(clienteData);
                    }
                }

                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    OffCargaScreen.Raise();
                    // Execution continues after this catch, so on a partial parse OffCargaScreen
                    // is raised twice and ListaClientesRecibida still fires with the clients built
                    // before the failure.
                    RespuestaConsultaClientes.Raise("Error " + e);
                }
                OffCargaScreen.Raise();
                ListaClientesRecibida.Raise();
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Starts the coroutine that looks up one client by rut.
    /// </summary>
    public void ConsultarCliente(string rut)
    {
        StartCoroutine(ConsultarClienteAPI(rut));
    }
    /// <summary>
    /// POSTs the rut and stores the matched client in this.DataManager.clienteConsultado, answering
    /// through RespuestaConsultaCliente with "error" or "mensaje".
    /// </summary>
    public IEnumerator ConsultarClienteAPI(string _rut)
    {

        string uri = DEFAULT_API + CONSULTA_CLIENTE;

        CredencialesCliente credenciales = new CredencialesCliente
        {
            rut = _rut,
        };

        UnityWebRequest ClientesRequest = CreateRequestData(uri, RequestType.POST, credenciales);

        yield return ClientesRequest.SendWebRequest();

        string result = ClientesRequest.downloadHandler.text;

        // Reset before parsing so a failed lookup never leaves a previous client in place.
        this.DataManager.clienteConsultado = null;

        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(jsonResult["error"]);
            }
            else
            {
                try
                {
                    Cliente clienteData = new Cliente()
                    {
                        id = jsonResult["objetoGenerico"]["id"],
                        id_rut = jsonResult["objetoGenerico"]["id_rut"],
                        nombre = jsonResult["objetoGenerico"]["nombre"],
                        fecha_alta = jsonResult["objetoGenerico"]["fecha_alta"],
                        fecha_baja = jsonResult["objetoGenerico"]["fecha_baja"],
                        estado = jsonResult["objetoGenerico"]["estado"].AsBool,
                        posee_credito = jsonResult["objetoGenerico"]["posee_credito"].AsBool,
                        id_credito = jsonResult["objetoGenerico"]["id_credito"],
                        id_tipoCliente = jsonResult["objetoGenerico"]["id_tipoCliente"],
                        email= jsonResult["objetoGenerico"]["email"],
                        telefono_principal= jsonResult["objetoGenerico"]["telefono_principal"],
                        id_direccion= jsonResult["objetoGenerico"]["id_direccion"],
                        id_contacto= jsonResult["objetoGenerico"]["id_contacto"],
                    };

                    this.DataManager.clienteConsultado = clienteData;
                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise(jsonResult["mensaje"]);

                }

                catch (Exception e)
                {
                    // A failure while building the Cliente is only logged: neither OffCargaScreen
                    // nor RespuestaConsultaCliente is raised on this path and clienteConsultado
                    // stays null.
                    Debug.Log("Error " + e);
                }
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Starts the lookup of personal data for a rut.
    /// </summary>
    public void ConsultarDatosPersona(string rut)
    {
        StartCoroutine(ConsultarDataPersonaAPI(rut));
    }

    /// <summary>
    /// Starts the lookup of company data for a rut.
    /// </summary>
    public void ConsultarDatosEmpresa(string rut)
    {
        StartCoroutine(ConsultarDataEmpresaAPI(rut));
    }
    /// <summary>
    /// POSTs the rut and builds an Empresa from the flat reply, splitting address and contact
    /// fields into nested Direccion and Contacto objects stored in
    /// DataManager.Instance.EmpresaConsultada.
    /// </summary>
    public IEnumerator ConsultarDataEmpresaAPI(string _rut)
    {

        string uri = DEFAULT_API + DATA_EMPRESA;

        CredencialesCliente credenciales = new CredencialesCliente
        {
            rut = _rut,
        };

        UnityWebRequest ClientesRequest = CreateRequestData(uri, RequestType.POST, credenciales);

        yield return ClientesRequest.SendWebRequest();

        string result = ClientesRequest.downloadHandler.text;

        DataManager.Instance.EmpresaConsultada = null;

        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(jsonResult["error"]);
            }
            else
            {
                try
                {
                    // The company rut is taken from the reply's "id_rut" key, not from a key named
                    // after rut_empresa.
                    Empresa EmpresaData = new Empresa()
                    {
                        rut_empresa = jsonResult["objetoGenerico"]["id_rut"],
                        razon_social = jsonResult["objetoGenerico"]["razon_social"],
                        giro = jsonResult["objetoGenerico"]["giro"],
                        direccion = new Direccion { direccion = jsonResult["objetoGenerico"]["direccion"], comuna = jsonResult["objetoGenerico"]["comuna"], ciudad = jsonResult["objetoGenerico"]["ciudad"] },
                        contacto = new Contacto { telefono_principal = jsonResult["objetoGenerico"]["telefono_principal"], telefono_secundario = jsonResult["objetoGenerico"]["telefono_secundario"], email = jsonResult["objetoGenerico"]["email"] }
                    };
                    
                    DataManager.Instance.EmpresaConsultada = EmpresaData;
                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise(jsonResult["mensaje"]);
                    // Raised after RespuestaConsultaCliente, so listeners of this event can read
                    // EmpresaConsultada, which is already assigned at that point.
                    RespuestaDatosEmpresa.Raise();

                }

                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                }
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        ClientesRequest.Dispose();
    }



    /// <summary>
    /// Starts the create-or-update coroutine for a private client.
    /// </summary>
    public void AltaClienteParticular(ClienteParticular cp)
    {
        StartCoroutine(AltaOModificacionClienteParticularAPI(cp));
    }

    /// <summary>
    /// Starts the create-or-update coroutine for a company client.
    /// </summary>
    public void AltaClienteEmpresa(ClienteEmpresa ce)
    {
        StartCoroutine(AltaOModificacionClienteEmpresaAPI(ce));
    }

    /// <summary>
    /// POSTs the company client; shows "mensaje" and raises AltaClientesExitosa on success, shows
    /// "error" otherwise, and hides the loading screen either way.
    /// </summary>
    public IEnumerator AltaOModificacionClienteEmpresaAPI(ClienteEmpresa ce)
    {
        string uri = DEFAULT_API + ALTA_CLIENTE_EMPRESA;

        UnityWebRequest ClientesRequest = CreateRequestData(uri, RequestType.POST, ce);

        yield return ClientesRequest.SendWebRequest();

        string result = ClientesRequest.downloadHandler.text;
        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);

            }
            else
            {
                Modal.Raise(jsonResult["mensaje"]);
                AltaClientesExitosa.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        

        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Same flow for a private client on the person route; both client variants raise the same
    /// AltaClientesExitosa event.
    /// </summary>
    public IEnumerator AltaOModificacionClienteParticularAPI(ClienteParticular cp)
    {
        string uri = DEFAULT_API + ALTA_CLIENTE_PERSONA;

        UnityWebRequest ClientesRequest = CreateRequestData(uri, RequestType.POST, cp);

        yield return ClientesRequest.SendWebRequest();

        string result = ClientesRequest.downloadHandler.text;
        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                Modal.Raise(jsonResult["error"]);

            }
            else
            {
                Modal.Raise(jsonResult["mensaje"]);
                AltaClientesExitosa.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }


        ClientesRequest.Dispose();
    }
    
    /// <summary>
    /// GETs any route and logs the reply; the cast requires the top-level JSON to be an array, and
    /// any other shape is only logged as an error.
    /// </summary>
    public IEnumerator TestURI(string route)
    {
        string uri = DEFAULT_API + route;

        UnityWebRequest ClientesRequest = CreateRequestData(uri, RequestType.GET, null);

        yield return ClientesRequest.SendWebRequest();

        try
        {
            JSONArray jsonResult = (JSONArray)JSON.Parse(ClientesRequest.downloadHandler.text);

            Debug.Log(jsonResult);
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);
        }
        ClientesRequest.Dispose();
    }

    /// <summary>
    /// POSTs the rut and stores the person's data in this.DataManager.ParticularConsultado, then
    /// raises RespuestaConsultaCliente with "mensaje" and RespuestaDatosPersona.
    /// </summary>
    public IEnumerator ConsultarDataPersonaAPI(string _rut)
    {

        string uri = DEFAULT_API + DATA_PERSONA;

        CredencialesCliente credenciales = new CredencialesCliente
        {
            rut = _rut,
        };

        UnityWebRequest ClientesRequest = CreateRequestData(uri, RequestType.POST, credenciales);

        yield return ClientesRequest.SendWebRequest();

        string result = ClientesRequest.downloadHandler.text;

        // Resets clienteConsultado, not ParticularConsultado, so a failed lookup leaves the
        // previous ParticularConsultado in place.
        this.DataManager.clienteConsultado = null;

        try
        {
            JSONObject jsonResult = (JSONObject)JSON.Parse(result);

            if (!jsonResult["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(jsonResult["error"]);
            }
            else
            {
                try
                {
                    DatosParticular ParticularData = new DatosParticular()
                    {
                        id_rut = jsonResult["objetoGenerico"]["id_rut"],
                        nombre = jsonResult["objetoGenerico"]["nombre"], 
                        fecha_nacimiento = jsonResult["objetoGenerico"]["fecha_nacimiento"],
                        direccion = jsonResult["objetoGenerico"]["direccion"],
                        comuna= jsonResult["objetoGenerico"]["comuna"],
                        ciudad = jsonResult["objetoGenerico"]["ciudad"],
                        telefono_principal= jsonResult["objetoGenerico"]["telefono_principal"],
                        telefono_secundario = jsonResult["objetoGenerico"]["telefono_secundario"],
                        email = jsonResult["objetoGenerico"]["email"],
                    };

                    this.DataManager.ParticularConsultado = ParticularData;
                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise(jsonResult["mensaje"]);
                    RespuestaDatosPersona.Raise();

                }

                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    // Unlike the client lookup, a build failure here is shown in Modal with the
                    // full exception text, though OffCargaScreen is not raised on this path.
                    Modal.Raise("Error " + e);
                }
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }
        ClientesRequest.Dispose();
    }


    /// <summary>
    /// Starts ConsultarPersonaRoutine with the given rut as a coroutine on this component.
    /// </summary>
    public void ConsultarRutPersona(string rut) 
    {
        StartCoroutine(ConsultarPersonaRoutine(rut));
    }
}
