namespace Flux
{
    public partial class FlatArranger
    {
        /// <summary>A cutting technology placed at a point and angle (its drawing's origin moved to Pt after turning by
        /// Angle about it), mirrored about the drawing's Y axis first when Mirrored.</summary>
        public class Placement : INotifyPropChanged
        {
            public Placement(IStepCollection tech, Point2 pt, double angle, bool mirrored = false)
            {
                Tech = OriginalTech = tech;
                Pt = pt;
                Angle = angle;
                Mirrored = mirrored;
            }

            /// <summary>The placement whose transform is xfm (a turn, maybe after a mirror, and a move)</summary>
            public static Placement FromXfm(IStepCollection tech, Matrix2 xfm)
            {
                bool mirrored = xfm.Determinant < 0;
                double angle = mirrored ? Math.Atan2(-xfm.M12, -xfm.M11) : Math.Atan2(xfm.M12, xfm.M11);
                return new Placement(tech, new Point2(xfm.DX, xfm.DY), angle, mirrored);
            }

            public IStepCollection Tech { get; set; }
            /// <summary>The technology as it was placed (the part's, or the group's)</summary>
            public IStepCollection OriginalTech { get; }
            public FlatArranger Owner { get; internal set; }
            public Point2 Pt { get => mPt; set { mPt = value; PFire(EProp.Edited); } }
            public double Angle { get => mAngle; set { mAngle = value; PFire(EProp.Edited); } }
            public bool Mirrored { get => mMirrored; set { mMirrored = value; PFire(EProp.Edited); } }
            Point2 mPt;
            double mAngle;
            bool mMirrored;
            /// <summary>The grain of the part's drawing (None when it has none)</summary>
            public EGrain Grain { get; set; }
            public bool IsColliding { get; set; }
            public bool IsMoving { get; set; }
            public bool IsSelected { get; set; }
            /// <summary>Number of the placement in its arranger (1 first), and of its part</summary>
            public int ID { get; set; }
            public int PartID => OriginalTech.Dwg?.Owner?.Info.NestID ?? 0;

            public bool IsPartPlacement => Tech is not FlatArranger;
            /// <summary>How many parts it places (a group's, or a common-line pair's)</summary>
            public int PartCount => Tech switch { FlatArranger fa => fa.PartCount, CLGroup cl => cl.PartCount, _ => 1 };
            /// <summary>The placements of single parts it stands for: itself, or those of its group</summary>
            public IEnumerable<Placement> Singles => Tech is FlatArranger fa ? fa.Children.SelectMany(a => a.Singles) : [this];
            public string PartName => IsPartPlacement ? OriginalTech.Dwg?.Owner?.DisplayName : null;

            public Matrix2 Xfm => (Mirrored ? Matrix2.HMirror : Matrix2.Identity) * Matrix2.Rotation(Angle) * Matrix2.Translation(Pt);
            public Matrix2 InvXfm => Xfm.GetInverse();

            /// <summary>Is the part's grain across the sheet's (turned by other than a multiple of 180° from it)?</summary>
            public bool GrainMismatch
            {
                get
                {   var sheet = (Owner as Layout)?.SheetGrain ?? EGrain.None;
                    return sheet != EGrain.None && Grain != EGrain.None && Nester.Turned(Grain, Angle) != sheet;
                }
            }

            /// <summary>The outline grown by half the gap kept round it (the job part's own gap, else the configuration's),
            /// less its holes shrunk by as much</summary>
            public Outline HalfGapOutline => Nester.LessHoles((Owner as Layout)?.Pattern?.Job.GetPart(PartID)?.PartGap is > 0 and var g
                ? new NestOutline(Tech.NestOutline.OriginalOutline.Plines, g) : Tech.NestOutline, Tech);

            /// <summary>The part's outer contours where it is placed</summary>
            public IEnumerable<Pline> PartOutlines => Tech.NestOutline.OriginalOutline.Plines.Select(a => a.Xformed(Xfm));

            /// <summary>Extent with the tooling (leads stick out)</summary>
            public Bound2 GetBound()
            {
                var b = GetBoundSansTooling();
                foreach (var s in Tech.AllSteps)
                    b.Union(s.GetBound(Xfm));
                return b;
            }

            /// <summary>Extent of the drawing</summary>
            public Bound2 GetBoundSansTooling() => Tech is FlatArranger fa ? new Bound2(fa.Children.Select(a => a.GetBoundSansTooling())) * Xfm
                                                                         : Tech.Dwg.Bound * Xfm;

            /// <summary>Extent of the outline that is nested (the outer contours)</summary>
            public Bound2 GetNestBound() => Tech.NestOutline.OriginalOutline.Xform(Xfm).ExactBound;

            /// <summary>Turns the placement by ang about pt</summary>
            public void RotateAbout(Point2 pt, double ang)
            {
                Pt = Matrix2.Rotation(pt, ang).Apply(Pt);
                Angle = (Angle + ang).NormalizeAngle();
                Owner?.SequenceDirty();
            }

            /// <summary>Mirrors the placement in place (about the vertical line through the middle of its extent)</summary>
            public void Mirror() => Mirror(false);

            /// <summary>Mirrors the placement in place about the vertical line through the middle of its extent, or
            /// about the horizontal one (the same mirror turned half round)</summary>
            public void Mirror(bool aboutHorizontal)
            {
                var c = GetNestBound().Midpoint;
                Mirrored = !Mirrored;
                if (aboutHorizontal)
                    Angle = (Angle + Math.PI).NormalizeAngle();
                Pt += c - GetNestBound().Midpoint;
                Owner?.SequenceDirty();
            }

            /// <summary>Takes the placement off its arranger</summary>
            public void Remove() => Owner?.Children.Remove(this);

            /// <summary>Same technology, same mirroring, same angle</summary>
            public bool Similar(Placement other)
                => other.OriginalTech == OriginalTech && other.Mirrored == Mirrored && Math.Abs(Math.IEEERemainder(other.Angle - Angle, 2 * Math.PI)) < 1e-6;

            /// <summary>This placement (of a group's child) moved by the group's placement outer: a placement in the
            /// group's owner</summary>
            public Placement Prepend(Placement outer)
            {
                var p = FromXfm(Tech, Xfm * outer.Xfm);
                p.Grain = Grain;
                return p;
            }

            public void PWatch(PropChangedHandler handler, [System.Runtime.CompilerServices.CallerFilePath] string file = "", [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
                => BA.PWatch(ref mPCHandler, handler, file, line);
            public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
            public void PFire(EProp prop) => mPCHandler.Fire(this, prop);
            PropChangedHandler mPCHandler;

            public override string ToString() => $"{PartName} at {Pt} {Angle.R2D().ToS(1)}°{(Mirrored ? " mirrored" : "")}";
        }

        /// <summary>Numbers the placements in order (for the sequence table)</summary>
        public void UpdatePlacementIDs()
        {
            for (int i = 0; i < Children.Count; i++)
                Children[i].ID = i + 1;
        }
    }
}
