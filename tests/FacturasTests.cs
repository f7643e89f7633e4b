/*
 * Tests purchase invoices and business prices through the host's commands, with product, location
 * and stock helpers taken from EscenaStock. Precio saves a cost, margin and public price in the
 * open business view and returns the modal. Factura fills the invoice form row by row and saves
 * it, and Facturas lists saved or stock-loaded invoices filtered to this test's number N. Results
 * are checked in the shown text, where thousands are separated by a dot, and in DataManager after
 * ApiController calls.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class FacturasTests : EscenaStock
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own number from 100000 to
    /// 999998, used both as the invoice number and as the filter.
    /// </summary>
    readonly int N = new System.Random().Next(100000, 999999);

    /// <summary>
    /// Expects the business view already open for the product, as it is after Negocio;
    /// CalcularMargen runs before the price is typed.
    /// </summary>
    string Precio(string costo, string precio, string margen = "30") => Usuario($"set VistaNegocio.CostoFactura_field {costo}", $"set VistaNegocio.Margen_Porcentaje_field {margen}",
        "call VistaNegocio.CalcularMargen", $"set VistaNegocio.PrecioVentaPublico_field {precio}", "call VistaNegocio.AltaNegocio", "wait", "show ModalHandler");

    // Una factura de compra del proveedor con sus ítems (código, cantidad, precio unitario, ubicación), guardada
    string Factura(string rut, params string[][] items) => Usuario(L("open DocumentoFacturaHandler", "open FacturaHandler", "wait", $"set FacturaHandler.NumeroFactura_field {N}",
        $"set FacturaHandler.Rut_field {rut}", $"set FacturaHandler.NombreRazonSocial_field PROV {U}",
        items.SelectMany((i, k) =>
        {
            // The form starts with one row; each later row is added with AgregarFila and named by
            // its clone suffix, #2 for k = 1.
            string fila = "FacturaHandler/FilaFactura(Clone)" + (k == 0 ? "" : "#" + (k + 1));
            // The code is looked up before quantity, price and location are typed.
            return new[] { k == 0 ? "wait" : "call FacturaHandler.AgregarFila", $"set {fila}.CodInterno_Input {i[0]}", $"call {fila}.BuscarProductoYActualizar",
                $"set {fila}.Cantidad_Input {i[1]}", $"set {fila}.PrecioUnitario_Input {i[2]}", $"set {fila}.Ubicacion {i[3]}" };
        }).ToArray(), "call FacturaHandler.SubirFacturaDeCompra", "wait", "show ModalHandler"));

    /// <summary>
    /// Calls the named list method, SoliciartFacturasGuardadas or SoliciartFacturasStockCargado in
    /// these tests, and then filters by N followed by a star.
    /// </summary>
    string Facturas(string lista) => Usuario($"call DocumentoFacturaHandler.{lista}", "wait", $"set DocumentoFacturaHandler.Numero_Documento_Input {N}*",
        "call DocumentoFacturaHandler.FiltrarDocumentos", "show DocumentoFacturaHandler");

    [Fact]
    public void UnPrecioNuevoQuedaComoElUltimoEnSuHistorialYEnLaVenta()
    {
        Entrar();
        int producto = Producto("NP" + U);
        Ubicacion("UA" + U);
        Negocio("NP" + U);
        AgregarStock("UA" + U, "3");
        Usuario("set VistaNegocio.CostoFactura_field 1000", "set VistaNegocio.Flete_field 100", "set VistaNegocio.Margen_Porcentaje_field 30", "call VistaNegocio.CalcularMargen");
        // Cost 1000 plus freight 100 is 1.100, and 1100 × 1.3 × 1.19 = 1701.7, shown as 1.702.
        Assert.Matches("CostoTotalText: \"1.100\"[\\s\\S]*PRECIOSUGERIDO_Text: \"1.702\"", Usuario("show VistaNegocio"));
        Assert.Contains("Negocio registrado con éxito.", Precio("1000", "2000"));
        Assert.Contains("Negocio registrado con éxito.", Precio("1200", "2300", "25"));

        string vista = Usuario("show VistaNegocio");
        Assert.Matches("CostoFactura_field\\s+Contenido: \\[1200\\][\\s\\S]*Margen_Porcentaje_field\\s+Contenido: \\[25\\]\\s+PrecioVentaPublico_field\\s+Contenido: \\[2300\\]", vista);
        // 2300 / 1.19 = 1932.8 gives a net of 1.933, and 2300 − 1933 leaves 367 of IVA.
        Assert.Matches("IVA_Text: \"367\"\\s+NETO_Text: \"1.933\"", vista);
        Usuario($"call ApiController.ObtenerHistorialNegocio {producto} 1", "wait", "call ApiController.ListarProductosNegocio 1", "wait");
        // The history lists the newest price first, and the sale price follows the last saved one.
        Assert.Equal(new[] { 2300m, 2000m }, DataManager.Instance.historialNegocios.Select(n => n.PrecioFinal));
        Assert.Equal(2300m, DataManager.Instance.productosVenta.Single(p => p.Id == producto).Precio);
    }

    [Fact]
    public void UnCostoConDecimalesNoCambiaAlVolverAGuardarElNegocio()
    {
        Entrar();
        int producto = Producto("ND" + U);
        Negocio("ND" + U);
        // The cost is typed with a decimal comma; saving again with only a new price must keep
        // 1234.5 in both history entries.
        Precio("1234,5", "3000");
        Negocio("ND" + U);
        Usuario("set VistaNegocio.PrecioVentaPublico_field 3100", "call VistaNegocio.AltaNegocio", "wait");
        Usuario($"call ApiController.ObtenerHistorialNegocio {producto} 1", "wait");
        Assert.Equal(new[] { 1234.5m, 1234.5m }, DataManager.Instance.historialNegocios.Select(n => n.CostoFacturaNeto));
    }

    [Fact]
    public void UnCostoOUnPrecioEnCeroNoSeGuardan()
    {
        Entrar();
        int producto = Producto("NC" + U);
        Negocio("NC" + U);
        Precio("1000", "2000");
        // A zero price fails two checks at once, and a zero cost is reported as empty; neither
        // reaches the history, which keeps only the 2000 entry.
        Assert.Contains("Revisar los siguientes valores : Precio neto, no puede ser 0,Valor IVA, no puede ser 0.", Precio("1000", "0"));
        Assert.Contains("Revisar los siguientes valores : Precio costo, no se puede enviar vacio.", Precio("0", "2000"));
        Usuario($"call ApiController.ObtenerHistorialNegocio {producto} 1", "wait");
        Assert.Equal(new[] { 2000m }, DataManager.Instance.historialNegocios.Select(n => n.PrecioFinal));
    }

    [Fact]
    public void UnaFacturaDeCompraSeGuardaYAlCargarlaSubeElStockDeCadaUbicacion()
    {
        Entrar();
        int fa = Producto("FA" + U);
        Producto("FB" + U);
        Ubicacion("UA" + U);
        Ubicacion("UB" + U);
        Assert.Contains("Factura de compra guardada con éxito.", Factura("76.123.456-0", new[] { "FA" + U, "10", "1000", "UA" + U }, new[] { "FB" + U, "4", "2500", "UB" + U }));
        // 10 × 1000 + 4 × 2500 = 20.000 net, 19% IVA is 3.800, and the total is 23.800.
        Assert.Matches("Neto_field\\s+Contenido: \\[20.000\\]\\s+IVA_field\\s+Contenido: \\[3.800\\]\\s+Total_field\\s+Contenido: \\[23.800\\]", Usuario("show FacturaHandler"));
        Assert.Matches($"Numero: \"{N}\"[\\s\\S]*RutEmisor: \"76.123.456-0\"\\s+NombreEmisor: \"PROV {U}\"", Facturas("SoliciartFacturasGuardadas"));

        // Loading the stock moves the invoice from the saved list to the stock-loaded list and
        // adds each row's quantity at its location.
        Usuario("call FacturaHandler.CargarStockDeFacturaDeCompra", "wait");
        Assert.Contains($"Stock actualizado con 2 producto(s) del documento N° {N}.", Usuario("show ModalHandler"));
        Assert.Contains("0 Facturas de Compra encontradas.", Facturas("SoliciartFacturasGuardadas"));
        Assert.Contains($"Numero: \"{N}\"", Facturas("SoliciartFacturasStockCargado"));

        string negocio = Negocio("FA" + U);
        Assert.Equal(10, Cantidad(fa, "UA" + U));
        Assert.Matches($"NumeroFactura: \"{N}\"\\s+Proveedor: \"PROV {U}\"\\s+PrecioUnitario: \"1.000\"\\s+Cantidad: \"10\"", negocio);
        // Stock value is 10 units × 1000 = 10.000.
        Assert.Contains("ValorEnStockText: [10.000]", negocio);
        string rotacion = Usuario("call VistaNegocio.VerRotacionDelProducto", "wait", "show RotacionStockHandler");
        Assert.Matches($"Ubicacion: \"UA{U}\"[\\s\\S]*CantidadTotal: \"10\"\\s+Operacion: \"Compra\"[\\s\\S]*TipoDocumento: \"Factura de Compra\"\\s+NumeroDocumento: \"{N}\"", rotacion);
        Assert.Contains("StockComprado_Text: \"Stock Comprado : 10\"", rotacion);
        Negocio("FB" + U);
        Assert.Contains("Cantidad: \"4\"", Usuario("show VistaNegocio/StockNegocioHandler"));
    }

    [Fact]
    public void ElTipoDePagoYElAfectoElegidosQuedanEnLaFactura()
    {
        Entrar();
        Producto("FT" + U);
        Ubicacion("UT" + U);
        // Payment and tax choices are made before Factura, which opens the same handler again; the
        // saved invoice must still carry them.
        Usuario("open DocumentoFacturaHandler", "open FacturaHandler", "wait", "set FacturaHandler.TipoPago Cheque", "set FacturaHandler.TipoAfecto Exento");
        Factura("76.123.456-0", new[] { "FT" + U, "1", "1000", "UT" + U });
        Facturas("SoliciartFacturasGuardadas");
        Documento factura = DataManager.Instance.factrurasIngresadas.Single(d => d.NumeroDocumento == N);
        Assert.Equal("5 2", factura.IdTipoPago + " " + factura.IdTipoAfecto);
    }

    [Fact]
    public void UnaFacturaSinRutDelProveedorOSinItemsNoSeGuarda()
    {
        Entrar();
        Producto("FS" + U);
        Ubicacion("UA" + U);
        // With no RUT, the warning shows in the form's OutText line rather than in a modal.
        Assert.Contains("OutText: \"Revisar los siguientes valores :  Debe ingresar el Rut de la empresa emisora.\"\n", Factura("", new[] { "FS" + U, "2", "500", "UA" + U }));
        // After the only row is removed and the RUT is given, saving fails on the items instead,
        // and the filter below finds no invoice.
        Usuario("call FacturaHandler/FilaFactura(Clone).EliminarFila", "set FacturaHandler.Rut_field 76.123.456-0", "call FacturaHandler.SubirFacturaDeCompra", "wait");
        Assert.Contains("Revisar los siguientes valores : Item con valores Incompletos.", Usuario("show ModalHandler"));
        Assert.Contains("0 Facturas de Compra encontradas.", Facturas("SoliciartFacturasGuardadas"));
    }

    [Fact]
    public void LosPreciosDeUnaFacturaCargadaQuedanEnElNegocioYEnLaVenta()
    {
        Entrar();
        int fa = Producto("FP" + U);
        int fb = Producto("FQ" + U);
        Ubicacion("UA" + U);
        Factura("76.123.456-0", new[] { "FP" + U, "10", "1000", "UA" + U }, new[] { "FQ" + U, "4", "2500", "UA" + U });
        Usuario("call FacturaHandler.CargarStockDeFacturaDeCompra", "wait");
        Facturas("SoliciartFacturasStockCargado");
        // Selects the stock-loaded invoice and fills the price screen with one row per item.
        Usuario("call DocumentoFacturaHandler/FilaDocumentoFactura(Clone).Seleccionar", "wait", "open NegocioFacturaHandler", "call NegocioFacturaHandler.PopulateItemList", "wait");
        string fila1 = "NegocioFacturaHandler/FilaNegocioFactura(Clone)", fila2 = fila1 + "#2";
        // Row 1 gets a 40% margin and a typed price of 900, and row 2 gets a 30% margin with its
        // suggested price copied into the final price.
        string filas = Usuario($"set {fila1}.margen_Input 40", $"set {fila1}.precioFinal_Input 900", $"set {fila2}.margen_Input 30", $"call {fila2}.CargarSugeridoComoPrecioFinal",
            "show NegocioFacturaHandler");
        Assert.Matches($"NumeroDocumento_Text: \"{N}\"\\s+EmisorDocumento_Text: \"PROV {U}\"", filas);
        // The suggested prices fit cost × (1 + margin) × 1.19 taken to a multiple of ten: 1000 ×
        // 1.4 × 1.19 = 1666 shows as 1.670, and 2500 × 1.3 × 1.19 = 3867.5 shows as 3.870.
        Assert.Matches($"CodInterno_Input: \\[FP{U}\\][\\s\\S]*PrecioUnitario_Input: \\[1.000\\][\\s\\S]*sugerido_Input: \\[1.670\\]\\s+precioFinal_Input: \\[900\\]", filas);
        Assert.Matches($"CodInterno_Input: \\[FQ{U}\\][\\s\\S]*sugerido_Input: \\[3.870\\]\\s+precioFinal_Input: \\[3.870\\]", filas);

        Usuario("call NegocioFacturaHandler.CargarPreciosDeFacturaDeCompra", "wait");
        // A final price under the cost stops the save, and the message names the product.
        Assert.Contains($"el precio final deFP{U} no puede ser menor a su costo total.", Usuario("show ModalHandler"));
        Usuario($"set {fila1}.precioFinal_Input 1700", "call NegocioFacturaHandler.CargarPreciosDeFacturaDeCompra", "wait");
        Assert.Contains("2 precios de la factura registrados con éxito.", Usuario("show ModalHandler"));

        // The margin is worked back from the price: 1700 / 1.19 = 1428.57, which over a cost of
        // 1000 is 42.86%.
        Assert.Matches("Margen_Porcentaje_field\\s+Contenido: \\[42.86\\]\\s+PrecioVentaPublico_field\\s+Contenido: \\[1700\\]", Negocio("FP" + U));
        Usuario($"call ApiController.ObtenerHistorialNegocio {fa} 1", "wait", "call ApiController.ListarProductosNegocio 1", "wait");
        // Loading the invoice prices adds a single history entry for the product.
        Assert.Single(DataManager.Instance.historialNegocios);
        Assert.Equal(1700m, DataManager.Instance.productosVenta.Single(p => p.Id == fa).Precio);
        Assert.Equal(3870m, DataManager.Instance.productosVenta.Single(p => p.Id == fb).Precio);
    }
}
