using System.Globalization;
using System.Text;

namespace Flux;

/// <summary>String helpers: case-insensitive tests, lenient number parsing, CSV fields, natural ordering</summary>
public static class BStringExtensions
{
    /// <summary>True if the string has some non-blank text</summary>
    public static bool Available(this string s) => !string.IsNullOrWhiteSpace(s);

    /// <summary>Equality ignoring case (two nulls are equal)</summary>
    public static bool EqualsIC(this string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    public static bool StartsWithIC(this string s, string prefix) => s != null && s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);

    public static bool EndsWithIC(this string s, string suffix) => s != null && s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);

    public static bool ContainsIC(this string s, string part) => s != null && s.Contains(part, StringComparison.OrdinalIgnoreCase);

    /// <summary>The position of the first occurrence of sub (exact match), or -1</summary>
    public static int Index(this string s, string sub) => s.IndexOf(sub, StringComparison.Ordinal);

    /// <summary>string.Format with this string as the format</summary>
    public static string F(this string format, params object[] args) => string.Format(format, args);

    /// <summary>True if the string names an existing file on disk</summary>
    public static bool IsFile(this string path) => !string.IsNullOrWhiteSpace(path) && File.Exists(path);

    /// <summary>The text made usable as a (Windows) file name: control characters and &lt;&gt;:"/\|?* become replacement</summary>
    public static string ToFilename(this string s, char replacement = '_') =>
        string.Concat(s.Select(c => c < ' ' || "<>:\"/\\|?*".Contains(c) ? replacement : c)).Trim();

    /// <summary>The number in the text (invariant culture, surrounding blanks allowed), or fallback if there is none</summary>
    public static double ToDouble(this string s, double fallback = 0) =>
        double.TryParse(s?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : fallback;

    /// <summary>The number in the text (invariant culture), or fallback if there is none</summary>
    public static float ToFloat(this string s, float fallback = 0) =>
        float.TryParse(s?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : fallback;

    /// <summary>The integer in the text, or fallback if there is none</summary>
    public static int ToInt(this string s, int fallback = 0) =>
        int.TryParse(s?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : fallback;

    /// <summary>The text without one pair of enclosing quotes (" or '), after trimming blanks</summary>
    public static string Unquote(this string s)
    {
        if (s == null) return null;
        s = s.Trim();
        if (s.Length >= 2 && (s[0] == '"' || s[0] == '\'') && s[^1] == s[0]) return s[1..^1];
        return s;
    }

    /// <summary>"CornerRadius" becomes "Corner Radius", "NCName" becomes "NC Name"</summary>
    public static string UnCamel(this string s)
    {
        if (string.IsNullOrEmpty(s)) return s;
        var sb = new StringBuilder(s.Length + 8);
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (i > 0 && char.IsUpper(c))
            {
                char prev = s[i - 1];
                bool wordStart = char.IsLower(prev) || char.IsDigit(prev)
                    || (char.IsUpper(prev) && i + 1 < s.Length && char.IsLower(s[i + 1]));
                if (wordStart) sb.Append(' ');
            }
            sb.Append(c);
        }
        return sb.ToString();
    }

    /// <summary>Parses a quantity range: "5" gives 5..5, "2-10" gives 2..10; false if not numbers or min &gt; max</summary>
    public static bool TryParseRange(this string s, out int min, out int max)
    {
        min = max = 0;
        if (string.IsNullOrWhiteSpace(s)) return false;
        s = s.Trim();
        int dash = s.IndexOf('-', 1);
        if (dash < 0)
        {
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out min)) return false;
            max = min;
            return true;
        }
        return int.TryParse(s[..dash].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out min)
            && int.TryParse(s[(dash + 1)..].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out max)
            && min <= max;
    }

    /// <summary>The fields of one CSV line: separators inside double quotes do not split, "" inside quotes is a quote,
    /// unquoted fields are trimmed</summary>
    public static string[] SplitCSV(this string line, char separator = ',')
    {
        var fields = new List<string>();
        if (line == null) return [];
        var sb = new StringBuilder();
        bool quoted = false, wasQuoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (quoted)
            {
                if (c != '"') sb.Append(c);
                else if (i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                else quoted = false;
            }
            else if (c == '"') { quoted = wasQuoted = true; sb.Clear(); }
            else if (c == separator) { Flush(); }
            else if (!wasQuoted) sb.Append(c);
        }
        Flush();
        return [.. fields];

        void Flush()
        {
            fields.Add(wasQuoted ? sb.ToString() : sb.ToString().Trim());
            sb.Clear();
            wasQuoted = false;
        }
    }

    /// <summary>Natural, case-insensitive order: digit runs compare by value ("V9" before "V10"); null first</summary>
    public static int Compare(string a, string b)
    {
        if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
        int i = 0, j = 0;
        while (i < a.Length && j < b.Length)
        {
            if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
            {
                int si = i, sj = j;
                while (i < a.Length && char.IsDigit(a[i])) i++;
                while (j < b.Length && char.IsDigit(b[j])) j++;
                var da = a.AsSpan(si, i - si).TrimStart('0');
                var db = b.AsSpan(sj, j - sj).TrimStart('0');
                if (da.Length != db.Length) return da.Length.CompareTo(db.Length);
                int c = da.CompareTo(db, StringComparison.Ordinal);
                if (c != 0) return c;
            }
            else
            {
                int c = char.ToUpperInvariant(a[i]).CompareTo(char.ToUpperInvariant(b[j]));
                if (c != 0) return c;
                i++; j++;
            }
        }
        return (a.Length - i).CompareTo(b.Length - j);
    }
}
