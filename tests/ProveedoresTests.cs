/*
 * Drives the supplier and service screens with Usuario command scripts and checks two things: the
 * text those scripts return and the lists kept in DataManager. Each test calls Entrar() first. It
 * then creates records whose names are made unique with Codigo(), some through ApiController and
 * some through the forms. Rows on screen are named by a 1-based clone index, so the tests find
 * them from a record's position in the matching DataManager list. FilaServicio extends this to the
 * paginated services list by clicking through pages of ten.
 */
using System;
using Xunit;

public class ProveedoresTests : Escena
{
    /// <summary>
    /// Six uppercase hex characters from a fresh GUID. Names built from it differ on every run, so
    /// lookups by name or code match only this test's records.
    /// </summary>
    static string Codigo() => Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();

    [Fact]
    public void UnProveedorSeCreaConSuEmpresaYProductosSeEditaYElProductoListaSusProveedores()
    {
        Entrar();
        string rut = ClientesTests.RutNuevo(), cod = "PV" + Codigo();
        ApiController.Instance.AltaClienteEmpresa(new ClienteEmpresa { rut = rut, razon_social = "ACEITES DEL PACIFICO", email = "a@b.cl", id_tipoCliente = 1004 });
        // The two products are coded cod+"1" and cod+"2". Searching for cod alone later returns
        // both, and the script relies on that when it calls AgregarProducto on result rows #1 and
        // #2.
        foreach (string n in new[] { "1", "2" })
        {
            ApiController.Instance.AltaOModificarProducto(new AltaOModificacionProductoViewModel { CodigoInterno = cod + n, DescripcionProducto = "ACEITE " + cod + n });
            Usuario("wait");
        }
        Usuario("open ProductosHandler", "wait", "open ProveedoresHandler", "wait", "open VistaProveedor", "call VistaProveedor.FormularioAltaProveedor",
            "set VistaProveedor.BuscarEmpresa " + rut, "call VistaProveedor/BuscarEmpresa.ConsultarRutIngresado", "wait",
            "set VistaProveedor.DescripccionProducto " + cod, "call VistaProveedor.BuscarProducto",
            "call VistaProveedor/ProductosTransform/FilaProductoProveedor(Clone)#1.AgregarProducto",
            "call VistaProveedor/ProductosTransform/FilaProductoProveedor(Clone)#2.AgregarProducto", "call VistaProveedor.AltaProveedor", "wait");
        // DataManager.proveedores is zero-based but clone rows count from 1, hence the +1. If the
        // rut is not in the list, FindIndex returns -1 and the row name ends in #0.
        string fila = "ProveedoresHandler/FilaProveedor(Clone)#" + (DataManager.Instance.proveedores.FindIndex(p => p.Empresa.rut_empresa == rut) + 1);
        Assert.Contains("Nombre: \"ACEITES DEL PACIFICO\"", Usuario("show " + fila));
        Assert.Contains("CantidadProductos: \"2\"", Usuario("show " + fila));

        // Opening the supplier for editing loads its products into ProductosProveedorTransform, so
        // cod+"2" must appear there.
        Assert.Contains(cod + "2", Usuario("call " + fila + ".ModificarProveedor", "wait", "show VistaProveedor/ProductosProveedorTransform"));
        // Removing product row #1 and saving should leave the supplier with one product, which the
        // next assertion checks on the list row.
        Usuario("call VistaProveedor/ProductosProveedorTransform/FilaProductoProveedor(Clone)#1.QuitarProducto", "call VistaProveedor.ModificarProveedor", "wait");
        Assert.Contains("CantidadProductos: \"1\"", Usuario("show " + fila));

        // Filtering by the exact code cod+"2" makes that product row #1. Its edit view then lists
        // the suppliers linked to it.
        string proveedores = Usuario("set ProductosHandler.searchCodigo " + cod + "2", "call ProductosHandler.AplicarFiltros",
            "call ProductosHandler/FilaProducto(Clone)#1.ModificarProducto", "wait", "show VistaProducto/ProveedoresTransform");
        Assert.Contains("ACEITES DEL PACIFICO", proveedores);

        // un alta nueva no reenvía la empresa ni los productos del proveedor anterior
        Assert.Contains("Revisar los siguientes valores :  Rut, Debe al menos ingresar un producto por Proveedor.",
            Usuario("call VistaProveedor.FormularioAltaProveedor", "call VistaProveedor.AltaProveedor", "wait", "show ModalHandler"));
    }

    [Fact]
    public void GuardarUnProveedorSinBuscarSuEmpresaMuestraElAviso()
    {
        Entrar();
        // The form is saved untouched: no company looked up and no product added.
        string modal = Usuario("open ProveedoresHandler", "wait", "open VistaProveedor", "call VistaProveedor.FormularioAltaProveedor", "call VistaProveedor.AltaProveedor", "wait", "show ModalHandler");
        Assert.Contains("Revisar los siguientes valores :  Rut, Debe al menos ingresar un producto por Proveedor.", modal);
    }

    [Fact]
    public void UnTipoDeServicioSeCreaSeRenombraYLosDesplegablesDeServiciosLoMuestran()
    {
        Entrar();
        string nombre = "TIPO " + Codigo(), nuevo = "TIPO " + Codigo();
        // Setting the dropdown to the new name narrows its items, so clicking item #1 selects that
        // type and loads it into the rename field.
        Usuario("open ServiciosHandler", "wait", "open VistaCategoriaServicios", "call VistaCategoriaServicios.FormularioAltaCategoriaServicio",
            "set VistaCategoriaServicios.NombreCategoriaNueva_field " + nombre, "call VistaCategoriaServicios.AgregarCatServicio", "wait",
            "close VistaCategoriaServicios", "open VistaCategoriaServicios", "call VistaCategoriaServicios.FormularioModificarCategoriaServicio",
            "set VistaCategoriaServicios.CategoriaDropdown " + nombre, "call VistaCategoriaServicios/CategoriaDropdown/itemTemplate(Clone)#1.onClick");
        Assert.Contains("[" + nombre + "]", Usuario("show VistaCategoriaServicios/NombreModificaCategoria_field"));
        Usuario("set VistaCategoriaServicios.NombreModificaCategoria_field " + nuevo, "call VistaCategoriaServicios.ModificarCatServicio", "wait");
        Assert.Contains("Tipo de servicio modificado(a) con éxito.", Usuario("show ModalHandler"));

        // The renamed type has to appear among VistaServicio's dropdown items.
        string desplegable = Usuario("open VistaServicio", "call VistaServicio.FormularioAltaServicio", "set VistaServicio.CategoriaDropdown " + nuevo, "show VistaServicio/CategoriaDropdown");
        Assert.Contains("\"" + nuevo + "\"", desplegable);
        // The old name must be gone from DataManager.tiposServicios, showing the rename replaced
        // the entry instead of adding a second one.
        Assert.DoesNotContain(DataManager.Instance.tiposServicios, t => t.TipoServicioNombre == nombre);
    }

    // Con la pantalla de servicios abierta: un tipo de servicio propio, ya en DataManager
    string TipoNuevo()
    {
        string tipo = "TIPO " + Codigo();
        Usuario("open ServiciosHandler", "wait");
        ApiController.Instance.AltaTipoServicio(new AltaModificarTipoServicioViewModel { TipoServicioNombre = tipo });
        Usuario("wait");
        return tipo;
    }

    // La fila del servicio en la lista paginada
    string FilaServicio(string nombre)
    {
        // Ten rows per page. For example, index 23 gives 23 / 10 = 2 clicks on the next-page
        // button and row #(23 % 10 + 1) = #4. The clicks move on from whatever page is showing.
        int i = DataManager.Instance.servicios.FindIndex(s => s.Nombre == nombre);
        for (int p = 0; p < i / 10; p++) Usuario("call ServiciosHandler.botonPaginaSiguiente.onClick");
        // For a name not found, i is -1: -1 / 10 is 0 in C#, so there are no clicks, and -1 % 10
        // is -1, giving row #0.
        return "ServiciosHandler/FilaServicio(Clone)#" + (i % 10 + 1);
    }

    [Fact]
    public void UnServicioSeCreaSeEditaDesdeSuFilaYMuestraSusDescuentosActivos()
    {
        Entrar();
        string nombre = "SERVICIO " + Codigo(), tipo = TipoNuevo();
        Usuario("open VistaServicio", "call VistaServicio.FormularioAltaServicio",
            "set VistaServicio.NombreServicio_field " + nombre, "set VistaServicio.DescripcionServicio_field Cambio de aceite",
            "set VistaServicio.PrecioNeto_field 20000", "set VistaServicio.HH_field 90",
            "set VistaServicio.CategoriaDropdown " + tipo, "call VistaServicio/CategoriaDropdown/itemTemplate(Clone)#1.onClick",
            "call VistaServicio.AltaServicio", "wait", "close VistaServicio");
        // The price is entered as 20000 and HH as 90. The row shows the price with a dot thousands
        // separator and the 90 as "1 Hora 30 min".
        string fila = Usuario("show " + FilaServicio(nombre));
        Assert.Contains("Precio: \"20.000\"", fila);
        Assert.Contains("HH: \"1 Hora 30 min\"", fila);

        int id = DataManager.Instance.servicios.Find(s => s.Nombre == nombre).Id;
        // A 10% discount on the 20000 price is expected to show as 18000 once the service is
        // opened.
        ApiController.Instance.CrearDescuentoYRelacionarServicio(new CrearDescuentoYRelacionarServicioViewModel { IdSucursal = 1, NombreDescuento = "PROMO " + nombre, PorcentajeDescuento = 10, IdServicio = id });
        // FilaServicio runs while this argument list is built, so its page clicks happen before
        // this call's own "wait" step.
        string formulario = Usuario("wait", "call " + FilaServicio(nombre) + ".ModificarServicio", "wait", "show VistaServicio");
        Assert.Contains("Descuento: \"PROMO " + nombre + "\"", formulario);
        Assert.Contains("ValorConDescuento: \"18000\"", formulario);
        // Changing only the price and saving should update the list row to the new amount.
        Usuario("set VistaServicio.PrecioNeto_field 25000", "call VistaServicio.ModificarServicio", "wait");
        Assert.Contains("Precio: \"25.000\"", Usuario("show " + FilaServicio(nombre)));
    }

    /// <summary>
    /// Two bad inputs: an empty name, and a price that is not a number. In both cases the service
    /// must not be stored.
    /// </summary>
    [Theory]
    [InlineData("", "1000")]
    [InlineData("LAVADO", "MIL PESOS")]
    public void UnServicioSinNombreOConPrecioQueNoEsNumeroNoSeGuarda(string nombre, string precio)
    {
        Entrar();
        string descripcion = "DESC " + Codigo(), tipo = TipoNuevo();
        string modal = Usuario("open VistaServicio", "call VistaServicio.FormularioAltaServicio",
            "set VistaServicio.NombreServicio_field " + nombre, "set VistaServicio.DescripcionServicio_field " + descripcion,
            "set VistaServicio.PrecioNeto_field " + precio, "set VistaServicio.HH_field 30",
            "set VistaServicio.CategoriaDropdown " + tipo, "call VistaServicio/CategoriaDropdown/itemTemplate(Clone)#1.onClick",
            "call VistaServicio.AltaServicio", "wait", "show ModalHandler");
        // Only the empty-name case checks the modal text. Both cases check that nothing was
        // stored.
        if (nombre == "") Assert.Contains("Debe ingresar un nombre para el servicio.", modal);
        // The service list is reloaded before DataManager is checked. The unique description is
        // what identifies this test's attempt.
        Usuario("call ServiciosHandler.SolicitarListaDeServicios", "wait");
        Assert.DoesNotContain(DataManager.Instance.servicios, s => s.Descripcion == descripcion);
    }
}
