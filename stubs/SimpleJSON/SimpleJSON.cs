// Stand-in for SimpleJSON (as SaveGame uses it): a small tree of string values, objects and arrays; parsing and writing are handed to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public abstract class JSONNode
    {
        // The text of a value; null for a missing key.
        internal virtual string Value { get { return ""; } }

        public virtual JSONNode this[int aIndex]
        {
            get { return JSONMissing.Instance; }
            // Writing into an index of a node that is not an array throws in this stub; in
            // SimpleJSON the base setter does nothing.
            set { throw new InvalidOperationException("Not a JSON array: " + GetType().Name); }
        }

        public virtual JSONNode this[string aKey]
        {
            get { return JSONMissing.Instance; }
            // Assigning a key of a node that is not an object throws here, so root["a"]["b"] = x
            // with "a" missing fails. In SimpleJSON the base setter ignores the write, and a
            // missing key yields a placeholder that creates the object when something is assigned
            // into it.
            set { throw new InvalidOperationException("Not a JSON object: " + GetType().Name); }
        }

        public virtual int Count { get { return 0; } }

        public int AsInt
        {
            get
            {
                int v;
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
            }
        }

        public bool AsBool
        {
            get
            {
                bool v;
                return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value);
            }
        }

        public static implicit operator JSONNode(string s) { return new JSONData(s); }

        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

        // As SimpleJSON: a missing key compares equal to null.
        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && a is JSONMissing) return true;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b) { return !(a == b); }

        public override bool Equals(object obj) { return this == obj; }

        public override int GetHashCode() { return base.GetHashCode(); }

        internal abstract void Write(Utf8JsonWriter w);

        public override string ToString()
        {
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    Write(w);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }

    public class JSONClass : JSONNode
    {
        private readonly Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();
        private readonly List<string> order = new List<string>();

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode n;
                return aKey != null && dict.TryGetValue(aKey, out n) ? n : JSONMissing.Instance;
            }
            set
            {
                if (!dict.ContainsKey(aKey)) order.Add(aKey);
                dict[aKey] = value ?? new JSONData(null);
            }
        }

        public override int Count { get { return dict.Count; } }

        internal override void Write(Utf8JsonWriter w)
        {
            w.WriteStartObject();
            foreach (string key in order)
            {
                w.WritePropertyName(key);
                dict[key].Write(w);
            }
            w.WriteEndObject();
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < list.Count ? list[aIndex] : JSONMissing.Instance; }
            // Any other index throws here, whereas SimpleJSON appends for every out-of-range
            // index, negative ones included.
            set
            {
                // Setting the index one past the end appends, as SimpleJSON does.
                if (aIndex == list.Count) list.Add(value ?? new JSONData(null));
                else if (aIndex >= 0 && aIndex < list.Count) list[aIndex] = value ?? new JSONData(null);
                else throw new ArgumentOutOfRangeException("aIndex");
            }
        }

        public override int Count { get { return list.Count; } }

        /// <summary>
        /// Internal here, so game code cannot call it, while SimpleJSON's Add is public.
        /// </summary>
        internal void Add(JSONNode n) { list.Add(n); }

        internal override void Write(Utf8JsonWriter w)
        {
            w.WriteStartArray();
            foreach (JSONNode n in list) n.Write(w);
            w.WriteEndArray();
        }
    }

    // A value: SimpleJSON keeps every value as its text.
    internal class JSONData : JSONNode
    {
        private readonly string value;

        internal JSONData(string value) { this.value = value; }

        internal override string Value { get { return value; } }

        internal override void Write(Utf8JsonWriter w)
        {
            if (value == null) w.WriteNullValue();
            else w.WriteStringValue(value);
        }
    }

    // What a missing key or index reads as: equal to null, no text, no children.
    internal sealed class JSONMissing : JSONNode
    {
        internal static readonly JSONMissing Instance = new JSONMissing();

        internal override string Value { get { return null; } }

        internal override void Write(Utf8JsonWriter w) { w.WriteNullValue(); }
    }

    public static class JSON
    {
        // The tree of aJSON; null for empty text. Malformed text throws (System.Text.Json's JsonException).
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return null;
            using (JsonDocument doc = JsonDocument.Parse(aJSON))
                return From(doc.RootElement);
        }

        private static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JSONClass();
                    foreach (JsonProperty p in e.EnumerateObject()) obj[p.Name] = From(p.Value);
                    return obj;
                case JsonValueKind.Array:
                    var arr = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray()) arr.Add(From(item));
                    return arr;
                case JsonValueKind.String:
                    return new JSONData(e.GetString());
                case JsonValueKind.Null:
                    return new JSONData(null);
                default:
                    // numbers, true, false: their text, as SimpleJSON keeps them
                    return new JSONData(e.GetRawText());
            }
        }
    }
}
