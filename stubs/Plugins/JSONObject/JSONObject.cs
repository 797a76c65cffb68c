// Stand-in for the JSONObject package's JSONObject: a JSON value tree that parses JSON text and prints it back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    private enum Kind { Null, String, Number, Bool, Array, Object }

    private Kind kind;
    // String: the unescaped text; Number and Bool: the JSON text of the value.
    private string text;
    private readonly List<JSONObject> list = new List<JSONObject>();
    private readonly List<string> keys = new List<string>();

    public JSONObject()
    {
    }

    // Throws FormatException when the text is not one JSON value.
    public JSONObject(string json)
    {
        if (json == null)
            throw new ArgumentNullException(nameof(json));
        int pos = 0;
        Parse(json, ref pos);
        SkipSpace(json, ref pos);
        if (pos != json.Length)
            throw new FormatException("Unexpected text after the JSON value at " + pos);
    }

    private JSONObject(Kind kind, string text)
    {
        this.kind = kind;
        this.text = text;
    }

    // A new null value each time, so that a field holding it can become an array or object on its own.
    public static JSONObject nullJO => new JSONObject();

    // The field of that name, or null when this is no object or has no such field.
    public JSONObject this[string name]
    {
        get
        {
            int index = kind == Kind.Object ? keys.IndexOf(name) : -1;
            return index < 0 ? null : list[index];
        }
    }

    // The element (or field, in order) at the index.
    public JSONObject this[int index] => list[index];

    // Number of elements of an array or fields of an object.
    public int Count => list.Count;

    public void AddField(string name, string value)
    {
        AddField(name, new JSONObject(Kind.String, value));
    }

    /// <summary>
    /// This overload is internal here, while the package's AddField(string, float) is public.
    /// </summary>
    internal void AddField(string name, float value)
    {
        AddField(name, new JSONObject(Kind.Number, value.ToString("R", CultureInfo.InvariantCulture)));
    }

    // A null value turns into an empty object first.
    public void AddField(string name, JSONObject value)
    {
        if (kind == Kind.Null)
            kind = Kind.Object;
        // The package's AddField turns any non-object value into an object, keying an array's
        // elements by their index, and skips a null field value. This stub throws for anything but
        // null or an object, and it keeps a null value as a field that prints as null.
        if (kind != Kind.Object)
            throw new InvalidOperationException("AddField on a JSON " + kind);
        keys.Add(name);
        list.Add(value);
    }

    // A null value turns into an empty array first.
    public void Add(JSONObject value)
    {
        if (kind == Kind.Null)
            kind = Kind.Array;
        // The package's Add turns any value into an array and skips a null element. This stub
        // throws for anything but null or an array, and it keeps a null element.
        if (kind != Kind.Array)
            throw new InvalidOperationException("Add on a JSON " + kind);
        list.Add(value);
    }

    public override string ToString() => Print(false);

    public string Print(bool pretty)
    {
        var sb = new StringBuilder();
        Print(sb, pretty, 0);
        return sb.ToString();
    }

    private static void PrintValue(JSONObject value, StringBuilder sb, bool pretty, int depth)
    {
        if (value == null)
            sb.Append("null");
        else
            value.Print(sb, pretty, depth);
    }

    private void Print(StringBuilder sb, bool pretty, int depth)
    {
        switch (kind)
        {
            case Kind.Null:
                sb.Append("null");
                return;
            case Kind.String:
                PrintString(text, sb);
                return;
            case Kind.Number:
            case Kind.Bool:
                sb.Append(text);
                return;
        }
        bool isObject = kind == Kind.Object;
        sb.Append(isObject ? '{' : '[');
        for (int i = 0; i < list.Count; i++)
        {
            if (i > 0)
                sb.Append(',');
            if (pretty)
                sb.Append('\n').Append('\t', depth + 1);
            if (isObject)
            {
                PrintString(keys[i], sb);
                sb.Append(pretty ? ": " : ":");
            }
            PrintValue(list[i], sb, pretty, depth + 1);
        }
        if (pretty && list.Count > 0)
            sb.Append('\n').Append('\t', depth);
        sb.Append(isObject ? '}' : ']');
    }

    private static void PrintString(string s, StringBuilder sb)
    {
        sb.Append('"');
        foreach (char c in s)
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
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else
                        sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }

    // Reads one value at pos into this object and moves pos past it.
    private void Parse(string s, ref int pos)
    {
        SkipSpace(s, ref pos);
        if (pos >= s.Length)
            throw new FormatException("Unexpected end of JSON text");
        char c = s[pos];
        if (c == '{' || c == '[')
        {
            bool isObject = c == '{';
            kind = isObject ? Kind.Object : Kind.Array;
            char close = isObject ? '}' : ']';
            pos++;
            SkipSpace(s, ref pos);
            if (pos < s.Length && s[pos] == close)
            {
                pos++;
                return;
            }
            while (true)
            {
                if (isObject)
                {
                    SkipSpace(s, ref pos);
                    keys.Add(ParseString(s, ref pos));
                    SkipSpace(s, ref pos);
                    Expect(s, ref pos, ':');
                }
                var item = new JSONObject();
                item.Parse(s, ref pos);
                list.Add(item);
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ',')
                {
                    pos++;
                    continue;
                }
                Expect(s, ref pos, close);
                return;
            }
        }
        if (c == '"')
        {
            kind = Kind.String;
            text = ParseString(s, ref pos);
        }
        else if (ParseWord(s, ref pos, "null"))
            kind = Kind.Null;
        else if (ParseWord(s, ref pos, "true"))
        {
            kind = Kind.Bool;
            text = "true";
        }
        else if (ParseWord(s, ref pos, "false"))
        {
            kind = Kind.Bool;
            text = "false";
        }
        else
        {
            int start = pos;
            while (pos < s.Length && "+-.0123456789eE".IndexOf(s[pos]) >= 0)
                pos++;
            string number = s.Substring(start, pos - start);
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                throw new FormatException("Invalid JSON value at " + start);
            kind = Kind.Number;
            text = number;
        }
    }

    private static bool ParseWord(string s, ref int pos, string word)
    {
        if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
            return false;
        pos += word.Length;
        return true;
    }

    private static string ParseString(string s, ref int pos)
    {
        Expect(s, ref pos, '"');
        var sb = new StringBuilder();
        while (true)
        {
            if (pos >= s.Length)
                throw new FormatException("Unterminated JSON string");
            char c = s[pos++];
            if (c == '"')
                return sb.ToString();
            if (c != '\\')
            {
                sb.Append(c);
                continue;
            }
            if (pos >= s.Length)
                throw new FormatException("Unterminated JSON string");
            char e = s[pos++];
            switch (e)
            {
                case 'n': sb.Append('\n'); break;
                case 'r': sb.Append('\r'); break;
                case 't': sb.Append('\t'); break;
                case 'b': sb.Append('\b'); break;
                case 'f': sb.Append('\f'); break;
                case 'u':
                    if (pos + 4 > s.Length)
                        throw new FormatException("Invalid \\u escape in JSON string");
                    sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    pos += 4;
                    break;
                default: sb.Append(e); break;
            }
        }
    }

    private static void Expect(string s, ref int pos, char c)
    {
        if (pos >= s.Length || s[pos] != c)
            throw new FormatException("Expected '" + c + "' at " + pos + " of the JSON text");
        pos++;
    }

    private static void SkipSpace(string s, ref int pos)
    {
        while (pos < s.Length && char.IsWhiteSpace(s[pos]))
            pos++;
    }
}
