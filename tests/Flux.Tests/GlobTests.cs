/*
 * Tests the DEval expression evaluator: precedence, unit conversion, degree and radian modes, and
 * the status it reports for bad input. Also tests PropMemo, which sets a member for the span of a
 * using block and then restores it, and Type.CommonBase. The last test covers the static hooks
 * that carry the UI unit into evaluation and the default unit into new parts. The Eval helper
 * fails the test on any status but OK, so theory rows give only expected numbers.
 */
using Flux;

namespace Flux.Tests;

public class GlobTests
{
    static double Eval(string text, bool degrees = false, EUnit unit = EUnit.MM)
    {
        Assert.Equal(DEval.EStatus.OK, new DEval { Degrees = degrees, Unit = unit }.Evaluate(text, out var v));
        return v;
    }

    /// <summary>
    /// Worked case: "-2^2+2^3^0" is -(2^2) + 2^(3^0) = -4 + 2 = -2, so power binds tighter than
    /// unary minus and groups right to left. Grouping left to right would give -3.
    /// </summary>
    [Theory]
    [InlineData("12.5+3*2", 18.5)]
    [InlineData("(12.5+3)*2", 31)]
    [InlineData("10-4-3", 3)]
    [InlineData("12/4/3", 1)]
    [InlineData("-2^2+2^3^0", -2)]
    [InlineData(" 2 * -(1.5e1 - 5) ", -20)]
    [InlineData("sqrt(16)+abs(-1)+pi-pi", 5)]
    public void EvaluatesWithPrecedenceAndParentheses(string text, double expected) =>
        Assert.Equal(expected, Eval(text), 9);

    [Fact]
    public void ConvertsUnitsToTheShownUnit()
    {
        // 1in is 25.4, so 1in + 10mm = 35.4 mm and 1m + 10cm = 1100 mm. In inches, 1' + 1" = 13
        // and 50.8mm = 2.
        Assert.Equal(35.4, Eval("1in+10mm"), 9);
        Assert.Equal(1100, Eval("1m+10cm"), 9);
        Assert.Equal(13, Eval("1'+1\"", unit: EUnit.Inch), 9);
        Assert.Equal(2, Eval("50.8mm", unit: EUnit.Inch), 9);
        // angles: degrees when Degrees is set, else radians
        Assert.Equal(0.5, Eval("sin(30)", degrees: true), 9);
        Assert.Equal(180, Eval("pi rad", degrees: true), 9);
        Assert.Equal(Math.PI / 2, Eval("90°"), 9);
        Assert.Equal(45, Eval("atan(1)", degrees: true), 9);
    }

    [Theory]
    [InlineData("", DEval.EStatus.Empty)]
    [InlineData("2+", DEval.EStatus.SyntaxError)]
    [InlineData("(2+3", DEval.EStatus.SyntaxError)]
    [InlineData("2 3", DEval.EStatus.SyntaxError)]
    [InlineData("3 parsecs", DEval.EStatus.UnknownName)]
    [InlineData("foo(2)", DEval.EStatus.UnknownName)]
    [InlineData("1/(2-2)", DEval.EStatus.MathError)]
    [InlineData("sqrt(-1)", DEval.EStatus.MathError)]
    public void ReportsErrors(string text, DEval.EStatus status)
    {
        Assert.Equal(status, new DEval { Unit = EUnit.MM }.Evaluate(text, out var v));
        // Every failing status also sets the output to NaN.
        Assert.True(double.IsNaN(v));
    }

    class Holder
    {
        public int Count = 1;
        public static string Mode = "a";
    }

    [Fact]
    public void PropMemoRestoresInstanceAndStaticMembers()
    {
        var h = new Holder();
        // Each memo restores the value its member had when the memo was made, so the 7 written
        // inside the block is undone as well.
        using (new PropMemo(h, nameof(Holder.Count), 5))
        using (new PropMemo(typeof(Holder), nameof(Holder.Mode), "b"))
        {
            Assert.Equal(5, h.Count);
            Assert.Equal("b", Holder.Mode);
            h.Count = 7;
        }
        Assert.Equal(1, h.Count);
        Assert.Equal("a", Holder.Mode);
        // An unknown member name throws when the memo is created.
        Assert.Throws<MissingMemberException>(() => new PropMemo(h, "Nope", 1));
    }

    [Fact]
    public void CommonBaseIsTheNearestSharedClass()
    {
        Assert.Equal(typeof(IOException), typeof(FileNotFoundException).CommonBase(typeof(DirectoryNotFoundException)));
        Assert.Equal(typeof(object), typeof(string).CommonBase(typeof(Holder)));
    }

    [Fact]
    public void TypedLengthsGoToTheUnitTheUIShows()
    {
        var old = Hub.GetUIUnit;
        // The hook is static and shared by every test, so it is put back in finally. A bare number
        // is then read in inches: 25.4mm gives 1, plus 1, makes 2.
        Hub.GetUIUnit = () => EUnit.Inch;                               // as UI.Init joins it to UI.Unit
        try { Assert.True(new DEval().Evaluate("25.4mm+1", out var v) == DEval.EStatus.OK && v == 2, "in inch"); }
        finally { Hub.GetUIUnit = old; }

        var unit = FX.DefaultUnit;
        FX.DefaultUnit = EUnit.Inch;                                    // the settings' unit
        try { Assert.Equal(EUnit.Inch, new Part().Info.Unit); }         // a new part shows it (DocumentTab.Activate)
        finally { FX.DefaultUnit = unit; }
    }
}
