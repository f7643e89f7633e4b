/*
 * Checks logging in and what the login form refuses by running console commands through Usuario
 * and searching the text it returns. It also checks the RUT and pagination rules by calling them
 * directly.
 */
using UnityEngine;
using Xunit;

public class LoginTests : Escena
{
    [Fact]
    public void ElAdministradorEntraYElInicioMuestraSusDatos()
    {
        Entrar();
        string inicio = Usuario("show HomeHandler");
        Assert.Contains("Nombre : Administrador", inicio);
        Assert.Contains("Cargo : Administrador", inicio);
        Assert.Contains("Sucursal : Casa Matriz", inicio);
        Assert.Contains("Plaza : Santiago", inicio);
        Assert.Contains("(inactive)", Usuario("show LoginHandler"));
    }

    [Fact]
    public void LaResolucionElegidaCambiaLaVentanaYQuedaParaElProximoArranque()
    {
        Entrar();
        Assert.Contains("Ventana 1366x768", Usuario("open Configuracion", "set Configuracion.resolucionDropdown 1366x768"));
        // Index 1 is what choosing 1366x768 is expected to store under ResolucionIndex.
        Assert.Equal(1, PlayerPrefs.GetInt("ResolucionIndex"));
        // Resetting the host and building the scene again acts as a new start, so the dropdown
        // must read the stored choice back.
        Host.Reset();
        Arranque.CrearEscena();
        Assert.Contains("<1366x768>", Usuario("wait", "open Configuracion", "show Configuracion"));
    }

    [Fact]
    public void UnRutInvalidoOUnaClaveVaciaNoSeEnvian()
    {
        // 11111111-2 has the wrong check digit (11111111-1 passes below) and no password is set,
        // so both problems are listed in one modal and the home screen stays hidden.
        string modal = Usuario("set LoginHandler.Rut_field 11111111-2", "call LoginHandler.Login", "wait", "show ModalHandler");
        Assert.Contains("Revisar los siguientes valores :  Rut, Ingrese su clave de acceso.", modal);
        Assert.Contains("(inactive)", Usuario("show HomeHandler"));
    }

    [Fact]
    public void UnaClaveEquivocadaMuestraElMensajeDelServidor()
    {
        // Return on the form submits it like the Login call, and the message comes back from the
        // server.
        string modal = Usuario("set LoginHandler.Rut_field 11111111-1", "set LoginHandler.Password_field 9999", "key Return", "wait", "show ModalHandler");
        Assert.Contains("Contraseña incorrecta.", modal);
    }
}

public class ReglasTests
{
    [Theory]
    [InlineData("11.111.111-1", true)]
    [InlineData("12345678-5", true)]
    [InlineData("12345678-k", false)]
    [InlineData("1-9", true)]
    [InlineData("12345678", false)]
    public void ValidaRutCompruebaElDigitoVerificador(string rut, bool valido)
    {
        // The cases cover a dotted RUT, a one-digit body, a K that is wrong for 12345678 and a RUT
        // with no check digit at all.
        Assert.Equal(valido, Rut.ValidaRut(rut));
    }

    [Fact]
    public void PaginacionNoSaleDeSusLimites()
    {
        Paginacion p = new Paginacion(totalProductos: 25, productosPorPagina: 10);
        // 25 products at 10 per page give pages of 10, 10 and 5, so 3 pages. Going back from page
        // 1 stays there, and three nexts reach page 3 and stop there. That page runs from index 20
        // to 25.
        Assert.Equal(3, p.TotalPaginas);
        p.PaginaAnterior();
        Assert.True(p.EsPrimeraPagina());
        p.SiguientePagina(); p.SiguientePagina(); p.SiguientePagina();
        Assert.True(p.EsUltimaPagina());
        Assert.Equal(20, p.ObtenerIndiceInicio());
        Assert.Equal(25, p.ObtenerIndiceFinal());
        Assert.False(p.IrAPagina(4));
    }
}
