/*
 * Drives the point-of-sale screens through scripted user commands to check sales, quotations, line
 * and branch discounts, payments and the document viewer end to end. The abstract Venta base
 * creates data through ApiController and builds command arrays (opening the POS, adding rows,
 * emitting a document) that tests flatten with L and pass to the inherited Usuario. API calls are
 * followed by Host.Wait before DataManager lists are read. Every test except the paging one calls
 * Datos and then Entrar. Assertions read the text returned by "show" commands or
 * DataManager.Instance.documentoConsultado after an emission.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Lo que las pruebas de venta y de descuentos comparten: datos creados con el código del proyecto y los pasos de la caja
public abstract class Venta : Escena
{
    // Códigos y nombres únicos por prueba (el servidor se comparte)
    protected readonly string U = Guid.NewGuid().ToString("N").Substring(0, 5).ToUpper();
    /// <summary>
    /// Each API call here is followed by Host.Wait before a DataManager list is read, so the
    /// lookups by name find what was just created.
    /// </summary>
    protected static ApiController Api => ApiController.Instance;
    /// <summary>
    /// A, B and C hold the product ids and S the service id created by Datos; the same-number test
    /// reassigns A and S.
    /// </summary>
    protected int A, B, C, S;
    /// <summary>
    /// Set by Datos; Emitir and the voucher searches type it into the UI.
    /// </summary>
    protected string RutCliente;

    /// <summary>
    /// Spreads string[] parts in place and wraps single strings, since a string is
    /// IEnumerable&lt;char&gt;, not IEnumerable&lt;string&gt;; any other part type fails the cast.
    /// Example: L(new[] { "a", "b" }, "c") gives ["a", "b", "c"].
    /// </summary>
    protected static string[] L(params object[] partes) => partes.SelectMany(p => p as System.Collections.Generic.IEnumerable<string> ?? new[] { (string)p }).ToArray();

    // Con el código del proyecto: una ubicación, los productos A (1.190, stock 10), B (5.000, stock 3) y C (sin precio, stock 5),
    // un servicio (20.000) y un cliente particular
    protected void Datos()
    {
        // The location name carries U so it can be found again after listing.
        Api.AltaOModificarUbicacionStock(new UbicacionStockViewModel { NombreUbicacion = "B" + U, IdSucursal = 1, Estado = true });
        // Next excludes its upper bound, so n runs from 30000000 to 39999998; Rut.Digito supplies
        // the check digit after the dash.
        int n = new System.Random().Next(30000000, 39999999);
        RutCliente = n + "-" + Rut.Digito(n);
        Api.AltaClienteParticular(new ClienteParticular { rut = RutCliente, nombre_completo = "CLIENTE " + U, direccion = "CALLE 1", comuna = "NUNOA",
            ciudad = "SANTIAGO", telefono_principal = "+56911112222", email = "c@h4.cl", id_tipoCliente = 1003 });
        Host.Wait();
        Api.ListarUbicaciones();
        Host.Wait();
        // ubicacion must be set before the products are created, because Producto stocks them
        // there; the tuple elements run left to right, so A, B, C and then the service are created
        // in that order.
        ubicacion = DataManager.Instance.ubicaciones.First(u => u.NombreUbicacion == "B" + U).Id;
        (A, B, C, S) = (Producto("A", 10, 1190), Producto("B", 3, 5000), Producto("C", 5, 0), NuevoServicio());
    }

    /// <summary>
    /// Set only by Datos and read by Producto when adding stock.
    /// </summary>
    int ubicacion;

    protected int Producto(string codigo, int cantidad, decimal precio)
    {
        Api.AltaOModificarProducto(new AltaOModificacionProductoViewModel { CodigoInterno = codigo + U, DescripcionProducto = "PROD " + codigo + U, NombreCorto = codigo + U, Estado = true });
        Host.Wait();
        Api.ListarTodosLosProductos();
        Host.Wait();
        // First throws if the refreshed product list lacks the code.
        int id = DataManager.Instance.productos.First(x => x.CodigoInterno == codigo + U).Id;
        // Stock goes to branch 1 at the location created in Datos.
        Api.AgregarStock(new StockViewModel { IdProducto = id, IdSucursal = 1, IdUbicacionStock = ubicacion, Cantidad = cantidad });
        // Only a positive price creates the price record, with cost at half the price; C passes 0,
        // so it stays without a price, which the cart rejects.
        if (precio > 0) Api.AltaNegocio(new AltaNegocioViewModel { IdProducto = id, IdSucursal = 1, PrecioFinal = precio, CostoTotal = precio / 2, Margen = 30, VariacionPorcentaje = 0 });
        Host.Wait();
        return id;
    }

    protected int NuevoServicio()
    {
        Api.AltaServicio(new AltaModificarServicioViewModel { Nombre = "SERV" + U, Descripcion = "SERVICIO " + U, Precio = 20000, IdSucursal = 1, Minutos = 30, IdTipoServicio = 1 });
        Host.Wait();
        Api.ObtenerServicios(1);
        Host.Wait();
        // All services of one test share the name SERV+U, so the highest Id is the one just
        // created; the same-number test relies on this when it creates several.
        return DataManager.Instance.servicios.Where(s => s.Nombre == "SERV" + U).Max(s => s.Id);
    }

    // Abre la caja de venta con el catálogo filtrado por el código de la prueba
    protected string[] AbrirPOS() => new[] { "open PosHandler", "open POSProductosHandler", "open POSServiciosHandler", "wait",
        $"set POSServiciosHandler.searchInputField SERV{U}", "call POSServiciosHandler.EjecutarBusqueda" };

    /// <summary>
    /// Filters the product list by code, then calls AgregarProducto on the first matching row veces
    /// times; Agregar("A", 2) gives four commands.
    /// </summary>
    protected string[] Agregar(string codigo, int veces = 1) => L($"set POSProductosHandler.searchCodigo {codigo}{U}", "call POSProductosHandler.AplicarFiltros",
        Enumerable.Repeat("call POSProductosHandler/ProductosTransform/FilaProductoVenta(Clone).AgregarProducto", veces).ToArray());

    /// <summary>
    /// Adds the first row of the service list, which AbrirPOS filtered to this test's services.
    /// </summary>
    protected const string Servicio = "call POSServiciosHandler/ServiciosTransform/FilaServicioVenta(Clone).AgregarServicio";

    /// <summary>
    /// Seven steps: the POS button, the client's RUT in the document dialog, then the dialog's own
    /// generate call; Take(5) stops right after the RUT query.
    /// </summary>
    protected string[] Emitir(string boton) => new[] { $"call PosHandler.Generar{boton}", "wait", $"set BuscadorRutDocumento.Contenido {RutCliente}",
        "call BuscadorRutDocumento.ConsultarRutIngresado", "wait", $"call VistaDocumento.Generar{boton}", "wait" };

    // La fila de la lista (pasando de página si hace falta) que muestra el texto
    protected string Fila(string lista, string fila, string texto)
    {
        // Gives up after 30 pages.
        for (int pagina = 0; pagina < 30; pagina++)
        {
            // Splitting the output by fila+"(Clone)" leaves the text before the first row at index
            // 0 and row i at index i, so a match at i > 0 is addressed as "#i"; the row must show
            // the text in quotes.
            int i = Array.FindIndex(Usuario($"show {lista}").Split(new[] { fila + "(Clone)" }, StringSplitOptions.None), f => f.Contains($"\"{texto}\""));
            if (i > 0) return $"{lista}/{fila}(Clone)#{i}";
            // The next-page call goes to the first path segment, e.g. AplicarDescuentoSucursal for
            // "AplicarDescuentoSucursal/ColumnTransform".
            Usuario($"call {lista.Split('/')[0]}.SiguientePagina");
        }
        // Null when no page within 30 shows the text.
        return null;
    }

    /// <summary>
    /// Closing and reopening the product list reloads it, so the Stock field of the first matching
    /// row reflects the sales made before.
    /// </summary>
    protected string Stock(string codigo) => Usuario("close POSProductosHandler", "open POSProductosHandler", "wait", $"set POSProductosHandler.searchCodigo {codigo}{U}",
        "call POSProductosHandler.AplicarFiltros", "show POSProductosHandler/ProductosTransform/FilaProductoVenta(Clone)/Stock");

}

/// <summary>
/// Each test is a full scenario: data, login, then UI commands and checks.
/// </summary>
public class VentaTests : Venta
{
    [Fact]
    public void LaVentaMuestraElTotalYElVoucherGuardaSusItemsYBajaElStock()
    {
        Datos();
        Entrar();
        // Row #2 is B, so IncrementarCantidad brings it to 2 units.
        string carro = Usuario(L(AbrirPOS(), Agregar("A", 2), Agregar("B"), Servicio, "open VistaCargoExtra", "call VistaCargoExtra.FormularioCargoExtra",
            "set VistaCargoExtra.descripccionInput despacho", "set VistaCargoExtra.valorInput 3.000", "call VistaCargoExtra.AgregarCargoExtra",
            "call PosHandler/ItemsTransform/FilaItem(Clone)#2.IncrementarCantidad", "show PosHandler"));
        Assert.Contains("TotalText: \"35.380\"", carro); // 2·1.190 + 2·5.000 + 20.000 + 3.000
        // Neto is 35.380 / 1,19 = 29.731,09, shown as 29.731; IVA is the remainder, 35.380 −
        // 29.731 = 5.649.
        Assert.Contains("NetoText: \"29.731\"", carro);
        Assert.Contains("IVAText: \"5.649\"", carro);
        // Typed as "despacho", shown in capitals.
        Assert.Contains("Descripcion: \"DESPACHO\"", carro);

        // Stops after the RUT query so the client's name can be checked before the voucher is
        // generated.
        string cliente = Usuario(L(Emitir("Voucher").Take(5), "show VistaDocumento/NombreRazonSocial_field"));
        Assert.Contains($"[CLIENTE {U}]", cliente);
        Usuario("call VistaDocumento.GenerarVoucher", "wait");
        Documento d = DataManager.Instance.documentoConsultado;
        // The voucher's document type is 5; the quotation test expects 4.
        Assert.Equal(5, d.IdTipoDocumento);
        Assert.Equal(RutCliente, d.RutReceptor);
        Assert.Equal(35380m, d.Total);
        Assert.True(d.NumeroDocumento > 0);
        // Item quantities in cart order: A 2, B 2, the service 1, the extra charge 1.
        Assert.Equal(new[] { 2, 2, 1, 1 }, d.ListaItem.Items.Select(i => i.Cantidad));
        // Stock falls by the units sold: A 10 − 2 = 8, B 3 − 2 = 1.
        Assert.Contains("Stock: \"8\"", Stock("A"));
        Assert.Contains("Stock: \"1\"", Stock("B"));
    }

    [Fact]
    public void LaCotizacionNoMueveStockYUnaListaGuardadaVuelveAlCarro()
    {
        Datos();
        Entrar();
        Usuario(L(AbrirPOS(), Agregar("A", 3), Servicio, Emitir("Cotizacion")));
        Assert.Equal(4, DataManager.Instance.documentoConsultado.IdTipoDocumento);
        // 3 · 1.190 + 20.000 = 23.570; A keeps its 10 units because a quotation moves no stock.
        Assert.Equal(23570m, DataManager.Instance.documentoConsultado.Total);
        Assert.Contains("Stock: \"10\"", Stock("A"));

        // Saves the cart as a list with a comment, clears the cart and requests the lists so
        // DataManager.listas includes it.
        Usuario(L(Agregar("B", 2), "set PosHandler.ComentarioLista lista " + U, "call PosHandler.AltaLista", "wait", "call PosHandler.LimpiarCarro",
            "open VistaListas", "call VistaListas.SolicitarListas", "wait"));
        // Last picks the newest list with this comment.
        int lista = DataManager.Instance.listas.Last(l => l.Comentario == "lista " + U).IdListaItem.Value;
        string carro = Usuario($"call PosHandler.SolicitarLista {lista}", "wait", "show PosHandler");
        // 10.000 is 2 · 5.000, so the loaded list holds only the two B.
        Assert.Contains("TotalText: \"10.000\"", carro);
        Assert.Contains("cantidad: [2]", carro);
        Assert.Contains("(inactive)", Usuario("show TextUpdater"));
    }

    [Fact]
    public void ElCarroRechazaPrecioCeroFaltaDeStockYCarroVacio()
    {
        Datos();
        Entrar();
        Usuario(AbrirPOS());
        // Both emit buttons are tried on an empty cart.
        Assert.Contains("Debe haber al menos un item en el carro.", Usuario("call PosHandler.GenerarVoucher", "show ModalHandler"));
        Assert.Contains("valores : Debe haber al menos un item en el carro.\"", Usuario("call PosHandler.GenerarCotizacion", "show ModalHandler"));
        Assert.Contains("No se puden agregar productos con Precio 0", Usuario(L(Agregar("C"), "show ModalHandler")));
        // B has 3 units in stock, so the fourth AgregarProducto is refused.
        Assert.Contains("Stock Insuficiente", Usuario(L(Agregar("B", 4), "show ModalHandler")));
        // Incrementing the B row past its stock is refused as well; the quantity stays 3 and the
        // total is 3 · 5.000.
        string carro = Usuario("call PosHandler/ItemsTransform/FilaItem(Clone).IncrementarCantidad", "show ModalHandler", "show PosHandler");
        Assert.Contains("Stock insuficiente", carro);
        Assert.Contains("cantidad: [3]", carro);
        Assert.Contains("TotalText: \"15.000\"", carro);
        // The document dialog was never opened.
        Assert.Contains("(inactive)", Usuario("show VistaDocumento"));
    }

    [Fact]
    public void LosDescuentosDeLineaYDeSucursalCambianLasLineasYElTotal()
    {
        Datos();
        Api.CrearDescuentoYRelacionarProducto(new CrearDescuentoYRelacionarProductoViewModel { IdSucursal = 1, NombreDescuento = "P" + U, PorcentajeDescuento = 10, IdProducto = A });
        Api.CrearDescuentoYRelacionarServicio(new CrearDescuentoYRelacionarServicioViewModel { IdSucursal = 1, NombreDescuento = "S" + U, PorcentajeDescuento = 15, IdServicio = S });
        foreach (int p in new[] { 5, 12 })
            Api.CrearDescuentoSucursal(new ViewModelDescuentoSucursal { IdSucursal = 1, NombreDescuento = $"D{p}{U}", PorcentajeDescuento = p, SinTermino = true });
        // The seller's RUT is drawn from 40000000–49999998, apart from the client range.
        int n = new System.Random().Next(40000000, 49999999);
        string vendedor = n + "-" + Rut.Digito(n);
        Api.DarAltaOModificarColaborador(new AltaColaboradorPersonaViewModel { RutPersona = vendedor, NombreCompleto = "VENDEDOR " + U, IdCargo = 3, IdSucursal = 1, Password = "4321" });
        Host.Wait();
        Entrar();
        // The first row is A and row #3 the service; each gets its own line discount.
        string lineas = Usuario(L(AbrirPOS(), Agregar("A", 2), Agregar("B"), Servicio,
            "call PosHandler/ItemsTransform/FilaItem(Clone).BuscarDescuentos", "wait", "show VistaListaDescuentos",
            "call VistaListaDescuentos/descuentoContent/Fila_DescuentoProductoPOS(Clone).Aplicar",
            "call PosHandler/ItemsTransform/FilaItem(Clone)#3.BuscarDescuentos", "wait",
            "call VistaListaDescuentos/descuentoContent/Fila_DescuentoProductoPOS(Clone).Aplicar", "show PosHandler"));
        Assert.Contains($"Descuento: \"P{U}\"", lineas);
        Assert.Contains("ValorConDescuento: \"1071\"", lineas);
        Assert.Contains("TotalText: \"24.142\"", lineas); // 2·(1.190−119) + 5.000 + (20.000−3.000)
        // 2 · 119 + 3.000 = 3.238.
        Assert.Contains("TotalDescuentosText: \"3.238\"", lineas);
        // Removing the discount last opened in the list, the service's, gives 2 · 1.071 + 5.000 +
        // 20.000 = 27.142.
        Assert.Contains("TotalText: \"27.142\"", Usuario("call VistaListaDescuentos.SolicitarQuitarDescuento", "show PosHandler"));

        Usuario("open AplicarDescuentoSucursal", "wait");
        Usuario($"call {Fila("AplicarDescuentoSucursal/ColumnTransform", "FilaDescuentoSucursalPOS", "D5" + U)}.AplicarDescuento");
        // Percentages add per line: A gets 10 + 5 = 15 %, 1.011,5 each or 2.023 for two; B 4.750;
        // the service 19.000; total 25.773.
        Assert.Contains("TotalText: \"25.773\"", Usuario("show PosHandler")); // 5 % más sobre cada precio
        Usuario($"call {Fila("AplicarDescuentoSucursal/ColumnTransform", "FilaDescuentoSucursalPOS", "D12" + U)}.AplicarDescuento");
        // After choosing D12, a login as the seller created above is refused and the total stays
        // at 25.773.
        string rechazo = Usuario($"set ModalAdmin.Rut_field {vendedor}", "set ModalAdmin.Password_field 4321", "call ModalAdmin.Login", "wait", "show ModalHandler", "show PosHandler");
        Assert.Contains("El usuario no tiene permisos de administrador.", rechazo);
        Assert.Contains("TotalText: \"25.773\"", rechazo);
        string total = Usuario("set ModalAdmin.Rut_field 11111111-1", "set ModalAdmin.Password_field 1234", "call ModalAdmin.Login", "wait", "show PosHandler");
        // With 12 %: A 22 % off, 928,2 · 2 = 1.856,4; B 4.400; the service 17.600; total 23.856.
        Assert.Contains("TotalText: \"23.856\"", total); // el 5 % se reemplaza por el 12 %
        Assert.Contains("DescuentoAdicionalText: \"12\"", total);
    }

    [Fact]
    public void UnDescuentoDeLineaPuestoDespuesDelDeSucursalQuedaEnteroAlQuitarElDeSucursal()
    {
        Datos();
        Api.CrearDescuentoYRelacionarProducto(new CrearDescuentoYRelacionarProductoViewModel { IdSucursal = 1, NombreDescuento = "P" + U, PorcentajeDescuento = 10, IdProducto = A });
        Api.CrearDescuentoSucursal(new ViewModelDescuentoSucursal { IdSucursal = 1, NombreDescuento = "D5" + U, PorcentajeDescuento = 5, SinTermino = true });
        Host.Wait();
        Entrar();
        Usuario(L(AbrirPOS(), Agregar("A"), "open AplicarDescuentoSucursal", "wait"));
        // The order matters: branch discount first, then the line discount, then removing the
        // branch discount.
        Usuario($"call {Fila("AplicarDescuentoSucursal/ColumnTransform", "FilaDescuentoSucursalPOS", "D5" + U)}.AplicarDescuento");
        string total = Usuario("call PosHandler/ItemsTransform/FilaItem(Clone).BuscarDescuentos", "wait", "call VistaListaDescuentos/descuentoContent/Fila_DescuentoProductoPOS(Clone).Aplicar",
            "call AplicarDescuentoSucursal.QuitarDescuento", "show PosHandler");
        // Removing the branch discount leaves A with its 10 % line discount alone.
        Assert.Contains("TotalText: \"1.071\"", total); // 1.190 − 10 %
    }

    [Fact]
    public void ElDescuentoDeUnServicioNoPasaAlProductoDeIgualNumero()
    {
        Datos();
        string codigo = "A";
        // Creates another of whichever has the smaller id until service and product ids match;
        // codigo follows the last product so Agregar finds it.
        for (int i = 0; S != A; i++) // un servicio y un producto con el mismo número
            if (S < A) S = NuevoServicio(); else A = Producto(codigo = "X" + i, 5, 1190);
        Api.CrearDescuentoYRelacionarServicio(new CrearDescuentoYRelacionarServicioViewModel { IdSucursal = 1, NombreDescuento = "S" + U, PorcentajeDescuento = 50, IdServicio = S });
        Host.Wait();
        Entrar();
        // The service list is searched by S in quotes so the service sharing the product's number
        // is the row added.
        string carro = Usuario(L(AbrirPOS(), Agregar(codigo), $"set POSServiciosHandler.searchCodigo \"{S}\"", "call POSServiciosHandler.EjecutarBusqueda", Servicio,
            "call PosHandler/ItemsTransform/FilaItem(Clone)#2.BuscarDescuentos", "wait", "call VistaListaDescuentos/descuentoContent/Fila_DescuentoProductoPOS(Clone).Aplicar", "show PosHandler"));
        Assert.Matches("Tipo: \"P\"\\s+DescuentoTotal: \"0\"", carro);
        // The product line keeps 0 discount while the service line gets 50 % of 20.000; total
        // 1.190 + 10.000 = 11.190.
        Assert.Matches("Tipo: \"S\"\\s+DescuentoTotal: \"10.000\"", carro);
        Assert.Contains("TotalText: \"11.190\"", carro);
    }

    [Fact]
    public void LaListaDeDescuentosDeSucursalDeLaVentaPasaDePagina()
    {
        // Creates eleven branch discounts without Datos, so the list has a second page.
        for (int i = 0; i < 11; i++)
            Api.CrearDescuentoSucursal(new ViewModelDescuentoSucursal { IdSucursal = 1, NombreDescuento = $"N{i}{U}", PorcentajeDescuento = 1, SinTermino = true });
        Host.Wait();
        Entrar();
        string lista = Usuario("open PosHandler", "open AplicarDescuentoSucursal", "wait", "call AplicarDescuentoSucursal.SiguientePagina", "show AplicarDescuentoSucursal");
        Assert.Contains("paginaActualText: \"2\"", lista);
        Assert.Contains("Numero: \"11\"", lista);
    }

    [Fact]
    public void LaCajaCobraElVoucherConSusImportesYElPOSLoModificaConElStock()
    {
        Datos();
        Entrar();
        // The first amount, 5.000, gets comprobante E-1; the second, by debit card, gets 2.000 and
        // no comprobante yet.
        Usuario(L(AbrirPOS(), Agregar("A", 2), Agregar("B"), Emitir("Voucher"), "open VoucherHandler", "wait",
            $"set VoucherHandler.searchNRut {RutCliente}", "call VoucherHandler.AplicarFiltrosVoucher",
            "call VoucherHandler/ColumnTransform/FilaVoucher(Clone).Seleccionar", "call VoucherHandler.ValidarVoucher", "wait",
            "open PagoHandler", "call PagoHandler.FormularioDePago", "set PagoHandler/importesContent/FilaImporte(Clone).AbonoInput 5000",
            "set PagoHandler/importesContent/FilaImporte(Clone).ComprobanteInput E-1", "call PagoHandler.AgregarImporte",
            "set PagoHandler/importesContent/FilaImporte(Clone)#2.TipoPago Tarjeta de Débito", "set PagoHandler/importesContent/FilaImporte(Clone)#2.AbonoInput 2000"));
        // The voucher is 2 · 1.190 + 5.000 = 7.380, so 7.000 paid and the missing comprobante give
        // two errors at once.
        Assert.Contains("El Total abonado y el Total a Pagar deben coincidir,Debe ingresar comprobate para el importe.", Usuario("call PagoHandler.RegistrarPago", "wait", "show ModalHandler"));
        // 5.000 + 2.380 = 7.380 leaves nothing pending.
        Assert.Contains("saldoPendienteText: [0]", Usuario("set PagoHandler/importesContent/FilaImporte(Clone)#2.AbonoInput 2380", "show PagoHandler"));
        Assert.Contains(": Debe ingresar comprobate para el importe.", Usuario("call PagoHandler.RegistrarPago", "wait", "show ModalHandler"));
        Usuario("set PagoHandler/importesContent/FilaImporte(Clone)#2.ComprobanteInput TD-9", "call PagoHandler.RegistrarPago", "wait");
        Documento d = DataManager.Instance.documentoConsultado;
        Assert.Equal(1, d.IdTipoPago);
        // Reads the current cash register's payments for today; Single needs exactly one for this
        // document.
        Api.ObtenerPagosPorCajaYDia(DataManager.Instance.CajaActual.Id, DateTime.Today);
        Host.Wait();
        PagosPorCajaYDiaViewModel pago = DataManager.Instance.importesDelDia.Single(p => p.IdDocumento == d.Id);
        Assert.Equal((5000m, 2380m, 7380m, "E-1, TD-9"), (pago.Efectivo, pago.TarjetaDebito, pago.TotalPagado, pago.NumerosComprobante));

        // Loads the voucher back into the POS and raises the first row, A, to 3 units.
        string pos = Usuario("close VoucherHandler", "open POSVoucherHandler", "wait", $"set POSVoucherHandler.searchNRut {RutCliente}",
            "call POSVoucherHandler.AplicarFiltrosVoucher", "call POSVoucherHandler/ColumnTransform/FilaVoucher(Clone).Seleccionar",
            "call PosHandler/ItemsTransform/FilaItem(Clone).IncrementarCantidad", "show PosHandler", "call PosHandler.ModificarVoucher", "wait");
        // 3 · 1.190 + 5.000 = 8.570.
        Assert.Contains("TotalText: \"8.570\"", pos);
        Assert.Equal(8570m, DataManager.Instance.documentoConsultado.Total);
        // The same number shows the voucher was modified, not reissued.
        Assert.Equal(d.NumeroDocumento, DataManager.Instance.documentoConsultado.NumeroDocumento);
        // The extra unit is taken from stock: 10 − 3 = 7.
        Assert.Contains("Stock: \"7\"", Stock("A"));
    }

    [Fact]
    public void ElVoucherCobradoNoQuedaEnElCarroDeLaVentaSiguiente()
    {
        Datos();
        Entrar();
        Usuario(L(AbrirPOS(), Agregar("A"), Emitir("Voucher"), "close PosHandler", "open VoucherHandler", "wait", $"set VoucherHandler.searchNRut {RutCliente}",
            "call VoucherHandler.AplicarFiltrosVoucher", "call VoucherHandler/ColumnTransform/FilaVoucher(Clone).Seleccionar", "call VoucherHandler.ValidarVoucher", "wait",
            "open PagoHandler", "call PagoHandler.FormularioDePago", "set PagoHandler/importesContent/FilaImporte(Clone).AbonoInput 1190",
            "set PagoHandler/importesContent/FilaImporte(Clone).ComprobanteInput E-1", "call PagoHandler.RegistrarPago", "wait", "close PagoHandler", "close VoucherHandler",
            AbrirPOS(), Agregar("B"), Emitir("Voucher")));
        // 5.000 is B alone, so the A of the paid voucher did not carry into the new cart.
        Assert.Equal(5000m, DataManager.Instance.documentoConsultado.Total);
    }

    [Fact]
    public void ElVisorMuestraElDocumentoEmitidoConSusItemsYTotales()
    {
        Datos();
        Entrar();
        Usuario(L(AbrirPOS(), Agregar("A"), Agregar("B", 2), Servicio, Emitir("Voucher")));
        int id = DataManager.Instance.documentoConsultado.Id.Value;
        string doc = Usuario("open DocumentoViewer", $"call DocumentoViewer.SolicitarDocumento {id}", "wait", "show DocumentoViewer");
        Assert.Contains("TipoDocumento_Text: \"Voucher\"", doc);
        Assert.Contains("RazonSocialEmisorText: \"EMPRESA EJEMPLO LIMITADA\"", doc);
        Assert.Contains($"RazonSocialReceptorText: \"CLIENTE {U}\"", doc);
        // 1.190 + 2 · 5.000 + 20.000 = 31.190; neto 31.190 / 1,19 = 26.210,08, shown as 26.210.
        Assert.Contains("Total_Text: \"31.190\"", doc);
        Assert.Contains("Neto_Text: \"26.210\"", doc);
        // B's row shows 2 units and a line value of 10.000.
        Assert.Matches($"CodInterno: \"B{U}\"(.|\\n)*cantidad: \"2\"\\s+Valor: \"10.000\"", doc);
        // Three lines: A, B and the service.
        Assert.Contains("totalElementosText: \"3\"", doc);
    }
}
