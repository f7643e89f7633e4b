// Stands in for the real backend's controllers: the route table (path → GET/POST handler) and the answer
// envelope {success, mensaje, error, objetoGenerico}. The handlers live in the Api*.cs files by area.
using System.Text.Json.Nodes;
using static ApiServer.J;

namespace ApiServer;

/// <summary>One answer: the envelope, or a file's bytes (the .xlsx templates).</summary>
public record Res(bool Ok, string? Mensaje, string? Error, JsonNode? Data, byte[]? File = null)
{
    public string ToJson() => new JsonObject
    {
        ["success"] = Ok, ["mensaje"] = Mensaje, ["error"] = Error, ["objetoGenerico"] = Data,
    }.ToJsonString(Opts);
}

public static partial class Api
{
    public static readonly Store Db = new();
    public static readonly Dictionary<string, (bool Get, Func<JsonNode?, Res> Handler)> Routes = new(StringComparer.OrdinalIgnoreCase);

    static void Get(string path, Func<Res> h) => Routes[path] = (true, _ => h());
    static void Post(string path, Func<JsonNode?, Res> h) => Routes[path] = (false, h);

    public static Res Ok(JsonNode? data = null, string mensaje = "Operación realizada con éxito.") => new(true, mensaje, null, data);
    public static Res Fail(string msg) => new(false, msg, msg, null);
    static Res NotFound(string what) => Fail($"{what} no encontrado(a).");
    static Res List(IEnumerable<JsonObject> rows, Func<JsonObject, JsonNode>? f = null) => Ok(Arr(rows.Select(r => f is null ? Out(r) : f(r))));

    public static void Register()
    {
        Db.Keys["productos"] = "codigoInterno codigoProveedor codigoReferencia nombreCorto descripcionProducto idMarca idOrigen idCategoria idSubcategoria medida fechaAlta fechaModificacion estado";
        Db.Keys["servicios"] = "nombre descripcion precio idSucursal minutos idTipoServicio";
        Db.Keys["ubicaciones"] = "nombreUbicacion idSucursal estado";
        Db.Keys["descuentos"] = "idSucursal fechaInicio fechaTermino fechaModificacion sinTermino nombreDescuento estado porcentajeDescuento idProducto idServicio";
        Db.Keys["documentos"] = DocKeys;
        Db.Keys["ordenes"] = "numeroOrden idCliente idVehiculo idEstadoOT idListaItem idSupervisor idSucursal comentario comentarioSalida fechaEntrada fechaSalida fechaModificacion tiempoEstimado valorServicios rutCliente idTipoCliente numeroDocumento solicitante kilometraje kilometrajeSalida";
        Db.Keys["vehiculos"] = VehKeys;
        Db.Keys["operadores"] = "idOT idServicio nombreServicio idOperador idEstadoServicio valorServicio fecha";
        Db.Keys["listas"] = "comentario fechaModificacion idSucursal estado";
        People();
        Catalog();
        Stock();
        Sales();
        Workshop();
    }

    // ---- shared look-ups ----

    static string Rut(string? r) => (r ?? "").Replace(".", "").Replace(" ", "").Trim().ToUpperInvariant();

    static int Want(JsonNode? b, string k) => b.I(k);
    /// <summary>True when the body did not ask (0) or the row matches.</summary>
    static bool Is(JsonObject r, string key, int want) => want == 0 || r.I(key) == want;

    static bool InRange(string? fecha, DateTime from, DateTime to) => Date(fecha) is { } d && d >= from && d < to;
    static (DateTime, DateTime) Today => (DateTime.Today, DateTime.Today.AddDays(1));
    static (DateTime, DateTime) ThisWeek
    {
        get
        {
            var start = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            return (start, start.AddDays(7));
        }
    }
    /// <summary>The month asked for (current month/year when absent).</summary>
    static (DateTime, DateTime) Month(JsonNode? b)
    {
        int m = b.I("Mes"), y = b.I("Anio");
        var start = new DateTime(y > 0 ? y : DateTime.Today.Year, m is >= 1 and <= 12 ? m : DateTime.Today.Month, 1);
        return (start, start.AddMonths(1));
    }
    /// <summary>A whole day, from a date the client sends (usually at midnight).</summary>
    static (DateTime, DateTime) Day(JsonNode? b, string k) => (b.Date(k)?.Date ?? DateTime.Today) is var d ? (d, d.AddDays(1)) : default;

    static string NombreColaborador(int id) =>
        Db.Get("colaboradores", id) is { } c ? FindParty(false, c.S("rut_persona"))?.S("nombre_completo") ?? "" : "";
}
