namespace Flux
{
    /// <summary>The built-in stroke font: each glyph is a few polylines on a 4 x 6 grid (cap height 6, advance 5).</summary>
    public static class VectorFont
    {
        /// <summary>The names the stroke font answers to.</summary>
        public static string[] Names { get; } = ["simplex", "Std"];

        /// <summary>The width of a text with cap height 1.</summary>
        public static double Width(string text)
            => Math.Max(0, (text ?? "").Sum(c => c == ' ' ? 4 : 5) - 1) / 6.0;

        /// <summary>The strokes of a text: glyph points (cap height 1, baseline start at the origin) mapped by map.</summary>
        public static List<Pline> GetStrokes(string text, Func<double, double, Point2> map)
        {
            var list = new List<Pline>();
            double x = 0;
            foreach (char c in text ?? "")
            {
                if (!sGlyphs.TryGetValue(char.ToUpperInvariant(c), out var g)) g = sGlyphs['?'];
                foreach (var stroke in g.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    var pl = new Pline();
                    for (int i = 0; i + 1 < stroke.Length; i += 2)
                        pl.Add(map((x + stroke[i] - '0') / 6.0, (stroke[i + 1] - '0') / 6.0));
                    list.Add(pl);
                }
                x += c == ' ' ? 4 : 5;
            }
            return list;
        }

        // Each glyph: strokes separated by blanks, each stroke a run of points written as two digits x y.
        static readonly Dictionary<char, string> sGlyphs = new()
        {
            [' '] = "", ['0'] = "0040460600 0046", ['1'] = "152620 1030", ['2'] = "064643030040", ['3'] = "06464000 0343",
            ['4'] = "060343 4640", ['5'] = "460603434000", ['6'] = "460600404303", ['7'] = "064610", ['8'] = "0040460600 0343",
            ['9'] = "004046060343", ['A'] = "002640 1333", ['B'] = "000636443303 3342413000", ['C'] = "46060040",
            ['D'] = "00062644422000", ['E'] = "46060040 0333", ['F'] = "460600 0333", ['G'] = "460600404323",
            ['H'] = "0006 4046 0343", ['I'] = "0646 2620 0040", ['J'] = "46400002", ['K'] = "0006 460340", ['L'] = "060040",
            ['M'] = "0006234640", ['N'] = "00064046", ['O'] = "0040460600", ['P'] = "0006464303", ['Q'] = "0040460600 2240",
            ['R'] = "000646430340", ['S'] = "460603434000", ['T'] = "0646 2620", ['U'] = "06004046", ['V'] = "062046",
            ['W'] = "0610233046", ['X'] = "0046 0640", ['Y'] = "062346 2320", ['Z'] = "06460040", ['-'] = "0343",
            ['+'] = "0343 2125", ['.'] = "2021", [','] = "2110", [':'] = "2122 2425", ['/'] = "0046", ['('] = "36242230",
            [')'] = "16242210", ['='] = "0242 0444", ['°'] = "1525261615", ['×'] = "1133 1331", ['%'] = "0046 0515 3141",
            ['?'] = "0546442221 2021",
        };
    }
}
