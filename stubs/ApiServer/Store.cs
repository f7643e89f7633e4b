// Stands in for the real backend's database: in-memory tables of JSON rows (seeded from seed.json),
// plus the small JSON helpers every handler uses.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

/// <summary>Tables of rows, each row a JsonObject with the keys the client reads. Keys starting with "_" are internal.</summary>
public class Store
{
    readonly Dictionary<string, List<JsonObject>> tables = new();
    /// <summary>Keys every row of a table carries (null when not given), so the client's parsers find them.</summary>
    public readonly Dictionary<string, string> Keys = new();

    public List<JsonObject> this[string t] => tables.TryGetValue(t, out var l) ? l : tables[t] = new();

    public static string IdKey(string t) => t == "listas" ? "idListaItem" : "id";

    public JsonObject? Get(string t, int id) => id <= 0 ? null : this[t].FirstOrDefault(r => r.I(IdKey(t)) == id);

    public JsonObject Add(string t, JsonObject r)
    {
        var k = IdKey(t);
        var row = new JsonObject { [k] = r.I(k) > 0 ? r.I(k) : this[t].Count == 0 ? 1 : this[t].Max(x => x.I(k)) + 1 };
        foreach (var (key, v) in r.ToList()) { r.Remove(key); if (key != k) row[key] = v; }
        if (Keys.TryGetValue(t, out var keys)) J.Fill(row, keys);
        this[t].Add(row);
        return row;
    }

    /// <summary>Insert when the row's id is absent or 0, update (merge the given keys) when present; null when the id is unknown.</summary>
    public JsonObject? Save(string t, JsonObject c)
    {
        var k = IdKey(t);
        int id = c.I(k);
        c.Remove(k);
        var r = id > 0 ? Get(t, id) : Add(t, new JsonObject());
        if (r != null) J.Merge(r, c);
        return r;
    }

    public void Load(string path)
    {
        if (!File.Exists(path)) return;
        foreach (var (t, rows) in JsonNode.Parse(File.ReadAllText(path))!.AsObject())
            if (rows is JsonArray a) foreach (var r in a) Add(t, r!.DeepClone().AsObject());
    }

}

/// <summary>JSON helpers: reading body values loosely, camel-casing request bodies, copying rows.</summary>
public static class J
{
    public static readonly CultureInfo CI = CultureInfo.InvariantCulture;
    public static readonly JsonSerializerOptions Opts = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static JsonNode? N(this JsonNode? o, string k) => o is JsonObject j && j.TryGetPropertyValue(k, out var v) ? v : null;

    public static string? Str(JsonNode? n) => n is JsonValue v
        ? (v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString())
        : n?.ToJsonString();

    public static string? S(this JsonNode? o, string k) => Str(o.N(k));
    public static decimal Dec(JsonNode? n) => decimal.TryParse(Str(n), NumberStyles.Float, CI, out var d) ? d : 0;
    public static decimal D(this JsonNode? o, string k) => Dec(o.N(k));
    public static int I(this JsonNode? o, string k) => (int)Math.Round(o.D(k));
    public static bool B(this JsonNode? o, string k) => Str(o.N(k)) is "true" or "1";
    public static bool Has(this JsonNode? o, string k) => o.N(k) is not null;
    public static JsonArray Arr(this JsonNode? o, string k) => o.N(k) as JsonArray ?? new JsonArray();

    public static string Now => Fmt(DateTime.Now)!;
    public static string? Fmt(DateTime? d) => d?.ToString("yyyy-MM-ddTHH:mm:ss", CI);

    /// <summary>Parses a date as Newtonsoft writes it (UTC ones turned local); the year-1 default counts as no date.</summary>
    public static DateTime? Date(string? s)
    {
        if (!DateTime.TryParse(s, CI, DateTimeStyles.RoundtripKind, out var d) || d.Year <= 1) return null;
        return d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d;
    }
    public static DateTime? Date(this JsonNode? o, string k) => Date(o.S(k));

    /// <summary>PascalCase / ALLCAPS keys to the client's camelCase ("IdSucursal" → "idSucursal", "IVA" → "iva"), recursively.</summary>
    public static JsonNode? Camel(JsonNode? n) => n switch
    {
        JsonObject o => new JsonObject(o.Select(kv => KeyValuePair.Create(
            kv.Key.Any(char.IsLower) ? char.ToLowerInvariant(kv.Key[0]) + kv.Key[1..] : kv.Key.ToLowerInvariant(), Camel(kv.Value)))),
        JsonArray a => new JsonArray(a.Select(Camel).ToArray()),
        _ => n?.DeepClone(),
    };
    public static JsonObject CamelObj(JsonNode? n) => Camel(n) as JsonObject ?? new JsonObject();

    /// <summary>Copies src's keys into dst; "fecha…" strings are normalized to yyyy-MM-ddTHH:mm:ss.</summary>
    public static void Merge(JsonObject dst, JsonObject src)
    {
        foreach (var (k, v) in src.ToList())
            dst[k] = k.StartsWith("fecha") && v is JsonValue ? (JsonNode?)Fmt(Date(Str(v))) : v?.DeepClone();
    }

    /// <summary>Copies the listed keys that src has.</summary>
    public static void Copy(JsonObject dst, JsonObject src, string keys)
    {
        foreach (var k in keys.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            if (src.ContainsKey(k)) Merge(dst, new JsonObject { [k] = src[k]?.DeepClone() });
    }

    /// <summary>Sets dst[path] = src[key] for pairs "path=key" (path may be "obj.key"), skipping absent values.</summary>
    public static void Map(JsonObject dst, JsonNode? src, params string[] pairs)
    {
        foreach (var p in pairs)
        {
            var (path, key) = (p.Split('=')[0], p.Split('=')[^1]);
            var v = src.N(key);
            if (v is null) continue;
            var o = dst;
            var parts = path.Split('.');
            foreach (var part in parts[..^1]) o = o[part] as JsonObject ?? (JsonObject)(o[part] = new JsonObject());
            o[parts[^1]] = v.DeepClone();
        }
    }

    public static void Fill(JsonObject o, string keys)
    {
        foreach (var k in keys.Split(' ', StringSplitOptions.RemoveEmptyEntries)) if (!o.ContainsKey(k)) o[k] = null;
    }

    /// <summary>A copy of a stored row for an answer, without the internal "_" keys.</summary>
    public static JsonObject Out(JsonObject r) =>
        new(r.Where(kv => !kv.Key.StartsWith('_')).Select(kv => KeyValuePair.Create(kv.Key, kv.Value?.DeepClone())));

    public static JsonArray Arr(IEnumerable<JsonNode?> items) => new(items.ToArray());

    public static bool Eq(string? a, string? b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
}
