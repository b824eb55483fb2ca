/*
 * Places a text entity whose position, height, angle and string come from the mouse and boxes 0–4.
 * Ent builds the entity lazily, copying the last text in the drawing if there is one so its style
 * carries over. Completion adds it if its text is not blank. While active, the current layer
 * switches to the first reference layer and is restored on detach.
 */
namespace Flux;
using System.Linq;

using static UIModeName;

/// <summary>Text maker.</summary>
internal class TextMaker : DwgWidget {
  public TextMaker(Drawing2 dwg) : base(dwg, Text, 1, 3588, 3589) {
    SetInputType(3, EWidgetInput.Angle);
    SetInputType(4, EWidgetInput.Text);
    KeyboardMouseTandem = true;
    TypingShiftsPhase = false;
    TArg[4] = Txt;
  }

  public override void Attach() {
    base.Attach();
    // Only the first Reference layer is used. With none, or if it is already current, no previous
    // layer is kept.
    mMarkLayer = Dwg.Layers.FirstOrDefault(a => a.Use == Layer2.EUse.Reference);
    if (mMarkLayer is null || mMarkLayer == Dwg.CurrentLayer) return;
    mPrevLayer = Dwg.CurrentLayer;
    ModeBar.It.SetLayer(mMarkLayer);
  }

  public override void Detach() {
    base.Detach();
    // The previous layer comes back only if the reference layer is still current, so a layer
    // changed meanwhile is left alone.
    if (mPrevLayer is not null && mMarkLayer == Dwg.CurrentLayer)
      ModeBar.It.SetLayer(mPrevLayer);
  }

  /// <summary>Add text to drawing</summary>
  protected override void Completed() {
    if (mEnt is not null && !mEnt.Text.IsBlank()) {
      // A cloned entity may carry another layer, so it is moved to the current one before adding.
      if (mEnt.Layer != Dwg.CurrentLayer)
        mEnt.Layer = Dwg.CurrentLayer;
      Dwg.Entities.Add(mEnt);
    }
    // Clearing mEnt makes the next Ent access build a fresh entity.
    mEnt = null;
  }

  protected override void DrawMore() {
    Ent.Plines.ForEach(Lux.DrawPline);
  }

  protected override void OnMouse(int phase, bool click)
    => Set(0, Ent.Pt = P0, click);

  protected override void TypedIn(int box, double value) {
    switch (box) {
    case 0: Ent.Pt = P0 = P0.WithX(value); break;
    case 1: Ent.Pt = P0 = P0.WithY(value); break;
    case 2: Ent.Height = value; break;
    case 3: Ent.Angle = value; break;
    }
  }

  protected override void TypedIn(int box, string value) {
    if (box == 4)
      Ent.Text = Txt = value;
  }

  E2Text Ent {
    get {
      if (mEnt == null) {
        var str = TArg[4];
        if (Dwg.Entities.LastOrDefault(e => e is E2Text) is E2Text pt) {
          mEnt = pt.Clone<E2Text>();
          mEnt.Text = str;
        } else
          mEnt = new(str, P0, 12, "simplex", 0, false) {
            XScale = 1, Oblique = 0, Alignment = ETextAlign.MC
          };
        // Boxes 2 and 3 are refreshed so they show the new or cloned height and angle.
        Set(2, mEnt.Height, true);
        Set(3, mEnt.Angle, true);
      }
      return mEnt;
    }
  }

  /// <summary>
  /// Static, so the last typed string is offered the next time the tool opens.
  /// </summary>
  static string Txt = "Sample";
  E2Text mEnt;
  Layer2 mMarkLayer;
  Layer2 mPrevLayer;
}
