/*
 * Runs stock scenarios end to end. Products are created through ApiController, and locations,
 * stock entries, moves, edits and history are driven through Usuario command scripts ("open",
 * "set", "call", "wait", "show", "close"). Results are checked against the text those scripts
 * return and against DataManager lists. EscenaStock holds the shared helpers. Every helper names
 * its records with the per-instance suffix U, so records from one test never match another test's
 * filters. Negocio must run before AgregarStock or Mover, because those act on the product whose
 * business screen is open.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Lo que las pruebas de stock y de facturas comparten: productos, ubicaciones y la pantalla de negocio de un producto
public abstract class EscenaStock : Escena
{
    /// <summary>
    /// Six uppercase hex characters from a fresh GUID. xUnit builds a new instance for each test,
    /// so each test gets its own suffix for names such as "UA" + U.
    /// </summary>
    protected readonly string U = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();

    /// <summary>
    /// Flattens a mix of strings and string arrays into one command array, so the three commands
    /// from Elegir can be spliced into a longer script. Any other argument type fails on the
    /// (string) cast.
    /// </summary>
    protected static string[] L(params object[] partes) => partes.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();

    // Borra y escribe en un desplegable con búsqueda, y elige la primera opción que aparece
    protected static string[] Elegir(string desplegable, string texto) =>
        new[] { $"set {desplegable}", $"set {desplegable} {texto}", $"call {desplegable}/content/itemTemplate(Clone).onClick" };

    // Productos guardados con el código del proyecto (su pantalla es de otro trabajo)
    protected int Producto(string codigo, int? categoria = null)
    {
        // The short name is the code itself and the description is "DESC " plus the code. The
        // description search in ElStockSeAgregaSeFijaYSeListaConSusFiltros relies on that text.
        ApiController.Instance.AltaOModificarProducto(new AltaOModificacionProductoViewModel { CodigoInterno = codigo, NombreCorto = codigo, DescripcionProducto = "DESC " + codigo, IdCategoria = categoria, Estado = true });
        Host.Wait();
        // The full list is reloaded after the save, so DataManager.productos holds the new product
        // before First looks for it. First throws if the code is still absent.
        ApiController.Instance.ListarTodosLosProductos();
        Host.Wait();
        return DataManager.Instance.productos.First(p => p.CodigoInterno == codigo).Id;
    }

    /// <summary>
    /// Always files the location under plaza Santiago and branch Casa Matriz. The view is closed at
    /// the end, so the next script starts from a fresh open. Returns the script output, and callers
    /// may append the modal text to it.
    /// </summary>
    protected string Ubicacion(string nombre) => Usuario(L("open VistaUbicacionStock", "wait", "call VistaUbicacionStock.FormularioAgregarUbicacion",
        Elegir("VistaUbicacionStock/PlazasDropdown", "Santiago"), Elegir("VistaUbicacionStock/SucursalDropdown", "Casa Matriz"),
        $"set VistaUbicacionStock.NombreUbicacion_field {nombre}", "call VistaUbicacionStock.AltaUbicacionStock", "wait", "close VistaUbicacionStock"));

    // Desde la lista de productos, el botón de negocio de la fila del producto
    protected string Negocio(string codigo) => Usuario("open ProductosHandler", "wait", $"set ProductosHandler.searchCodigo {codigo}*", "call ProductosHandler.AplicarFiltros",
        "open VistaNegocio", "call ProductosHandler/ColumnTransform/FilaProducto(Clone).ModificarNegocio", "wait", "show VistaNegocio");

    /// <summary>
    /// Adds the quantity to the product whose VistaNegocio was opened last. The critical stock is
    /// fixed at 2. Returns the modal text, so callers can assert success or failure.
    /// </summary>
    protected string AgregarStock(string ubicacion, string cantidad) => Usuario(L("open VistaStock", "wait", "call VistaStock.FormularioAgregarStock",
        Elegir("VistaStock/UbicacionesDropdown", ubicacion), $"set VistaStock.AgregarStock_field {cantidad}", "set VistaStock.AgregarStockCritico_field 2",
        "call VistaStock.AgregarStock", "wait", "show ModalHandler"));

    /// <summary>
    /// Origin and destination branches are both Casa Matriz, so only the location names vary.
    /// Returns the modal text, which holds either the success message or the validation error.
    /// </summary>
    protected string Mover(string origen, string destino, string cantidad) => Usuario(L("open MoverStock", "wait", "call MoverStock.FormularioModificarStock",
        Elegir("MoverStock/Origen_SucursalDropdown", "Casa Matriz"), Elegir("MoverStock/Origen_UbicacionesDropdown", origen),
        Elegir("MoverStock/Destino_SucursalDropdown", "Casa Matriz"), Elegir("MoverStock/Destino_UbicacionesDropdown", destino),
        $"set MoverStock.CantidadAMover_field {cantidad}", "call MoverStock.IntentarMoverStock", "wait", "show ModalHandler"));

    /// <summary>
    /// Reads stockConsultado, which must already be loaded (the tests call
    /// VistaNegocio.SolicitarStock first). Single throws when the product has no row at that
    /// location or has more than one.
    /// </summary>
    protected static int Cantidad(int producto, string ubicacion) =>
        DataManager.Instance.stockConsultado.Where(s => s.IdProducto == producto && DataManager.Instance.ObtenerNombreUbicacionPorId(s.IdUbicacionStock) == ubicacion).Select(s => s.Cantidad).Single();
}

public class StockTests : EscenaStock
{
    /// <summary>
    /// Renames the first of two locations and checks that the list keeps it in place with its plaza
    /// and branch.
    /// </summary>
    [Fact]
    public void UnaUbicacionSeCreaSeRenombraYSeLista()
    {
        Entrar();
        Assert.Contains("Ubicación creada con éxito.", Ubicacion("UA" + U) + Usuario("show ModalHandler"));
        Ubicacion("UB" + U);
        Usuario(L("open StockHandler", "open VistaUbicacionStock", "wait", "call VistaUbicacionStock.FormularioModificarUbicacion",
            Elegir("VistaUbicacionStock/ModUbicacion_SucursalDropdown", "Casa Matriz"), Elegir("VistaUbicacionStock/ModUbicacionesDropdown", "UA" + U)));
        // The modify form must come up filled with the current name before it is replaced.
        Assert.Contains($"[UA{U}]", Usuario("show VistaUbicacionStock/ModNombreUbicacion_field"));
        Usuario($"set VistaUbicacionStock.ModNombreUbicacion_field UC{U}", "call VistaUbicacionStock.ModificarUbicacionStock", "wait");

        Assert.Contains("Ubicación modificada con éxito.", Usuario("show ModalHandler"));
        // Order matters: the renamed UC row stays ahead of UB, where UA was created.
        Assert.Equal(new[] { "UC" + U, "UB" + U }, DataManager.Instance.ubicaciones.Where(u => u.NombreUbicacion.EndsWith(U)).Select(u => u.NombreUbicacion));
        // Assumes ten locations per page. For example, index 23 gives page 2, so SiguientePagina
        // is called twice before the list is shown.
        int pagina = DataManager.Instance.ubicaciones.FindIndex(u => u.NombreUbicacion == "UC" + U) / 10;
        string lista = Usuario(L(Enumerable.Repeat("call UbicacionesHandler.SiguientePagina", pagina).ToArray(), "show UbicacionesHandler"));
        Assert.Matches($"Plaza: \"Santiago\"\\s+Sucursal: \"Casa Matriz\"\\s+NombreUbicacion: \"UC{U}\"", lista);
    }

    /// <summary>
    /// Each missing field is reported on its own, and nothing reaches the server.
    /// </summary>
    [Fact]
    public void UnaUbicacionSinNombreOSinSucursalNoSeEnvia()
    {
        Entrar();
        Usuario("open VistaUbicacionStock", "wait", "call VistaUbicacionStock.FormularioAgregarUbicacion", $"set VistaUbicacionStock.NombreUbicacion_field UD{U}", "call VistaUbicacionStock.AltaUbicacionStock", "wait");
        Assert.Contains("Revisar los siguientes valores :  Debe seleccionar Sucursal.", Usuario("show ModalHandler"));
        // Reopening the form clears the typed name, so this submit has a branch but no name.
        Usuario(L("call VistaUbicacionStock.FormularioAgregarUbicacion", Elegir("VistaUbicacionStock/PlazasDropdown", "Santiago"),
            Elegir("VistaUbicacionStock/SucursalDropdown", "Casa Matriz"), "call VistaUbicacionStock.AltaUbicacionStock", "wait"));
        Assert.Contains("Revisar los siguientes valores :  Debe ingresar un Nombre para la ubicacion.", Usuario("show ModalHandler"));
        // Locations are reloaded from the server, so the final check sees server data and not what
        // the form left behind.
        Usuario("call ApiController.ListarUbicaciones", "wait");
        Assert.DoesNotContain(DataManager.Instance.ubicaciones, u => u.NombreUbicacion == "UD" + U);
    }

    /// <summary>
    /// Setup: SA is in a new category, and SAB has the same prefix but no category. Stock is SA 12
    /// at UA, SA 5 at UB and SAB 7 at UA, which is three rows in total.
    /// </summary>
    [Fact]
    public void ElStockSeAgregaSeFijaYSeListaConSusFiltros()
    {
        Entrar();
        // The categories are reloaded so the new category's Id can be read for SA.
        ApiController.Instance.AltaOModificarCategoria(new AltaOModificacionCategoriaViewModel { Nombre = "CA" + U });
        Host.Wait();
        ApiController.Instance.ListarCategorias();
        Host.Wait();
        Producto("SA" + U, DataManager.Instance.categorias.Single(c => c.Nombre == "CA" + U).Id);
        Producto("SA" + U + "B");
        Ubicacion("UA" + U);
        Ubicacion("UB" + U);
        Negocio("SA" + U);
        string agregado = AgregarStock("UA" + U, "12");
        Assert.Contains("Stock agregado con éxito.", agregado);
        // Guards the path where the product has no reference code.
        Assert.DoesNotContain("Exception", agregado); // el producto no tiene código de referencia
        AgregarStock("UB" + U, "5");
        // Switches the business screen to SAB so that its stock goes to that product.
        Negocio("SA" + U + "B");
        AgregarStock("UA" + U, "7");

        // A trailing asterisk in the code filter keeps SAB out, as the assertions below show. A
        // bare code includes it.
        string global = Usuario("open StockHandler", "wait", $"set StockHandler.searchCodigo SA{U}*", "call StockHandler.AplicarFiltros", "show StockHandler/ColumnTransform");
        Assert.Matches($"NombreUbicacion: \"UA{U}\"\\s+CodIntProducto: \"SA{U}\"\\s+DescripcionProducto: \"DESC SA{U}\"\\s+Cantidad: \"12\"[\\s\\S]*?FilaStock\\(Clone\\)" +
            $"[\\s\\S]*?NombreUbicacion: \"UB{U}\"\\s+CodIntProducto: \"SA{U}\"[\\s\\S]*?Cantidad: \"5\"", global);
        Assert.DoesNotContain($"SA{U}B", global);
        // Runs the given filter commands, applies them and returns the rendered rows. A "set" with
        // no value clears that filter.
        string Filas(params string[] filtro) => Usuario(L(filtro, "call StockHandler.AplicarFiltros", "show StockHandler/ColumnTransform"));
        // Splitting on the row marker and counting the pieces that mention U gives the three rows
        // from both products.
        Assert.Equal(3, Filas($"set StockHandler.searchCodigo SA{U}").Split(new[] { "FilaStock(Clone)" }, StringSplitOptions.None).Count(f => f.Contains(U)));
        Assert.Matches($"NombreUbicacion: \"UA{U}\"\\s+CodIntProducto: \"SA{U}B\"\\s+DescripcionProducto: \"DESC SA{U}B\"\\s+Cantidad: \"7\"",
            Filas("set StockHandler.searchCodigo", $"set StockHandler.searchInputField desc sa{U.ToLower()}b"));
        string categoria = Filas("set StockHandler.searchInputField", $"set StockHandler.FiltroCategorias CA{U}");
        // The closing quote after SA{U} matches only SA's own code cells, so 2 means both of its
        // locations and none of SAB's.
        Assert.Equal(2, categoria.Split(new[] { "FilaStock(Clone)" }, StringSplitOptions.None).Count(f => f.Contains($"SA{U}\"")));
        Assert.DoesNotContain($"SA{U}B", categoria);

        // El lápiz de la fila abre la cantidad actual y la reemplaza
        Usuario("set StockHandler.searchInputField", $"set StockHandler.searchCodigo SA{U}*", "call StockHandler.AplicarFiltros", "open VistaStock", "wait",
            "call StockHandler/ColumnTransform/FilaStock(Clone).ModificarStock");
        Assert.Contains("Contenido: [12]", Usuario("show VistaStock/ModificarStock_field"));
        Usuario("set VistaStock.ModificarStock_field 20", "call VistaStock.ModificarStock", "wait");
        Assert.Contains("Stock modificado con éxito.", Usuario("show ModalHandler"));
        // The edit replaces 12 with 20 rather than adding to it, and UB keeps 5.
        string despues = Usuario("call StockHandler.AplicarFiltros", "show StockHandler/ColumnTransform");
        Assert.Matches($"NombreUbicacion: \"UA{U}\"[\\s\\S]*?Cantidad: \"20\"[\\s\\S]*?FilaStock\\(Clone\\)[\\s\\S]*?NombreUbicacion: \"UB{U}\"[\\s\\S]*?Cantidad: \"5\"", despues);
    }

    /// <summary>
    /// A text quantity and a code containing the letter O are both refused, so the stock stays at
    /// the first 8.
    /// </summary>
    [Fact]
    public void UnaCantidadQueNoEsNumeroNoSeEnvia()
    {
        Entrar();
        int producto = Producto("SN" + U);
        Ubicacion("UA" + U);
        Negocio("SN" + U);
        AgregarStock("UA" + U, "8");
        AgregarStock("UA" + U, "OCHO");
        Usuario("open StockHandler", "wait", $"set StockHandler.searchCodigo SN{U}*", "call StockHandler.AplicarFiltros", "call StockHandler/ColumnTransform/FilaStock(Clone).ModificarStock",
            "set VistaStock.ModificarStock_field 1O", "call VistaStock.ModificarStock", "wait", "call VistaNegocio.SolicitarStock", "wait");
        Assert.Equal(8, Cantidad(producto, "UA" + U));
        // Only one row exists, so the rejected add created no duplicate at the location.
        Assert.Single(DataManager.Instance.stockConsultado, s => s.IdProducto == producto);
    }

    /// <summary>
    /// UA starts at 10. Moving 4 gives UA 6 and UB 4, and moving 1 back gives UA 7 and UB 3. The
    /// total stays 10.
    /// </summary>
    [Fact]
    public void MoverStockBajaElOrigenYSubeElDestino()
    {
        Entrar();
        int producto = Producto("SM" + U);
        Ubicacion("UA" + U);
        Ubicacion("UB" + U);
        Negocio("SM" + U);
        AgregarStock("UA" + U, "10");
        Assert.Contains("Stock movido con éxito.", Mover("UA" + U, "UB" + U, "4"));
        Mover("UB" + U, "UA" + U, "1");

        string panel = Usuario("show VistaNegocio/StockNegocioHandler");
        Assert.Matches($"NombreUbicacion: \"UA{U}\"\\s+Cantidad: \"7\"[\\s\\S]*?FilaStock\\(Clone\\)[\\s\\S]*?NombreUbicacion: \"UB{U}\"\\s+Cantidad: \"3\"", panel);
        Assert.Contains("StockTotalText: [10]", panel);
    }

    /// <summary>
    /// Three moves are refused, for too much stock, the same location and zero.
    /// </summary>
    [Fact]
    public void NoSeMueveMasDeLoQueHayNiALaMismaUbicacion()
    {
        Entrar();
        int producto = Producto("SX" + U);
        Ubicacion("UA" + U);
        Ubicacion("UB" + U);
        Negocio("SX" + U);
        AgregarStock("UA" + U, "6");
        Assert.Contains("El Stock a Mover debe ser menor o igual que el Stock Disponible.", Mover("UA" + U, "UB" + U, "7"));
        Assert.Contains("El Origen debe se diferente del Destino.", Mover("UA" + U, "UA" + U, "2"));
        Assert.Contains("El Stock a Mover debe ser mayor que 0.", Mover("UA" + U, "UB" + U, "0"));
        Usuario("call VistaNegocio.SolicitarStock", "wait");
        Assert.Equal(6, Cantidad(producto, "UA" + U));
        // A single row shows that no UB row was created by any of the refused moves.
        Assert.Single(DataManager.Instance.stockConsultado, s => s.IdProducto == producto);
    }

    /// <summary>
    /// History is 10 in, 3 moved to UB, and an adjust from 7 to 9. Newest first, that is the
    /// adjust, the UB arrival, the UA departure and the first entry.
    /// </summary>
    [Fact]
    public void LaRotacionMuestraElHistorialDelProductoDelMasNuevoAlMasViejo()
    {
        Entrar();
        Producto("SR" + U);
        Ubicacion("UA" + U);
        Ubicacion("UB" + U);
        Negocio("SR" + U);
        AgregarStock("UA" + U, "10");
        Mover("UA" + U, "UB" + U, "3");
        Usuario("open StockHandler", "wait", $"set StockHandler.searchCodigo SR{U}*", "call StockHandler.AplicarFiltros", "call StockHandler/ColumnTransform/FilaStock(Clone).ModificarStock",
            "set VistaStock.ModificarStock_field 9", "call VistaStock.ModificarStock", "wait");

        string rotacion = Usuario("call VistaNegocio.VerRotacionDelProducto", "wait", "show RotacionStockHandler");
        // The adjust row records the change as 9 − 7 = 2. The UB arrival goes from 0 to 3.
        Assert.Matches($"Numero: \"1\"\\s+Ubicacion: \"UA{U}\"\\s+CantidadAntetior: \"7\"\\s+CantidadModificada: \"2\"\\s+CantidadTotal: \"9\"\\s+Operacion: \"Ajuste de stock\"" +
            $"[\\s\\S]*?FilaRotacionStock[\\s\\S]*?Ubicacion: \"UB{U}\"\\s+CantidadAntetior: \"0\"\\s+CantidadModificada: \"3\"\\s+CantidadTotal: \"3\"\\s+Operacion: \"Traslado\"" +
            $"[\\s\\S]*?FilaRotacionStock[\\s\\S]*?Ubicacion: \"UA{U}\"[\\s\\S]*?CantidadTotal: \"7\"\\s+Operacion: \"Traslado\"" +
            $"[\\s\\S]*?FilaRotacionStock[\\s\\S]*?Ubicacion: \"UA{U}\"[\\s\\S]*?CantidadTotal: \"10\"\\s+Operacion: \"Ingreso de stock\"", rotacion);
        // The remaining stock is 9 at UA plus 3 at UB, which is 12. The four history rows match
        // totalElementosText.
        Assert.Contains("StockRemanente_Text: \"Stock Remanente : 12\"", rotacion);
        Assert.Contains("totalElementosText: \"4\"", rotacion);
        Assert.Contains($"CodInterno_Text: \"SR{U}\"", rotacion);
    }
}
