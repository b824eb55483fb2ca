namespace Flux;

/// <summary>Code 128 bar codes (code set B: printable ASCII): the widths of the alternating bars and spaces</summary>
public static class Code128
{
    /// <summary>The bar/space widths (in modules) of each symbol value 0..106 (106 = stop)</summary>
    static readonly string[] sPatterns =
    [
        "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
        "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
        "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
        "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
        "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
        "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
        "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
        "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
        "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
        "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
        "114131", "311141", "411131", "211412", "211214", "211232", "2331112",
    ];
    const int kStartB = 104, kStop = 106;

    /// <summary>The symbol values: start B, the characters (outside ' '..'~' become '?'), the check value, stop</summary>
    public static List<int> GetSymbols(string text)
    {
        var list = new List<int> { kStartB };
        foreach (var c in text)
            list.Add(c >= ' ' && c <= '~' ? c - ' ' : '?' - ' ');
        int sum = kStartB;
        for (int i = 1; i < list.Count; i++)
            sum += i * list[i];
        list.Add(sum % 103);
        list.Add(kStop);
        return list;
    }

    /// <summary>The widths of bar, space, bar... in modules, from the start to the stop's final bar</summary>
    public static List<int> GetWidths(string text)
        => GetSymbols(text).SelectMany(s => sPatterns[s]).Select(c => c - '0').ToList();
}
