/*
 * Turns JSON text into plain dictionaries and lists and back. FromJson parses with JsonDocument,
 * and JsonValue.Read copies the tree into JsonObject, JsonArray and primitive values before the
 * document is disposed. ToJson walks the same shapes through a Utf8JsonWriter. JSONHelper.Get
 * reads one key with a default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

/// <summary>
/// A JSON object of the profile: values are long, double, bool, string, JsonObject or JsonArray.
/// Reading and writing hand on to System.Text.Json.
/// </summary>
public class JsonObject : Dictionary<string, object>
{
    public static JsonObject FromJson(string _json)
    {
        if (string.IsNullOrEmpty(_json))
            return null;
        using (var doc = JsonDocument.Parse(_json))
            return JsonValue.Read(doc.RootElement) as JsonObject;
    }

    public string ToJson()
    {
        return JsonValue.Write(this);
    }
}

public class JsonArray : List<object>
{
    public JsonArray() { }

    public JsonArray(int _capacity) : base(_capacity) { }

    public static JsonArray FromJson(string _json)
    {
        if (string.IsNullOrEmpty(_json))
            return null;
        using (var doc = JsonDocument.Parse(_json))
            return JsonValue.Read(doc.RootElement) as JsonArray;
    }

    public string ToJson()
    {
        return JsonValue.Write(this);
    }
}

internal static class JsonValue
{
    public static object Read(JsonElement _e)
    {
        switch (_e.ValueKind)
        {
            case JsonValueKind.Object:
                var obj = new JsonObject();
                foreach (var p in _e.EnumerateObject())
                    obj[p.Name] = Read(p.Value);
                return obj;
            case JsonValueKind.Array:
                var arr = new JsonArray();
                foreach (var v in _e.EnumerateArray())
                    arr.Add(Read(v));
                return arr;
            case JsonValueKind.String:
                return _e.GetString();
            case JsonValueKind.Number:
                // Integers that fit in 64 bits become long and all other numbers double, so 3
                // reads as 3L while 3.5 and 1e20 read as double.
                long l;
                if (_e.TryGetInt64(out l))
                    return l;
                return _e.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }

    public static string Write(object _value)
    {
        using (var stream = new MemoryStream())
        {
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions {Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping}))
                Write(writer, _value);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    private static void Write(Utf8JsonWriter _w, object _value)
    {
        switch (_value)
        {
            case null: _w.WriteNullValue(); break;
            case string s: _w.WriteStringValue(s); break;
            case bool b: _w.WriteBooleanValue(b); break;
            case float f: _w.WriteNumberValue(f); break;
            case double d: _w.WriteNumberValue(d); break;
            case decimal m: _w.WriteNumberValue(m); break;
            // Enums are written as their numeric value, not their name.
            case Enum e: _w.WriteNumberValue(System.Convert.ToInt64(e)); break;
            case IDictionary<string, object> dict:
                _w.WriteStartObject();
                foreach (var pair in dict)
                {
                    _w.WritePropertyName(pair.Key);
                    Write(_w, pair.Value);
                }
                _w.WriteEndObject();
                break;
            // Strings and dictionaries are also enumerable, so they are matched above. Any other
            // collection that reaches here becomes a JSON array.
            case System.Collections.IEnumerable list:
                _w.WriteStartArray();
                foreach (var item in list)
                    Write(_w, item);
                _w.WriteEndArray();
                break;
            default:
                // Other convertible values, such as int or long, are written as whole numbers
                // through Int64; anything else falls back to its ToString text.
                if (_value is IConvertible)
                    _w.WriteNumberValue(System.Convert.ToInt64(_value, CultureInfo.InvariantCulture));
                else
                    _w.WriteStringValue(_value.ToString());
                break;
        }
    }
}

public static class JSONHelper
{
    /// <summary> The value of the key as T; the default when the object is null or has no such value </summary>
    public static T Get<T>(this JsonObject _data, string _key, T _default = default(T))
    {
        object value;
        // A key that is present with a null value counts as missing, so the default is returned.
        if (_data == null || !_data.TryGetValue(_key, out value) || value == null)
            return _default;
        return value.Cast(_default);
    }
}
