/*
 * Property panel for one dimension. Style fields appear only for non-generic dimensions and are
 * filtered by dimension type, and a command selects every dimension in the drawing. TxtPos
 * converts between the text-position enum and a choice index, and TextPosChoices lists the
 * translated enum names for that choice.
 */
#region

#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

#endregion

namespace Flux
{
  internal class E2DimensionGlob : Glob
  {
    public E2DimensionGlob(E2Dimension dim) : base(dim)
    {
      // Enum.GetValues returns values sorted by value, so choice index i matches enum value i only
      // when the values run 0..n-1.
      TextPosChoices = Enum.GetValues<Sheaf.EDimTextPos>().Select(e => e.XL()).ToList();
      mDim = dim;
    }

    public override void GetUI(System.Collections.Generic.List<GElement> set)
    {
      var type = mDim.DimType;
      if (type != E2Dimension.EKind.Generic)
      {
        using (new Expander(this, EGTag.DimStyle, false))
        {
          // Angular dimensions get no arrow size or extend, labels get no extend, offset, text
          // size or text position, radius dimensions get no offset, and hole lists get no text
          // position.
          if (type != E2Dimension.EKind.Angular)
          {
            Number(EGTag.DimArrowSz, "ArrowSize", 1, 100, 1, obj: mDim);
            if (type != E2Dimension.EKind.Label)
              Number(EGTag.DimExtend, "Extend", 0, 100, 1, obj: mDim);
          }

          if (type != E2Dimension.EKind.Radius && type != E2Dimension.EKind.Label)
            Number(EGTag.DimOffset, "Offset", 0, 100, 1, obj: mDim);

          if (type != E2Dimension.EKind.Label)
            Number(EGTag.DimTxtSz, "TxtSize", 1, 100, .1, obj: mDim);

          if (type != E2Dimension.EKind.ListOfHoles && type != E2Dimension.EKind.Label)
            Choices(EGTag.DimTxtPos, "TxtPos", "TextPosChoices", false);
        }
      }
      Selection(EGTag.SelectAllDimensions, SelectDimensions);
    }

    private void SelectDimensions()
    {
      BHub.Selection = Dwg.Entities.OfType<E2Dimension>().ToList();
    }

    private int TxtPos
    {
      get => (int) mDim.TxtPos;
      set => mDim.TxtPos = (Sheaf.EDimTextPos) value;
    }

    private Drawing2 Dwg => mDim.Dwg;

    private List<string> TextPosChoices;
    private readonly E2Dimension mDim;
  }
}
