/*
 * Builds the property panel for a 2D text entity in the Edit2D drawing. Make returns null unless
 * the Edit2D permit is on. GetUI adds position, height, text and a "To Plines" button, then angle,
 * X scale, oblique, alignment and font controls inside a collapsed expander, and finally a
 * select-all entry. The position controls bind by name to PosX and PosY, and the font chooser
 * binds to Font, which converts between the font name stored on the text and its index in
 * VectorFont.Names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using IOP = System.IO.Path;
using WPF = System.Windows.Controls;
using XText = System.Windows.Documents.Run;
using XLink = System.Windows.Documents.Hyperlink;
using XPos = System.Windows.Documents.TextPointer;
using WDoc = System.Windows.Documents.FlowDocument;

using static System.Math;
using static System.Reflection.BindingFlags;


namespace Flux
{
  //============================================================================
  //============================================================================
  //======= Glob UI descriptions for Edit2D entities/constraints ==============
  //============================================================================
  //============================================================================
  internal class E2TextGlob : Glob
	{
	  readonly E2Text				mText;

	  E2TextGlob(E2Text text):
      base(text) => mText = text;

    public static E2TextGlob Make(E2Text text)
    {
      if (!Permit.Edit2D)
        return null;

      return new(text);
    }

	//--------------------------------------------------------------------------
	public override void GetUI(List<GElement> set)
	{
      // Both position controls take their range from the drawing's full bound after InflatedF(2),
      // so the text can be moved a little past the current drawing extents.
      Bound2 bb = mText.Dwg.FullBound.InflatedF(2);

      Number(EGTag.PositionX, nameof(PosX), bb.XMin, bb.XMax).GangIfSame = true;
      Number(EGTag.PositionY, nameof(PosY), bb.YMin, bb.YMax).GangIfSame = true;
      Number(EGTag.TextSize, "Height", 1, 999, 1, -1, 0, false, mText);
      Text(EGTag.Text, "Text", 0, mText);
      Button("To Plines", ToPlines);
      using (new Expander(this, EGTag.More, false))
      {
        Number(EGTag.Angle, "Angle", -TAU, TAU, 1, -1, 0, false, mText);
        Number(EGTag.XScale, "XScale", 0.2, 5, .1, -1, 0, false, mText);
        Number(EGTag.Oblique, "Oblique", -PI/3, PI/3, 1, -1, 0, false, mText);
        Choices(EGTag.TextAlignment, "Alignment", false, false, mText);
        Choices(EGTag.Font, nameof(Font), nameof(Fonts), false, false);
      }

      Selection(EGTag.SelectAllText, SelectText);
		}

	  double PosX
		{
		  get => mText.Pt.X;
		  // Point2 is replaced as a whole, so each setter reads the other coordinate through its
		  // getter to keep it unchanged.
		  set => mText.Pt = new Point2(value, PosY);
		}
	  double PosY
		{
		  get => mText.Pt.Y;
		  set => mText.Pt = new Point2(PosX, value);
		}

    void ToPlines()
    {
      var dwg = mText.Dwg;

      // The outlines are read from the text before the text is removed. Each outline becomes its
      // own E2Pline.
      dwg.Entities.AddRange(mText.Plines.Select(pl => new E2Pline(pl)));
      dwg.Entities.Remove(mText);
    }

	  int Font
		{
		  get => Fonts.IndexOf(mText.Fontname);
		  // The Choices control works with list positions, so the setter stores the name found at
		  // that position in the shared font list.
		  set => mText.Fontname = Fonts[value];
		}
	  static string[] Fonts => VectorFont.Names;

    /// <summary>
    /// This selects every E2Text in the drawing, not only the one this panel edits.
    /// </summary>
    void SelectText () => BHub.Selection = mText.Dwg.Entities.OfType<E2Text>().ToList();
	//--------------------------------------------------------------------------
	}
}
