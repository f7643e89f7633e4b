/*
 * Drives the client screens through the host's text commands, as a user would. Each test logs in
 * with Entrar and makes a fresh RUT so that its client is new. It then sends commands through
 * Usuario and checks either the text the screen showed or DataManager's lists. FilaCliente finds a
 * client's row from its index in DataManager.Instance.clientes and pages the list by clicking, as
 * a user would.
 */
using System;
using System.Linq;
using Xunit;

public class ClientesTests : Escena
{
    // Un RUT válido que ninguna otra prueba usa
    public static string RutNuevo()
    {
        // The hash modulo 40000000 lies between -39999999 and 39999999, so Math.Abs never meets
        // int.MinValue and the number falls in 30000000..69999999; a remainder of -1234 gives
        // 30001234, and Rut.Digito supplies the part after the dash.
        int numero = 30000000 + Math.Abs(Guid.NewGuid().GetHashCode() % 40000000);
        return numero + "-" + Rut.Digito(numero);
    }

    // La fila del cliente en la lista paginada (avanza de página como el usuario)
    string FilaCliente(string rut)
    {
        // The row position comes from the index in DataManager's list, so it holds only while the
        // screen lists clients in that order, ten to a page.
        int i = DataManager.Instance.clientes.FindIndex(c => c.id_rut == rut);
        Assert.True(i >= 0, rut + " no está en la lista");
        // One click on the next-page button per page, counted from the page on screen: index 23
        // gives two clicks and row #4, index 5 gives none and row #6.
        for (int p = 0; p < i / 10; p++) Usuario("call ClientesHandler.botonPaginaSiguiente.onClick");
        return "ClientesHandler/FilaCliente(Clone)#" + (i % 10 + 1);
    }

    [Fact]
    public void UnClienteParticularSeRegistraApareceEnLaListaYSeEditaDesdeSuFila()
    {
        Entrar();
        string rut = RutNuevo();
        // FormularioAltaPersonaCliente prepares the form for a new client before the fields are
        // typed, and the wait after AltaCliente lets the reply arrive before the view closes.
        Usuario("open ClientesHandler", "wait", "open VistaClienteParticular", "call VistaClienteParticular.FormularioAltaPersonaCliente",
            "set VistaClienteParticular.Rut_field " + rut, "set VistaClienteParticular.NombreCompleto_field Ana Rojas",
            "set VistaClienteParticular.Email_field ana@correo.cl", "set VistaClienteParticular.telefono_principal_field +56911112222",
            "set VistaClienteParticular.telefono_secundario_field +56933334444", "set VistaClienteParticular.calle_field Av Matta 10",
            "call VistaClienteParticular.AltaCliente", "wait", "close VistaClienteParticular");
        string fila = Usuario("show " + FilaCliente(rut));
        Assert.Contains("Rut: \"" + rut + "\"", fila);
        // The list keeps the name in capitals, so Ana Rojas comes back as ANA ROJAS.
        Assert.Contains("Nombre: \"ANA ROJAS\"", fila);
        Assert.Contains("Telefono: \"+56911112222\"", fila);

        // ModificarCliente on the row reopens the person form with the stored values, e-mail
        // capitalized too; a bracketed value in the output is a field's content.
        string formulario = Usuario("call " + FilaCliente(rut) + ".ModificarCliente", "wait", "show VistaClienteParticular");
        Assert.Contains("Modificar datos de Cliente", formulario);
        Assert.Contains("[ANA@CORREO.CL]", formulario);
        Assert.Contains("[+56933334444]", formulario);
        // In edit mode the same AltaCliente call updates the existing client instead of adding
        // one.
        Usuario("set VistaClienteParticular.NombreCompleto_field Ana Rojas Soto", "call VistaClienteParticular.AltaCliente", "wait");
        Assert.Contains("Cliente actualizado con éxito.", Usuario("show ModalHandler"));
        Assert.Contains("Nombre: \"ANA ROJAS SOTO\"", Usuario("show " + FilaCliente(rut)));
    }

    [Fact]
    public void UnClienteSinTelefonoSecundarioNoSeGuardaConElDelAnterior()
    {
        Entrar();
        string[] rut = { RutNuevo(), RutNuevo() };
        Usuario("open ClientesHandler", "wait", "open VistaClienteParticular");
        // The first client gets a secondary phone, but the second gets a plain wait in that step,
        // so its field holds only what the new form left there; the second client's edit form must
        // not show the first one's number.
        foreach (string r in rut)
            Usuario("call VistaClienteParticular.FormularioAltaPersonaCliente", "set VistaClienteParticular.Rut_field " + r, "set VistaClienteParticular.NombreCompleto_field Rosa " + r,
                "set VistaClienteParticular.Email_field rosa@correo.cl", "set VistaClienteParticular.telefono_principal_field +56911112222",
                r == rut[0] ? "set VistaClienteParticular.telefono_secundario_field +56987654321" : "wait", "call VistaClienteParticular.AltaCliente", "wait");
        Assert.DoesNotContain("[+56987654321]", Usuario("close VistaClienteParticular", "call " + FilaCliente(rut[1]) + ".ModificarCliente", "wait", "show VistaClienteParticular"));
    }

    [Fact]
    public void UnaEmpresaSeRegistraSeEditaDesdeSuFilaYElAltaSiguienteAceptaOtroRut()
    {
        Entrar();
        string rut = RutNuevo();
        // Same flow for a company: razón social and giro take the place of the person's name, and
        // the row is marked as Empresa.
        Usuario("open ClientesHandler", "wait", "open VistaClienteEmpresa", "call VistaClienteEmpresa.FormularioAltaEmpresaCliente",
            "set VistaClienteEmpresa.Rut_field " + rut, "set VistaClienteEmpresa.NombreRazonSocial_field Frenos Sur SpA",
            "set VistaClienteEmpresa.Giro_field Repuestos", "set VistaClienteEmpresa.Email_field ventas@frenossur.cl",
            "set VistaClienteEmpresa.telefono_principal_field +56222223333", "call VistaClienteEmpresa.AltaCliente", "wait");
        Assert.Contains("Tipo: \"Empresa\"", Usuario("show " + FilaCliente(rut)));

        string formulario = Usuario("call " + FilaCliente(rut) + ".ModificarCliente", "wait", "show VistaClienteEmpresa");
        Assert.Contains("Modificar datos de Empresa", formulario);
        Assert.Contains("[FRENOS SUR SPA]", formulario);
        Usuario("set VistaClienteEmpresa.NombreRazonSocial_field Frenos Sur Ltda", "call VistaClienteEmpresa.AltaCliente", "wait");
        Assert.Contains("Nombre: \"FRENOS SUR LTDA\"", Usuario("show " + FilaCliente(rut)));

        string otro = RutNuevo();
        // After an edit, the new-company form must take another RUT: the stub's typing only
        // changes a field that is neither read-only nor non-interactable, so a Rut_field still
        // locked from editing would keep showing the old RUT.
        Assert.Contains("[" + otro + "]", Usuario("call VistaClienteEmpresa.FormularioAltaEmpresaCliente", "set VistaClienteEmpresa.Rut_field " + otro, "show VistaClienteEmpresa/Rut_field"));
    }

    /// <summary>
    /// Three cases: 12345678-9, which the test expects to fail the RUT check; an empty RUT; and a
    /// null that becomes a fresh valid RUT paired with an e-mail lacking an @, so only the e-mail
    /// is wrong.
    /// </summary>
    [Theory]
    [InlineData("12345678-9", "ana@correo.cl", "Revisar los siguientes valores :  Rut.")]
    [InlineData("", "ana@correo.cl", "Revisar los siguientes valores :  Rut.")]
    [InlineData(null, "ana.correo.cl", "Revisar los siguientes valores :  Email.")]
    public void UnRutOUnEmailInvalidoMuestraElAvisoYNoEnviaNada(string rut, string email, string aviso)
    {
        Entrar();
        rut = rut ?? RutNuevo();
        string modal = Usuario("open ClientesHandler", "wait", "open VistaClienteParticular", "call VistaClienteParticular.FormularioAltaPersonaCliente",
            "set VistaClienteParticular.Rut_field " + rut, "set VistaClienteParticular.NombreCompleto_field Ana Rojas",
            "set VistaClienteParticular.Email_field " + email, "set VistaClienteParticular.telefono_principal_field +56911112222",
            "set VistaClienteParticular.telefono_secundario_field +56933334444", "call VistaClienteParticular.AltaCliente", "wait", "show ModalHandler");
        Assert.Contains(aviso, modal);
        // The list is fetched again before checking that no client got the RUT; for the empty RUT
        // the predicate never matches, so that case rests on the warning alone.
        Usuario("call ClientesHandler.SolicitarListaCliente", "wait");
        Assert.DoesNotContain(DataManager.Instance.clientes, c => c.id_rut == rut && rut != "");
    }

    [Fact]
    public void LaBusquedaPorRutLlenaElFormularioSiLaEmpresaEstaRegistradaYSiNoLoDice()
    {
        Entrar();
        string rut = RutNuevo();
        // Registers the company straight through ApiController with no screen; the first wait lets
        // that request finish before the provider form looks it up.
        ApiController.Instance.AltaClienteEmpresa(new ClienteEmpresa { rut = rut, razon_social = "LUBRICANTES NORTE", email = "a@b.cl", id_tipoCliente = 1004 });
        Usuario("wait", "open VistaProveedor", "call VistaProveedor.FormularioAltaProveedor");

        // A known RUT fills the provider form's company fields, and the company form is not
        // opened.
        string encontrada = Usuario("set VistaProveedor.BuscarEmpresa " + rut, "call VistaProveedor/BuscarEmpresa.ConsultarRutIngresado", "wait", "show VistaProveedor");
        Assert.Contains("rutEmpresa: \"" + rut + "\"", encontrada);
        Assert.Contains("razonSocial: \"LUBRICANTES NORTE\"", encontrada);
        Assert.Contains("(inactive)", Usuario("show VistaClienteEmpresa"));

        string desconocida = Usuario("set VistaProveedor.BuscarEmpresa " + RutNuevo(), "call VistaProveedor/BuscarEmpresa.ConsultarRutIngresado", "wait", "show VistaProveedor/BuscarEmpresa");
        Assert.Contains("Empresa no registrada.", desconocida);
    }

    [Fact]
    public void AlEscribirParteDeUnaComunaSeOfrecenLasQueCoincidenYElegirUnaLlenaElCampo()
    {
        Entrar();
        Usuario("open ClientesHandler", "wait", "open VistaClienteParticular", "call VistaClienteParticular.FormularioAltaPersonaCliente");
        // Typing part of a comuna filters the dropdown regardless of case, so las offers Las
        // Condes but not Providencia; clicking the first cloned item copies its text into the
        // field, and the city field works the same way.
        string sugerencias = Usuario("set VistaClienteParticular.comuna_field las", "show VistaClienteParticular/ComunaDropdown");
        Assert.Contains("\"Las Condes\"", sugerencias);
        Assert.DoesNotContain("\"Providencia\"", sugerencias);
        Usuario("call VistaClienteParticular/ComunaDropdown/itemTemplate(Clone)#1.onClick");
        Assert.Contains("[Las Condes]", Usuario("show VistaClienteParticular/comuna_field"));
        Assert.Contains("\"Concepción\"", Usuario("set VistaClienteParticular.ciudad_field conc", "show VistaClienteParticular/CiudadDropdown"));
    }
}
