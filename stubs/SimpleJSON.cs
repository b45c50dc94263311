// Stand-in for SimpleJSON (namespace SimpleJSON).
// JSON.Parse reads text with System.Text.Json into a tree of JSONNode; text that is not JSON gives
// null. A key or index that is not there gives a "missing" node that equals null, converts to a null
// string and reads as 0 / false, so `node["x"] != null` and `(string)node["x"]` work as callers use them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public enum JSONNodeType
    {
        Object,
        Array,
        String,
        Number,
        Bool,
        Null,
        Missing
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
            {
                return null;
            }
            try
            {
                JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
                using (JsonDocument doc = JsonDocument.Parse(aJSON, options))
                {
                    return JSONNode.FromElement(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    public abstract class JSONNode
    {
        private JSONNodeType kind;
        private string text = string.Empty;
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, JSONNode> fields = new Dictionary<string, JSONNode>();
        private readonly List<JSONNode> items = new List<JSONNode>();

        protected JSONNode(JSONNodeType kind, string text)
        {
            this.kind = kind;
            this.text = text ?? string.Empty;
        }

        public JSONNodeType Tag
        {
            get { return kind; }
        }

        private bool IsNullLike
        {
            get { return kind == JSONNodeType.Null || kind == JSONNodeType.Missing; }
        }

        public static JSONNode NewObject()
        {
            return new JSONValue(JSONNodeType.Object, null);
        }

        public static JSONNode NewArray()
        {
            return new JSONValue(JSONNodeType.Array, null);
        }

        internal static JSONNode FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONNode obj = NewObject();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        obj[p.Name] = FromElement(p.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    JSONNode arr = NewArray();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        arr.items.Add(FromElement(item));
                    }
                    return arr;
                case JsonValueKind.String:
                    return new JSONValue(JSONNodeType.String, e.GetString());
                case JsonValueKind.Number:
                    return new JSONValue(JSONNodeType.Number, e.GetRawText());
                case JsonValueKind.True:
                    return new JSONValue(JSONNodeType.Bool, "true");
                case JsonValueKind.False:
                    return new JSONValue(JSONNodeType.Bool, "false");
                default:
                    return new JSONValue(JSONNodeType.Null, null);
            }
        }

        private static JSONNode Missing()
        {
            return new JSONValue(JSONNodeType.Missing, null);
        }

        public virtual JSONNode this[string aKey]
        {
            get
            {
                JSONNode node;
                if (kind == JSONNodeType.Object && aKey != null && fields.TryGetValue(aKey, out node))
                {
                    return node;
                }
                // A free node: setting a key or index on it changes nothing, so node["a"]["b"] =
                // "x" on an empty object adds no "a". SimpleJSON's lazy node would create "a" as
                // an object in the parent.
                return Missing();
            }
            set
            {
                if (kind != JSONNodeType.Object || aKey == null)
                {
                    return;
                }
                if (!fields.ContainsKey(aKey))
                {
                    keys.Add(aKey);
                }
                fields[aKey] = value ?? new JSONValue(JSONNodeType.Null, null);
            }
        }

        public virtual JSONNode this[int aIndex]
        {
            get
            {
                if (kind == JSONNodeType.Array && aIndex >= 0 && aIndex < items.Count)
                {
                    return items[aIndex];
                }
                if (kind == JSONNodeType.Object && aIndex >= 0 && aIndex < keys.Count)
                {
                    return fields[keys[aIndex]];
                }
                return Missing();
            }
            set
            {
                if (kind != JSONNodeType.Array)
                {
                    return;
                }
                JSONNode node = value ?? new JSONValue(JSONNodeType.Null, null);
                if (aIndex >= 0 && aIndex < items.Count)
                {
                    items[aIndex] = node;
                }
                else
                {
                    items.Add(node);
                }
            }
        }

        public virtual int Count
        {
            get
            {
                if (kind == JSONNodeType.Array)
                {
                    return items.Count;
                }
                return kind == JSONNodeType.Object ? keys.Count : 0;
            }
        }

        public virtual IEnumerable<string> Keys
        {
            get { return keys; }
        }

        public virtual string Value
        {
            get
            {
                if (kind == JSONNodeType.Object || kind == JSONNodeType.Array || IsNullLike)
                {
                    return kind == JSONNodeType.Null ? "null" : string.Empty;
                }
                return text;
            }
            set
            {
                if (kind == JSONNodeType.Object || kind == JSONNodeType.Array)
                {
                    return;
                }
                // Any set value turns the node into a string here, so a number whose Value is set
                // is written with quotes by ToString. SimpleJSON's number and bool nodes parse the
                // text and keep their type.
                kind = JSONNodeType.String;
                text = value ?? string.Empty;
            }
        }

        public virtual double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
            }
            set { SetNumber(value.ToString("R", CultureInfo.InvariantCulture)); }
        }

        public virtual int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                {
                    return i;
                }
                return (int)AsDouble;
            }
            set { SetNumber(value.ToString(CultureInfo.InvariantCulture)); }
        }

        public virtual long AsLong
        {
            get
            {
                long l;
                if (long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                {
                    return l;
                }
                return (long)AsDouble;
            }
            set { SetNumber(value.ToString(CultureInfo.InvariantCulture)); }
        }

        public virtual float AsFloat
        {
            get { return (float)AsDouble; }
            set { SetNumber(((double)value).ToString("R", CultureInfo.InvariantCulture)); }
        }

        public virtual bool AsBool
        {
            get
            {
                bool b;
                if (bool.TryParse(Value, out b))
                {
                    return b;
                }
                double d;
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    return d != 0.0;
                }
                // A number reads as true here only when it is not 0, so the number 0 and the
                // string "0" both give false. SimpleJSON falls back to true for any non-empty
                // text, so 0 reads as true there.
                return kind == JSONNodeType.String && text.Length > 0;
            }
            set
            {
                if (kind == JSONNodeType.Object || kind == JSONNodeType.Array)
                {
                    return;
                }
                kind = JSONNodeType.Bool;
                text = value ? "true" : "false";
            }
        }

        private void SetNumber(string s)
        {
            if (kind == JSONNodeType.Object || kind == JSONNodeType.Array)
            {
                return;
            }
            kind = JSONNodeType.Number;
            text = s;
        }

        public static implicit operator string(JSONNode d)
        {
            return (d is null || d.IsNullLike) ? null : d.Value;
        }

        public static implicit operator JSONNode(string s)
        {
            return s == null ? null : new JSONValue(JSONNodeType.String, s);
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            bool aNull = a is null || a.IsNullLike;
            JSONNode bNode = b as JSONNode;
            bool bNull = b is null || (bNode != null && bNode.IsNullLike);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            string s = b as string;
            if (s != null)
            {
                // Compares the node's text with the string here, so node["c"] == "ig" is true for
                // the string "ig", and the number 5 equals "5". In SimpleJSON, comparing a node
                // with a string is by reference and gives false.
                return a.kind != JSONNodeType.Object && a.kind != JSONNodeType.Array && a.text == s;
            }
            return false;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        private void Write(StringBuilder sb)
        {
            switch (kind)
            {
                case JSONNodeType.Object:
                    sb.Append('{');
                    for (int i = 0; i < keys.Count; i++)
                    {
                        if (i > 0)
                        {
                            sb.Append(',');
                        }
                        sb.Append(JsonSerializer.Serialize(keys[i])).Append(':');
                        fields[keys[i]].Write(sb);
                    }
                    sb.Append('}');
                    break;
                case JSONNodeType.Array:
                    sb.Append('[');
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (i > 0)
                        {
                            sb.Append(',');
                        }
                        items[i].Write(sb);
                    }
                    sb.Append(']');
                    break;
                case JSONNodeType.String:
                    sb.Append(JsonSerializer.Serialize(text));
                    break;
                case JSONNodeType.Number:
                case JSONNodeType.Bool:
                    sb.Append(text);
                    break;
                default:
                    sb.Append("null");
                    break;
            }
        }
    }

    internal sealed class JSONValue : JSONNode
    {
        internal JSONValue(JSONNodeType kind, string text) : base(kind, text)
        {
        }
    }
}
