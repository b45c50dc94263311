// Stand-in for Easy Save 2 (global class ES2).
// An identifier "file?tag=name[&encrypt=true]" names one value kept in the file `file` under
// UnityEngine.Application.persistentDataPath. Such a file holds a JSON object, tag -> value, read
// and rewritten on each call, so values last between runs. With encrypt=true the value is kept as
// base64 text (a reversible encoding, not real encryption); loads decode it whatever flag they give.
// An identifier without "?tag=" names a raw text file (SaveRaw, AppendRaw, LoadRaw).
// Load of a missing tag or file throws, as the real library does; callers test Exists first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public class ES2
{
    private const string EncodedMark = "es2enc:";
    private static readonly object gate = new object();

    private static void Split(string identifier, out string path, out string tag, out bool encrypt)
    {
        string file = identifier ?? string.Empty;
        tag = null;
        encrypt = false;
        int q = file.IndexOf('?');
        if (q >= 0)
        {
            string query = file.Substring(q + 1);
            file = file.Substring(0, q);
            foreach (string part in query.Split('&'))
            {
                int eq = part.IndexOf('=');
                string key = eq >= 0 ? part.Substring(0, eq) : part;
                string val = eq >= 0 ? part.Substring(eq + 1) : string.Empty;
                // Only the tag and encrypt parameters are read, so any other parameter, such as
                // the password that Easy Save 2 uses with encrypt=true, is ignored here.
                if (key == "tag")
                {
                    tag = Uri.UnescapeDataString(val);
                }
                else if (key == "encrypt")
                {
                    encrypt = val.Equals("true", StringComparison.OrdinalIgnoreCase);
                }
            }
        }
        path = Path.Combine(UnityEngine.Application.persistentDataPath, file);
    }

    private static JsonObject ReadTags(string path)
    {
        if (!File.Exists(path))
        {
            return new JsonObject();
        }
        try
        {
            JsonObject obj = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
            return obj ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }

    private static void Put(object value, string identifier)
    {
        string path;
        string tag;
        bool encrypt;
        Split(identifier, out path, out tag, out encrypt);
        if (tag == null)
        {
            throw new ArgumentException("ES2: identifier has no tag: " + identifier);
        }
        string json = value == null ? "null" : JsonSerializer.Serialize(value, value.GetType());
        JsonNode node = encrypt
            ? JsonValue.Create(EncodedMark + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)))
            : JsonNode.Parse(json);
        lock (gate)
        {
            JsonObject tags = ReadTags(path);
            tags[tag] = node;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, tags.ToJsonString());
        }
    }

    private static T Get<T>(string identifier)
    {
        string path;
        string tag;
        bool encrypt;
        Split(identifier, out path, out tag, out encrypt);
        JsonNode node;
        lock (gate)
        {
            JsonObject tags = ReadTags(path);
            if (tag == null || !tags.ContainsKey(tag))
            {
                throw new InvalidOperationException("ES2: no data for " + identifier);
            }
            node = tags[tag];
        }
        string json = node == null ? "null" : node.ToJsonString();
        if (node is JsonValue && node.GetValueKind() == JsonValueKind.String)
        {
            string s = node.GetValue<string>();
            if (s.StartsWith(EncodedMark, StringComparison.Ordinal))
            {
                json = Encoding.UTF8.GetString(Convert.FromBase64String(s.Substring(EncodedMark.Length)));
            }
        }
        return ConvertTo<T>(json);
    }

    private static T ConvertTo<T>(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json);
        }
        catch (JsonException)
        {
            // A value saved as one simple type and read as another (e.g. "5" as int, 5 as string).
            JsonNode node = JsonNode.Parse(json);
            string text = node is JsonValue && node.GetValueKind() == JsonValueKind.String
                ? node.GetValue<string>()
                : json;
            if (typeof(T) == typeof(string))
            {
                return (T)(object)text;
            }
            return (T)System.Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static void Save<T>(T param, string identifier)
    {
        Put(param, identifier);
    }

    public static void Save<T>(T[] param, string identifier)
    {
        Put(param, identifier);
    }

    public static void Save<T>(List<T> param, string identifier)
    {
        Put(param, identifier);
    }

    public static T Load<T>(string identifier)
    {
        return Get<T>(identifier);
    }

    public static T[] LoadArray<T>(string identifier)
    {
        return Get<T[]>(identifier);
    }

    public static List<T> LoadList<T>(string identifier)
    {
        return Get<List<T>>(identifier);
    }

    public static bool Exists(string identifier)
    {
        string path;
        string tag;
        bool encrypt;
        Split(identifier, out path, out tag, out encrypt);
        lock (gate)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            return tag == null || ReadTags(path).ContainsKey(tag);
        }
    }

    public static void SaveRaw(string data, string identifier)
    {
        string path = RawPath(identifier);
        lock (gate)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, data ?? string.Empty);
        }
    }

    public static void AppendRaw(string data, string identifier)
    {
        string path = RawPath(identifier);
        lock (gate)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, data ?? string.Empty);
        }
    }

    public static byte[] LoadRaw(string identifier)
    {
        string path = RawPath(identifier);
        lock (gate)
        {
            return File.ReadAllBytes(path);
        }
    }

    private static string RawPath(string identifier)
    {
        string path;
        string tag;
        bool encrypt;
        Split(identifier, out path, out tag, out encrypt);
        return path;
    }
}
