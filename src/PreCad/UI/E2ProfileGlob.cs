/*
 * Builds the property panel for an extrudable profile entity. The constructor normalizes the
 * profile. GetUI binds text boxes to this glob's ExtrudeLength and to the profile's K-factor,
 * thickness and radius, and adds an extrude button and a segment navigator. Extruding copies the
 * length into the profile, builds a part named after the owning drawing, folds it to 3D and opens
 * it for editing. ExtrudeLength is static, so the last entered length carries over to every
 * profile panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using IOP = System.IO.Path;
using DP = System.Drawing.Point;

using static System.Math;

using static Flux.Theme;
using static Flux.Hub;
using static Flux.Lux;

namespace Flux
{
  internal class E2ProfileGlob : Glob
  {
    readonly Profile    mProfile;
    readonly E2Profile  mEP;

    public E2ProfileGlob (E2Profile entProfile) : base(entProfile)
    {
      mEP = entProfile;
      mProfile = mEP.Profile;
      mProfile.Normalize();
    }

    public override void GetUI (List<GElement> set)
    {
      set.Add(new GTextBox(EGTag.ExtrudeLength, this, nameof(ExtrudeLength), 20, 5000, 1) { ToolTip = 386 });
      set.Add(new GTextBox(EGTag.ProfileKFactor, mProfile, nameof(Profile.KFactor), .01, .99, .01));
      set.Add(new GTextBox(EGTag.Thickness, mProfile, nameof(Profile.Thickness), .1, 25, .1));
      set.Add(new GTextBox(EGTag.Radius, mProfile, nameof(Profile.Radius), .01, 1000, .1));
      set.Add(new GButton(EGTag.Extrude, DoExtrude));
      set.Add(new GNavigate(GNavigate.EDir.Down, EGTag.PrSegments, SelectSeg) { ToolTip = 385 });
    }

    void DoExtrude ()
    {
      // Lengths of 10 or less do nothing.
      if (ExtrudeLength > 10)
      {
        mProfile.ExtrudeLength = ExtrudeLength;
        Part dwg = ExtensionsEx.MakeExtrudedDwg(mProfile);
        dwg.Info.Name = mEP.Dwg.Owner.Info.Name;
        dwg.DoFoldTo3D(EDoFlags.Default);
        Hub.Edit(dwg);
      }
    }

    void SelectSeg ()
    {
      // Segment selection needs the entity's view to be an E2ProfileVM, which supplies the segment
      // index. Otherwise the selection is left unchanged.
      if (Lux.FindVMByObj(mEP) is E2ProfileVM vm)
        BHub.Selection = new PrSegProxy(mEP, vm.NSeg);
    }

    static double ExtrudeLength { get; set; } = 400;
  }
}
