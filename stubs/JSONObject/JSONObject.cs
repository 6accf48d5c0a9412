// Stand-in for the JSONObject plug-in (global namespace): a tree of JSON values that parses (via System.Text.Json) and prints real JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    public bool b;

    // A number is kept as a long when it is whole (so timestamps and ids keep every digit), else as a double.
    private bool isInteger;
    private long integer;
    private double number;

    public float n { get { return isInteger ? integer : (float)number; } }
    public float f { get { return n; } }
    public long i { get { return isInteger ? integer : (long)number; } }

    public int Count { get { return list == null ? 0 : list.Count; } }
    public bool IsNull { get { return type == Type.NULL; } }
    public bool IsArray { get { return type == Type.ARRAY; } }

    public JSONObject() { }

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.ARRAY || t == Type.OBJECT)
        {
            list = new List<JSONObject>();
        }
        if (t == Type.OBJECT)
        {
            keys = new List<string>();
        }
    }

    // Text that is not JSON gives a NULL object. Callers only pass maxDepth -2 (no limit); the other flags change nothing here.
    public JSONObject(string text, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        try
        {
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip, MaxDepth = 256 };
            using (JsonDocument doc = JsonDocument.Parse(text, options))
            {
                CopyFrom(FromElement(doc.RootElement));
            }
        }
        catch (JsonException)
        {
        }
    }

    public static JSONObject StringObject(string value)
    {
        if (value == null)
        {
            return new JSONObject();
        }
        return new JSONObject(Type.STRING) { str = value };
    }

    private static JSONObject NumberObject(long value)
    {
        return new JSONObject(Type.NUMBER) { isInteger = true, integer = value };
    }

    private static JSONObject NumberObject(double value)
    {
        if (Math.Floor(value) == value && value >= -9.2e18 && value <= 9.2e18)
        {
            return NumberObject((long)value);
        }
        return new JSONObject(Type.NUMBER) { number = value };
    }

    // A float goes through its shortest text, so 0.1f is kept (and printed) as 0.1.
    private static JSONObject NumberObject(float value)
    {
        return NumberObject(double.Parse(value.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
    }

    private static JSONObject BoolObject(bool value)
    {
        return new JSONObject(Type.BOOL) { b = value };
    }

    private static JSONObject FromElement(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var obj = new JSONObject(Type.OBJECT);
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    obj.keys.Add(p.Name);
                    obj.list.Add(FromElement(p.Value));
                }
                return obj;
            case JsonValueKind.Array:
                var arr = new JSONObject(Type.ARRAY);
                foreach (JsonElement item in e.EnumerateArray())
                {
                    arr.list.Add(FromElement(item));
                }
                return arr;
            case JsonValueKind.String:
                return StringObject(e.GetString());
            case JsonValueKind.Number:
                long l;
                return e.TryGetInt64(out l) ? NumberObject(l) : NumberObject(e.GetDouble());
            case JsonValueKind.True:
                return BoolObject(true);
            case JsonValueKind.False:
                return BoolObject(false);
            default:
                return new JSONObject();
        }
    }

    private void CopyFrom(JSONObject other)
    {
        type = other.type;
        list = other.list;
        keys = other.keys;
        str = other.str;
        b = other.b;
        isInteger = other.isInteger;
        integer = other.integer;
        number = other.number;
    }

    // Adding to a NULL object makes it an array.
    public void Add(JSONObject value)
    {
        if (type == Type.NULL)
        {
            type = Type.ARRAY;
        }
        if (list == null)
        {
            list = new List<JSONObject>();
        }
        list.Add(value ?? new JSONObject());
    }

    public void Add(string value) { Add(StringObject(value)); }
    public void Add(int value) { Add(NumberObject((long)value)); }

    // Adding a field to a NULL object makes it an object. A name already present is added again, after the first.
    public void AddField(string name, JSONObject value)
    {
        if (type == Type.NULL)
        {
            type = Type.OBJECT;
        }
        if (list == null)
        {
            list = new List<JSONObject>();
        }
        if (keys == null)
        {
            keys = new List<string>();
        }
        keys.Add(name);
        list.Add(value ?? new JSONObject());
    }

    public void AddField(string name, string value) { AddField(name, StringObject(value)); }
    public void AddField(string name, int value) { AddField(name, NumberObject((long)value)); }
    public void AddField(string name, long value) { AddField(name, NumberObject(value)); }
    public void AddField(string name, float value) { AddField(name, NumberObject(value)); }
    public void AddField(string name, bool value) { AddField(name, BoolObject(value)); }

    public bool HasField(string name)
    {
        return keys != null && keys.Contains(name);
    }

    // The first field of that name, or null when there is none.
    public JSONObject GetField(string name)
    {
        if (keys == null)
        {
            return null;
        }
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }

    // The out forms give the field's value when it has the matching kind, else the fallback; they answer whether it did.
    private JSONObject GetTyped(string name, Type wanted)
    {
        JSONObject field = GetField(name);
        return field != null && field.type == wanted ? field : null;
    }

    public bool GetField(out string field, string name, string fallback = null)
    {
        JSONObject value = GetTyped(name, Type.STRING);
        field = value != null ? value.str : fallback;
        return value != null;
    }

    public bool GetField(out int field, string name, int fallback = 0)
    {
        JSONObject value = GetTyped(name, Type.NUMBER);
        field = value != null ? (int)value.i : fallback;
        return value != null;
    }

    public bool GetField(out long field, string name, long fallback = 0)
    {
        JSONObject value = GetTyped(name, Type.NUMBER);
        field = value != null ? value.i : fallback;
        return value != null;
    }

    public bool GetField(out float field, string name, float fallback = 0)
    {
        JSONObject value = GetTyped(name, Type.NUMBER);
        field = value != null ? value.n : fallback;
        return value != null;
    }

    // The game writes several flags as 1/0 and reads them back as bool, so a number counts as true when it is not 0.
    public bool GetField(out bool field, string name, bool fallback = false)
    {
        JSONObject value = GetField(name);
        if (value != null && value.type == Type.BOOL)
        {
            field = value.b;
            return true;
        }
        if (value != null && value.type == Type.NUMBER)
        {
            field = value.isInteger ? value.integer != 0 : value.number != 0;
            return true;
        }
        field = fallback;
        return false;
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }

    private void Print(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING:
                PrintString(sb, str);
                break;
            case Type.NUMBER:
                if (isInteger)
                {
                    sb.Append(integer.ToString(CultureInfo.InvariantCulture));
                }
                else if (double.IsNaN(number) || double.IsInfinity(number))
                {
                    // NaN and infinities print as null in this stub, unlike the JSONObject
                    // plug-in, which prints them as the quoted strings "NaN", "INFINITY" and
                    // "NEGINFINITY".
                    sb.Append("null");
                }
                else
                {
                    sb.Append(number.ToString("R", CultureInfo.InvariantCulture));
                }
                break;
            case Type.BOOL:
                sb.Append(b ? "true" : "false");
                break;
            case Type.OBJECT:
                sb.Append('{');
                for (int k = 0; k < Count; k++)
                {
                    if (k > 0)
                    {
                        sb.Append(',');
                    }
                    PrintString(sb, keys[k]);
                    sb.Append(':');
                    list[k].Print(sb);
                }
                sb.Append('}');
                break;
            case Type.ARRAY:
                sb.Append('[');
                for (int k = 0; k < Count; k++)
                {
                    if (k > 0)
                    {
                        sb.Append(',');
                    }
                    list[k].Print(sb);
                }
                sb.Append(']');
                break;
            default:
                sb.Append("null");
                break;
        }
    }

    private static void PrintString(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s ?? string.Empty)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    if (c < ' ')
                    {
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        sb.Append('"');
    }
}
