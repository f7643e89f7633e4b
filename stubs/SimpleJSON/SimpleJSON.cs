// Stand-in for SimpleJSON (the Unity JSON plug-in, namespace SimpleJSON): JSON.Parse and the read-only
// members of JSONNode / JSONObject / JSONArray that the scripts use, built over Newtonsoft.Json.Linq.
// A missing key (or an index on something that is not an object/array) gives a "missing" node that
// == null, IsNull, and reads as ""/0/false; a JSON null == null too, and its Value is "null".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                return JSONNode.From(JToken.ReadFrom(reader));
        }
    }

    public class JSONNode
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        internal JToken Token;   // null for a missing node

        internal static JSONNode From(JToken t)
        {
            if (t is JObject o) return new JSONObject(o);
            if (t is JArray a) return new JSONArray(a);
            return new JSONNode { Token = t };
        }

        internal bool Missing => Token == null;
        public bool IsNull => Token == null || Token.Type == JTokenType.Null || Token.Type == JTokenType.Undefined;
        public bool IsArray => this is JSONArray;
        public bool IsObject => this is JSONObject;
        public virtual int Count => 0;
        public virtual IEnumerable<JSONNode> Children => Enumerable.Empty<JSONNode>();
        public virtual IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { yield break; }

        /// <summary>
        /// Indexing a plain value or a null node gives a missing node here, so reading Value off it
        /// gives "". SimpleJSON's base indexers return a C# null, so the same read throws there.
        /// </summary>
        public virtual JSONNode this[string key] => new JSONNode();
        public virtual JSONNode this[int index] => new JSONNode();

        public string Value
        {
            get
            {
                if (Missing || Token is JContainer) return "";
                switch (Token.Type)
                {
                    case JTokenType.Null: case JTokenType.Undefined: return "null";
                    case JTokenType.Boolean: return (bool)Token ? "true" : "false";
                    case JTokenType.Float: return ((double)Token).ToString("R", Inv);
                    default: return Convert.ToString(((JValue)Token).Value, Inv);
                }
            }
        }

        bool IsNumber => Token != null && (Token.Type == JTokenType.Integer || Token.Type == JTokenType.Float);
        public double AsDouble => IsNumber ? (double)Token : double.TryParse(Value, NumberStyles.Float, Inv, out var d) ? d : 0;
        public float AsFloat => (float)AsDouble;
        /// <summary>
        /// An out-of-range number is clamped here, and NaN gives 0; SimpleJSON casts the double
        /// straight to int. For example, the value 1e10 fails int.TryParse on "10000000000" and
        /// then clamps to int.MaxValue.
        /// </summary>
        public int AsInt => int.TryParse(Value, NumberStyles.Integer, Inv, out var i) ? i : (int)Clamp(AsDouble, int.MinValue, int.MaxValue);
        public long AsLong => long.TryParse(Value, NumberStyles.Integer, Inv, out var l) ? l : (long)Clamp(AsDouble, long.MinValue, long.MaxValue);
        public short AsShort => (short)Clamp(AsLong, short.MinValue, short.MaxValue);
        public decimal AsDecimal => decimal.TryParse(Value, NumberStyles.Float, Inv, out var m) ? m : 0m;
        public bool AsBool
        {
            get
            {
                if (Token?.Type == JTokenType.Boolean) return (bool)Token;
                if (IsNumber) return AsDouble != 0;
                if (IsNull || Token is JContainer) return false;
                return bool.TryParse(Value, out var b) ? b : Value.Length > 0;
            }
        }
        public DateTime AsDateTime => !IsNull && DateTime.TryParse(Value, Inv, DateTimeStyles.None, out var t) ? t : DateTime.MinValue;
        /// <summary>
        /// On a missing node these give a new, empty, detached container. SimpleJSON's lazy node
        /// instead creates the container and adds it to its parent under the missing key. Any other
        /// node of the wrong kind gives null, as in SimpleJSON.
        /// </summary>
        public JSONArray AsArray => this as JSONArray ?? (Missing ? new JSONArray(new JArray()) : null);
        public JSONObject AsObject => this as JSONObject ?? (Missing ? new JSONObject(new JObject()) : null);

        static double Clamp(double v, double lo, double hi) => double.IsNaN(v) ? 0 : Math.Max(lo, Math.Min(hi, v));

        public override string ToString() => Missing ? "" : Token.ToString(Formatting.None);

        // == null is true for a missing node and a JSON null; a string compares with Value; other nodes by reference.
        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = a is null || a.IsNull, bNull = b is null || (b is JSONNode n && n.IsNull);
            if (aNull || bNull) return aNull && bNull;
            return b is string s ? a.Value == s : ReferenceEquals(a, b);
        }
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => this == obj;
        public override int GetHashCode() => base.GetHashCode();

        public static implicit operator JSONNode(KeyValuePair<string, JSONNode> pair) => pair.Value;
        public static implicit operator string(JSONNode n) => n == null ? null : n.Value;
        public static implicit operator int(JSONNode n) => n is null ? 0 : n.AsInt;
        public static implicit operator long(JSONNode n) => n is null ? 0 : n.AsLong;
        public static implicit operator float(JSONNode n) => n is null ? 0 : n.AsFloat;
        public static implicit operator double(JSONNode n) => n is null ? 0 : n.AsDouble;
        public static implicit operator bool(JSONNode n) => !(n is null) && n.AsBool;
    }

    public class JSONObject : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> items;
        internal JSONObject(JObject o) { Token = o; items = o.Properties().Select(p => new KeyValuePair<string, JSONNode>(p.Name, From(p.Value))).ToList(); }
        public override int Count => items.Count;
        public override IEnumerable<JSONNode> Children => items.Select(p => p.Value);
        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => items.GetEnumerator();
        public override JSONNode this[string key] => items.FirstOrDefault(p => p.Key == key).Value ?? new JSONNode();
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items;
        internal JSONArray(JArray a) { Token = a; items = a.Select(From).ToList(); }
        public override int Count => items.Count;
        public override IEnumerable<JSONNode> Children => items;
        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => items.Select(n => new KeyValuePair<string, JSONNode>("", n)).GetEnumerator();
        public override JSONNode this[int index] => index >= 0 && index < items.Count ? items[index] : new JSONNode();
    }
}
