// Stands in for the real backend's Stock (locations, stock history, moves) and Negocio (costs and sale prices)
// controllers, and Producto/TraerProductosNegocio (the sale catalogue).
using System.Text.Json.Nodes;
using static ApiServer.J;

namespace ApiServer;

public static partial class Api
{
    static readonly string[] Operaciones = { "", "Ingreso de stock", "Compra", "Ajuste de stock", "Traslado", "Venta" };

    static void Stock()
    {
        Get("/api/Stock/TraerTodasLasUbicacionesStock", () => List(Db["ubicaciones"]));
        Post("/api/Stock/TraerUbicacionesPorSucursal", b => List(Db["ubicaciones"].Where(u => Is(u, "idSucursal", Want(b, "IdSucursal")))));
        Post("/api/Stock/AltaOModificarUbicacionStock", b =>
        {
            var c = CamelObj(b);
            if (string.IsNullOrWhiteSpace(c.S("nombreUbicacion"))) return Fail("Debe ingresar el nombre de la ubicación.");
            if (Db.Get("sucursales", c.I("idSucursal")) is null) return NotFound("Sucursal");
            bool alta = c.I("id") <= 0;
            return Db.Save("ubicaciones", c) is null ? NotFound("Ubicación") : Ok(null, alta ? "Ubicación creada con éxito." : "Ubicación modificada con éxito.");
        });

        Get("/api/Stock/TraerTodosLosUltimosStock", () => List(LatestStock()));
        Post("/api/Stock/ObtenerUltimoStockPorProductoYUbicacion", b => List(LatestStock().Where(s => s.I("idProducto") == b.I("IdProducto"))));
        Post("/api/Stock/ObtenerHistorialStockPorProductoYSucursal", b => List(History(b)));
        Post("/api/Stock/ObtenerHistorialStockPorProductoYSucursalYUbicacion", b =>
            List(History(b).Where(s => Is(s, "idUbicacionStock", Want(b, "IdUbicacionStock")))));

        Post("/api/Stock/AgregarStock", b =>
        {
            if (CheckStockTarget(b.I("IdProducto"), b.I("IdSucursal"), b.I("IdUbicacionStock")) is { } err) return err;
            if (b.I("Cantidad") <= 0) return Fail("La cantidad debe ser mayor a 0.");
            int prev = Qty(b.I("IdProducto"), b.I("IdSucursal"), b.I("IdUbicacionStock"));
            Move(b.I("IdProducto"), b.I("IdSucursal"), b.I("IdUbicacionStock"), prev + b.I("Cantidad"), b.I("Cantidad"), 1, b.I("StockCritico"));
            return Ok(null, "Stock agregado con éxito.");
        });
        Post("/api/Stock/ModificarStock", b =>
        {
            var row = Db.Get("stock", b.I("Id"));
            if (b.I("Id") > 0 && row is null) return NotFound("Stock");
            int V(string k, string rk) => b.I(k) > 0 ? b.I(k) : row?.I(rk) ?? 0;
            int prod = V("IdProducto", "idProducto"), suc = V("IdSucursal", "idSucursal"), ubi = V("IdUbicacionStock", "idUbicacionStock");
            if (CheckStockTarget(prod, suc, ubi) is { } err) return err;
            if (b.I("Cantidad") < 0) return Fail("La cantidad no puede ser negativa.");
            int prev = Qty(prod, suc, ubi);
            Move(prod, suc, ubi, b.I("Cantidad"), b.I("Cantidad") - prev, 3, b.I("StockCritico"));
            return Ok(null, "Stock modificado con éxito.");
        });
        Post("/api/Stock/MoverStock", b =>
        {
            int prod = b.I("IdProducto"), n = b.I("Cantidad");
            int so = b.I("IdSucursalOrigen"), uo = b.I("IdUbicacionStockOrigen"), sd = b.I("IdSucursalDestino"), ud = b.I("IdUbicacionStockDestino");
            if ((CheckStockTarget(prod, so, uo) ?? CheckStockTarget(prod, sd, ud)) is { } err) return err;
            if (n <= 0) return Fail("La cantidad a mover debe ser mayor a 0.");
            if (so == sd && uo == ud) return Fail("El origen y el destino son el mismo.");
            int prevO = Qty(prod, so, uo);
            if (prevO < n) return Fail($"Stock insuficiente en el origen (disponible: {prevO}).");
            Move(prod, so, uo, prevO - n, n, 4);
            Move(prod, sd, ud, Qty(prod, sd, ud) + n, n, 4);
            return Ok(null, "Stock movido con éxito.");
        });
        Post("/api/Stock/ActualizarStockMultiple", b =>
        {
            foreach (var l in b.Arr("ListaStock"))
            {
                int prod = l.I("Codigo"), suc = l.I("IdSucursal"), ubi = l.I("IdUbicacionStock"), n = l.I("Cantidad");
                if (n == 0 || prod <= 0) continue;
                int op = l.I("IdTipoOperacion") is > 0 and < 6 and var o ? o : 5;
                Move(prod, suc, ubi, Qty(prod, suc, ubi) - n, n, op, null, Db.Get("documentos", l.I("IdDocumento")));
            }
            return Ok(null, "Stock actualizado con éxito.");
        });

        Post("/api/Producto/TraerProductosNegocio", b =>
        {
            int suc = b.I("IdSucursal");
            var sucName = Db.Get("sucursales", suc)?.S("nombre");
            return Ok(Arr(LatestStock().Where(s => s.I("idSucursal") == suc).Select(s =>
            {
                if (Db.Get("productos", s.I("idProducto")) is not { } p) return null;
                var neg = LastNegocio(p.I("id"), suc);
                var o = Out(p);
                o["precio"] = neg?.D("precioFinal") ?? 0;
                o["totalStock"] = s.I("cantidad");
                o["nombreUbicacion"] = s.S("ubicacionStockNombre");
                o["idUbicacionStock"] = s.I("idUbicacionStock");
                o["nombreSucursal"] = sucName;
                o["permite_descuentos"] = neg is null || neg.B("permiteDescuentos");
                return o;
            }).Where(o => o != null)));
        });

        Post("/api/Negocio/AltaNegocio", b =>
        {
            if (Db.Get("productos", b.I("IdProducto")) is null) return NotFound("Producto");
            if (Db.Get("sucursales", b.I("IdSucursal")) is null) return NotFound("Sucursal");
            AddNegocio(CamelObj(b));
            return Ok(null, "Negocio registrado con éxito.");
        });
        Post("/api/Negocio/ObtenerUltimoNegocio", b =>
            Ok(LastNegocio(b.I("IdProducto"), b.I("IdSucursal")) is { } n ? Out(n) : null, "Consulta realizada."));
        Post("/api/Negocio/ObtenerUltimosNegocios", b => Ok(Arr(b.Arr("IdProductos").Select(x => x is null ? null : LastNegocio((int)Dec(x), b.I("IdSucursal")))
            .Where(n => n != null).Select(n => (JsonNode)Out(n!)))));
        Post("/api/Negocio/ObtenerHistorialNegocio", b => List(Db["negocios"]
            .Where(n => n.I("idProducto") == b.I("IdProducto") && Is(n, "idSucursal", Want(b, "IdSucursal"))).Reverse()));
        Post("/api/Negocio/CargarNegocioFactura", b =>
        {
            int n = 0;
            foreach (var row in b as JsonArray ?? new JsonArray())
                if (Db.Get("productos", row.I("IdProducto")) != null) { AddNegocio(CamelObj(row)); n++; }
            return Ok(null, $"{n} precios de la factura registrados con éxito.");
        });
        Post("/api/Negocio/CargaMasivaNegocios", b =>
        {
            int n = 0;
            var missing = new List<string>();
            foreach (var row in b as JsonArray ?? new JsonArray())
            {
                var c = CamelObj(row);
                var p = Db["productos"].FirstOrDefault(x => Eq(x.S("codigoInterno"), c.S("codigoInterno")));
                if (p is null) { missing.Add(c.S("codigoInterno") ?? "?"); continue; }
                int suc = c.I("idSucursal"), ubi = c.I("idUbicacionStock"), qty = c.I("cantidad"), crit = c.I("stockCritico");
                foreach (var k in new[] { "codigoInterno", "idUbicacionStock", "cantidad", "stockCritico" }) c.Remove(k);
                c["idProducto"] = p.I("id");
                AddNegocio(c);
                if (qty > 0 && Db.Get("ubicaciones", ubi) != null) Move(p.I("id"), suc, ubi, Qty(p.I("id"), suc, ubi) + qty, qty, 1, crit);
                n++;
            }
            return Ok(null, $"Carga masiva de negocios: {n} ingresados." + (missing.Count > 0 ? $" Códigos no encontrados: {string.Join(", ", missing)}." : ""));
        });
        Post("/api/Negocio/GenerarPlantillaCargaMasivaNegocios", b => Xlsx.File(
            "CodigoInterno FletePorcentaje Flete LeyRepPorcentaje LeyRep CreditoPorcentaje OtrosCostos CostoFacturaNeto PrecioFinal Cantidad StockCritico Ubicacion DescripcionProducto",
            Db["productos"].Select(p => new[] { p.S("codigoInterno"), "", "", "", "", "", "", "", "", "", "", "", p.S("descripcionProducto") })));
    }

    /// <summary>The latest row per (product, branch, location).</summary>
    static IEnumerable<JsonObject> LatestStock() => Db["stock"]
        .GroupBy(s => (s.I("idProducto"), s.I("idSucursal"), s.I("idUbicacionStock"))).Select(g => g.Last());

    static IEnumerable<JsonObject> History(JsonNode? b) => Db["stock"]
        .Where(s => s.I("idProducto") == b.I("IdProducto") && Is(s, "idSucursal", Want(b, "IdSucursal"))).Reverse();

    static int Qty(int prod, int suc, int ubi) => Db["stock"]
        .LastOrDefault(s => s.I("idProducto") == prod && s.I("idSucursal") == suc && s.I("idUbicacionStock") == ubi)?.I("cantidad") ?? 0;

    static Res? CheckStockTarget(int prod, int suc, int ubi) =>
        Db.Get("productos", prod) is null ? NotFound("Producto") : Db.Get("sucursales", suc) is null ? NotFound("Sucursal")
        : Db.Get("ubicaciones", ubi) is null ? NotFound("Ubicación de stock") : null;

    /// <summary>A new history row: the new quantity, the amount the operation moved, its type (1 ingreso, 2 compra,
    /// 3 ajuste, 4 traslado, 5 venta) and the document behind it.</summary>
    static void Move(int prod, int suc, int ubi, int qty, int moved, int op, int? critico = null, JsonObject? doc = null)
    {
        var last = Db["stock"].LastOrDefault(s => s.I("idProducto") == prod && s.I("idSucursal") == suc && s.I("idUbicacionStock") == ubi);
        Db.Add("stock", new JsonObject
        {
            ["idUbicacionStock"] = ubi, ["idProducto"] = prod, ["idSucursal"] = suc, ["cantidad"] = qty,
            ["stockCritico"] = critico is > 0 ? critico : last?.I("stockCritico") ?? critico ?? 0,
            ["fechaModificacion"] = Now, ["cantidadModificada"] = moved, ["cantidadAnterior"] = last?.I("cantidad") ?? 0,
            ["idTipoOperacion"] = op, ["nombreOperacion"] = Operaciones[op], ["idDocumento"] = doc?.I("id"),
            ["numeroDocumento"] = doc?.I("numeroDocumento"), ["nombreDocumento"] = doc is null ? null : TipoDocumento(doc.I("idTipoDocumento")),
            ["ubicacionStockNombre"] = Db.Get("ubicaciones", ubi)?.S("nombreUbicacion"),
        });
    }

    static JsonObject? LastNegocio(int prod, int suc) => Db["negocios"].LastOrDefault(n => n.I("idProducto") == prod && n.I("idSucursal") == suc);

    /// <summary>Stores a negocio; absent amounts become 0, and an absent margin is worked out from net price and cost.</summary>
    static void AddNegocio(JsonObject c)
    {
        c.Remove("id");
        foreach (var k in "flete fletePorcentaje leyRep leyRepPorcentaje creditoPorcentaje variacionPorcentaje otrosCostos costoFacturaNeto costoTotal neto iva precioFinal".Split(' '))
            c[k] ??= 0;
        if (c.D("precioFinal") > 0 && c.D("neto") == 0)
        {
            c["neto"] = Math.Round(c.D("precioFinal") / 1.19m, 2);
            c["iva"] = c.D("precioFinal") - c.D("neto");
        }
        if (c.D("costoTotal") == 0) c["costoTotal"] = c.D("costoFacturaNeto") + c.D("flete") + c.D("leyRep") + c.D("otrosCostos");
        c["margen"] ??= c.D("costoTotal") > 0 ? Math.Round((c.D("neto") / c.D("costoTotal") - 1) * 100, 2) : 0;
        c["fechaRegistro"] = Now;
        c["permiteDescuentos"] ??= true;
        Db.Add("negocios", c);
    }

    static string TipoDocumento(int t) => t switch
    {
        1 => "Factura", 2 => "Boleta", 3 => "Guía de despacho", 4 => "Cotización", 5 => "Voucher - Venta de Sala", 6 => "Comprobante de pago",
        7 => "Factura de Compra", 8 => "Factura de Compra Ingresada", 13 => "Voucher - Orden de trabajo", 14 => "Nota de Credito",
        15 => "Reserva de Stock", _ => "Documento",
    };
}
