using Flux;

namespace Flux.Tests;

public class TextsTests
{
	enum ETestKind { SelectSimilar, KB40Part, UI_Hold, BCDeposit }

	// Enum entries are keyed by the enum's name: this stands for Flux.EGTag (whose file is not in the build yet)
	enum EGTag { AngleD, SelectSimilar, Width }

	[Fact]
	public void EntriesAreFormattedWithTheirArguments()
	{
		Assert.Equal("Bend 5", 263.XL(5));
		Assert.Equal("3 copies", "XL2589".XLFormat(3));
		Assert.Equal("Bend 2 of 7", "Bend {0} of {1}".XL(2, 7));   // text that is no key is formatted too
		// With no arguments the text is not formatted, and its placeholder stays.
		Assert.Equal("Bend {0}", 263.XL());                        // no arguments: the text as it is
		// Braces that hold no number are left as they are, and formatting does not throw.
		Assert.Equal("50% {x}", "50% {x}".XL(1));                   // braces that are no placeholders
	}

	[Theory]
	[InlineData(355, 6)]   // LineMaker: X, Y, dX, dY, Length, Angle
	[InlineData(603, 7)]   // TruetypeMaker: X, Y, Angle, Size, Tolerance, Font, Text
	[InlineData(3589, 5)]  // TextMaker: X, Y, Height, Angle, Text
	[InlineData(3521, 5)]  // Curve2PMaker: Radius, X, Y, dX, dY
	[InlineData(0, 0)]     // a tool without input boxes
	public void ToolInputsSplitIntoOneLabelPerBox(int id, int boxes) =>
		Assert.Equal(boxes, id.XLSplit().Length);

	[Fact]
	public void SplitTranslatesEachPart()
	{
		// A comma splits keys, and each key is translated. Plain words are split at spaces.
		Assert.Equal(["Table", "Wagon"], "XLSSTable.1.Table,XLSSTable.1.Wagon".XLSplit());
		Assert.Equal(["Low", "Normal", "Default"], "Low Normal Default".XLSplit());
		Assert.Equal(["Left", "Right"], 4761.XLSplit(2));
		Assert.Equal(["X first", "Y first"], MiscExtensions.XLSplit(4740));
	}

	[Fact]
	public void TextThatIsNoKeyPassesThrough()
	{
		Assert.Equal("60 Name #Ebenen", "60 Name #Ebenen".XL());
		// null gives the empty string.
		Assert.Equal("", ((object)null).XL());
		Assert.Equal("XL99999", 99999.XL());                        // a missing entry shows its number
		// The "XL" + number shown for a missing entry is not itself a key, so translating it again
		// keeps it.
		Assert.Equal("XL99999", 99999.XL().XL());
		// "XL907" is the string form of entry 907.
		Assert.Equal(907.XL(), "XL907".XL());
	}

	[Fact]
	public void EveryTranslatedTextStaysUnchangedWhenTranslatedAgain()
	{
		using var stream = typeof(MiscExtensions).Assembly.GetManifestResourceStream("texts.txt");
		using var reader = new StreamReader(stream!);
		int count = 0;
		for (string line; (line = reader.ReadLine()) != null;)
		{
			if (line.Length == 0 || line[0] == '#')
				continue;
			// The key ends at the first tab. A line with no tab makes the range throw.
			string key = line[..line.IndexOf('\t')];
			string text = int.TryParse(key, out int id) ? id.XL() : key.XL();
			// No translated text may itself be a key, or a second translation would change it.
			Assert.Equal(text, text.XL());
			count++;
		}
		// This guards against a missing or cut-short resource passing with a few lines.
		Assert.True(count > 500);
	}

	[Fact]
	public void EnumValuesShowTheirEntryOrTheirNameInWords()
	{
		Assert.Equal("Angle", EGTag.AngleD.XL());                   // entry "EGTag.AngleD"
		Assert.Equal("Select similar", EGTag.SelectSimilar.XL());   // no entry: the name in words
		// In the name in words, runs of capitals and digits stay together, an underscore is a
		// break, and later words go lower case.
		Assert.Equal("KB40 part", ETestKind.KB40Part.XL());
		Assert.Equal("UI hold", ETestKind.UI_Hold.XL());
		Assert.Equal("BC deposit", ETestKind.BCDeposit.XL());
		Assert.Equal("Group", ((object)(XString)6441).XL());        // XString values are entry numbers
		Assert.Equal("Attachments", EStr.Attachments);
		// An enum value with no tooltip entry gives null.
		Assert.Null(EGTag.Width.TT());
	}
}

public class ShippedTextsAndArtTests
{
	[Fact]
	public void TextsThePanelsAndMessagesAskForAreShipped()
	{
		Assert.Equal(["Yes", "No"], new[] { 130.XL(), 131.XL() });   // MsgBox's Yes/No buttons
		// JobBar's BigChooser on removing a nested part: three choices, each a title and its description
		var choices = Enumerable.Range(0, 6).Select(a => MiscExtensions.XL(a + 6230)).ToList();
		Assert.Equal(["Delete the patterns", "Remove the part from the patterns", "Cancel"], new[] { choices[0], choices[2], choices[4] });
		int[] ids = [175, 363, 399, 475, 476, 477, 480, 481, 482, 483, 484, 630, 739, 798, 799, 820, 1052, 1159, 2579, 2580, 2581,
			4403, 4899, 4900, 4901, 4902, 6004, 6006, 6015, 6016, 6057, 6065, 6402, 6406];
		// A missing entry shows as "XL" plus its number, so that prefix marks it.
		Assert.All(ids, id => Assert.False(id.XL().StartsWith("XL"), $"entry {id} is missing"));
		Assert.Equal("Add a clamp", "XLBend.1.ClampAdd".XL());
		Assert.Equal("The thickness cannot be changed to 3", 484.XL(3));
	}

	[Fact]
	public void PicturesIconsAndTemplatesThePanelsLoadAreShipped()
	{
		foreach (var shape in Enum.GetValues<ShapeId>().Where(s => s != ShapeId.None))
			Assert.True(BA.ExistsRead($"wad:ui/shapes/{(int)shape}.vdwg"), $"shape {shape}");   // UI.GetShapeImage
		foreach (var pattern in Enum.GetValues<EPattern>())
			Assert.True(BA.ExistsRead($"wad:ui/patterns/{pattern}.vdwg"), $"pattern {pattern}");  // UI.GetPatternImage
		string[] art = ["info/ApproachLen.vdwg", "info/EscAng.vdwg", "icons/12/white-pin-in.png", "icons/12/white-pin-out.png",
			"icons/16/bold.png", "icons/16/italic.png", "icons/16/centeralign.png", "icons/16/expand-up-gray.png",
			"icons/16/error.png", "icons/16/warning.png", "icons/16/prebend.png", "icons/16/coin.png", "icons/24/circle-plus.png",
			"icons/32/link.png", "icons/32/viewdetails.png", "icons/doc/2dpart.png"];
		Assert.All(art, name => Assert.True(BA.ExistsRead(UI.ImageRoot + name), name));
		// the navigators' slider templates, which App.Main merges into the application's resources
		using var res = new System.Resources.ResourceReader(typeof(ShapeMaker).Assembly.GetManifestResourceStream("Flux.g.resources")!);
		Assert.Contains("app/slidertemplates.baml", res.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key));
	}
}
