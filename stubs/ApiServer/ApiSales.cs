// Stands in for the real backend's Documento (vouchers, quotes, purchase invoices, payments, sales reports),
// Lista (saved carts), Descuento and Sucursal/retiros (cash withdrawals) controllers.
using System.Text.Json.Nodes;
using static ApiServer.J;

namespace ApiServer;

public static partial class Api
{
    const string DocKeys = "numeroDocumento rutEmisor nombreEmisor rutReceptor nombreReceptor giroEmisor giroReceptor comunaEmisor comunaReceptor "
        + "ciudadEmisor ciudadReceptor direccionEmisor direccionReceptor emailEmisor emailReceptor telefonoEmisor telefonoReceptor idVendedor "
        + "nombreVendedor comentarios totalDescuentos neto iva total fechaEmision fechaVencimiento idListaItem idTipoDocumento idSucursal "
        + "idTipoCliente idTipoAfecto idTipoPago";
    static readonly string[] Medios = { "efectivo", "tarjetaCredito", "tarjetaDebito", "transferenciaBancaria", "cheque", "cuentaCorriente" };
    static int itemSeq;

    static void Sales()
    {
        Post("/api/Documento/CrearOModificarDocumento", b => SaveDoc(b, "Documento registrado con éxito."));
        Post("/api/Documento/CrearOModificarFacturaCompra", b => SaveDoc(b, "Factura de compra guardada con éxito."));
        Post("/api/Documento/ObtenerDocumentoConListaItems", b => Db.Get("documentos", b.I("IdDocumento")) is { } d ? Ok(DocOut(d)) : NotFound("Documento"));
        Post("/api/Documento/TraerDocumentosConListaItems", b => Docs(b, _ => true));
        Post("/api/Documento/TraerDocumentosDiaActual", b => Docs(b, d => InRange(d.S("fechaEmision"), Today.Item1, Today.Item2)));
        Post("/api/Documento/TraerDocumentosSemanaActual", b => Docs(b, d => InRange(d.S("fechaEmision"), ThisWeek.Item1, ThisWeek.Item2)));
        Post("/api/Documento/TraerDocumentosConListaItemsTipo7", b => Docs(b, d => d.I("idTipoDocumento") == 7));
        Post("/api/Documento/TraerDocumentosConListaItemsTipo8", b => Docs(b, d => d.I("idTipoDocumento") == 8));
        Post("/api/Documento/ObtenerFacturasPorProductoYSucursal", b => Docs(b, d => d.I("idTipoDocumento") is 7 or 8
            && Items(d).Any(i => i.I("idTipoItem") <= 1 && i.I("codigo") == b.I("IdProducto"))));
        Post("/api/Documento/AumentarStockPorDocumento", b => DocStock(b, true));
        Post("/api/Documento/ActualizarStockPorDocumento", b => DocStock(b, false));
        Post("/api/Documento/AsignarDocumentoAOrden", b =>
        {
            var ot = Db.Get("ordenes", b.I("IdOrdenTrabajo"));
            var d = Db.Get("documentos", b.I("IdDocumento"));
            if (ot is null || d is null) return NotFound(ot is null ? "Orden de trabajo" : "Documento");
            ot["numeroDocumento"] = d.I("numeroDocumento");
            ot["_idDocumento"] = d.I("id");
            ot["fechaModificacion"] = Now;
            return Ok(null, $"Documento N° {d.I("numeroDocumento")} asignado a la orden N° {ot.I("numeroOrden")}.");
        });

        Post("/api/Documento/RegistrarPagoYActualizarDocumento", b =>
        {
            var c = CamelObj(b);
            var d = Db.Get("documentos", c.I("idDocumento"));
            if (d is null) return NotFound("Documento");
            var imps = c.Arr("importes");
            if (imps.Count == 0) return Fail("Debe ingresar al menos un importe.");
            if (c.I("idTipoDocumento") <= 0) c.Remove("idTipoDocumento");
            Copy(d, c, "rutEmisor nombreEmisor rutReceptor nombreReceptor giroEmisor giroReceptor comunaEmisor comunaReceptor ciudadEmisor ciudadReceptor "
                + "direccionEmisor direccionReceptor emailEmisor emailReceptor telefonoEmisor telefonoReceptor idVendedor nombreVendedor comentarios "
                + "neto iva total fechaVencimiento idTipoDocumento");
            d["idTipoPago"] = imps[0].I("idTipoPago");
            decimal sum = imps.Sum(i => i.D("monto"));
            Db.Add("pagos", new JsonObject
            {
                ["idDocumento"] = d.I("id"), ["idColaborador"] = c.I("idColaborador"), ["idSucursal"] = d.I("idSucursal"), ["idCaja"] = c.I("idCaja"),
                ["idListaItem"] = d.I("idListaItem"), ["idEstadoPago"] = c.I("idEstadoPago"), ["fechaModificacion"] = Now,
                ["totalPagado"] = c.D("totalPagado") > 0 ? c.D("totalPagado") : sum,
                ["importes"] = Arr(imps.Select(i => new JsonObject
                {
                    ["monto"] = i.D("monto"), ["idTipoPago"] = i.I("idTipoPago"), ["numeroComprobante"] = i.S("numeroComprobante"),
                })),
            });
            return Ok(DocOut(d), "Pago registrado y documento actualizado con éxito.");
        });
        Post("/api/Documento/ObtenerPagoPorIdDocumento", b =>
            Db["pagos"].LastOrDefault(p => p.I("idDocumento") == b.I("IdDocumento")) is { } p ? Ok(new JsonObject
            {
                ["id"] = p.I("id"), ["id_documento"] = p.I("idDocumento"), ["id_colaborador"] = p.I("idColaborador"), ["id_sucursal"] = p.I("idSucursal"),
                ["id_caja"] = p.I("idCaja"), ["id_ListaItem"] = p.I("idListaItem"), ["id_estado_pago"] = p.I("idEstadoPago"),
                ["fecha_modificacion"] = p.S("fechaModificacion"), ["total_Pagado"] = p.D("totalPagado"),
            }) : NotFound("Pago"));
        Post("/api/Documento/ObtenerPagosPorCajaYDia", b =>
        {
            var (from, to) = Day(b, "Fecha");
            return List(Db["pagos"].Where(p => p.I("idCaja") == b.I("IdCaja") && InRange(p.S("fechaModificacion"), from, to)), p =>
            {
                var o = Sums(new[] { p });
                o["fechaHoraPago"] = p.S("fechaModificacion");
                o["totalPagado"] = p.D("totalPagado");
                o["idDocumento"] = p.I("idDocumento");
                o["numeroDocumento"] = Db.Get("documentos", p.I("idDocumento"))?.I("numeroDocumento");
                o["idSucursal"] = p.I("idSucursal");
                o["idColaborador"] = p.I("idColaborador");
                o["numerosComprobante"] = string.Join(", ", p.Arr("importes").Select(i => i.S("numeroComprobante")).Where(s => !string.IsNullOrWhiteSpace(s)));
                return o;
            });
        });
        Post("/api/Documento/ObtenerTotalesRecaudadosPorDia", b =>
        {
            var (from, to) = Month(b);
            return Ok(Arr(Db["pagos"].Where(p => Is(p, "idSucursal", Want(b, "IdSucursal")) && InRange(p.S("fechaModificacion"), from, to))
                .GroupBy(p => Date(p.S("fechaModificacion"))!.Value.Date).OrderBy(g => g.Key).Select(g =>
                {
                    var o = Sums(g);
                    o["fecha"] = Fmt(g.Key);
                    return (JsonNode)o;
                })));
        });
        Post("/api/Documento/ObtenerItemsVendidos", b =>
        {
            var (from, _) = Day(b, "FechaInicio");
            var (_, to) = Day(b, "FechaFin");
            var docs = Db["documentos"].Where(d => Is(d, "idSucursal", Want(b, "IdSucursal")) && d.I("idTipoDocumento") is not (4 or 7 or 8 or 15)
                && InRange(d.S("fechaEmision"), from, to));
            return Ok(Arr(docs.SelectMany(d => Items(d).Select(i =>
            {
                int tipo = i.I("idTipoItem");
                var prod = tipo == 1 ? Db.Get("productos", i.I("codigo")) : null;
                return (JsonNode)new JsonObject
                {
                    ["codigo"] = tipo is 1 or 2 ? i.I("codigo") : null, ["codigoInterno"] = i.S("codigoInterno"), ["codigoProveedor"] = prod?.S("codigoProveedor"),
                    ["descripcion"] = i.S("descripcion"), ["cantidad"] = i.I("cantidad"), ["descuentoTotal"] = i.D("descuentoTotal"),
                    ["valorTotal"] = i.D("valorTotal"), ["tipoItem"] = tipo,
                    ["categoria"] = tipo == 1 ? prod?.I("idCategoria") : tipo == 2 ? Db.Get("servicios", i.I("codigo"))?.I("idTipoServicio") : null,
                    ["fecha"] = d.S("fechaEmision"), ["idDocumento"] = d.I("id"),
                };
            }))));
        });

        Post("/api/Lista/CrearOModificarListaItem", b =>
        {
            var l = SaveLista(CamelObj(b), 0, "lista", b.I("IdSucursal"));
            return Ok(Out(l), "Lista guardada con éxito.");
        });
        Post("/api/Lista/ObtenerListaItemPorId", b => Db.Get("listas", b.I("IdListaItem")) is { } l ? Ok(Out(l)) : NotFound("Lista"));
        Post("/api/Lista/TraerListaItemsConItemsPorSucursal", b =>
            List(Db["listas"].Where(l => l.S("_own") == "lista" && Is(l, "idSucursal", Want(b, "IdSucursal")))));

        Discounts();

        Post("/api/Sucursal/IngresarRetiro", b =>
        {
            if (Db.Get("cajas", b.I("IdCaja")) is null) return NotFound("Caja");
            if (b.D("Monto") <= 0) return Fail("El monto del retiro debe ser mayor a 0.");
            var r = Db.Add("retiros", new JsonObject
            {
                ["idCaja"] = b.I("IdCaja"), ["idCajero"] = b.I("IdCajero"), ["idSucursal"] = b.I("IdSucursal"), ["idAdministrador"] = b.I("IdAdministrador"),
                ["comentario"] = b.S("Comentario"), ["documento"] = b.I("Documento"), ["fecha"] = Now, ["monto"] = b.D("Monto"), ["receptor"] = b.S("Receptor"),
            });
            var o = new JsonObject
            {
                ["Id"] = r.I("id"), ["id_caja"] = r.I("idCaja"), ["id_cajero"] = r.I("idCajero"), ["id_sucursal"] = r.I("idSucursal"),
                ["id_administrador"] = r.I("idAdministrador"),
            };
            foreach (var (k, v) in RetiroOut(r)) if (!k.StartsWith("id")) o[k] = v?.DeepClone();
            return Ok(o, "Retiro ingresado con éxito.");
        });
        Post("/api/Sucursal/TraerRetirosPorCajaYDia", b =>
        {
            var (from, to) = Day(b, "Fecha");
            return List(Db["retiros"].Where(r => r.I("idCaja") == b.I("IdCaja") && InRange(r.S("fecha"), from, to)), RetiroOut);
        });
        Post("/api/Sucursal/TraerRetirosPorMes", b =>
        {
            var (from, to) = Month(b);
            return List(Db["retiros"].Where(r => Is(r, "idSucursal", Want(b, "IdSucursal")) && InRange(r.S("fecha"), from, to)), RetiroOut);
        });
    }

    // ---- documents and lists ----

    static Res SaveDoc(JsonNode? b, string mensaje)
    {
        var c = CamelObj(b);
        var lista = c["listaItem"] as JsonObject;
        c.Remove("listaItem");
        if (c.ContainsKey("fechaActual")) { c["fechaEmision"] = c["fechaActual"]?.DeepClone(); c.Remove("fechaActual"); }
        if (Date(c.S("fechaEmision")) is null) c.Remove("fechaEmision");
        int id = c.I("id"), num = c.I("numeroDocumento");
        if (id <= 0 && (Db.Get("sucursales", c.I("idSucursal")) is null || c.I("idTipoDocumento") <= 0))
            return Fail("Debe indicar la sucursal y el tipo de documento.");
        c.Remove("id");
        c.Remove("numeroDocumento");
        c.Remove("idListaItem");
        var d = id > 0 ? Db.Get("documentos", id) : Db.Add("documentos", new JsonObject { ["fechaEmision"] = Now });
        if (d is null) return NotFound("Documento");
        Merge(d, c);
        if (num > 0) d["numeroDocumento"] = num;
        else if (id <= 0)
            d["numeroDocumento"] = Db["documentos"].Where(x => x != d && x.I("idTipoDocumento") == d.I("idTipoDocumento"))
                .Select(x => x.I("numeroDocumento")).DefaultIfEmpty(0).Max() + 1;
        d["idListaItem"] = SaveLista(lista, d.I("idListaItem"), "documento", d.I("idSucursal")).I("idListaItem");
        return Ok(DocOut(d), mensaje);
    }

    /// <summary>Stores a list and its items: the document's or work order's own list (new for a new one), or a saved cart ("lista") by its id.</summary>
    static JsonObject SaveLista(JsonObject? c, int ownId, string own, int suc)
    {
        var l = Db.Get("listas", ownId) ?? (own == "lista" && Db.Get("listas", c.I("idListaItem")) is { } x && x.S("_own") == own ? x : null)
            ?? Db.Add("listas", new JsonObject { ["_own"] = own, ["comentario"] = null, ["idSucursal"] = suc, ["estado"] = true, ["items"] = new JsonArray() });
        if (c != null)
        {
            Copy(l, c, "comentario idSucursal estado");
            l["items"] = Arr(c.Arr("items").Select(i =>
            {
                var it = CamelObj(i);
                if (it.I("id") <= 0) it["id"] = ++itemSeq;
                Fill(it, "idTipoItem codigo cantidad precioUnitario descuentoUnitario valorTotal descuentoTotal estado idUbicacionStock");
                it["codigoInterno"] ??= "";
                it["descripcion"] ??= "";
                return (JsonNode)it;
            }));
        }
        if (l.I("idSucursal") == 0) l["idSucursal"] = suc;
        l["fechaModificacion"] = Now;
        return l;
    }

    static IEnumerable<JsonObject> Items(JsonObject d) => (Db.Get("listas", d.I("idListaItem"))).Arr("items").OfType<JsonObject>();

    static JsonObject DocOut(JsonObject d)
    {
        var o = Out(d);
        o["listaItem"] = Db.Get("listas", d.I("idListaItem")) is { } l ? Out(l) : new JsonObject
        {
            ["idListaItem"] = 0, ["comentario"] = null, ["fechaModificacion"] = d.S("fechaEmision"), ["idSucursal"] = d.I("idSucursal"),
            ["estado"] = true, ["items"] = new JsonArray(),
        };
        return o;
    }

    static Res Docs(JsonNode? b, Func<JsonObject, bool> f) =>
        List(Db["documentos"].Where(d => Is(d, "idSucursal", Want(b, "IdSucursal")) && f(d)), DocOut);

    /// <summary>AumentarStockPorDocumento (purchase invoice type 7: adds its items, type 2, and becomes type 8) or
    /// ActualizarStockPorDocumento (takes the document's products out of stock as a sale, type 5).</summary>
    static Res DocStock(JsonNode? b, bool compra)
    {
        var d = Db.Get("documentos", b.I("IdDocumento"));
        if (d is null) return NotFound("Documento");
        if (compra && d.I("idTipoDocumento") != 7) return Fail("Solo se puede cargar el stock de una factura de compra guardada (tipo 7).");
        var items = Items(d).Where(i => i.I("idTipoItem") <= 1 && Db.Get("productos", i.I("codigo")) != null && i.I("cantidad") != 0).ToList();
        if (items.Any(i => Db.Get("ubicaciones", i.I("idUbicacionStock")) is null)) return Fail("Todos los productos deben tener una ubicación de stock.");
        int suc = d.I("idSucursal");
        foreach (var i in items)
        {
            int prod = i.I("codigo"), ubi = i.I("idUbicacionStock"), n = i.I("cantidad");
            Move(prod, suc, ubi, Qty(prod, suc, ubi) + (compra ? n : -n), n, compra ? 2 : 5, null, d);
        }
        if (compra) d["idTipoDocumento"] = 8;
        return Ok(null, $"Stock actualizado con {items.Count} producto(s) del documento N° {d.I("numeroDocumento")}.");
    }

    /// <summary>Payment importes summed by payment type 1–6.</summary>
    static JsonObject Sums(IEnumerable<JsonObject> pagos)
    {
        var sums = new decimal[Medios.Length];
        decimal total = 0;
        foreach (var i in pagos.SelectMany(p => p.Arr("importes")))
        {
            if (i.I("idTipoPago") is >= 1 and <= 6 and var t) sums[t - 1] += i.D("monto");
            total += i.D("monto");
        }
        var o = new JsonObject { ["totalRecaudado"] = total };
        for (int k = 0; k < Medios.Length; k++) o[Medios[k]] = sums[k];
        return o;
    }

    static JsonObject RetiroOut(JsonObject r)
    {
        var o = Out(r);
        o["nombreAdministrador"] = NombreColaborador(r.I("idAdministrador"));
        o["nombreCajero"] = NombreColaborador(r.I("idCajero"));
        o["nombreCaja"] = Db.Get("cajas", r.I("idCaja"))?.S("nombreCaja");
        o["nombreSucursal"] = Db.Get("sucursales", r.I("idSucursal"))?.S("nombre");
        return o;
    }

    // ---- discounts ----

    static void Discounts()
    {
        Post("/api/Descuento/CrearDescuentoSucursal", b => NewDiscount(b, null));
        Post("/api/Descuento/CrearDescuentoYRelacionarProducto", b => NewDiscount(b, "Producto"));
        Post("/api/Descuento/CrearDescuentoYRelacionarServicio", b => NewDiscount(b, "Servicio"));
        Post("/api/Descuento/CrearOModificarDescuento", b =>
        {
            var c = CamelObj(b);
            if (c.Has("porcentajeDescuento") && c.D("porcentajeDescuento") is <= 0 or >= 100) return Fail("El porcentaje debe estar entre 0 y 100.");
            c.Remove("fechaModificacion");
            bool alta = c.I("id") <= 0;
            if (alta) return NewDiscount(b, null);
            var d = Db.Save("descuentos", c);
            if (d is null) return NotFound("Descuento");
            d["fechaModificacion"] = Now;
            return Ok(null, alta ? "Descuento creado con éxito." : "Descuento modificado con éxito.");
        });
        foreach (var what in new[] { "Producto", "Servicio" })
            Post($"/api/Descuento/EstablecerRelacionDescuento{what}", b =>
            {
                var d = Db.Get("descuentos", b.I("IdDescuento"));
                if (d is null) return NotFound("Descuento");
                if (Db.Get(what == "Producto" ? "productos" : "servicios", b.I("Id" + what)) is null) return NotFound(what);
                d["id" + what] = b.I("Id" + what);
                return Ok(null, $"Descuento relacionado con el {what.ToLower()}.");
            });
        Post("/api/Descuento/DarBajaDescuento", b =>
        {
            if (Db.Get("descuentos", b.I("IdDescuento")) is not { } d) return NotFound("Descuento");
            d["estado"] = false;
            d["fechaModificacion"] = Now;
            return Ok(null, "Descuento dado de baja con éxito.");
        });

        // Branch-wide discounts in force by date; both states (the POS keeps the active ones, the admin list shows both).
        Post("/api/Descuento/ObtenerDescuentosActivosPorSucursal", b => List(Db["descuentos"].Where(d =>
            d.I("idProducto") == 0 && d.I("idServicio") == 0 && Is(d, "idSucursal", Want(b, "IdSucursal")) && Vigente(d))));
        Post("/api/Descuento/ObtenerDescuentosProductosPorSucursal", b => List(Discounts(b, "idProducto"), d =>
        {
            var p = Db.Get("productos", d.I("idProducto"));
            return new JsonObject
            {
                ["idDescuentoProducto"] = d.I("id"), ["idDescuento"] = d.I("id"), ["nombreDescuento"] = d.S("nombreDescuento"),
                ["porcentajeDescuento"] = d.D("porcentajeDescuento"), ["fechaInicio"] = d.S("fechaInicio"), ["fechaTermino"] = d.S("fechaTermino"),
                ["idProducto"] = d.I("idProducto"), ["nombreProducto"] = p?.S("nombreCorto") ?? p?.S("descripcionProducto"),
                ["descripcionProducto"] = p?.S("descripcionProducto"),
            };
        }));
        Post("/api/Descuento/ObtenerDescuentosServiciosPorSucursal", b => List(Discounts(b, "idServicio"), d =>
        {
            var s = Db.Get("servicios", d.I("idServicio"));
            return new JsonObject
            {
                ["id_descuento_servicio"] = d.I("id"), ["id_descuento"] = d.I("id"), ["nombre_descuento"] = d.S("nombreDescuento"),
                ["porcentaje_descuento"] = d.D("porcentajeDescuento"), ["fecha_inicio"] = d.S("fechaInicio"), ["fecha_termino"] = d.S("fechaTermino"),
                ["id_servicio"] = d.I("idServicio"), ["nombre_servicio"] = s?.S("nombre"), ["descripcion_servicio"] = s?.S("descripcion"),
            };
        }));
        foreach (var what in new[] { "Producto", "Servicio" })
            Post($"/api/Descuento/ObtenerDescuentosActivosPor{what}YSucursal", b => List(Discounts(b, "id" + what)
                .Where(d => d.I("id" + what) == b.I("Id" + what)), d => new JsonObject
                {
                    ["idDescuento" + what] = d.I("id"), ["idDescuento"] = d.I("id"), ["nombreDescuento"] = d.S("nombreDescuento"),
                    ["procentajeDescuento"] = d.D("porcentajeDescuento"), ["fechaInicio"] = d.S("fechaInicio"), ["fechaTermino"] = d.S("fechaTermino"),
                    ["sinTermino"] = d.B("sinTermino"), ["fechaModificacion"] = d.S("fechaModificacion"),
                }));
    }

    static Res NewDiscount(JsonNode? b, string? what)
    {
        var c = CamelObj(b);
        if (string.IsNullOrWhiteSpace(c.S("nombreDescuento"))) return Fail("Debe ingresar el nombre del descuento.");
        if (c.D("porcentajeDescuento") is <= 0 or >= 100) return Fail("El porcentaje debe estar entre 0 y 100.");
        if (what != null && Db.Get(what == "Producto" ? "productos" : "servicios", c.I("id" + what)) is null) return NotFound(what);
        c.Remove("id");
        c["estado"] ??= true;
        c["fechaModificacion"] = Now;
        var d = Db.Add("descuentos", new JsonObject());
        Merge(d, c);
        return Ok(null, "Descuento creado con éxito.");
    }

    /// <summary>Active discounts (state on and in force) of the branch related to a product or service.</summary>
    static IEnumerable<JsonObject> Discounts(JsonNode? b, string relKey) =>
        Db["descuentos"].Where(d => d.I(relKey) > 0 && Is(d, "idSucursal", Want(b, "IdSucursal")) && d.B("estado") && Vigente(d));

    static bool Vigente(JsonObject d) =>
        (Date(d.S("fechaInicio")) is not { } i || i.Date <= DateTime.Today)
        && (d.B("sinTermino") || Date(d.S("fechaTermino")) is not { } t || t.Date >= DateTime.Today);
}
