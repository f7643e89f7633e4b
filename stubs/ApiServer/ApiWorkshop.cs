// Stands in for the real backend's OrdenDeTrabajo (work orders with their cart and operators) and Vehiculo controllers.
using System.Text.Json.Nodes;
using static ApiServer.J;

namespace ApiServer;

public static partial class Api
{
    const string VehKeys = "patente kilometraje kilometrajeSalida marca year version modelo motor chassis color faire faceite fcabina fcomb trasera delantera proximoServicio";

    static void Workshop()
    {
        Post("/api/Vehiculo/AltaOModificarVehiculo", b =>
        {
            var c = CamelObj(b);
            if (string.IsNullOrWhiteSpace(c.S("patente")) && c.I("id") <= 0) return Fail("Debe ingresar la patente.");
            bool alta = c.I("id") <= 0 && FindVehiculo(c.S("patente")) is null;
            return SaveVehiculo(c) is null ? NotFound("Vehículo") : Ok(null, alta ? "Vehículo registrado con éxito." : "Vehículo modificado con éxito.");
        });
        Post("/api/Vehiculo/TraerVehiculoPorPatente", b => FindVehiculo(b.S("Patente")) is { } v ? Ok(Out(v), "Vehículo encontrado.") : Fail("Patente no registrada."));
        Post("/api/Vehiculo/TraerVehiculoPorId", b => Db.Get("vehiculos", b.I("IdVehiculo")) is { } v ? Ok(Out(v)) : NotFound("Vehículo"));

        Post("/api/OrdenDeTrabajo/CrearOModificarOrdenDeTrabajo", b => SaveOrden(CamelObj(b)));
        Post("/api/OrdenDeTrabajo/ObtenerOTPorId", b => Db.Get("ordenes", b.I("IdOrdenTrabajo")) is { } ot ? Ok(OrdenOut(ot)) : NotFound("Orden de trabajo"));
        Post("/api/OrdenDeTrabajo/ObtenerOTsPorSucursal", b => Ordenes(b, _ => true));
        Post("/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoDiaActual", b => Ordenes(b, Today));
        Post("/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoSemanaActual", b => Ordenes(b, ThisWeek));
        Post("/api/OrdenDeTrabajo/ObtenerOperadoresPorOrdenDeTrabajo", b => List(Db["operadores"].Where(o => o.I("idOT") == b.I("IdOrdenTrabajo"))));
        Post("/api/OrdenDeTrabajo/ObtenerServiciosPorOperador", b => List(Db["operadores"].Where(o => o.I("idOperador") == b.I("IdOperario"))));
    }

    static string Plate(string? p) => new((p ?? "").Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());

    static JsonObject? FindVehiculo(string? patente) =>
        Plate(patente) == "" ? null : Db["vehiculos"].FirstOrDefault(v => Plate(v.S("patente")) == Plate(patente));

    /// <summary>Updates the vehicle of the id, else of the plate, else registers it.</summary>
    static JsonObject? SaveVehiculo(JsonObject c)
    {
        var v = c.I("id") > 0 ? Db.Get("vehiculos", c.I("id")) : FindVehiculo(c.S("patente")) ?? Db.Add("vehiculos", new JsonObject());
        if (v is null) return null;
        c.Remove("id");
        if (c.S("patente") is { } pat) c["patente"] = pat.Trim().ToUpperInvariant();
        Merge(v, c);
        return v;
    }

    static Res SaveOrden(JsonObject c)
    {
        if (Db.Get("sucursales", c.I("idSucursal")) is null) return NotFound("Sucursal");
        int id = c.I("id");
        var ot = id > 0 ? Db.Get("ordenes", id) : Db.Add("ordenes", new JsonObject
        {
            ["numeroOrden"] = Db["ordenes"].Select(o => o.I("numeroOrden")).DefaultIfEmpty(0).Max() + 1,
            ["fechaEntrada"] = Fmt(Date(c.S("fechaEntrada")) ?? DateTime.Now),
        });
        if (ot is null) return NotFound("Orden de trabajo");

        string rut = Rut(c.S("rutCliente"));
        int tipo = c.I("tipoCliente") == 1004 ? 1004 : 1003;
        if (rut != "")
        {
            var p = Party(tipo == 1004, rut);
            Map(p, c, (tipo == 1004 ? "razon_social" : "nombre_completo") + "=nombreCliente", "direccion.direccion=direccionCliente",
                "direccion.comuna=comunaCliente", "direccion.ciudad=ciudadCliente", "contacto.telefono_principal=telefonoCliente",
                "contacto.telefono_secundario=telefonoSecundarioCliente", "contacto.email=emailCliente");
            ot["idCliente"] = Cliente(rut, tipo).I("id");
            ot["rutCliente"] = rut;
            ot["idTipoCliente"] = tipo;
        }
        if (!string.IsNullOrWhiteSpace(c.S("patenteVehiculo")) || c.I("idVehiculo") > 0)
        {
            var vc = new JsonObject { ["id"] = c.I("idVehiculo") };
            Map(vc, c, (VehKeys.Replace("patente", "patente=patenteVehiculo")).Split(' '));
            if (SaveVehiculo(vc) is { } v) ot["idVehiculo"] = v.I("id");
        }
        Copy(ot, c, "idEstadoOT comentario comentarioSalida fechaSalida idSupervisor tiempoEstimado valorServicios idSucursal solicitante kilometraje kilometrajeSalida");
        if (c.I("numeroDocumento") > 0) ot["numeroDocumento"] = c.I("numeroDocumento");
        if (ot.I("idEstadoOT") == 3 && ot["fechaSalida"] is null) ot["fechaSalida"] = Now;
        ot["fechaModificacion"] = Now;
        ot["idListaItem"] = SaveLista(c["listaItem"] as JsonObject, ot.I("idListaItem"), "ot", ot.I("idSucursal")).I("idListaItem");

        var ops = c.Arr("operadoresServicios").OfType<JsonObject>().ToList();
        var keep = ops.Select(o => o.I("id")).Where(i => i > 0).ToHashSet();
        Db["operadores"].RemoveAll(o => o.I("idOT") == ot.I("id") && !keep.Contains(o.I("id")));
        foreach (var o in ops)
        {
            var row = Db.Get("operadores", o.I("id")) ?? Db.Add("operadores", new JsonObject { ["fecha"] = Now });
            o.Remove("id");
            if (Date(o.S("fecha")) is null) o.Remove("fecha");
            Merge(row, o);
            row["idOT"] = ot.I("id");
            if (string.IsNullOrEmpty(row.S("nombreServicio"))) row["nombreServicio"] = Db.Get("servicios", row.I("idServicio"))?.S("nombre");
        }
        return Ok(OrdenOut(ot), id > 0 ? "Orden de trabajo modificada con éxito." : "Orden de trabajo creada con éxito.");
    }

    /// <summary>A work order with its vehicle's fields (its own kilometers) and its cart.</summary>
    static JsonObject OrdenOut(JsonObject ot)
    {
        var o = Out(ot);
        var v = Db.Get("vehiculos", ot.I("idVehiculo"));
        foreach (var k in VehKeys.Split(' ')) if (!o.ContainsKey(k)) o[k] = v?[k]?.DeepClone();
        var l = Db.Get("listas", ot.I("idListaItem"));
        o["carro"] = l is null ? new JsonObject
        {
            ["idListaItem"] = 0, ["comentario"] = null, ["fechaModificacion"] = ot.S("fechaModificacion"), ["idSucursal"] = ot.I("idSucursal"),
            ["estado"] = true, ["items"] = new JsonArray(),
        } : Out(l);
        return o;
    }

    /// <summary>Work orders of the branch; a range keeps those entered or modified within it.</summary>
    static Res Ordenes(JsonNode? b, (DateTime From, DateTime To) r) => Ordenes(b, o =>
        InRange(o.S("fechaEntrada"), r.From, r.To) || InRange(o.S("fechaModificacion"), r.From, r.To));

    static Res Ordenes(JsonNode? b, Func<JsonObject, bool> f) =>
        List(Db["ordenes"].Where(o => Is(o, "idSucursal", Want(b, "IdSucursal")) && f(o)), OrdenOut);
}
