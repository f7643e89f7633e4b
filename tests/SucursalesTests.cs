/*
 * Tests plazas, branches, cash desks, collaborators, the branch and desk switch, and the admin
 * authorization modal. Setup goes either through ApiController calls or through Usuario command
 * scripts, and the checks compare rendered text with DataManager lists. Names carry the
 * per-instance suffix U, and fresh RUTs come from RutNuevo, so records made by one test do not
 * collide with another's. Two tests rebuild the scene with Host.Reset and Arranque.CrearEscena to
 * check what survives a restart through PlayerPrefs. Escuchar attaches a test listener to a named
 * event asset to count how often it is raised.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class SucursalesTests : Escena
{
    readonly string U = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
    /// <summary>
    /// Shortcut for the calls that seed data directly without going through the screens.
    /// </summary>
    static ApiController Api => ApiController.Instance;

    // Escribe en un desplegable con búsqueda y elige la primera opción que aparece
    string Elegir(string desplegable, string texto) =>
        Usuario($"set {desplegable}", $"set {desplegable} {texto}", $"call {desplegable}/content/itemTemplate(Clone).onClick");

    // Un RUT válido que nadie usa todavía
    static string RutNuevo()
    {
        // The number is drawn from 30000000 up to 99999998, since the upper bound of Next is
        // excluded.
        int numero = new System.Random().Next(30000000, 99999999);
        // Retries when the check digit is K, so every returned RUT has a numeric check digit after
        // the dash.
        return Rut.Digito(numero) == "K" ? RutNuevo() : numero + "-" + Rut.Digito(numero);
    }

    [Fact]
    public void PlazaYSucursalSeCreanYSeModificanDesdeSusFilas()
    {
        Entrar();
        string plaza = "PL" + U, sucursal = "SU" + U;
        Usuario("open SucursalesHandler", "wait", "open VistaPlaza", "call VistaPlaza.FormularioAltaPlaza",
            "set VistaPlaza.NombrePlazaIngresado " + plaza, "call VistaPlaza.AgregarPlaza", "wait",
            "open VistaSucursal", "call VistaSucursal.FormularioAltaSucursal", "set VistaSucursal.NombreSucursal_field " + sucursal,
            "set VistaSucursal.Email_field su@ejemplo.cl", "set VistaSucursal.telefono_principal_field +56911112222",
            "set VistaSucursal.calle_field Calle 1", "set VistaSucursal.comuna_field Arica", "set VistaSucursal.ciudad_field Arica");
        Elegir("VistaSucursal/PlazasDropdownWithSearch", plaza);
        string lista = Usuario("call VistaSucursal.AltaSucursal", "wait", "show SucursalesHandler");
        // The list shows the email in uppercase even though it was typed in lowercase.
        Assert.Contains($"Nombre: \"{sucursal}\"\n      Telefono: \"+56911112222\"\n      Email: \"SU@EJEMPLO.CL\"\n      Plaza: \"{plaza}\"", lista);

        // FindIndex is zero-based while the row selector "#n" counts from 1, hence the +1.
        int fila = DataManager.Instance.sucursales.FindIndex(s => s.Nombre == sucursal) + 1;
        Usuario($"call SucursalesHandler/SucursalesTransform/FilaSucursal(Clone)#{fila}.ModificarSucursal",
            $"set VistaSucursal.NombreSucursal_field {sucursal}X", "call VistaSucursal.AltaSucursal", "wait");
        // The plaza row is looked up after the branch edit, using the plaza list's own order.
        fila = DataManager.Instance.Plazas.FindIndex(p => p.NombrePlaza == plaza) + 1;
        lista = Usuario($"call SucursalesHandler/PlazasTransform/FilaPlaza(Clone)#{fila}.ModificarPlaza",
            $"set VistaPlaza.NombrePlazaModificado {plaza}X", "call VistaPlaza.ModificarPlaza", "wait", "show SucursalesHandler");
        Assert.Contains($"Nombre: \"{sucursal}X\"", lista);
        Assert.Contains($"Nombre: \"{plaza}X\"", lista);
        // The old branch name, quoted, must be gone after the rename.
        Assert.DoesNotContain($"\"{sucursal}\"", lista);
        // la fila de títulos queda: cada lista muestra cada registro una sola vez
        Assert.Equal(DataManager.Instance.sucursales.Count, lista.Split(new[] { "FilaSucursal(Clone)" }, StringSplitOptions.None).Length - 1);
        Assert.Equal(DataManager.Instance.Plazas.Count, lista.Split(new[] { "FilaPlaza(Clone)" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void LasCajasDeLaSucursalSeCreanYSeRenombranDesdeSuFila()
    {
        // Creates two desks at Casa Matriz, renames the first from its row, and checks that the
        // second is untouched.
        Entrar();
        Usuario("open SucursalesHandler", "wait", "open VistaCaja");
        foreach (string caja in new[] { "CA" + U, "CB" + U })
        {
            Usuario("call VistaCaja.FormularioAltaCaja", $"set VistaCaja.NombreCaja_field {caja}");
            Elegir("VistaCaja/SucursalDropdown", "Casa Matriz");
            Usuario("call VistaCaja.AltaCaja", "wait");
        }
        // The row number comes from the desk's position in cajasConsultadas plus one, the same as
        // the row selector.
        int fila = DataManager.Instance.cajasConsultadas.FindIndex(c => c.NombreCaja == "CA" + U) + 1;
        string lista = Usuario($"call SucursalesHandler/CajasTransform/FilaCaja(Clone)#{fila}.Modificar",
            $"set VistaCaja.NombreCaja_field CC{U}", "call VistaCaja.AltaCaja", "wait", "show SucursalesHandler/CajasTransform");
        Assert.Contains($"Sucursal: \"Casa Matriz\"\n    Nombre: \"CC{U}\"", lista);
        Assert.Contains($"Sucursal: \"Casa Matriz\"\n    Nombre: \"CB{U}\"", lista);
        // Checks that CA no longer appears anywhere in the list, so the rename replaced it rather
        // than adding a row.
        Assert.DoesNotContain("CA" + U, lista);
    }

    [Fact]
    public void LosFormulariosIncompletosOConTelefonoOEmailMalosAvisanYNoEnvianNada()
    {
        Entrar();
        Usuario("open SucursalesHandler", "wait");
        // Counts are taken before the bad submits so they can be compared after a reload.
        int sucursales = DataManager.Instance.sucursales.Count, plazas = DataManager.Instance.Plazas.Count, cajas = DataManager.Instance.cajasConsultadas.Count;
        string modal = Usuario("open VistaSucursal", "call VistaSucursal.FormularioAltaSucursal", "set VistaSucursal.NombreSucursal_field SX" + U,
            "set VistaSucursal.Email_field malo", "set VistaSucursal.telefono_principal_field 912345678", "call VistaSucursal.AltaSucursal", "show ModalHandler");
        // A phone without '+', a malformed email and a missing plaza are all reported in one
        // message.
        Assert.Contains("Revisar los siguientes valores :  Email, Teléfono principal debe incluir símbolo '+', Debe seleccionar Plaza.", modal);
        // With '+' present but too few digits, the phone is still refused, and the email no longer
        // is.
        modal = Usuario("set VistaSucursal.Email_field ok@ejemplo.cl", "set VistaSucursal.telefono_principal_field +5691234", "call VistaSucursal.AltaSucursal", "show ModalHandler");
        Assert.Contains("Revisar los siguientes valores :  Teléfono principal", modal);
        Assert.DoesNotContain("Email", modal);
        modal = Usuario("open VistaPlaza", "call VistaPlaza.FormularioAltaPlaza", "call VistaPlaza.AgregarPlaza", "show ModalHandler");
        Assert.Contains("Revisar los siguientes valores :  Nombre completo.", modal);
        modal = Usuario("open VistaCaja", "call VistaCaja.FormularioAltaCaja", "call VistaCaja.AltaCaja", "show ModalHandler");
        Assert.Contains("Revisar los siguientes valores :  Debe ingresar un nombre para la Caja, Debe seleccionar una Sucursal.", modal);

        // Closing and reopening the handler reloads the lists, so the counts reflect the server.
        Usuario("close SucursalesHandler", "open SucursalesHandler", "wait");
        Assert.Equal(new[] { sucursales, plazas, cajas }, new[] { DataManager.Instance.sucursales.Count, DataManager.Instance.Plazas.Count, DataManager.Instance.cajasConsultadas.Count });
    }

    [Fact]
    public void UnColaboradorSeCreaConLaBusquedaDeRutSeModificaYEntraConSuClave()
    {
        // Seeds a client by RUT, looks it up from the collaborator form, saves it as a seller,
        // edits its phone, then signs in with it.
        Entrar();
        string rut = RutNuevo(), nombre = "PERSONA " + U;
        Api.AltaClienteParticular(new ClienteParticular { rut = rut, nombre_completo = nombre, direccion = "CALLE 9", comuna = "NUNOA", ciudad = "SANTIAGO",
            telefono_principal = "+56955556666", email = "P@EJEMPLO.CL", id_tipoCliente = 1003 });
        Usuario("wait", "open ColaboradoresHandler", "wait", "open VistaColaborador", "call VistaColaborador.FormularioAltaColaborador",
            "set VistaColaborador/BuscadorRut.Contenido " + rut.Replace("-", ""), "call VistaColaborador/BuscadorRut.ConsultarRutIngresado", "wait");
        string vista = Usuario("show VistaColaborador");
        Assert.Contains($"Rut_field\n    Contenido: [{rut}]\n  NombreCompleto_field\n    Contenido: [{nombre}]\n  Email_field\n    Contenido: [P@EJEMPLO.CL]", vista);
        Assert.Contains("OutConsultaText: \"Persona encontrada\"", vista);
        Elegir("VistaColaborador/CargoDropdown", "Vendedor");
        Elegir("VistaColaborador/SucursalDropdown", "Casa Matriz");
        Usuario("set VistaColaborador.Password_field 2468", "call VistaColaborador.AltaColaborador", "wait");

        // With ten rows per page, index i is on page i / 10 at row i % 10 + 1. For example, i = 23
        // means two SiguientePagina calls and row #4.
        int i = DataManager.Instance.colaboradores.FindIndex(c => c.rut_persona == rut);
        for (int p = 0; p < i / 10; p++) Usuario("call ColaboradoresHandler.SiguientePagina");
        Usuario($"call ColaboradoresHandler/ColumnTransform/FilaColaborador(Clone)#{i % 10 + 1}.ModificarColaborador",
            "set VistaColaborador.telefono_principal_field +56977778888", "call VistaColaborador.AltaColaborador", "wait");
        // Paging is done again before the row is read, so the same row is reached after the save.
        for (int p = 0; p < i / 10; p++) Usuario("call ColaboradoresHandler.SiguientePagina");
        string fila = Usuario($"show ColaboradoresHandler/ColumnTransform/FilaColaborador(Clone)#{i % 10 + 1}");
        Assert.Contains($"Nombre: \"{nombre}\"\n  Rut: \"{rut}\"\n  Cargo: \"Vendedor\"\n  Sucursal: \"Casa Matriz\"\n  Email: \"P@EJEMPLO.CL\"\n  Estado: \"De Alta\"\n  Telefono: \"+56977778888\"", fila);

        // Signing in with the new RUT and the chosen password must open Home with its cargo and
        // name.
        string inicio = Usuario("open LoginHandler", "set LoginHandler.Rut_field " + rut, "set LoginHandler.Password_field 2468", "call LoginHandler.Login", "wait", "show HomeHandler");
        Assert.Contains("Cargo : Vendedor", inicio);
        Assert.Contains("Nombre : " + nombre, inicio);
    }

    [Fact]
    public void UnRutOUnEmailInvalidoNoSeEnvianYUnRutDesconocidoSeAvisa()
    {
        Entrar();
        Usuario("open ColaboradoresHandler", "wait", "open VistaColaborador", "call VistaColaborador.FormularioAltaColaborador");
        int colaboradores = DataManager.Instance.colaboradores.Count;
        // The RUT fails its check digit and the email has nothing after @. Cargo and branch were
        // never chosen.
        string modal = Usuario("set VistaColaborador.Rut_field 12345678-9", "set VistaColaborador.NombreCompleto_field N" + U, "set VistaColaborador.Email_field malo@",
            "set VistaColaborador.telefono_principal_field +56911112222", "set VistaColaborador.calle_field C", "set VistaColaborador.comuna_field C",
            "set VistaColaborador.ciudad_field C", "call VistaColaborador.AltaColaborador", "wait", "show ModalHandler");
        Assert.Contains("Revisar los siguientes valores :  Rut invalido, Email, Debe seleccionar Cargo, Debe seleccionar Sucursal.", modal);
        Assert.Equal(colaboradores, DataManager.Instance.colaboradores.Count);

        // Nine digits with no dash are flagged as invalid as soon as they are typed, without a
        // lookup.
        Assert.Contains("OutText: \"Rut inválido\"", Usuario("set VistaColaborador/BuscadorRut.Contenido 123456789", "show VistaColaborador/BuscadorRut"));
        string buscador = Usuario("set VistaColaborador/BuscadorRut.Contenido " + RutNuevo(), "call VistaColaborador/BuscadorRut.ConsultarRutIngresado", "wait", "show VistaColaborador");
        Assert.Contains("OutConsultaText: \"Persona no registrada\"", buscador);
        // An unknown RUT leaves the name already typed in the form as it was.
        Assert.Contains("NombreCompleto_field\n    Contenido: [N" + U + "]", buscador);
    }

    [Fact]
    public void ElCambioDeSucursalYDeCajaSeVeEnInicioYQuedaParaElProximoArranque()
    {
        Entrar();
        // The branch is created under plaza 1, and the desk under that branch, through the API.
        // The lists are reloaded before the new branch id is read.
        Api.ActualizarSucursal(new SucursalView { Nombre = "SC" + U, Email = "a@b.cl", TelefonoPrincipal = "+56911112222", IdPlaza = 1 });
        Usuario("wait", "call ApiController.ListarSucursales", "wait");
        int sucursal = DataManager.Instance.sucursales.First(s => s.Nombre == "SC" + U).id;
        Api.ActualizarCaja(new CajaViewModel { IdSucursal = sucursal, NombreCaja = "CJ" + U });
        Usuario("wait", "open CambioDeSucursal");
        Elegir("CambioDeSucursal/PlazasDropdown", "Santiago");
        Elegir("CambioDeSucursal/SucursalDropdown", "SC" + U);
        // Home must show both the new branch and its plaza right after the change.
        string inicio = Usuario("call CambioDeSucursal.CambiarSucursal", "wait", "show HomeHandler");
        Assert.Contains("Sucursal : SC" + U, inicio);
        Assert.Contains("Plaza : Santiago", inicio);

        Usuario("open CambioDeCaja"); // ofrece las cajas de la sucursal nueva
        Elegir("CambioDeCaja/CajasDropdown", "CJ" + U);
        Usuario("call CambioDeCaja.CambiarCaja", "wait");
        Caja caja = DataManager.Instance.CajaActual;
        Assert.Equal("CJ" + U, caja.NombreCaja);

        // Rebuilds the scene from scratch. Only what was saved in PlayerPrefs can carry the chosen
        // branch and desk across.
        Host.Reset();
        Arranque.CrearEscena();
        Host.Wait();
        Assert.Equal(sucursal, PlayerPrefs.GetInt("SucursalSeleccionada"));
        Assert.Equal(caja.Id, PlayerPrefs.GetInt("CajaSeleccionada"));
        // On start, the branch from PlayerPrefs is loaded back into sucursalActual.
        Assert.Equal(sucursal, DataManager.Instance.sucursalActual.id);
    }

    [Fact]
    public void SinCajaElegidaLaVentaUsaLaPrimeraYLaElegidaSigueEnElProximoArranque()
    {
        Entrar();
        Api.ActualizarCaja(new CajaViewModel { IdSucursal = 1, NombreCaja = "CK" + U });
        // Before any desk is chosen, the voucher shows the first desk, labelled Caja 1.
        Assert.Contains("CAJA : Caja 1", Usuario("wait", "open VoucherHandler", "wait", "show VoucherHandler/CajaActual_Text"));
        Usuario("close VoucherHandler", "open CambioDeCaja");
        Elegir("CambioDeCaja/CajasDropdown", "CK" + U);
        Usuario("call CambioDeCaja.CambiarCaja", "wait");

        // After the restart, Entrar is needed again before the voucher can be opened with the
        // chosen desk.
        Host.Reset();
        Arranque.CrearEscena();
        Host.Wait();
        Entrar();
        Assert.Contains("CAJA : CK" + U, Usuario("open VoucherHandler", "wait", "show VoucherHandler/CajaActual_Text"));
    }

    [Fact]
    public void UnFormularioCerradoNoOyeLasRespuestasDeOtraPantalla()
    {
        Entrar();
        // Text is typed into the branch form's plaza search and the form is closed. A plaza saved
        // from another view must still report success.
        string modal = Usuario("open SucursalesHandler", "wait", "open VistaSucursal", "call VistaSucursal.FormularioAltaSucursal",
            "set VistaSucursal/PlazasDropdownWithSearch San", "close VistaSucursal", "open VistaPlaza", "call VistaPlaza.FormularioAltaPlaza",
            "set VistaPlaza.NombrePlazaIngresado PC" + U, "call VistaPlaza.AgregarPlaza", "wait", "show ModalHandler");
        Assert.Contains("Plaza creado(a) con éxito.", modal);
    }

    [Fact]
    public void SoloUnAdministradorConSuClaveAutorizaYCadaValidacionLevantaSuEvento()
    {
        // Tries a non-admin, then a wrong password, then a valid admin. Each event must be raised
        // only after a successful login in the matching mode.
        Entrar();
        string rut = RutNuevo();
        // The collaborator created here is the one refused as lacking admin rights.
        Api.DarAltaOModificarColaborador(new AltaColaboradorPersonaViewModel { RutPersona = rut, NombreCompleto = "V" + U, IdCargo = 3, IdSucursal = 1, Password = "1357" });
        int otros = 0, retiros = 0;
        Escuchar("AdministradorAutorizado", () => otros++);
        Escuchar("AdministradorAutorizaRetiro", () => retiros++);

        string modal = Usuario("wait", "open ModalAdmin", "call ModalAdmin.ValidarOtros", "set ModalAdmin.Rut_field " + rut,
            "set ModalAdmin.Password_field 1357", "call ModalAdmin.Login", "wait", "show ModalHandler");
        Assert.Contains("El usuario no tiene permisos de administrador.", modal);
        modal = Usuario("set ModalAdmin.Rut_field 11111111-1", "set ModalAdmin.Password_field 9999", "call ModalAdmin.Login", "wait", "show ModalHandler");
        Assert.Contains("Contraseña incorrecta.", modal);
        // After both failures, no admin credentials are stored and neither event has been raised.
        Assert.Null(DataManager.Instance.CredencialesAdmin.nombre);
        Assert.Equal(0, otros + retiros);

        modal = Usuario("set ModalAdmin.Password_field 1234", "call ModalAdmin.Login", "wait", "show ModalHandler");
        Assert.Contains("Autorización exitosa: El usuario tiene permisos.", modal);
        // On success, the admin's id and cargo are stored and the modal deactivates itself.
        Assert.Equal((1, "Administrador"), (DataManager.Instance.CredencialesAdmin.id, DataManager.Instance.CredencialesAdmin.cargo));
        Assert.Contains("ModalAdmin (inactive)", Usuario("show ModalAdmin"));
        Usuario("open ModalAdmin", "call ModalAdmin.ValidarRetiro", "set ModalAdmin.Password_field 1234", "call ModalAdmin.Login", "wait");
        // ValidarOtros raised only AdministradorAutorizado, and ValidarRetiro raised only
        // AdministradorAutorizaRetiro, once each.
        Assert.Equal((1, 1), (otros, retiros));
    }

    // Un escucha de prueba del evento: cuenta cuántas veces se levantó
    static void Escuchar(string evento, UnityAction accion)
    {
        // The object starts inactive, so Event and Response are assigned before the component
        // first becomes enabled.
        GameObject go = new GameObject(evento);
        go.SetActive(false);
        GameEventListener escucha = (GameEventListener)go.AddComponent(typeof(GameEventListener));
        // The event asset is looked up by the same name that is given to the object.
        escucha.Event = Host.Asset<GameEventSO>(evento);
        escucha.Response = new UnityEvent();
        escucha.Response.AddListener(accion);
        // Activating only now means anything the listener does on enable already sees the event
        // and the counting action.
        go.SetActive(true);
    }
}
