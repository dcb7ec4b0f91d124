// Stand-in for the SimpleJSON library (JSON.Parse, JSONNode, JSONArray): a small reader over System.Text.Json
// with only what Main.readData calls. A missing key or index gives an empty node ((string) null, Value "", 0).
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            using (var doc = JsonDocument.Parse(text))
                return JSONNode.Wrap(doc.RootElement.Clone());
        }
    }

    public class JSONNode
    {
        readonly JsonElement e;

        internal JSONNode(JsonElement e) { this.e = e; }

        internal static JSONNode Wrap(JsonElement e)
        {
            return e.ValueKind == JsonValueKind.Array ? new JSONArray(e) : new JSONNode(e);
        }

        public JSONNode this[string key]
        {
            get
            {
                JsonElement v;
                return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out v) ? Wrap(v) : new JSONNode(default);
            }
        }

        public JSONNode this[int index]
        {
            get { return index >= 0 && index < Count ? Wrap(e[index]) : new JSONNode(default); }
        }

        public int Count
        {
            get { return e.ValueKind == JsonValueKind.Array ? e.GetArrayLength() : 0; }
        }

        public string Value
        {
            get
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.String: return e.GetString();
                    // In this stub a number comes back as its raw JSON text, so 1.50 stays "1.50";
                    // SimpleJSON instead formats the parsed double, giving "1.5".
                    case JsonValueKind.Number: return e.GetRawText();
                    case JsonValueKind.True: return "true";
                    case JsonValueKind.False: return "false";
                    default: return "";
                }
            }
        }

        double Number
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
        }

        public int AsInt { get { return (int)Number; } }

        public float AsFloat { get { return (float)Number; } }

        public JSONArray AsArray { get { return this as JSONArray; } }

        public static explicit operator string(JSONNode node)
        {
            if ((object)node == null || node.e.ValueKind == JsonValueKind.Undefined || node.e.ValueKind == JsonValueKind.Null)
                return null;
            return node.Value;
        }
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonElement e) : base(e) { }
    }
}
