/*
 * Wraps backend calls for personas, cargos, cajas, sucursales, plazas, colaboradores and
 * productos. Each public entry point starts a Unity coroutine that sends a UnityWebRequest, waits
 * for it, parses the body with SimpleJSON and checks its "success" flag before touching any data.
 * On success, list routines clear and refill collections held by DataManager and raise a
 * "Recibida" event, while write routines raise an "Exitoso" event. Failures are reported through
 * Modal, and most paths raise OffCargaScreen to hide the loading screen. The cargo, sucursal,
 * plaza and colaborador list routines call DataManager.Instance.CompletarTarea in a finally block,
 * so it runs however the parse ends.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Posts a rut and, on success, stores the returned person in
    /// DataManager.Instance.PersonaConsultada. Its fields are read from "objetoGenerico" and from
    /// the "direccion" and "contacto" objects nested inside it. Listeners see three outcomes. Not
    /// found raises Modal and RespuestaConsultaPersona with a failure text. A missing payload
    /// raises Modal only. Found raises PersonaConsultadaRecibida and then RespuestaConsultaPersona.
    /// </summary>
    private IEnumerator ConsultarPersonaRoutine(string _rut)
    {
        string uri = DEFAULT_API + "/api/Persona/ConsultaPersona";
        ConsultaPersonaViewModel _consultaPersonaViewModel = new ConsultaPersonaViewModel()
        {
            rut = _rut
        };

        UnityWebRequest personaRequest = CreateRequestData(uri, RequestType.POST, _consultaPersonaViewModel);

        // yield return suspends the coroutine until the request finishes, whatever its outcome.
        // This routine never checks the transport result, so a network error only shows up through
        // the body it leaves behind.
        yield return personaRequest.SendWebRequest();

        // This is cleared after the reply arrives and before parsing, so every failure path leaves
        // PersonaConsultada null instead of holding the previous person.
        DataManager.Instance.PersonaConsultada = null;

        try
        {
            JSONNode data = JSON.Parse(personaRequest.downloadHandler.text);

            bool success = data["success"].AsBool;

            if (!success)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Persona no encontrada");
                RespuestaConsultaPersona.Raise("Persona no registrada");
                // Each early exit disposes the request itself because yield break skips the
                // Dispose at the end of the method.
                personaRequest.Dispose();
                yield break;
            }

            JSONNode viewData = data["objetoGenerico"];

            // This check is reached only when success is true. RespuestaConsultaPersona is not
            // raised on this path, so listeners waiting on it see only the modal.
            if (viewData == null)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Persona no encontrada");
                personaRequest.Dispose();
                yield break;
            }

            Persona persona = new Persona()
            {
                rut_persona = viewData["rut_persona"],
                nombre_completo = viewData["nombre_completo"],
                fecha_nacimiento = viewData["fecha_nacimiento"],
                Direccion = new Direccion()
                {
                    direccion = viewData["direccion"]["direccion"],
                    comuna = viewData["direccion"]["comuna"],
                    ciudad = viewData["direccion"]["ciudad"]
                },
                Contacto = new Contacto()
                {
                    telefono_principal = viewData["contacto"]["telefono_principal"],
                    telefono_secundario = viewData["contacto"]["telefono_secundario"],
                    email = viewData["contacto"]["email"]
                }
            };

            // PersonaConsultada is assigned before the events are raised, so handlers of
            // PersonaConsultadaRecibida can read the new person.
            DataManager.Instance.PersonaConsultada = persona;


            OffCargaScreen.Raise();
            PersonaConsultadaRecibida.Raise();
            RespuestaConsultaPersona.Raise("Persona encontrada");
        }
        catch (Exception ex)
        {
            // Any parse or field-access exception lands here. The catch falls through, so the
            // request is still disposed below.
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error "+ ex);
        }

        personaRequest.Dispose();

        yield break;
    }

    #region Cargos

    /// <summary>
    /// This returns at once. Results arrive later through ListaCargosRecibida or
    /// RespuestaConsultaCargos, not as a return value.
    /// </summary>
    public void ListarCargos()
    {
        StartCoroutine(ListarCargosAPI());
    }

    /// <summary>
    /// It is public and returns IEnumerator, so a caller can also yield on it directly and resume
    /// only after Cargos is filled.
    /// </summary>
    public IEnumerator ListarCargosAPI()
    {
        string uri = DEFAULT_API + GET_CARGOS;
        UnityWebRequest cargosRequest = CreateRequestData(uri, RequestType.GET, null);

        yield return cargosRequest.SendWebRequest();

        // The cargo list is emptied before parsing, so a failed request leaves it empty rather
        // than stale.
        DataManager.Instance.LimpiarCargos();

        try
        {
            JSONNode data = JSON.Parse(cargosRequest.downloadHandler.text);

            // objetoGenerico is read before success is checked. On a failed reply the array is
            // simply not used.
            JSONArray cargosArray = data["objetoGenerico"].AsArray;
            bool success =data["success"].AsBool;

            if (!success)
            {
                // A yield break inside this try still runs the finally block, so CompletarTarea is
                // reached on this failure path too.
                OffCargaScreen.Raise();
                RespuestaConsultaCargos.Raise((string)data["error"]);

                cargosRequest.Dispose();
                yield break;
            }

            // This inner try separates row-mapping errors from parse errors. Mapping errors are
            // reported through RespuestaConsultaCargos, and parse errors go to Modal in the outer
            // catch. If a row fails, the rows before it stay in Cargos.
            try
            {
                foreach (KeyValuePair<string, JSONNode> keyValuePair in cargosArray)
                {
                    JSONNode row = keyValuePair.Value;
                    Cargo cargo = new Cargo
                    {
                        id = row["id"].AsInt,
                        cargo = row["cargo"]
                    };
                    DataManager.Instance.Cargos.Add(cargo);
                }

                OffCargaScreen.Raise();
                ListaCargosRecibida.Raise();
            }
            catch (Exception ex)
            {
                Debug.Log("Error " + ex);
                OffCargaScreen.Raise();
                RespuestaConsultaCargos.Raise("Error " + ex);
            }
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + ex.Message);
        }
        finally
        {
            // This runs on success, on a false success flag and after either catch, so
            // CompletarTarea is called once per run of this routine.
            DataManager.Instance.CompletarTarea();
        }
        // The failure path does not reach this Dispose. It disposes the request before its yield
        // break instead.
        cargosRequest.Dispose();
    }
    #endregion

    #region Cajas

    public void TraerCajasPorSucursal(int idSucursal)
    {
        StartCoroutine(TraerCajasPorSucursalAPI(idSucursal));
    }

    /// <summary>
    /// Posts the sucursal id wrapped in IdSucursalViewModel and rebuilds
    /// DataManager.cajasConsultadas from the reply. There is no finally block here, so this list
    /// does not call CompletarTarea.
    /// </summary>
    private IEnumerator TraerCajasPorSucursalAPI(int idSucursal)
    {
        string uri = DEFAULT_API + GET_CAJAS_POR_SUCURSAL;
        IdSucursalViewModel idSucursalViewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };
        UnityWebRequest cajasRequest = CreateRequestData(uri, RequestType.POST, idSucursalViewModel);

        yield return cajasRequest.SendWebRequest();

        // The list is cleared before parsing, so a failed request leaves no cajas from an earlier
        // sucursal.
        DataManager.cajasConsultadas.Clear();

        try
        {
            JSONNode data = JSON.Parse(cajasRequest.downloadHandler.text);

            bool success = data["success"].AsBool;

            if (!success)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)data["error"]);
                cajasRequest.Dispose();
                yield break;
            }

            try
            {
                // Each row maps id, nombreCaja and idSucursal. For example,
                // {"id":3,"nombreCaja":"Caja 1","idSucursal":2} becomes a Caja with Id 3,
                // NombreCaja "Caja 1" and IdSucursal 2.
                JSONArray cajasArray = data["objetoGenerico"].AsArray;

                foreach (KeyValuePair<string, JSONNode> keyValuePair in cajasArray)
                {
                    JSONNode row = keyValuePair.Value;
                    Caja caja = new Caja
                    {
                        Id = row["id"].AsInt,
                        NombreCaja = row["nombreCaja"],
                        IdSucursal = row["idSucursal"].AsInt
                    };
                    DataManager.cajasConsultadas.Add(caja);
                }

                OffCargaScreen.Raise();
                // Listeners are notified only after every row has been added, so they read a
                // complete list.
                ListaCajasRecibida.Raise();
                Debug.Log("Rescate de Cajas Exitoso");
            }
            catch (Exception ex)
            {
                Debug.Log("Error " + ex);
                OffCargaScreen.Raise();
                Modal.Raise("Error al procesar las cajas: " + ex);
            }
        }
        catch (Exception ex)
        {
            // An outer failure, such as a body that cannot be parsed, is only logged and hides the
            // loading screen. No modal is shown.
            Debug.LogError("Error al obtener cajas: " + ex.Message);
            OffCargaScreen.Raise();
        }

        cajasRequest.Dispose();

        yield break;
    }

    public void ActualizarCaja(CajaViewModel caja)
    {
        StartCoroutine(ActualizarCajaAPI(caja));
    }
    /// <summary>
    /// Posts the CajaViewModel unchanged to ALTA_CAJA. The result is judged only from the body's
    /// success flag. A false flag shows the "error" text in a modal, and success raises
    /// CajaModificacionOAltaExitoso. OffCargaScreen is not raised on any path in this routine.
    /// </summary>
    private IEnumerator ActualizarCajaAPI(CajaViewModel caja)
    {
        string uri = DEFAULT_API + ALTA_CAJA;
        UnityWebRequest cajaRequest = CreateRequestData(uri, RequestType.POST, caja);

        yield return cajaRequest.SendWebRequest();

        string jsonResponse = cajaRequest.downloadHandler.text;


        try
        {
            JSONNode data = JSON.Parse(jsonResponse);
            bool success = data["success"].AsBool;

            if (!success)
            {
                Modal.Raise((string)data["error"]);
                cajaRequest.Dispose();
                yield break;
            }

            CajaModificacionOAltaExitoso.Raise();
        }
        catch (Exception ex)
        {
            // A parse failure logs the exception message but shows only a fixed text in the modal.
            Debug.LogError("Error al procesar la respuesta de la caja: " + ex.Message);
            Modal.Raise("Error al procesar la respuesta de la caja.");
        }
        cajaRequest.Dispose();
        yield break;
    }
    #endregion

    #region Sucursales

    public void ListarSucursales()
    {
        StartCoroutine(ListarSucursalesAPI());
    }

    /// <summary>
    /// Rebuilds DataManager.sucursales. The nested direccion, contacto and plaza objects of each
    /// row are mapped into new Direccion, Contacto and Plaza instances.
    /// </summary>
    public IEnumerator ListarSucursalesAPI()
    {
        string uri = DEFAULT_API + GET_SUCURSALES;
        UnityWebRequest sucursalesRequest = CreateRequestData(uri, RequestType.GET, null);

        yield return sucursalesRequest.SendWebRequest();

        // The list is emptied before parsing, so any failure leaves sucursales empty.
        DataManager.LimpiarSucursales();

        try
        {
            JSONNode data = JSON.Parse(sucursalesRequest.downloadHandler.text);

            JSONArray sucursalesArray = data["objetoGenerico"].AsArray;
            bool success = data["success"].AsBool;

            // The false-flag path disposes and exits. The finally block still runs, so
            // CompletarTarea is reached here too.
            if (!success)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaSucursales.Raise((string)data["error"]);

                sucursalesRequest.Dispose();
                yield break;
            }

            try
            {
                foreach (KeyValuePair<string, JSONNode> keyValuePair in sucursalesArray)
                {
                    JSONNode row = keyValuePair.Value;
                    // Nombre uses an explicit cast while the other strings rely on the implicit
                    // JSONNode-to-string conversion. Both go through the same operator.
                    Sucursal sucursal = new Sucursal
                    {
                        id = row["id"].AsInt,
                        Nombre = (string)row["nombre"],
                        Direccion = new Direccion
                        {
                            direccion = row["direccion"]["direccion"],
                            comuna = row["direccion"]["comuna"],
                            ciudad = row["direccion"]["ciudad"]
                        },
                        Contacto = new Contacto
                        {
                            telefono_principal = row["contacto"]["telefono_principal"],
                            telefono_secundario = row["contacto"]["telefono_secundario"],
                            email = row["contacto"]["email"]
                        },
                        Plaza = new Plaza
                        {
                            Id = row["plaza"]["id"].AsInt,
                            NombrePlaza = row["plaza"]["nombrePlaza"]
                        }
                    };
                    DataManager.sucursales.Add(sucursal);
                }

                OffCargaScreen.Raise();
                ListaSucursalesRecibida.Raise();
            }
            catch (Exception ex)
            {
                Debug.Log("Error "+ ex);
                OffCargaScreen.Raise();
                RespuestaConsultaSucursales.Raise("Error "+ ex);
            }
        }
        catch (Exception)
        {
            // An outer failure hides the loading screen with no modal and no response event. The
            // finally block still completes the task.
            OffCargaScreen.Raise();
        }
        finally
        {
            DataManager.Instance.CompletarTarea();
        }
        sucursalesRequest.Dispose();
    }

    public void ActualizarSucursal(SucursalView s)
    {
        StartCoroutine(AltaSucursalAPI(s));
    }

    /// <summary>
    /// This is the only routine here that checks UnityWebRequest.result before parsing. On a
    /// connection error, or a protocol error such as an HTTP error status, the modal shows the
    /// error text and the URL, and the body is never parsed.
    /// </summary>
    public IEnumerator AltaSucursalAPI(SucursalView s)
    {
        string uri = DEFAULT_API + ALTA_SUCURSAL;
        UnityWebRequest sucursalRequest = CreateRequestData(uri, RequestType.POST, s);

        yield return sucursalRequest.SendWebRequest();

        // Verifica si la solicitud falló por red o protocolo
        if (sucursalRequest.result == UnityWebRequest.Result.ConnectionError || sucursalRequest.result == UnityWebRequest.Result.ProtocolError)
        {
            // Manejar errores de red
            var error = $"Error de red: {sucursalRequest.error}. URL: {uri}";
            Debug.LogError(error);
            Modal.Raise(error);
        }
        else
        {
            string responseText = sucursalRequest.downloadHandler.text;
            try
            {
                // Parsear la respuesta como JSON
                JSONObject data = (JSONObject)JSON.Parse(responseText);

                bool success = data["success"].AsBool;
                if (!success)
                {
                    // The failure text comes from "mensaje", not "error". A fixed text is used
                    // when the cast yields null.
                    string errorMessage = (string)data["mensaje"] ?? "Error desconocido del servidor";
                    Debug.LogError("Error del servidor: " + errorMessage);
                    Modal.Raise(errorMessage);

                    sucursalRequest.Dispose();
                    yield break;
                }

                // On success the server message is shown too, before
                // SucursalModificacionOAltaExitoso is raised. The fallback text is used when
                // "mensaje" yields null.
                string message = (string)data["mensaje"] ?? "Operación completada con éxito";
                Debug.Log(message);
                Modal.Raise(message);

                SucursalModificacionOAltaExitoso.Raise();
            }
            catch (Exception ex)
            {
                // The raw response is logged next to the exception so a body that failed the cast
                // or the field reads can be inspected.
                Debug.LogError("Error procesando la respuesta: " + ex.Message + "\nRespuesta JSON: " + responseText);
                OffCargaScreen.Raise();
            }
        }

        sucursalRequest.Dispose();
    }
    #endregion

    #region Plaza
    public void ListarPlazas()
    {
        StartCoroutine(ListarPlazasAPI());
    }

    /// <summary>
    /// Rebuilds DataManager.Plazas from the id and nombrePlaza of each row. It follows the same
    /// clear, parse and finally pattern as the cargo list.
    /// </summary>
    private IEnumerator ListarPlazasAPI()
    {
        string uri = DEFAULT_API + GET_PLAZAS;
        UnityWebRequest plazasRequest = CreateRequestData(uri, RequestType.GET, null);

        yield return plazasRequest.SendWebRequest();

        // The list is cleared before parsing, so a failed call leaves Plazas empty.
        DataManager.LimpiarPlazas();

        try
        {
            JSONNode data = JSON.Parse(plazasRequest.downloadHandler.text);

            JSONArray plazasArray = data["objetoGenerico"].AsArray;
            bool success = data["success"].AsBool;

            if (!success)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)data["error"]);
                plazasRequest.Dispose();
                yield break;
            }

            try
            {
                // If a row fails mid-loop, earlier plazas stay in the list and the inner catch
                // reports the full exception text.
                foreach (KeyValuePair<string, JSONNode> keyValuePair in plazasArray)
                {
                    JSONNode row = keyValuePair.Value;
                    Plaza plaza = new Plaza
                    {
                        Id = row["id"].AsInt,
                        NombrePlaza = row["nombrePlaza"]
                    };
                    DataManager.Plazas.Add(plaza);
                }

                OffCargaScreen.Raise();
                ListaPlazasRecibida.Raise();
            }
            catch (Exception ex)
            {
                Debug.Log("Error " + ex);
                OffCargaScreen.Raise();
                Modal.Raise("Error " + ex);
            }
        }
        catch (Exception)
        {
            // An outer failure only hides the loading screen. CompletarTarea still runs in the
            // finally block.
            OffCargaScreen.Raise();
        }
        finally
        {
            DataManager.Instance.CompletarTarea();
        }
        plazasRequest.Dispose();
    }

    public void AltaOModificacionPlaza(AltaOModificacionPlazaViewModel plaza)
    {
        StartCoroutine(AltaOModificacionPlazaAPI(plaza));
    }

    /// <summary>
    /// A false flag shows "error". Success shows "mensaje" and then raises
    /// PlazaModificacionOAltaExitoso. A parse exception only hides the loading screen, with no
    /// modal.
    /// </summary>
    private IEnumerator AltaOModificacionPlazaAPI(AltaOModificacionPlazaViewModel plaza)
    {
        string uri = DEFAULT_API + ALTA_PLAZA;
        UnityWebRequest plazaRequest = CreateRequestData(uri, RequestType.POST, plaza);

        yield return plazaRequest.SendWebRequest();

        string jsonResponse = plazaRequest.downloadHandler.text;

        try
        {
            JSONNode data = JSON.Parse(jsonResponse);
            bool success = data["success"].AsBool;

            if (!success)
            {
                Modal.Raise((string)data["error"]);
                plazaRequest.Dispose();
                yield break;
            }

            Modal.Raise((string)data["mensaje"]);
            PlazaModificacionOAltaExitoso.Raise();
        }
        catch (Exception)
        {
            OffCargaScreen.Raise();
        }

        plazaRequest.Dispose();
        yield break;
    }
    #endregion

    #region Colaboradores

    /// <summary>
    /// tipo selects the event raised on success. A value of 1 raises AdministradorAutorizaRetiro.
    /// Any other value, including the default 10, raises AdministradorAutorizado.
    /// </summary>
    public void ValidarAdministrador(LoginClientViewModel loginModel, int tipo = 10)
    {
        StartCoroutine(ValidarAdministradorAPI(loginModel, tipo));
    }

    /// <summary>
    /// Validates the posted credentials and stores the result in
    /// DataManager.Instance.CredencialesAdmin, leaving DataManager.Instance.Credenciales untouched.
    /// </summary>
    public IEnumerator ValidarAdministradorAPI(LoginClientViewModel loginModel, int tipo = 10)
    {
        string uri = DEFAULT_API + PERMISO_ADMIN;
        UnityWebRequest validarAdministradorRequest = CreateRequestData(uri, RequestType.POST, loginModel);

        yield return validarAdministradorRequest.SendWebRequest();

        string jsonResponse = validarAdministradorRequest.downloadHandler.text;


        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
            bool success = data["success"].AsBool;

            if (!success)
            {
                // The failure text joins "mensaje" and "error" with a space.
                Modal.Raise((string)data["mensaje"] + " " + (string)data["error"]);
                OffCargaScreen.Raise();
                // No Dispose is needed before this yield break. The finally block below disposes
                // the request on every exit.
                yield break;
            }

            // The token is not read from this reply, so Token is left unassigned on these
            // credentials.
            CredencialesColaborador c = new CredencialesColaborador()
            {
                id = data["objetoGenerico"]["id"].AsInt,
                nombre = data["objetoGenerico"]["nombre"],
                cargo = data["objetoGenerico"]["cargo"],
                sucursal = data["objetoGenerico"]["sucursal"],
                id_sucursal = data["objetoGenerico"]["id_sucursal"].AsInt
            };

            //Guardar las credenciales del ADMIN que esta autorizando
            DataManager.Instance.CredencialesAdmin = c;

            Modal.Raise("Autorización exitosa: El usuario tiene permisos.");

            // For example, ValidarAdministrador(model, 1) takes this branch, while
            // ValidarAdministrador(model) passes 10 and takes the else branch.
            if (tipo == 1) {
                AdministradorAutorizaRetiro.Raise();
            }
            else
            {
                AdministradorAutorizado.Raise();
            }

            OffCargaScreen.Raise();
            yield break;
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ValidarAdministradorAPI: " + ex.Message);
            yield break;
        }
        finally
        {
            // Disposal lives in finally, so it covers the false flag, success and exception exits,
            // all of which end in yield break.
            validarAdministradorRequest.Dispose();
        }
    }

    public void LoginColaborador(LoginClientViewModel loginModel)
    {
        StartCoroutine(LoginColaboradorAPI(loginModel));
    }

    /// <summary>
    /// On success, stores credentials in DataManager.Instance.Credenciales, including the Token
    /// read from objetoGenerico. It then raises LoginSuccessful and shows a modal. A false flag
    /// shows "mensaje" and "error" joined with no separator.
    /// </summary>
    public IEnumerator LoginColaboradorAPI(LoginClientViewModel lc)
    {
        string uri = DEFAULT_API + LOGIN;
        UnityWebRequest LoginRequest = CreateRequestData(uri, RequestType.POST, lc);

        yield return LoginRequest.SendWebRequest();

        string jsonResponse = LoginRequest.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
            bool success = data["success"].AsBool;

            //Verificamos si esta saliendo alguna excepcion del backend
            if (!success)
            {
                Modal.Raise((string)data["mensaje"] + (string)data["error"]);
            }
            else
            {
                CredencialesColaborador c = new CredencialesColaborador()
                {
                    Token = data["objetoGenerico"]["Token"],
                    id = data["objetoGenerico"]["id"].AsInt,
                    nombre = data["objetoGenerico"]["nombre"],
                    cargo = data["objetoGenerico"]["cargo"],
                    sucursal = data["objetoGenerico"]["sucursal"],
                    id_sucursal = data["objetoGenerico"]["id_sucursal"].AsInt
                };

                //se completa los datos del Colaborador
                DataManager.Instance.Credenciales = c;

                // Credenciales is assigned before LoginSuccessful is raised, so its handlers can
                // already read the logged-in user.
                LoginSuccessful.Raise();
                Modal.Raise("Login exitoso.");
            }

            // The loading screen is hidden after either branch. Only an exception skips this line,
            // and the catch hides it instead.
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("LoginColaboradoresAPI " + ex);
        }

        LoginRequest.Dispose();
    }

    public void DarAltaOModificarColaborador(AltaColaboradorPersonaViewModel c)
    {
        StartCoroutine(AltaOModificarColaboradorAPI(c));
    }

    public IEnumerator AltaOModificarColaboradorAPI(AltaColaboradorPersonaViewModel colaborador)
    {
        Debug.Log("AltaOModificarColaboradorAPI");
        string uri = DEFAULT_API + ALTA_COLABORADOR;
        UnityWebRequest ColaboradorRequest = CreateRequestData(uri, RequestType.POST, colaborador);

        yield return ColaboradorRequest.SendWebRequest();
        // PrintResult's return value is used only in the catch message below, so a reply that
        // cannot be parsed still yields a modal about the request.
        string response = PrintResult(ColaboradorRequest, uri);
        string jsonResponse = ColaboradorRequest.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
            bool success = data["success"].AsBool;

            if (!success)
            {
                // A false flag shows only "error". The success branch raises
                // ColaboradorModificacionOAltaExitoso first and then shows "mensaje".
                Modal.Raise((string)data["error"]);
            }
            else
            {
                ColaboradorModificacionOAltaExitoso.Raise();
                Modal.Raise((string)data["mensaje"]);
            }
            OffCargaScreen.Raise();
        }
        catch (Exception)
        {
            OffCargaScreen.Raise();
            Modal.Raise(response + " AltaOModificarColaborador");
        }

        ColaboradorRequest.Dispose();
    }


    public void ListarColaboradores()
    {
        StartCoroutine(TraerColaboradores());

    }

    /// <summary>
    /// Rebuilds DataManager.Instance.colaboradores with fully nested objects. Each one gets a
    /// persona with its contacto and direccion, a cargo, and a sucursal with direccion and contacto
    /// but no plaza.
    /// </summary>
    public IEnumerator TraerColaboradores()
    {
        string uri = DEFAULT_API + GET_COLABORADORES;
        UnityWebRequest colaboradoresRequest = CreateRequestData(uri, RequestType.GET, null);

        yield return colaboradoresRequest.SendWebRequest();

        // The list is cleared before parsing, so any failure leaves it empty or partly filled.
        DataManager.Instance.colaboradores.Clear();

        try
        {
            JSONNode data = JSON.Parse(colaboradoresRequest.downloadHandler.text);

            JSONArray colaboradoresArray = data["objetoGenerico"].AsArray;
            bool success = data["success"].AsBool;

            if (!success)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)data["error"]);
                colaboradoresRequest.Dispose();
                yield break;
            }

            try
            {
                foreach (KeyValuePair<string, JSONNode> keyValuePair in colaboradoresArray)
                {
                    JSONNode row = keyValuePair.Value;
                    // fecha_alta goes through DateTime.Parse, so a missing or malformed date
                    // throws and jumps to the inner catch. The list then holds only the rows
                    // before the bad one. fecha_baja becomes null when its node compares equal to
                    // null and is otherwise parsed the same way.
                    Colaborador colaborador = new Colaborador
                    {
                        id = row["id"].AsInt,
                        rut_persona = row["rut_persona"],
                        fecha_alta = DateTime.Parse(row["fecha_alta"]),
                        fecha_baja = row["fecha_baja"] != null ? DateTime.Parse(row["fecha_baja"]) : (DateTime?)null,
                        password = row["password"],
                        id_cargo = row["id_cargo"].AsInt,
                        id_permisos = row["id_permisos"].AsInt,
                        estado = row["estado"].AsBool,
                        id_sucursal = row["id_sucursal"].AsInt,
                        Persona = new Persona
                        {
                            rut_persona = row["persona"]["rut_persona"],
                            nombre_completo = row["persona"]["nombre_completo"],
                            fecha_nacimiento = row["persona"]["fecha_nacimiento"],
                            id_direccion = row["persona"]["id_direccion"].AsInt,
                            id_contacto = row["persona"]["id_contacto"].AsInt,
                            Contacto = new Contacto
                            {
                                telefono_principal = row["persona"]["contacto"]["telefono_principal"],
                                telefono_secundario = row["persona"]["contacto"]["telefono_secundario"],
                                email = row["persona"]["contacto"]["email"]
                            },
                            Direccion = new Direccion
                            {
                                direccion = row["persona"]["direccion"]["direccion"],
                                comuna = row["persona"]["direccion"]["comuna"],
                                ciudad = row["persona"]["direccion"]["ciudad"]
                            }
                        },
                        Cargo = new Cargo
                        {
                            id = row["cargo"]["id"].AsInt,
                            cargo = row["cargo"]["cargo"]
                        },
                        Sucursal = new Sucursal
                        {
                            id = row["sucursal"]["id"].AsInt,
                            Nombre = row["sucursal"]["nombre"],
                            Direccion = new Direccion
                            {
                                direccion = row["sucursal"]["direccion"]["direccion"],
                                comuna = row["sucursal"]["direccion"]["comuna"],
                                ciudad = row["sucursal"]["direccion"]["ciudad"]
                            },
                            Contacto = new Contacto
                            {
                                telefono_principal = row["sucursal"]["contacto"]["telefono_principal"],
                                telefono_secundario = row["sucursal"]["contacto"]["telefono_secundario"],
                                email = row["sucursal"]["contacto"]["email"]
                            }
                        }
                    };
                    // Rows are appended in array order, so the list order matches the server's
                    // order.
                    DataManager.Instance.colaboradores.Add(colaborador);
                }

                OffCargaScreen.Raise();
                ListaColaboradoresRecibida.Raise();
            }
            catch (Exception ex)
            {
                Debug.Log("Error "+ ex);
                OffCargaScreen.Raise();
                Modal.Raise("Error " + ex);
            }
        }
        catch (Exception e)
        {
            // The outer catch reports only e.Message, while mapping failures above report the
            // whole exception.
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // CompletarTarea runs here on every exit from the try, including the false-flag yield
            // break.
            DataManager.Instance.CompletarTarea();
        }
        colaboradoresRequest.Dispose();
    }
    #endregion

    #region Productos

    public void ListarTodosLosProductos()
    {
        StartCoroutine(ListarTodosLosProductosAPI());
    }

    /// <summary>
    /// Builds a plain GET with UnityWebRequest.Get instead of CreateRequestData. One catch covers
    /// both parsing and mapping. There is no finally, so CompletarTarea is not called.
    /// </summary>
    private IEnumerator ListarTodosLosProductosAPI()
    {
        string uri = DEFAULT_API + LISTAR_TODOS_LOS_PRODUCTOS;
        UnityWebRequest productosRequest = UnityWebRequest.Get(uri);

        yield return productosRequest.SendWebRequest();

        // The product list is cleared before parsing, so a failed call leaves it empty.
        DataManager.Instance.productos.Clear();

        try
        {
            JSONNode data = JSON.Parse(productosRequest.downloadHandler.text);

            bool success = data["success"].AsBool;

            if (!success)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)data["error"]);
                productosRequest.Dispose();
                yield break;
            }

            // Iterar sobre la respuesta JSON y convertirla a la lista de productos
            foreach (KeyValuePair<string, JSONNode> keyValuePair in data["objetoGenerico"].AsArray)
            {
                // Each field is checked with IsNull before conversion, so JSON null fields map to
                // chosen defaults instead of converting the null node.
                JSONNode row = keyValuePair.Value;

                // Defaults on null differ by field. The codes and Medida become null, and
                // NombreCorto and DescripcionProducto become string.Empty. The ids become a null
                // int?, the dates become DateTime.MinValue, and oems and numerosParte become null
                // lists. For example, {"idMarca":null,"nombreCorto":null,"oems":["A1","B2"]} gives
                // IdMarca null, NombreCorto "" and a two-item Oems list.
                Producto producto = new Producto
                {
                    Id = row["id"].AsInt,
                    CodigoInterno = row["codigoInterno"].IsNull ? null : (string)row["codigoInterno"],
                    CodigoProveedor = row["codigoProveedor"].IsNull ? null : (string)row["codigoProveedor"],
                    CodigoReferencia = row["codigoReferencia"].IsNull ? null : (string)row["codigoReferencia"],
                    NombreCorto = row["nombreCorto"].IsNull ? string.Empty : (string)row["nombreCorto"],  // No enviar null a string
                    DescripcionProducto = row["descripcionProducto"].IsNull ? string.Empty : (string)row["descripcionProducto"],  // No enviar null a string
                    IdMarca = row["idMarca"].IsNull ? (int?)null : row["idMarca"].AsInt,
                    IdOrigen = row["idOrigen"].IsNull ? (int?)null : row["idOrigen"].AsInt,
                    IdCategoria = row["idCategoria"].IsNull ? (int?)null : row["idCategoria"].AsInt,
                    IdSubcategoria = row["idSubcategoria"].IsNull ? (int?)null : row["idSubcategoria"].AsInt,
                    FechaAlta = row["fechaAlta"].IsNull ? DateTime.MinValue : DateTime.Parse((string)row["fechaAlta"]),
                    FechaModificacion = row["fechaModificacion"].IsNull ? DateTime.MinValue : DateTime.Parse((string)row["fechaModificacion"]),
                    Estado = row["estado"].AsBool,
                    Medida = row["medida"].IsNull ? null : (string)row["medida"],
                    Oems = row["oems"].IsNull ? null : new List<string>(row["oems"].AsArray.Children.Select(oemNode => oemNode.Value)),  // Manejar listas nulas
                    NumerosParte = row["numerosParte"].IsNull ? null : new List<string>(row["numerosParte"].AsArray.Children.Select(numeroParteNode => numeroParteNode.Value))  // Manejar listas nulas
                };

                DataManager.Instance.productos.Add(producto);
            }

            // This is reached only after every row is mapped. If one row throws, all rows before
            // it stay in productos and no event is raised.
            OffCargaScreen.Raise();
            ListaProductosRecibida.Raise();  // Evento que indica que los productos se recibieron correctamente
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        productosRequest.Dispose();
    }

    /// <summary>
    /// Starts ListarProductosNegocioAPI for the given sucursal id and returns at once, like the
    /// other entry points.
    /// </summary>
    public void ListarProductosNegocio(int idSucursal)
    {
        StartCoroutine(ListarProductosNegocioAPI(idSucursal));
    }
    #endregion
}
