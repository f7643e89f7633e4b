/*
 * Tests marcas, origenes, categorias, subcategorias and medidas, and the product form, list,
 * filters and detail view. It drives their screens with console commands and reads back the shown
 * text and DataManager.Instance. Clasificar and Producto create data directly through
 * ApiController and wait for it before the screens are used; PlanillasTests also uses Clasificar.
 * Elegir and L build command lists for searchable dropdowns and for mixing single commands with
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ProductosTests : Escena
{
    // Nombres cortos y únicos por prueba
    readonly string U = Guid.NewGuid().ToString("N").Substring(0, 4).ToUpper();
    static ApiController Api => ApiController.Instance;

    // Borra y escribe en un desplegable con búsqueda, y elige la primera opción que aparece
    public static string[] Elegir(string desplegable, string texto) =>
        new[] { $"set {desplegable}", $"set {desplegable} {texto}", $"call {desplegable}/content/itemTemplate(Clone).onClick" };

    /// <summary>
    /// Joins single commands and command arrays in order; any other kind of part fails the string
    /// cast.
    /// </summary>
    public static string[] L(params object[] partes) => partes.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();

    // Marca, origen, categoría y dos subcategorías guardadas con el código del proyecto
    internal static void Clasificar(string u)
    {
        Api.AltaOModificarMarca(new AltaOModificacionMarcaViewModel { Nombre = "MA" + u });
        Api.AltaOModificarOrigen(new AltaOModificacionOrigenViewModel { Nombre = "OR" + u });
        Api.AltaOModificarCategoria(new AltaOModificacionCategoriaViewModel { Nombre = "CA" + u });
        // The category must be stored and listed before its id can be found for the subcategories.
        Host.Wait();
        Api.ListarCategorias();
        Host.Wait();
        // First throws if the listing lacks the new category.
        int categoria = DataManager.Instance.categorias.First(c => c.Nombre == "CA" + u).Id;
        foreach (string n in new[] { "1", "2" })
            Api.AltaOModificarSubcategoria(new AltaOModificacionSubcategoriaViewModel { IdCategoria = categoria, Nombre = "SA" + u + n });
        Host.Wait();
        Api.ListarOrigenes(); // los orígenes solo se cargan al arrancar
        Host.Wait();
    }

    /// <summary>
    /// Creates a product, reloads all products and returns the id found by its code; oems may be
    /// left null.
    /// </summary>
    int Producto(string codigo, string descripcion, List<string> oems = null)
    {
        Api.AltaOModificarProducto(new AltaOModificacionProductoViewModel { CodigoInterno = codigo, DescripcionProducto = descripcion, Oems = oems });
        Host.Wait();
        Api.ListarTodosLosProductos();
        Host.Wait();
        return DataManager.Instance.productos.First(p => p.CodigoInterno == codigo).Id;
    }

    [Fact]
    public void LasClasificacionesSeCreanSeRenombranYSeMuestran()
    {
        Entrar();
        string m = "MA" + U, c = "CA" + U, s = "SA" + U, me = "ME" + U, v = "VistaCategoriaySubcategorias";
        // Creates two marcas and renames the first to ...X. It then creates a categoria with two
        // subcategorias and renames the categoria and the first subcategoria. Last, it creates and
        // renames a medida, waiting after each request.
        Usuario(L("open ClasificacionesHandler", "open VistaMarcas",
            $"set VistaMarcas.NombreMarcaIngresado {m}1", "call VistaMarcas.AgregarMarca", "wait",
            $"set VistaMarcas.NombreMarcaIngresado {m}2", "call VistaMarcas.AgregarMarca", "wait",
            Elegir("VistaMarcas/MarcaDropdown", m + "1"), $"set VistaMarcas.NombreMarcaModificado {m}X", "call VistaMarcas.ModificarMarca", "wait",
            $"open {v}", $"set {v}.NombreCategoriaIngresado {c}", $"call {v}.AgregarCategoria", "wait",
            Elegir(v + "/CategoriasDropdown", c), $"set {v}.NombreSubcategoriaIngresado {s}1", $"call {v}.AgregarSubcategoria", "wait",
            $"set {v}.NombreSubcategoriaIngresado {s}2", $"call {v}.AgregarSubcategoria", "wait",
            Elegir(v + "/CategoriaAModificarDropdown", c), $"set {v}.NombreCategoriaModificado {c}X", $"call {v}.ModificarNombreCategoria", "wait",
            Elegir(v + "/CategoriaAModificarSubcategoriaDropdown", c + "X"), Elegir(v + "/SubcategoriaAModificarDropdown", s + "1"),
            $"set {v}.NombreSubcategoriaModificada {s}X", $"call {v}.ModificarSubcategoria", "wait",
            "open VistaMedidas", $"set VistaMedidas.NombreMedidaIngresado {me}", "call VistaMedidas.AgregarMedida", "wait",
            Elegir("VistaMedidas/MedidaDropdown", me), $"set VistaMedidas.NombreMedidaModificado {me}X", "call VistaMedidas.ModificarMedida", "wait"));

        string pantalla = Usuario("show ClasificacionesHandler");
        Assert.Contains($"\"{m}X\"", pantalla);
        Assert.Contains($"\"{m}2\"", pantalla);
        // The renamed marca must no longer show under its old name.
        Assert.DoesNotContain($"\"{m}1\"", pantalla);
        // The renamed categoria is expected to be followed by its subcategorias, the renamed one
        // first.
        Assert.Matches($"\"{c}X\"\\s+texto\\(Clone\\)\\s+Nombre: \"{s}X\"\\s+texto\\(Clone\\)\\s+Nombre: \"{s}2\"", pantalla);
        Assert.Contains("Medida modificado(a) con éxito.", Usuario("show ModalHandler"));
        // Typing the name without the X still lists the renamed medida.
        Assert.Contains($"Text: \"{me}X\"", Usuario($"set VistaMedidas.MedidaDropdown {me}", "show VistaMedidas/MedidaDropdown"));
        // The product form's dropdowns read the same data: typing the base marca name lists both
        // marcas, and the categoria shows under its new name.
        string formulario = Usuario("open VistaProducto", $"set VistaProducto.MarcaDropdown {m}", $"set VistaProducto.CategoriaDrodown {c}", "show VistaProducto");
        Assert.Contains($"Text: \"{m}X\"", formulario);
        Assert.Contains($"Text: \"{m}2\"", formulario);
        Assert.Contains($"Text: \"{c}X\"", formulario);
    }

    [Fact]
    public void UnNombreVacioMuestraElAvisoYNoSeEnvia()
    {
        Entrar();
        string Modal(string vista, string metodo) => Usuario($"open {vista}", $"call {vista}.{metodo}", "wait", "show ModalHandler");
        Assert.Contains("Revisar los siguientes valores :  Nombre completo.", Modal("VistaMarcas", "AgregarMarca"));
        // Modifying with no marca chosen reports both the missing selection and the empty name.
        Assert.Contains("Revisar los siguientes valores :  Debe seleccionar Marca, Nombre completo.", Modal("VistaMarcas", "ModificarMarca"));
        Assert.Contains("Debe ingresar un nombre para la nueva categoría.", Modal("VistaCategoriaySubcategorias", "AgregarCategoria"));
        Assert.Contains("Debe seleccionar una categoría,Debe ingresar un nombre para la nueva subcategoría.", Modal("VistaCategoriaySubcategorias", "AgregarSubcategoria"));
        Assert.Contains("Debe ingresar un nombre para la nueva subcategoría,Debe seleccionar una subcategoría,Debe seleccionar una categoría.", Modal("VistaCategoriaySubcategorias", "ModificarSubcategoria"));
        Assert.Contains("Revisar los siguientes valores :  Nombre completo.", Modal("VistaMedidas", "AgregarMedida"));
    }

    [Fact]
    public void LosOrigenesDelServidorLlenanElDesplegableDelProducto()
    {
        Entrar();
        // Typing a filters the origin dropdown, and Alemania and Japón are expected among the
        // server's origins.
        string origenes = Usuario("open VistaProducto", "call VistaProducto.FormularioAltaProducto", "set VistaProducto.OrigenDropdown a", "show VistaProducto/OrigenDropdown");
        Assert.Contains("Text: \"Alemania\"", origenes);
        Assert.Contains("Text: \"Japón\"", origenes);
    }

    [Fact]
    public void LosFormulariosDeClasificacionGuardanNombresLargosYSeAbrenLimpios()
    {
        Entrar();
        Usuario("open ClasificacionesHandler", "open VistaMarcas", $"set VistaMarcas.NombreMarcaIngresado Marca larga {U}", "call VistaMarcas.AgregarMarca", "wait");
        // Names are expected to be saved upper-cased, spaces included.
        Assert.Contains(DataManager.Instance.marcas, m => m.Nombre == "MARCA LARGA " + U);
        // Closing and reopening the form leaves the input empty.
        Assert.Matches("NombreMarcaIngresado\\s+Contenido: \\[\\]", Usuario("close VistaMarcas", "open VistaMarcas", "show VistaMarcas"));
    }

    [Fact]
    public void SeCreanYModificanProductosYLosFiltrosLosEncuentran()
    {
        Clasificar(U);
        Entrar();
        // Builds the commands for product n: code A{U}n, a description, the classifications from
        // Clasificar with subcategory SA{U}n, one OEM and a part number in the second slot.
        string[] Alta(string n, string oem) => L("call VistaProducto.FormularioAltaProducto", $"set VistaProducto.CodigoInterno_field A{U}{n}",
            $"set VistaProducto.DescripccionProducto_field DESC{U}{n}", Elegir("VistaProducto/MarcaDropdown", "MA" + U), Elegir("VistaProducto/OrigenDropdown", "OR" + U),
            Elegir("VistaProducto/CategoriaDrodown", "CA" + U), Elegir("VistaProducto/SubcategoriaDropdown", "SA" + U + n),
            $"set VistaProducto.OEM_1 {oem}", $"set VistaProducto.NParte_2 NP{n}", "call VistaProducto.AltaProduto", "wait");
        Usuario(L("open ProductosHandler", "wait", "open VistaProducto", Alta("1", "OEM1"), Alta("2", "OEM2")));
        // The modal reflects the last save, which is the second product's.
        Assert.Contains("Producto creado con éxito.", Usuario("show ModalHandler"));

        string lista = Usuario($"set ProductosHandler.searchCodigo A{U}*", "key Return", "show ProductosHandler/ColumnTransform");
        // A{U}* matches both codes, and the first product's fields come before the second's.
        Assert.Matches($"CodInterno: \"A{U}1\"(.|\\n)*Marca: \"MA{U}\"(.|\\n)*Origen: \"OR{U}\"\\s+OEMs: \"OEM1\"\\s+NPartes: \"NP1\"(.|\\n)*CodInterno: \"A{U}2\"", lista);

        // Modificar el primero desde su fila, con el formulario cerrado
        string edicion = Usuario(L("close VistaProducto", "call ProductosHandler/ColumnTransform/FilaProducto(Clone)#1.ModificarProducto", "wait", "show VistaProducto"));
        Assert.Contains($"Contenido: [A{U}1]", edicion);
        // The subcategory shows as the text of its searchable dropdown.
        Assert.Contains($"inputField: [SA{U}1]", edicion);
        // Adds a reference code and a second OEM; the same save call now reports a modification
        // because the form was opened from an existing product.
        Usuario("set VistaProducto.CodigoRef_field R" + U, "set VistaProducto.OEM_2 OEM1B", "call VistaProducto.AltaProduto", "wait");
        Assert.Contains("Producto modificado con éxito.", Usuario("show ModalHandler"));
        // The text search is expected to ignore case: lower-case desc{U}1 finds DESC{U}1.
        string porTexto = Usuario($"set ProductosHandler.searchInputField desc{U}1", "call ProductosHandler.EjecutarBusqueda", "show ProductosHandler/ColumnTransform");
        // OEMs are shown joined with a semicolon and a space, in slot order.
        Assert.Matches($"CodInterno: \"A{U}1\"\\s+CodRef: \"R{U}\"(.|\\n)*OEMs: \"OEM1; OEM1B\"", porTexto);
        Assert.DoesNotContain($"A{U}2", porTexto);

        // The text search is cleared first, so only the category and subcategory filters apply.
        string porSubcategoria = Usuario("set ProductosHandler.searchInputField ", $"set ProductosHandler.FiltroCategorias CA{U}", $"set ProductosHandler.FiltroSubcategorias SA{U}1",
            "call ProductosHandler.AplicarFiltros", "show ProductosHandler/ColumnTransform");
        Assert.Contains($"A{U}1", porSubcategoria);
        Assert.DoesNotContain($"A{U}2", porSubcategoria);
        Assert.Contains($"A{U}2", Usuario($"set ProductosHandler.FiltroSubcategorias Todas", "call ProductosHandler.AplicarFiltros", "show ProductosHandler/ColumnTransform"));

        string limpia = Usuario("call ProductosHandler.LimpiarFiltros", "show ProductosHandler");
        Assert.Contains("searchCodigo: []", limpia);
        Assert.Contains("FiltroCategorias: <Todas>", limpia);
        // After clearing, the list's total matches every product in DataManager.
        Assert.Contains($"totalElementosText: \"{DataManager.Instance.productos.Count}\"", limpia);
    }

    [Fact]
    public void ElCodigoAceptaComodinesComillasYLaListaVaDeADiez()
    {
        Entrar();
        // Eleven products, B{U}01 to B{U}11, one more than a page holds.
        for (int i = 1; i <= 11; i++) Producto($"B{U}{i:00}", "PAGINA " + i);
        Usuario("open ProductosHandler", "wait");
        // Sets the code filter, submits with Return and returns the CodInterno values of the shown
        // rows. Each value is taken from between the first pair of quotes, and the values are
        // joined with spaces.
        string Codigos(string filtro) => string.Join(" ", Usuario($"set ProductosHandler.searchCodigo {filtro}", "key Return", "show ProductosHandler")
            .Split('\n').Where(l => l.Contains("CodInterno:")).Select(l => l.Split('"')[1]));
        // Quotes ask for the exact code.
        Assert.Equal($"B{U}01", Codigos($"\"B{U}01\""));
        // The text after * need not end the code: B{U}10 matches B{U}*1.
        Assert.Equal($"B{U}01 B{U}10 B{U}11", Codigos($"B{U}*1"));
        Assert.Equal($"B{U}10 B{U}11", Codigos($"B{U}1*"));
        // A leading * lets the code begin with anything, here the B.
        Assert.Equal($"B{U}02", Codigos($"*{U}02"));
        Assert.Equal("", Codigos("\"")); // una comilla sola, mientras se escribe
        // A quoted code that is only a prefix finds nothing, which the results text reports as 0
        // products.
        Assert.Equal("", Codigos($"\"B{U}\""));
        Assert.Contains("0 Productos encontrados.", Usuario("show ProductosHandler/OutConsultaText"));
        Assert.DoesNotContain("0 Productos encontrados.", Usuario("call ProductosHandler.LimpiarFiltros", "show ProductosHandler"));

        // Lower-case b{U} still finds the codes, and only the first ten show, in code order.
        Assert.Equal(Enumerable.Range(1, 10).Select(i => $"B{U}{i:00}"), Codigos($"b{U}").Split(' '));
        Assert.Contains("TotalPaginasText: \"2\"", Usuario("show ProductosHandler"));
        // The second page holds the eleventh product.
        Assert.Contains($"CodInterno: \"B{U}11\"", Usuario("call ProductosHandler.botonPaginaSiguiente.onClick", "show ProductosHandler/ColumnTransform"));
    }

    [Fact]
    public void SinDescripcionOSinCodigosMuestraElAvisoYNoSeEnvia()
    {
        Entrar();
        Usuario("open ProductosHandler", "wait", "open VistaProducto", "call VistaProducto.FormularioAltaProducto", "set VistaProducto.CodigoProveedor_field PROV" + U);
        // With only the supplier code filled in, both the description and a reference or internal
        // code are missing.
        Assert.Contains("Revisar los siguientes valores :  Descripcion factura no se pude enviar vacio, Se debe ingresar como minimo un Codigo de Referencia o un Codigo Interno.",
            Usuario("call VistaProducto.AltaProduto", "wait", "show ModalHandler"));
        Assert.Contains("Revisar los siguientes valores :  Se debe ingresar como minimo un Codigo de Referencia o un Codigo Interno.",
            Usuario("set VistaProducto.DescripccionProducto_field SOLO" + U, "call VistaProducto.AltaProduto", "wait", "show ModalHandler"));
        Assert.Contains("Revisar los siguientes valores :  Descripcion factura no se pude enviar vacio.",
            Usuario("set VistaProducto.DescripccionProducto_field ", "set VistaProducto.CodigoRef_field R" + U, "call VistaProducto.AltaProduto", "wait", "show ModalHandler"));
        // Reloads the list to show that none of the refused forms reached the server.
        Usuario("call ProductosHandler.SolicitarListaProductos", "wait");
        Assert.DoesNotContain(DataManager.Instance.productos, p => p.CodigoProveedor == "PROV" + U);
    }

    [Fact]
    public void ElDetalleMuestraElProductoYSuStockPorUbicacion()
    {
        Entrar();
        int id = Producto("D" + U, "DETALLE " + U, new List<string> { "OEM" + U });
        // Two locations for the same product, so the detail view shows stock split by location.
        foreach (string u in new[] { "UA", "UB" }) Api.AltaOModificarUbicacionStock(new UbicacionStockViewModel { NombreUbicacion = u + U, IdSucursal = 1, Estado = true });
        Host.Wait();
        Api.ListarUbicaciones();
        Host.Wait();
        int Ubicacion(string u) => DataManager.Instance.ubicaciones.First(x => x.NombreUbicacion == u + U).Id;
        // 7 units with a critical level of 2 go in UA and 3 units in UB, so the global stock is
        // 10.
        Api.AgregarStock(new StockViewModel { IdProducto = id, IdSucursal = 1, IdUbicacionStock = Ubicacion("UA"), Cantidad = 7, StockCritico = 2 });
        Api.AgregarStock(new StockViewModel { IdProducto = id, IdSucursal = 1, IdUbicacionStock = Ubicacion("UB"), Cantidad = 3 });
        Host.Wait();
        string detalle = Usuario("open POSProductosHandler", "wait", $"set POSProductosHandler.searchCodigo D{U}", "key Return",
            "call POSProductosHandler/ProductosTransform/FilaProductoVenta(Clone).VerVistaDetalle", "wait", "show VistaDettalleProducto");
        Assert.Contains($"CodigoInternoText: \"D{U}\"", detalle);
        Assert.Contains($"DescripccionText: \"DETALLE {U}\"", detalle);
        Assert.Contains($"OEM_1Text: \"OEM{U}\"", detalle);
        Assert.Matches($"NombreUbicacion: \"UA{U}\"\\s+Cantidad: \"7\"\\s+CantidadCritica: \"2\"", detalle);
        Assert.Matches($"NombreUbicacion: \"UB{U}\"\\s+Cantidad: \"3\"", detalle);
        Assert.Contains("StockGlobalText: \"10\"", detalle);
    }
}
