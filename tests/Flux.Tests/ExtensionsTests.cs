/*
 * Checks string and collection helper extensions with small literal inputs: natural,
 * case-insensitive comparison, CSV splitting, range and number parsing, and sequence utilities.
 * Each assertion fixes one rule, including null, empty and out-of-order input.
 */
namespace Flux.Tests;

public class ExtensionsTests
{
    [Fact]
    public void CompareIsNaturalAndIgnoresCase()
    {
        // Digit runs compare by value, so 9 sorts before 10.
        Assert.True(BStringExtensions.Compare("V9", "V10") < 0);
        // v010 is 10, above 9, whatever its leading zero and letter case.
        Assert.True(BStringExtensions.Compare("v010", "V9") > 0);
        Assert.Equal(0, BStringExtensions.Compare("Die 30", "DIE 30"));
        // Null sorts before any string, and a prefix before the longer string.
        Assert.True(BStringExtensions.Compare(null, "a") < 0);
        Assert.True(BStringExtensions.Compare("ab", "ab1") < 0);
    }

    [Fact]
    public void StringParsing()
    {
        // Quoted fields keep their commas, doubled quotes become one quote, spaces around unquoted
        // fields are dropped, and a trailing comma gives an empty last field.
        Assert.Equal(new[] { "a", "b,c", "say \"hi\"", "" }, "a , \"b,c\",\"say \"\"hi\"\"\",".SplitCSV());
        Assert.True("2-10".TryParseRange(out int min, out int max));
        Assert.Equal((2, 10), (min, max));
        Assert.True(" 7 ".TryParseRange(out min, out max));
        Assert.Equal((7, 7), (min, max));
        // A range with min above max is refused.
        Assert.False("10-2".TryParseRange(out _, out _));
        Assert.False("x".TryParseRange(out _, out _));
        Assert.Equal(2.5, " 2.5 ".ToDouble());
        Assert.Equal(-1, "abc".ToDouble(-1));
        Assert.Equal("Corner Radius", "CornerRadius".UnCamel());
        Assert.Equal("NC Name", "NCName".UnCamel());
        Assert.Equal("it's", "'it's'".Unquote());
        Assert.True("Hello".StartsWithIC("hE") && "abc".EqualsIC("ABC") && !((string)null).ContainsIC("a"));
    }

    [Flags]
    enum EFl { A = 1, B = 2, C = 4 }

    [Fact]
    public void SequenceRules()
    {
        int[] a = [3, 3, 5, 3];
        Assert.Equal(3, a.Final());
        Assert.Null(new List<string>().Final());
        Assert.Equal(2, a.IndexOf(5));
        Assert.Equal(-1, a.IndexOf(9));
        // Split starts a new run wherever the predicate fails between neighbours: 3 3 | 5 | 3.
        Assert.Equal(new[] { 2, 1, 1 }, a.Split((x, y) => x == y).Select(r => r.Count));
        // After(3) yields the items after the first 3, [3, 5, 3], so skipping one leaves [5, 3].
        Assert.Equal(new[] { 5, 3 }, a.After(3).Skip(1));
        Assert.Equal("b", new List<string> { "a", "b", "c" }.Prev("c"));
        Assert.Null(new List<string> { "a" }.Prev("a"));
        Assert.Equal(-1.0, new double[0].MaxOrDefault(x => x, -1));
        Assert.Equal(1, new[] { 4.0, 1, 1 }.MinIndex(x => x));
        Assert.Equal(new[] { 3, 5, 3 }, a.RemoveAt(0));
        Assert.True(a.IsSupersetOf([5, 3]) && !a.IsSupersetOf([4]));
        var list = new List<int> { 1, 2, 3, 4 };
        // RemoveIf returns how many items it removed and changes the list in place.
        Assert.Equal(2, list.RemoveIf(x => x % 2 == 0));
        Assert.Equal(new[] { 1, 3 }, list);
        Assert.True((EFl.A | EFl.C).HasAny(EFl.B | EFl.C) && (EFl.A).HasNone(EFl.B | EFl.C));
    }
}
