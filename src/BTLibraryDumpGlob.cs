/*
 * Browses a tool library inside the current part's drawing, one tool at a time. GetUI sets up the
 * layers, draws the first tool and offers a name chooser plus a mapping text. Picking a name
 * through Id redraws the drawing and refreshes that text. Display clears every entity first, so
 * the drawing holds only the current tool and its overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EGTag = Flux.EElem;
using static Flux.BA;

namespace Flux
{
    //#################################################################################################
    internal class BTLibraryDumpGlob: Glob
    {
        readonly BTool[] mTools;
        readonly Drawing2 mDwg;
        BTool mTool;
        readonly Dictionary<string, string> mMap = BendMachine.GetStdToolmap("trumpf-dld");
        public BTLibraryDumpGlob(BToolLibrary lib) : base(lib)
        {
            mTools = lib.Tools.ToArray();
            // The library needs at least one tool, since the first one is shown when the UI is
            // built.
            mTool = mTools[0];
            mDwg = PartEditor.Current.Part.Dwg;
        }

        public override void GetUI(List<GElement> set)
        {
            // The layers must exist before Display runs, since Display finds Cons, Tip and Holder
            // by name and First throws if one is missing.
            mDwg.Layers[0] = new Layer2("0", Flux.Color32.Gray(160));
            mDwg.Layers.Add(new Layer2("Cons", Flux.Color32.Blue));
            mDwg.Layers.Add(new Layer2("Tip", Flux.Color32.Black));
            mDwg.Layers.Add(new Layer2("Holder", Flux.Color32.DarkGreen, Flux.ELType.Line));
            Display(mTool);
            Choices(EGTag.Name, nameof(Id), nameof(Names));
            Text(EGTag.Comments, nameof(Mapped));
        }

        string[] Names => mTools.Select(a => a.Name).ToArray();
        int Id { 
            get => Names.IndexOf(mTool?.Name);
            set
            {
                Display(mTool = mTools[value]);
                DataToScreen(EGTag.Comments);
            }
        }
        string Mapped
        {
            get
            {
                // The full name is tried first and the short name only as a fallback, and no entry
                // gives empty text. The setter ignores input, so the field only shows the mapping.
                if (!mMap.TryGetValue(mTool.Name, out var s))
                    mMap.TryGetValue(mTool.ShortName, out s);
                return s ?? "";
            }
            set { }
        }
        void Display(BTool t)
        {
            mDwg.Entities.Clear();
            mDwg.Add(t.Shape[0]);
            Layer2 la = mDwg.Layers.First(a => a.Name == "Cons");
            Layer2 lt = mDwg.Layers.First(a => a.Name == "Tip");
            Layer2 lh = mDwg.Layers.First(a => a.Name == "Holder");
            mDwg.Entities.Add(new E2Pline(Pline.MakeLine(-20, 0, 20, 0)) { Layer = la});
            mDwg.Entities.Add(new E2Pline(Pline.MakeLine(0, -10, 0, 10)) { Layer = la});
            // This is the tip level: an upper tool with Height 100 gives y0 = -100, and a lower
            // one gives +100.
            double y0 = t.Height * (t.IsUpper ? -1 : 1);
            mDwg.Entities.Add(new E2Pline(Pline.MakeLine(-60, y0, 60, y0)) { Layer = la });
            Bound2 bo = new Bound2(t.Shape);

            if (t is BPunch P)
            {
                // Draws an arc of Radius resting on y0 that ends at half the angle from the
                // vertical. For example, Angle 90 puts b at 225° and d at -45°, and the 10-unit
                // flanks run along the tangents there.
                float a4 = P.Angle.D2R()/2;
                Point2 c = Geo.P2(0, y0 + P.Radius);
                Point2 b = c.RadialMove(P.Radius, MathF.PI+a4);
                Point2 d = c.RadialMove(P.Radius, -a4);
                Point2 bv = b.RadialMove(10, MathF.PI/2+a4);
                Point2 dv = d.RadialMove(10, MathF.PI / 2 - a4);
                Pline pl = new Pline();
                pl.Add(bv);
                pl.Add(b, c, true);
                pl.Add(d);
                pl.Add(dv);
                mDwg.Entities.Add(new E2Pline(pl) { Layer = lt });
                mDwg.Entities.Add(new E2Text($"H={P.Height}, R={P.Radius}, A={P.Angle}", Geo.P2(0, bo.YMin-10), 6, "Std") { Alignment = ETextAlign.Top,  Layer= lt});
            }
            if (t is BDie D)
            {
                // Draws a shoulder arc from its top point to angle a3, with a 10-unit flat and a
                // 10-unit flank. The shape is mirrored for the other shoulder, and both copies are
                // moved by YShift.
                double a3 = D.Angle.D2R()/2;
                double w3 = D.VWidth / 2;
                Point2 c = D.ShoulderCenter.Move(0, D.Height);
                Point2 b = c.RadialMove(D.Radius, MathF.PI / 2);
                Point2 d = c.RadialMove(D.Radius, a3);
                Point2 bv = b.RadialMove(10, MathF.PI);
                Point2 dv = d.RadialMove(10, -MathF.PI/2 + a3);
                Pline pl = new Pline();
                pl.Add(bv);
                pl.Add(b, c, false);
                pl.Add(d);
                pl.Add(dv);
                mDwg.Entities.Add(new E2Pline(pl.Clone().Move(D.YShift, 0)) { Layer = lt });
                pl = pl.Clone().Xform(Matrix2.HMirror);
                mDwg.Entities.Add(new E2Pline(pl.Clone().Move(D.YShift, 0)) { Layer = lt });
                mDwg.Entities.Add(new E2Text($"H={D.Height} W{D.VWidthBase.Round(1)}/{D.Angle} R{D.Radius}", Geo.P2(0, bo.YMin-20), 6, "Std") { Alignment = ETextAlign.Top, Layer = lt });
            }

            bo = mDwg.FullBound;
            // The zoom margin is a twentieth of the diagonal, for example 10 units for a 200-unit
            // diagonal.
            Lux.UIScene.TotalBound2 = bo.InflatedL(bo.Diagonal / 20);
            Lux.UIScene.ZoomExtents();
        }
    }
}
