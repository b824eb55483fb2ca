/*
 * Builds a two-segment profile only from typed values: base and flange lengths, thickness, angle
 * and bend radius. Mouse input does nothing. Enter with both lengths nonzero creates the profile
 * using the owner's material name, adds it to the drawing and marks an undo step. After that, or
 * on any key other than Enter, keyboard mode ends and focus leaves the panel.
 */
namespace Flux;

using System.Windows.Input;

/// <summary>Add a profile entity from typed base, flange, thickness, angle and radius.</summary>
internal sealed class ProfileMaker : DwgWidget {
  public ProfileMaker(Drawing2 dwg) : base(dwg, EMode.Profile, 1, 7501, 7502) {
    SetInputType(3, EWidgetInput.Angle);
  }

  protected override void Completed() { }

  protected override void DrawMore() { }

  protected override void OnMouse(int phase, bool click) { }

  protected internal override void PanelKeyPressed(Key key) {
    if (key == Key.Enter) {
      // Enter with a zero length returns before keyboard mode is cleared, so typing can continue.
      if (mBase == 0 || mFlange == 0) return;
      mProfile = new Profile(Dwg.Owner.MatlName, mThick) { Radius = mRadius };
      // Both segments share one angle, passed to PrSeg in degrees.
      mProfile.Segments.Add(new PrSeg(mProfile, mBase, mAngle.R2D(), double.NaN, 0, 1, 0));
      mProfile.Segments.Add(new PrSeg(mProfile, mFlange, mAngle.R2D(), double.NaN, 0, 1, 0));
      AddProfile();
    }
    KeyboardMode = false;
    FocusOnPanel(false);
  }

  protected override void TypedIn(int box, double value) {
    switch (box) {
    case 0: mBase = value; break;
    case 1: mFlange = value; break;
    case 2: mThick = value; break;
    case 3: mAngle = value; break;
    case 4: mRadius = value; break;
    }
  }

  void AddProfile() {
    if (mProfile?.Segments.IsBlank() == true) return;
    Dwg.Entities.Add(new E2Profile(mProfile));
    Undo.Mark(Mode.XL());
  }

  double mBase, mFlange, mThick, mRadius, mAngle;
  Profile mProfile;
}
