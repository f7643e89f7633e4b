/*
 * Creates sales, payments and cash withdrawals in a new branch with its own cash boxes, then reads
 * the day, month and sales reports and the printer screens with Usuario scripts. It compares the
 * totals as the screens display them. Setup goes straight through ApiController, and each call is
 * followed by Host.Wait() before its result is read from DataManager. Documento, Pagar and Retiro
 * all use the sucursal and cajas fields, so tests that use them call SucursalPropia first.
 * Printing tests collect the PDFs a cups-pdf printer writes and convert them to text with
 * pdftotext. The no-printer test instead starts the program as a separate mono process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// Informes del día, del mes y de ventas, retiros de efectivo e impresión en la impresora PDF
public class ReportesTests : Escena
{
    /// <summary>
    /// xUnit creates a new class instance for every test, so each test gets its own tag. It goes
    /// into names, codes and comprobantes so report rows and printed text can be matched to this
    /// test alone.
    /// </summary>
    readonly string marca = "R" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
    int sucursal;
    List<int> cajas = new List<int>();

    // Entra el administrador y opera en una sucursal y caja(s) nuevas: los informes filtran por ellas
    void SucursalPropia(int nCajas = 1)
    {
        Entrar();
        ApiController.Instance.ActualizarSucursal(new SucursalView { Nombre = "SUC " + marca, IdPlaza = 1, Direccion = "CALLE " + marca, Comuna = "NUNOA", Ciudad = "SANTIAGO" });
        Host.Wait();
        ApiController.Instance.ListarSucursales();
        Host.Wait();
        // Single throws if no branch, or more than one, has this name. The unique marca keeps the
        // match to exactly one.
        sucursal = DataManager.Instance.sucursales.Single(s => s.Nombre == "SUC " + marca).id;
        for (int i = 1; i <= nCajas; i++) { ApiController.Instance.ActualizarCaja(new CajaViewModel { IdSucursal = sucursal, NombreCaja = $"CAJA {i} {marca}" }); Host.Wait(); }
        ApiController.Instance.TraerCajasPorSucursal(sucursal);
        Host.Wait();
        // Ids are taken in the order cajasConsultadas returns them. With one box, cajas[0] and
        // cajas.Last() are the same box, so payments on cajas[0] land in the assigned box.
        cajas = DataManager.Instance.cajasConsultadas.Select(c => c.Id).ToList();
        DataManager.Instance.AsignarSucursal(sucursal); // lo que hacen CambioDeSucursal y CambioDeCaja
        DataManager.Instance.AsignarCaja(cajas.Last());
    }

    /// <summary>
    /// Discounts are per unit. For example, quantity 2 at price 10000 with discount 1000 gives
    /// DescuentoTotal 2000 and ValorTotal 2 × 9000 = 18000.
    /// </summary>
    static Item Linea(int tipo, string codigo, string descripcion, int cantidad, decimal precio, decimal descuento = 0, int? id = null) => new Item
    {
        IdTipoItem = tipo, Codigo = id, CodigoInterno = codigo, Descripcion = descripcion, Cantidad = cantidad, PrecioUnitario = precio,
        DescuentoUnitario = descuento, DescuentoTotal = descuento * cantidad, ValorTotal = cantidad * (precio - descuento),
    };

    Documento Documento(int tipo, params Item[] items)
    {
        // Neto is the total without 19% VAT, rounded to two decimals, and Iva is the remainder, so
        // Neto + Iva equals Total exactly. For a total of 10000: Neto 8403.36, Iva 1596.64.
        decimal total = items.Sum(i => i.ValorTotal);
        ApiController.Instance.CrearOModificarDocumento(new AltaOModificacionDocumentoViewModel
        {
            IdTipoDocumento = tipo, IdSucursal = sucursal, IdVendedor = 1, NombreVendedor = "Administrador", Total = total,
            Neto = Math.Round(total / 1.19m, 2), Iva = total - Math.Round(total / 1.19m, 2), TotalDescuentos = items.Sum(i => i.DescuentoTotal ?? 0),
            ListaItem = new ListaItem { IdSucursal = sucursal, Items = items.ToList() },
        });
        Host.Wait();
        // The stored document is read back from DataManager. Its Id and NumeroDocumento are used
        // by Pagar and by the printing assertions.
        return DataManager.Instance.documentoConsultado;
    }

    void Pagar(Documento d, int caja, params (int tipo, decimal monto, string comprobante)[] importes)
    {
        // d.Id.Value throws if the document came back without an id. TotalPagado is the sum of the
        // amounts. The report assertions pair type 1 with cash, 2 with credit, 3 with debit and 4
        // with transfers.
        ApiController.Instance.RegistrarPagoYActualizarDocumento(new PagoViewModel
        {
            IdDocumento = d.Id.Value, IdTipoDocumento = d.IdTipoDocumento, IdSucursal = sucursal, IdColaborador = 1, IdCaja = caja, IdEstadoPago = 1,
            Total = d.Total, Neto = d.Neto, IVA = d.Iva, TotalPagado = importes.Sum(i => i.monto),
            Importes = importes.Select(i => new ImporteViewModel { IdTipoPago = i.tipo, Monto = i.monto, NumeroComprobante = i.comprobante }).ToList(),
        });
        Host.Wait();
    }

    void Retiro(int caja, decimal monto)
    {
        ApiController.Instance.IngresarRetiro(new RetiroViewModel { IdCaja = caja, IdSucursal = sucursal, IdCajero = 1, IdAdministrador = 1, Monto = monto, Comentario = "CAMBIO", Receptor = "BANCO" });
        Host.Wait();
    }

    /// <summary>
    /// Returns only the request steps, without the admin login, so callers can append either a
    /// login or further show steps.
    /// </summary>
    string[] PedirRetiro(string monto) => new[] { "open VistaRetiro", "call VistaRetiro.PreapararFormularioRetiro", "set VistaRetiro.MontoRetiro_field " + monto,
        "set VistaRetiro.MotivoRetiro_field Pago de flete", "set VistaRetiro.ReceptorRetiro_field Ana Diaz", "call VistaRetiro.SolicitarRetiro", "wait" };

    [Fact]
    public void ElInformeDelDiaListaLosPagosDeLaCajaPorMedioDePagoMenosLosRetiros()
    {
        SucursalPropia();
        // Sales total 10000 + 7000 = 17000: cash 6000, credit 4000, debit 7000. The 3000
        // withdrawal leaves a daily total of 14000.
        Pagar(Documento(5, Linea(3, "A", "ITEM A", 2, 5000)), cajas[0], (1, 6000, "E-" + marca), (2, 4000, "TC-" + marca));
        Pagar(Documento(5, Linea(3, "B", "ITEM B", 1, 7000)), cajas[0], (3, 7000, "TD-" + marca));
        Retiro(cajas[0], 3000);

        string dia = Usuario("open ReporteDelDia", "wait", "show ReporteDelDia");
        foreach (string total in new[] { "TotalGeneral: \"17.000\"", "TotalEfectivo: \"6.000\"", "TotalCredito: \"4.000\"", "TotalDebito: \"7.000\"",
            "TotalTranferencias: \"0\"", "TotalRetiros: \"3.000\"", "TotalDiario: \"14.000\"", "totalElementosText: \"2\"", $"Comprobantes: \"E-{marca}, TC-{marca}\"" })
            Assert.Contains(total, dia);

        // Row #2 is the second sale, the 7000 one, so the viewer must show that document's total.
        string documento = Usuario("call ReporteDelDia/ventasTransform/FilaVenta(Clone)#2.VerDocumento", "wait", "show DocumentoViewer");
        Assert.Contains("Total_Text: \"7.000\"", documento); // la fila abre su documento

        // otro día de la misma caja no tiene pagos ni retiros
        string otro = Usuario($"set ReporteDelDia.date.dayDropdown {(DateTime.Today.Day == 1 ? 2 : 1):D2}", "call ReporteDelDia.SolicitarListaVentas", "wait", "show ReporteDelDia");
        Assert.Contains("0 Ventas encontradas.", otro);
        Assert.Contains("TotalRetiros: \"0\"", otro);
        Assert.DoesNotContain("FilaVenta(Clone)", otro);
    }

    [Fact]
    public void ElInformeDelMesSumaPorDiaLasCajasDeLaSucursalMenosSusRetiros()
    {
        SucursalPropia(2);
        int otra = cajas.First(c => c != sucursal); // una caja cuyo id no es el de la sucursal
        DataManager.Instance.AsignarCaja(otra);
        // Payments go to both boxes although the assigned box is otra. The month report is
        // expected to add up every box in the branch: 20000 + 8000 = 28000.
        Pagar(Documento(5, Linea(3, "A", "ITEM A", 1, 20000)), cajas[0], (3, 15000, "TD"), (4, 5000, "TR"));
        Pagar(Documento(5, Linea(3, "B", "ITEM B", 1, 8000)), cajas[1], (1, 8000, ""));
        Retiro(otra, 1500);
        // This withdraws from the box that is not otra. Whichever id otra has, each of the two
        // boxes gets one withdrawal, 1500 + 500 = 2000, leaving 26000.
        Retiro(cajas.First(c => c != otra), 500);

        string mes = Usuario("open ReporteDelMes", "call ReporteDelMes.SolicitarListaVentas", "wait", "show ReporteDelMes");
        // Everything happens today, so the report has a single day row, labelled in Spanish "dd
        // MMM" form.
        foreach (string total in new[] { "TotalGeneral: \"28.000\"", "TotalEfectivo: \"8.000\"", "TotalDebito: \"15.000\"", "TotalTranferencias: \"5.000\"",
            "TotalRetiros: \"2.000\"", "TotalDiario: \"26.000\"", "totalElementosText: \"1\"", $"Fecha: \"{DateTime.Today.ToString("dd MMM", new System.Globalization.CultureInfo("es-ES"))}\"" })
            Assert.Contains(total, mes);
    }

    [Fact]
    public void ElInformeDeVentasAgrupaLosItemsPorCategoriaYTipoDeServicio()
    {
        SucursalPropia();
        ApiController.Instance.AltaOModificarCategoria(new AltaOModificacionCategoriaViewModel { Nombre = "FRENOS " + marca });
        ApiController.Instance.AltaTipoServicio(new AltaModificarTipoServicioViewModel { TipoServicioNombre = "MANTENCION " + marca });
        Host.Wait();
        ApiController.Instance.ListarCategorias();
        ApiController.Instance.ObtenerTiposServicio();
        Host.Wait();
        int categoria = DataManager.Instance.categorias.Single(c => c.Nombre == "FRENOS " + marca).Id;
        int tipo = DataManager.Instance.tiposServicios.Single(t => t.TipoServicioNombre == "MANTENCION " + marca).Id;
        ApiController.Instance.AltaOModificarProducto(new AltaOModificacionProductoViewModel { CodigoInterno = "PAS-" + marca, CodigoProveedor = "PRV-" + marca, DescripcionProducto = "PASTILLA", IdCategoria = categoria });
        ApiController.Instance.AltaServicio(new AltaModificarServicioViewModel { Nombre = "ACEITE " + marca, Precio = 15000, IdSucursal = sucursal, IdTipoServicio = tipo });
        Host.Wait();
        ApiController.Instance.ListarTodosLosProductos();
        ApiController.Instance.ObtenerServicios(sucursal);
        Host.Wait();
        int producto = DataManager.Instance.productos.Single(p => p.CodigoInterno == "PAS-" + marca).Id;
        int servicio = DataManager.Instance.servicios.Single(s => s.Nombre == "ACEITE " + marca).Id;
        // Products: 2 × 9000 + 1 × 10000 = 28000 over 3 units. The service line is 15000, and the
        // type-3 FLETE line counts as "Otros" at 4000. Across both documents there are four item
        // lines.
        Documento(5, Linea(1, "PAS-" + marca, "PASTILLA", 2, 10000, 1000, producto), Linea(2, "", "ACEITE", 1, 15000, 0, servicio), Linea(3, "FLETE", "FLETE", 1, 4000));
        Documento(5, Linea(1, "PAS-" + marca, "PASTILLA", 1, 10000, 0, producto));

        string ventas = Usuario("open ReporteDeVentaHandler", "wait", "show ReporteDeVentaHandler");
        Assert.Contains("totalElementosText: \"4\"", ventas);
        Assert.Contains("TotalVendidoProductos: \"Total vendido en Productos 28.000\"", ventas);
        Assert.Contains("TotalVendidoServicio: \"Total vendido en Servicios 15.000\"", ventas);
        Assert.Contains("TotalVendidoExtras: \"Total vendido en Otros 4.000\"", ventas);
        // Removing carriage returns makes the multi-line expected block, with its \n breaks and
        // indentation, match whatever line endings the output uses.
        Assert.Contains($"Categoria: \"FRENOS {marca}\"\n      CantidadTotal: \"3\"\n      ValorTotal: \"28.000\"", ventas.Replace("\r", ""));
        Assert.Contains($"Categoria: \"MANTENCION {marca}\"\n      CantidadTotal: \"1\"\n      ValorTotal: \"15.000\"", ventas.Replace("\r", ""));

        // buscar por código deja solo las filas de ese código y recalcula los totales
        string filtrado = Usuario("set ReporteDeVentaHandler.searchCodigo prv-" + marca, "call ReporteDeVentaHandler.FiltrarVentasPorCodigo", "show ReporteDeVentaHandler");
        Assert.Contains("totalElementosText: \"2\"", filtrado);
        Assert.Contains("Total vendido en Servicios 0", filtrado);
        Assert.DoesNotContain("MANTENCION", filtrado);
    }

    [Fact]
    public void UnRetiroAutorizadoPorUnAdministradorSeGuardaYDescuentaEnLosInformes()
    {
        SucursalPropia();
        // The amount is typed with a dot thousands separator, and the stored amount is expected to
        // be 12500.
        string pantalla = Usuario(PedirRetiro("12.500").Concat(new[] { "set ModalAdmin.Rut_field 11111111-1", "set ModalAdmin.Password_field 1234",
            "call ModalAdmin.Login", "wait", "show ModalHandler", "show PrinterSelector" }).ToArray());
        Assert.Contains("Retiro ingresado exitosamente.", pantalla);
        Assert.Contains("Retiro de Efectivo", pantalla);
        RetiroResultViewModel r = DataManager.Instance.retiroIngresado;
        // The comment and receiver are stored upper-cased, and the withdrawal goes to the assigned
        // box and branch.
        Assert.Equal((12500m, "PAGO DE FLETE", "ANA DIAZ", cajas[0], sucursal), (r.Monto, r.Comentario, r.Receptor, r.IdCaja, r.IdSucursal));

        Assert.Contains("TotalRetiros: \"12.500\"", Usuario("close VistaRetiro", "open ReporteDelDia", "wait", "show ReporteDelDia"));
        // The branch has no sales, so the month's daily total is just the withdrawal subtracted
        // from zero.
        Assert.Contains("TotalDiario: \"-12.500\"", Usuario("open ReporteDelMes", "call ReporteDelMes.SolicitarListaVentas", "wait", "show ReporteDelMes"));
    }

    [Fact]
    public void UnMontoQueNoEsNumeroOUnColaboradorSinCargoAdministradorNoRetiranDinero()
    {
        SucursalPropia();
        // An invalid amount stops the request before admin login, so ModalAdmin stays inactive.
        string malMonto = Usuario(PedirRetiro("ABC").Concat(new[] { "show ModalHandler", "show ModalAdmin" }).ToArray());
        Assert.Contains("Revisar los siguientes valores : El Monto no es valido.", malMonto);
        Assert.Contains("ModalAdmin (inactive)", malMonto);

        string rut = RutNuevo();
        // A collaborator with IdCargo 3 and a known password, expected to be refused as a
        // non-administrator.
        ApiController.Instance.DarAltaOModificarColaborador(new AltaColaboradorPersonaViewModel { RutPersona = rut, NombreCompleto = "VENDEDOR " + marca, IdCargo = 3, IdSucursal = sucursal, Password = "4321" });
        Host.Wait();
        string vendedor = Usuario(PedirRetiro("5000").Concat(new[] { "set ModalAdmin.Rut_field " + rut, "set ModalAdmin.Password_field 4321", "call ModalAdmin.Login", "wait", "show ModalHandler" }).ToArray());
        Assert.Contains("El usuario no tiene permisos de administrador.", vendedor);
        // Neither attempt may leave a withdrawal in the day report.
        Assert.Contains("TotalRetiros: \"0\"", Usuario("close VistaRetiro", "open ReporteDelDia", "wait", "show ReporteDelDia"));
    }

    // Lo que la impresora PDF dejó impreso con esta acción (cups-pdf escribe en ~/PDF o en su carpeta ANONYMOUS)
    static string Impreso(Action imprimir)
    {
        // Only folders that exist are scanned. Files present before the action are ignored, so
        // older PDFs are never read.
        string[] carpetas = { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF"), "/var/spool/cups-pdf/ANONYMOUS" };
        Func<HashSet<string>> pdfs = () => new HashSet<string>(carpetas.Where(Directory.Exists).SelectMany(c => Directory.GetFiles(c, "*.pdf")));
        HashSet<string> antes = pdfs();
        imprimir();
        // Polls up to 60 times, 500 ms apart, for about 30 seconds. A zero-length new file means
        // cups-pdf is still writing, so polling goes on.
        for (int i = 0; i < 60; i++)
        {
            Thread.Sleep(500);
            List<string> nuevos = pdfs().Except(antes).ToList();
            if (nuevos.Count == 0 || nuevos.Any(f => new FileInfo(f).Length == 0)) continue;
            // A short extra pause before reading the new files, which have just reached a non-zero
            // size.
            Thread.Sleep(300);
            return string.Join("\n", nuevos.Select(f =>
            {
                // pdftotext with "-" as the output writes the text to standard output. -layout
                // keeps columns aligned so label and value stay on one line.
                Process p = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + f + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
                string texto = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return texto;
            }));
        }
        // On timeout the empty string makes every Contains assertion on the print fail.
        return "";
    }

    [Fact]
    public void ElVoucherLaCotizacionElComprobanteDePagoYElCierreDeCajaSeImprimenConSusDatos()
    {
        SucursalPropia();
        Documento voucher = Documento(5, Linea(1, "PAS", "PASTILLA " + marca, 2, 10000, 1000), Linea(3, "FLETE", "FLETE", 1, 4000));
        // Creating the document is enough to prepare it in PrinterSelector. Type 5 is titled as a
        // sales voucher.
        Assert.Contains($"Voucher - Venta de Sala N° Documento : {voucher.NumeroDocumento}", Usuario("show PrinterSelector"));
        string ticket = Impreso(() => Usuario("call PrinterSelector.PrintDocument"));
        // "- $2.000" is the PASTILLA line's total discount, 2 × 1000.
        foreach (string texto in new[] { $"N° {voucher.NumeroDocumento}", $"PASTILLA {marca} x 2 $10.000", "- $2.000", "FLETE x 1 $4.000", $"SUCURSAL: SUC {marca}", "Vendedor: Administrador" })
            Assert.Contains(texto, ticket);
        // The voucher is not yet paid, so it has no payment type line.
        Assert.DoesNotContain("Tipo de pago", ticket);

        Documento cotizacion = Documento(4, Linea(3, "X", "ALINEACION " + marca, 3, 5000));
        Assert.Contains($"Cotización N° Documento : {cotizacion.NumeroDocumento}", Usuario("show PrinterSelector"));
        string cotizado = Impreso(() => Usuario("call PrinterSelector.PrintDocument"));
        Assert.Contains($"ALINEACION {marca} x 3 $5.000", cotizado);
        Assert.Contains("Esta cotizacion no genera", cotizado);

        // 12000 + 10000 pays the voucher's full 22000: 18000 for the pastillas plus 4000 for the
        // freight.
        Pagar(voucher, cajas[0], (1, 12000, "E-" + marca), (2, 10000, "TC-" + marca));
        Assert.Contains($"Voucher - Venta de Sala N° Documento : {voucher.NumeroDocumento}", Usuario("show PrinterSelector"));
        Assert.Contains("Tipo de pago: Efect", Impreso(() => Usuario("call PrinterSelector.PrintDocument")));

        Usuario("open ReporteDelDia", "wait");
        // Opening ReporteDelDia first lets the closing form name the assigned box, CAJA 1 of this
        // branch.
        Assert.Contains($"Imprimir Cierre de Caja CAJA 1 {marca}", Usuario("call PrinterSelector.FormularioCierreDeCaja", "show PrinterSelector"));
        string cierre = Impreso(() => Usuario("call PrinterSelector.PrintCierreDeCaja"));
        // The cash, credit and day totals are matched only by their leading digits, 12, 10 and 22.
        foreach (string texto in new[] { "Cajero: Administrador", "E-" + marca, "TC-" + marca, "Efectivo: 12", "Crédito: 10", "Débito: 0", "Total del día: 22" })
            Assert.Contains(texto, cierre);
    }

    [Fact]
    public void ElRetiroLaOrdenDeTrabajoElFlejeYLaPaginaDePruebaSeImprimenConSusDatos()
    {
        SucursalPropia();
        ApiController.Instance.IngresarRetiro(new RetiroViewModel { IdCaja = cajas[0], IdSucursal = sucursal, IdCajero = 1, IdAdministrador = 1, Monto = 3000, Comentario = "CAMBIO " + marca, Receptor = "BANCO " + marca });
        Host.Wait();
        // Registering a withdrawal through the API also prepares its receipt in PrinterSelector.
        Assert.Contains("Retiro de Efectivo", Usuario("show PrinterSelector"));
        string retiro = Impreso(() => Usuario("call PrinterSelector.ImprimirRetiroEfectivo"));
        foreach (string texto in new[] { "Monto: $3", "Cajero: Administrador", $"Receptor: BANCO {marca}", $"Comentario: CAMBIO {marca}" })
            Assert.Contains(texto, retiro);

        AltaOrdenDeTrabajoViewModel ot = new AltaOrdenDeTrabajoViewModel
        {
            IdSucursal = sucursal, TipoCliente = 1003, RutCliente = RutNuevo(), NombreCliente = "CLIENTE " + marca, PatenteVehiculo = "AB" + marca.Substring(1, 4),
            Marca = "TOYOTA", IdEstadoOT = 2, IdSupervisor = 1, Solicitante = "SOL " + marca, Comentario = "RUIDO EN FRENOS",
            ListaItem = new ListaItem { IdSucursal = sucursal, Items = { Linea(1, "PAS", "PASTILLA", 2, 10000), Linea(2, "SRV", "REVISION", 1, 8000) } },
        };
        DataManager.Instance.OTActual = ot; // lo que guarda OTHandler.GuardarOTParaImpresion antes de grabar
        ApiController.Instance.CrearOModificarOrdenDeTrabajo(ot);
        Host.Wait();
        int numero = DataManager.Instance.ordenConsultada.NumeroOrden;
        Assert.Contains($"N° OT : {numero}", Usuario("call PrinterSelector.FormularioImprimirOT", "show PrinterSelector"));
        string orden = Impreso(() => Usuario("call PrinterSelector.PrintOT"));
        // The assertions expect IdEstadoOT 2 to print as "Iniciado".
        foreach (string texto in new[] { $"Orden de Trabajo - N° {numero}", "Iniciado", $"SOL {marca}", "Supervisor:      Administrador", "Patente: " + ot.PatenteVehiculo, "Marca: TOYOTA", "RUIDO EN FRENOS" })
            Assert.Contains(texto, orden);

        ApiController.Instance.AltaOModificarProducto(new AltaOModificacionProductoViewModel { CodigoInterno = "FL-" + marca, DescripcionProducto = "FILTRO " + marca });
        Host.Wait();
        ApiController.Instance.ListarTodosLosProductos();
        Host.Wait();
        int producto = DataManager.Instance.productos.Single(p => p.CodigoInterno == "FL-" + marca).Id;
        // The label form is loaded by product id, which is why the new product is looked up in the
        // product list first.
        Assert.Contains($"Cod: FL-{marca} , Desc: FILTRO {marca}", Usuario($"call PrinterSelector.FormularioFlejeProducto {producto}", "show PrinterSelector"));
        string fleje = Impreso(() => Usuario("call PrinterSelector.ImprimirFlejeProducto"));
        Assert.Contains("FL-" + marca, fleje);
        Assert.Contains("FILTRO " + marca, fleje);

        // The test page carries the head office rut from DataManager.CasaMatriz.
        Assert.Contains("RUT: " + DataManager.Instance.CasaMatriz.rut_empresa, Impreso(() => Usuario("call PrinterSelector.PrintTestPage")));
    }

    [Fact]
    public void SinImpresoraNoHayNadaQueElegirNiSeImprime()
    {
        // el programa en una máquina sin impresoras (CUPS inalcanzable)
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program.exe") + "\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        // The separate data path keeps this process's saved state apart from the other tests.
        info.EnvironmentVariables["CUPS_SERVER"] = "127.0.0.1:9";
        info.EnvironmentVariables["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(Path.GetTempPath(), "program-tests-sin-impresora");
        Process programa = Process.Start(info);
        // Commands go to the program's standard input, and closing it ends the input. Output and
        // errors are read together for the assertions.
        programa.StandardInput.WriteLine("show PrinterSelector");
        programa.StandardInput.WriteLine("call PrinterSelector.PrintTestPage");
        programa.StandardInput.Close();
        string salida = programa.StandardOutput.ReadToEnd() + programa.StandardError.ReadToEnd();
        programa.WaitForExit();
        Assert.Contains("printerDropdown: <No se encontraron impresoras>", salida);
        Assert.Contains("No se ha seleccionado ninguna impresora.", salida);
        Assert.DoesNotContain("Se ha enviado una página de prueba", salida);
    }

    static string RutNuevo()
    {
        // Random.Next excludes its upper bound, so numbers run from 30000000 to 49999998.
        int numero = new System.Random().Next(30000000, 49999999), suma = 0, factor = 2;
        // Mod-11 check digit: digits are taken from the right and multiplied by 2, 3, 4, 5, 6, 7,
        // then the cycle restarts at 2. For 30000000 the only non-zero digit, 3, is the eighth and
        // gets factor 3, so the sum is 9.
        for (int n = numero; n > 0; n /= 10, factor = factor == 7 ? 2 : factor + 1) suma += n % 10 * factor;
        int dv = 11 - suma % 11;
        // Continuing that example, 11 − 9 % 11 = 2, giving "30000000-2". A result of 11 becomes
        // "0" and 10 becomes "K".
        return numero + "-" + (dv == 11 ? "0" : dv == 10 ? "K" : dv.ToString());
    }
}
