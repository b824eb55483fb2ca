/*
 * Tests for parsing pipe-separated machine lines, string round trips through streams, and argument
 * checks on text runs and pixel figures.
 */
namespace Flux.Tests;

public class WidgetTests
{
    [Fact]
    public void MachineIndex_ReadsIdTypeName_SkippingCommentsAndIncompleteLines()
    {
        // Only lines with an id and a type are kept; fields are trimmed and any text after the
        // second pipe stays in the name.
        var list = MCIndex.Parse(["# id|type|name", "", " 7 | Bend | TruBend 5130", "12|Cut|L99|fibre", "no fields", "|Cut|nameless", "3|Fold|"]);
        Assert.Equal(["7", "12", "3"], list.Select(a => a.Id));
        Assert.Equal(["Bend", "Cut", "Fold"], list.Select(a => a.Type));
        Assert.Equal(["TruBend 5130", "L99|fibre", ""], list.Select(a => a.Name));
        Assert.Null(Machine.Get("no-such-machine", silent: true));
        Assert.False(list[0].Matches(null));
    }

    [Fact]
    public void Stream_StringsRoundTrip_AndMissingFileHasNoLines()
    {
        var stm = new MemoryStream();
        stm.Write("a|b");
        stm.Write("ünï\ncode");
        stm.Position = 0;
        Assert.Equal("a|b", stm.ReadString());
        Assert.Equal("ünï\ncode", stm.ReadString());
        // Reading past the last string throws.
        Assert.Throws<EndOfStreamException>(() => stm.ReadString());
        Assert.Empty(((Stream)null).ReadAllLines());
        // A trailing newline adds no empty line.
        Assert.Equal(["x", "y"], new MemoryStream("x\ny\n"u8.ToArray()).ReadAllLines());
        Assert.Null(stm.GetFilename());
    }

    [Fact]
    public void RichText_And_Figure_CheckTheirParts()
    {
        var tb = new FTextBlock([new(12, Color32.Black), new(11, Color32.Red, Bold: true)]);
        tb.AddRun("1. Part ", 0).AddRun("-3", 1);
        Assert.Equal("1. Part -3", tb.ToString());
        // Style index 2 is past the two styles given.
        Assert.Throws<ArgumentOutOfRangeException>(() => tb.AddRun("x", 2));
        // Two three-byte BGR pixels make a six-byte row, so two rows need twelve bytes.
        Assert.Equal(6, new Figure(Figure.EFmt.BGR, new byte[12], 2, 2, 6).Stride);
        Assert.Throws<ArgumentException>(() => new Figure(Figure.EFmt.BGR, new byte[11], 2, 2, 6));
        // Four-byte BGRA pixels need eight bytes per row, so a stride of six is refused.
        Assert.Throws<ArgumentException>(() => new Figure(Figure.EFmt.BGRA, new byte[16], 2, 2, 6));
    }
}
