/*
 * Builds the property panels and the 3D overlay for two fold setup steps: back-gauge placement per
 * section, and the rotor center used when the part turns between sections. FoldBGGlob keeps a
 * current section and a gauged section, and binds its controls either to that section's gauge
 * points or, for front gauging, to the part centering. The gauge phase and load mode decide which
 * controls appear and which simulation frame is shown. FoldRotorGlob keeps its own current section
 * and moves the simulation frame whenever the need for two rotations changes. Both glob classes
 * redraw and refresh after edits so that the screen matches the changed data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using static Flux.Def;
using static Flux.Def.EDimension;
using static Flux.Prefs.EPref;
using static Flux.Geo;

namespace Flux
{
    using static UI;
    using Tech = FoldTech;
    using Model = Model3;
    using Opt = Flux.MathOptimizer;
    using static Flux.Internal;
    using PoseTech = PoseSheet.ETech;

    /// <summary>
    /// Back-gauge panel for one gauge (mBG 0 is the left gauge, 1 is the right) of the current fold
    /// section, with extra front-gauge and KB40 load choices on rotary machines.
    /// </summary>
    internal class FoldBGGlob : FoldGlob
    {
        /// <summary>
        /// Front-gauge margin, added to or taken from the front positions only while the centering
        /// is set to Notch.
        /// </summary>
        Vector2 mMargin;
        /// <summary>
        /// Candidate gauging angles in radians, filled by GetUI in the front phase; GaugeSide and
        /// GaugeSides index into it.
        /// </summary>
        double[] mGaugeThetas;
        /// <summary>
        /// Created on first auto-place and then reused, so that repeated clicks step through its
        /// candidate placements.
        /// </summary>
        FoldBGPlacer mPlacer;
        /// <summary>
        /// Index of the next candidate placement; any manual edit or section change resets it to 0.
        /// </summary>
        int mnPlacement;
        FoldSection mSectionBG; // target position setting after rotation
        FPartCentering mCentering;
        FoldSection mSection;
        bool mRotary, mFrontG;
        bool mShowAllSides;
        /// <summary>
        /// True only when the rotary machine uses KB40 and its back gauge is installed; without it
        /// LoadMode always reads OnlyOnePart.
        /// </summary>
        bool mHasKB40;
        /// <summary>
        /// Which gauge the X/Y boxes edit: 0 is the left gauge, any other value is the right.
        /// </summary>
        int mBG;

        /// <summary>
        /// Copies the proxy's gauge index and front flag and starts on the section of the current
        /// simulation frame.
        /// </summary>
        public FoldBGGlob(FoldBGSelectProxy proxy) : base(proxy, proxy.Tech, proxy.SimFrame)
        {
            mBG = proxy.NBG;
            mFrontG = proxy.Front;
            mSection = mSectionBG = mTech.SimFrame.Op.Section;
            mRotary = mTech.Rotary;
            mCentering = mTech.Centering;
            if (mRotary)
            {
                var f7m = (FoldMachine7K)mTech.FMachine;
                mMargin = f7m.FrontG.Margin;
                mHasKB40 = f7m.Settings.UsingKB40 && f7m.Settings.ZBWConfig.BGInstalled;
                // On the first section of a rotary machine with both-sides loading, the panel
                // opens in the front phase whatever the proxy asked for.
                if (mSection.Ops[0].SeqNo == 0 && LoadMode == FPartCentering.ELoadMode.BothSides)
                {
                    mFrontG = true;
                }
            }
        }

        /// <summary>
        /// Follows the selected operation; a skipped section clears the selection instead of
        /// showing a panel.
        /// </summary>
        protected override void OnFoldOpChanged()
        {
            mSection = mSectionBG = mOp.Section;
            if (mSection.IsSkipped)
            {
                BHub.Selection = null;
                return;
            }
            Glob.Refresh();
        }

        /// <summary>
        /// Rebuilds the control list from the current phase, load mode and section, and updates the
        /// simulation frame and the gauged section as it goes.
        /// </summary>
        public override void GetUI(List<GElement> set)
        {
            set.Add(new GHeader(XL(270) + ": " + mSection.Name));

            // Front gauging is only possible on a rotary machine's first section (SeqNo 0), so
            // every other case falls back to back gauging.
            if (!mRotary || mSection.Ops[0].SeqNo > 0)
            {
                mFrontG = false;
            }

            // The target frame is read first and then reset to an empty frame, so every later
            // TargetFrame read builds a fresh frame for the current section.
            mTech.SimFrame = TargetFrame;
            mTargetFrame = new FSimFrame();

            if (mRotary && mSection.Ops[0].SeqNo == 0)
            {
                if (LoadMode != FPartCentering.ELoadMode.BothSides)
                {
                    set.Add(new GChoices(EGTag.GaugePhase, this, "GaugePhase", "GaugePhases") { WideCombo = true });
                }
                if (mHasKB40 && GaugePhase == 0 /*Front*/)
                {
                    set.Add(new GChoices(EGTag.LoadMode, this, "LoadMode") { WideCombo = true });
                }
                if (GaugePhase == 0 /*Front*/)
                {
                    // In the front phase with both-sides loading, the candidate angles are the
                    // thetas of the unskipped sections, not the front-gauge placer's angles.
                    mGaugeThetas = new FoldFGPlacer(mTech).GetThetas(false);
                    if (LoadMode == FPartCentering.ELoadMode.BothSides)
                    {
                        mGaugeThetas = mTech.UnskippedSections.Select(a => a.Centering.Theta).ToArray();
                    }
                    set.Add(new GChoices(EGTag.GaugeSide, this, "GaugeSide", "GaugeSides") { WideCombo = true });

                    var centering = mTech.Centering;
                    if (centering.CanUseRearPliers && centering.CanUseVacuumPickup)
                    {
                        set.Add(new GChoices(EGTag.PickupChoice, this, "PickupChoice", "PickupChoices")
                            { WideCombo = true });
                    }
                }
            }
            // Without the recenter checkbox (non-rotary, or front phase) the placement controls
            // are always shown.
            var recenter = true;
            if (!mFrontG && mRotary)
            {
                var gRe = new GCheckBox(EGTag.Recenter, this, "Recenter") { ToolTip = 1073 };
                if (mSection.IsBGMIssing)
                {
                    gRe.ToolTip = 1072;
                }
                // Disabled only while recenter is off and no back gauge is installed, so an
                // existing "on" setting can still be switched off.
                if (!mTech.Settings.ZBWConfig.BGInstalled && !Recenter)
                {
                    gRe.Disable(1075);
                }
                if (GaugePhase == 1 /*BackGauging*/ && LoadMode == FPartCentering.ELoadMode.BothSides && mSection.Ops[0].SeqNo == 0)
                {
                    gRe.Disable(4528);
                }
                set.Add(gRe);
                recenter = mSection.DoRecenter;
                // The all-sides button appears only in the rebuild right after Recenter was
                // toggled, and the flag is cleared at once.
                if (mShowAllSides && !gRe.Disabled)
                {
                    set.Add(new GButton(EGTag.AllSides, RecenterAllSides) { ToolTip = Recenter ? 1076 : 1077 });
                    mShowAllSides = false;
                }
            }

            if (recenter)
            {
                set.Add(new GButton(EGTag.BGAutoPlace, AutoPlace) { ToolTip = 197 });
                // One settings object holds both slack values; the front phase edits FGXSlack and
                // the back phase edits BGXSlack.
                set.Add(new GTextBox(EGTag.BGXSlack, mSection.Ops[0].Settings, mFrontG ? "FGXSlack" : "BGXSlack", -5, 5, 0.1));

                if (!mRotary)
                {
                    set.Add(new GTextBox(EGTag.FoldBGZ, this, "ZPosition", -20d, 20d, 1));
                }

                if (mFrontG && LoadMode == FPartCentering.ELoadMode.BothSides && GaugeSide == 0)
                {
                    set.Add(new GTextBox(EGTag.FeedAngle, this, "KB40FeedTheta", 0, 360, 1) { NarrowEdit = false, Name = EGTag.FeedAngle.XL() + " Ɵ"});
                }
                if (mFrontG && LoadMode == FPartCentering.ELoadMode.BothSides && GaugeSide > 0)
                {
                    // With both-sides loading and a side other than 0, the gauges edited belong to
                    // the section whose theta matches the chosen angle; without a match the
                    // current section is used.
                    mSectionBG = mTech.UnskippedSections.FirstOrDefault(a => (a.Centering.Theta).EQ(mGaugeThetas[GaugeSide])) ?? mSection;
                }
                else
                {
                    mSectionBG = mSection;
                }
                
                set.Add(new GButton("Plan View", ShowPlanView) { Developer = true });

                set.Add(new GExpander(EGTag.FinePosition));

                // Front gauging without both-sides loading edits the centering's gauge points
                // within machine limits; every other case edits the gauged section's BG points.
                if (mFrontG && LoadMode != FPartCentering.ELoadMode.BothSides)
                {
                    set.Add(new GTextBox(EGTag.FoldBGX.XL()+(mBG+1), EGTag.FoldBGX, this, "XPositionFG", 66, 1560, 1) { ToolTip = 198 });
                    set.Add(new GTextBox(EGTag.FoldBGY.XL()+(mBG+1), EGTag.FoldBGY, this, "YPositionFG", -500, 500, 1) { ToolTip = 199 });
                    set.Add(new GCheckBox(EGTag.Untrimmed, this, "Untrimmed"));
                }
                else
                {
                    set.Add(new GTextBox(EGTag.FoldBGX.XL()+(mBG+1), EGTag.FoldBGX, this, "XPosition", -9999, 9999, 1) { ToolTip = 198 });
                    set.Add(new GTextBox(EGTag.FoldBGY.XL()+(mBG+1), EGTag.FoldBGY, this, "YPosition", 0, 300, 1) { ToolTip = 199 });
                    set.Add(new GTextBox(EGTag.PartXShift, mSection, "CenterX", -1800, 1800, 1) { ToolTip = 307 });
                }

                set.Add(new GEndExpander(EGTag.FinePosition));
            }

            // Navigation only makes sense with at least two unskipped sections; SetSection skips
            // the others.
            if (mTech.Sections.Count(a => !a.IsSkipped) > 1)
            {
                set.Add(new GNavigate(GNavigate.EDir.Next, EGTag.NextSection, () => {SetSection(+1); }) { ToolTip = 195 });
                set.Add(new GNavigate(GNavigate.EDir.Prev, EGTag.PrevSection, () => {SetSection(-1);}) { ToolTip = 196 });
            }

        }

        /// <summary>
        /// The getter reports the stored KB40 mode only for a rotary machine with KB40; the setter
        /// refreshes the panel only when the stored value changes.
        /// </summary>
        FPartCentering.ELoadMode LoadMode
        {
            get => mRotary && mHasKB40 ? mTech.Centering.KB40LoadMode : FPartCentering.ELoadMode.OnlyOnePart;
            set
            {
                if (mTech.Centering.KB40LoadMode != value)
                {
                    mTech.Centering.KB40LoadMode = value;
                    Glob.Refresh();
                }
            }
        }

        int Strategy { get; set; }
        string[] Strategies => 4529.XLSplit();

        double KB40FeedTheta
        {
            get => mTech.Centering.KB40FeedTheta;
            set => mTech.Centering.KB40FeedTheta = value;
        }
        
        /// <summary>
        /// 0 is front gauging and 1 is back gauging; the setter recomputes the simulation frame
        /// before it refreshes the panel.
        /// </summary>
        int GaugePhase
        {
            get => mFrontG ? 0 : 1;
            set
            {
                mFrontG = value == 0;
                mTech.SimFrame = TargetFrame;
                Glob.Refresh();
            }
        }
        string[] GaugePhases => 1080.XLSplit();
        
        /// <summary>
        /// Finds the candidate angle equal to the current gauging theta, or the back-gauging theta
        /// under both-sides loading. cos &gt; 0.99999 matches angles within about 0.0045 rad and
        /// ignores whole turns, so 2π and 0 match. Returns -1 when nothing matches.
        /// </summary>
        int GaugeSide
        {
            get
            {
                var thetaCenter = mTech.Centering.GaugingTheta;
                if (LoadMode == FPartCentering.ELoadMode.BothSides)
                {
                    thetaCenter = mTech.Centering.BackGaugingTheta;
                }

                for (int i = 0; i < mGaugeThetas.Length; i++)
                {
                    var c = Math.Cos(mGaugeThetas[i]-thetaCenter);
                    if (c > 0.99999)
                    {
                        return i;
                    }
                }
                return -1;
            }
            set
            {
                // Under both-sides loading only the back-gauging theta is stored and the first op
                // is marked for re-explosion; otherwise the front-gauge placer is applied at the
                // chosen angle and the same angle becomes the KB40 feed angle.
                if (LoadMode == FPartCentering.ELoadMode.BothSides)
                {
                    mTech.Centering.BackGaugingTheta = mGaugeThetas[value];
                    mTech.Ops[0].Dirty(EFStatus.Explode);
                    Glob.Refresh();
                }
                else
                {
                    new FoldFGPlacer(mTech).Apply(mGaugeThetas[value]);
                    mTech.Centering.KB40FeedTheta = mGaugeThetas[value];
                    mTech.Centering.FGComputed();
                }
                mTech.Redraw(true);
            }
        }

        /// <summary>
        /// Labels for the candidate angles, in the same order as mGaugeThetas.
        /// </summary>
        string[] GaugeSides
        {
            get
            {
                var sections = mTech.UnskippedSections;
                var names = new List<string>();
                if (LoadMode == FPartCentering.ELoadMode.BothSides)
                {
                    // The first section gets a trailing "*" to mark it.
                    names.Add(sections[0].Name+"*");
                    names.AddRange(sections.Skip(1).Select(a => a.Name));
                }
                else
                {
                    var l1 = sections.FirstOrDefault(a => a.Name=="L1");
                    // Without a section named L1, the reference angle is the gauging theta turned
                    // by π.
                    var thetaL1 = l1?.Centering.Theta ?? Geo.NormalizeAngle(mTech.Centering.GaugingTheta + Math.PI);
                    foreach (var th in mGaugeThetas)
                    {
                        // A section lies opposite the gauge when its theta differs by π (cos below
                        // -0.99999), and the label then uses that section's name.
                        var found = sections.FirstOrDefault(a => Math.Cos(a.Centering.Theta - th) < -0.99999);
                        if (found == null)
                        {
                            // Unnamed sides are labeled by their angle from L1 in degrees, kept
                            // within 0–360: with thetaL1 = π and th = 3π/2 the difference is -90,
                            // which is shown as "S:270°".
                            double diff = Geo.NormalizeAngle(thetaL1 - th).R2D().Round(2);
                            if (diff < 0)
                            {
                                diff += 360;
                            }
                            names.Add($"S:{diff}°");
                        }
                        else
                        {
                            names.Add(found.Name);
                        }
                    }
                }
                return names.ToArray();
            }
        }

        /// <summary>
        /// 0 selects rear pliers and 1 selects vacuum pickup; the getter reads the centering's
        /// resulting choice, not the requested one.
        /// </summary>
        int PickupChoice
        {
            get => mTech.Centering.UseRearPliers ? 0 : 1;
            set => mTech.TryVacuumPickup = value == 1;
        }
        string[] PickupChoices => new[] {939.XL(), 940.XL()};

        bool Recenter
        {
            get => mSection.DoRecenter;
            // Besides storing the flag, this arms the one-time all-sides button, and SetSection(0)
            // refreshes the panel on the same section with placement reset.
            set
            {
                mSection.DoRecenter = value;
                mTech.Redraw();
                mShowAllSides = true;
                SetSection(0);
            }
        }

        /// <summary>
        /// Returns the cached frame if it has an op; otherwise it builds one at the first op's
        /// Rotate step (rotary back gauging), else at its Measure or WaitRetract step, else at its
        /// first step.
        /// </summary>
        FSimFrame TargetFrame
        {
            get
            {
                if (mTargetFrame.Op != null)
                {
                    return mTargetFrame;
                }
                var op0 = mSection.Ops[0];
                FoldStep step = null;
                var front = mFrontG && LoadMode != FPartCentering.ELoadMode.BothSides;
                if (!front && mRotary)
                {
                    step = op0[EFPhase.Rotate];
                }

                step = step ?? op0[EFPhase.Measure] ?? op0[EFPhase.WaitRetract];

                step = step ?? op0.Steps[0];
                return new FSimFrame(step);
            }
            set => mTargetFrame = value;
        }

        /// <summary>
        /// Each click tries the next candidate placement, and Ctrl starts again from the first.
        /// When the back-gauge placer rejects an index, placement wraps to candidate 0.
        /// </summary>
        void AutoPlace()
        {
            if (CtrlPressed)
            {
                mnPlacement = 0;
            }
            if (mFrontG && LoadMode != FPartCentering.ELoadMode.BothSides)
            {
                var placer = new FoldFGPlacer(mTech);
                placer.Apply(mTech.Centering.GaugingTheta, mnPlacement++);
            }
            else
            {
                mPlacer = mPlacer ?? new FoldBGPlacer(mTech);
                if (!mPlacer.AutoPlace(mSectionBG, mnPlacement++))
                {
                    mPlacer.AutoPlace(mSectionBG, mnPlacement = 0);
                }
                // When the gauges were placed on another section, the current section's first op
                // is marked for recentering, because that section depends on them.
                if (mSectionBG != mSection)
                {
                    mSection.Ops[0].Dirty(EFStatus.Recenter);
                }
                mTech.SimFrame = TargetFrame;
            }
            mTech.Redraw(true);
            Glob.DataToScreen(EGTag.All);
        }

        /// <summary>
        /// Switching on skips sections whose back gauge is missing; switching off clears every
        /// unskipped section. The info message lists all sections left with recenter on.
        /// </summary>
        void RecenterAllSides()
        {
            foreach (var side in mTech.UnskippedSections)
            {
                if (!Recenter || !side.IsBGMIssing)
                {
                    side.DoRecenter = Recenter;
                }
            }

            if (Recenter)
            {
                FX.Out(EOut.Info, 1078.XL() + ": " + mTech.Sections.Where(a => a.DoRecenter).Select(a => a.Name).ToCSV());
            }
            else
            {
                FX.Out(EOut.Info, 1079); 
            }
            mTech.Redraw();
        }

        void ShowPlanView()
        {
            // Uses placement 0 with the extra flag set to true, and keeps nothing from the placer.
            new FoldBGPlacer(mTech).AutoPlace(mSection, 0, true);
        }

        #region Expander2

        /// <summary>
        /// Z is shared: the value is read from the left gauge and written to both.
        /// </summary>
        double ZPosition
        {
            get =>  mSectionBG.BGLeft.Z;
            set
            {
                mSectionBG.BGLeft = P3(mSectionBG.BGLeft.X, mSectionBG.BGLeft.Y, value);
                mSectionBG.BGRight = P3(mSectionBG.BGRight.X, mSectionBG.BGRight.Y, value);
                mnPlacement = 0;
            }
        }

        /// <summary>
        /// The left gauge has negative X, so it is shown negated and both boxes read as positive
        /// distances.
        /// </summary>
        double XPosition
        {
            get => mBG == 0 ? -mSectionBG.BGLeft.X : mSectionBG.BGRight.X;
            set
            {
                if (mBG == 0)
                {
                    // Keeps the left gauge at least 25 left of the right one: with right X = 10,
                    // entering 0 stores -15, which is shown as 15.
                    mSectionBG.BGLeft = P3(Math.Min(-value, mSectionBG.BGRight.X - 25), mSectionBG.BGLeft.Y, mSectionBG.BGLeft.Z);
                }
                else
                {
                    mSectionBG.BGRight = P3(Math.Max(value, mSectionBG.BGLeft.X + 25), mSectionBG.BGRight.Y, mSectionBG.BGRight.Z);
                }
                // Cleared to NaN after any manual move, as in the Y setter.
                mSectionBG.GripperOutAfterGauging = float.NaN;
                mnPlacement = 0;
                mTech.Redraw(true);
            }
        }

        double YPosition
        {
            get => mBG == 0 ? mSectionBG.BGLeft.Y : mSectionBG.BGRight.Y;
            set
            {
                if (mBG == 0)
                {
                    mSectionBG.BGLeft = P3(mSectionBG.BGLeft.X, value, mSectionBG.BGLeft.Z);
                }
                else
                {
                    mSectionBG.BGRight = P3(mSectionBG.BGRight.X, value, mSectionBG.BGRight.Z);
                }
                mSectionBG.GripperOutAfterGauging = float.NaN;
                mnPlacement = 0;
                mTech.Redraw(true);
            }
        }

        /// <summary>
        /// Front positions use the same sign convention as XPosition, shifted by the margin when
        /// Notch is set.
        /// </summary>
        double XPositionFG
        {
            get => (mBG == 0 ? -mCentering.Left.X : mCentering.Right.X) - (mCentering.Notch ? mMargin.X : 0);
            set
            {
                if (mCentering.Notch)
                {
                    value += mMargin.X;
                }
                var left = mCentering.Left;
                var right = mCentering.Right;
                if (mBG == 0)
                {
                    // Keeps the gauges at least 132 apart (twice 66) and within ±1560: with right
                    // X = 300, entering 200 stores -200, while entering -250 gives 250 and is
                    // clamped to 168.
                    left = left.WithX((-value).Clamp(-1560, right.X-2*66));
                }
                else
                {
                    right = right.WithX(value.Clamp(left.X + 2*66, 1560));
                }
                mCentering.SetBGPos(left, right, mCentering.Notch);
            }
        }

        double YPositionFG
        {
            get => (mBG == 0 ? mCentering.Left.Y : mCentering.Right.Y) + (mCentering.Notch ? mMargin.Y : 0);
            set
            {
                if (mCentering.Notch)
                {
                    value -= mMargin.Y;
                }
                var left = mCentering.Left;
                var right = mCentering.Right;

                if (mBG == 0)
                {
                    // Either gauge's Y must stay within 50 of the other gauge, so the entry is
                    // clamped around the other gauge's current Y.
                    left = left.WithY(value.Clamp(right.Y-50, right.Y+50));
                }
                else
                {
                    right = right.WithY(value.Clamp(left.Y-50, left.Y+50));
                }
                mCentering.SetBGPos(left, right, mCentering.Notch);
            }
        }

        bool Untrimmed
        {
            get => mCentering.Notch;
            set
            {
                mCentering.Notch = value;
                // Only the displayed X/Y values change, because the margin offset in the front
                // getters depends on Notch.
                Glob.DataToScreen(EGTag.FoldBGX, EGTag.FoldBGY);
            }
        }
        #endregion

        /// <summary>
        /// Walks the full section list, with wrap-around, until it reaches an unskipped section:
        /// with 4 sections, index 0 and delta -1 give (0 + 4 - 1) % 4 = 3. Delta 0 keeps the
        /// current section.
        /// </summary>
        void SetSection(int delta)
        {
            var sections = mTech.Sections.ToList();
            var i = sections.IndexOf(mSection);
            do
            {
                i = (i + sections.Count + delta) % sections.Count;
                mSection = mSectionBG = sections[i];
            } while (mSection.IsSkipped);
            mnPlacement = 0;
            Glob.Refresh();
        }
    }

    /// <summary>
    /// Rotor panel: edits the rotation center shift, intermediate center and speed for each
    /// section's turn, and draws the centers in the 3D view.
    /// </summary>
    [Glob(Draw = true)]
    internal class FoldRotorGlob : FoldGlob
    {
        /// <summary>
        /// Unskipped sections, in order; navigation and the Rotation label index into this list.
        /// </summary>
        List<FoldSection> mSections;
        FoldSection mSection;

        /// <summary>
        /// When the frame sits on a section's last op with fold lie above 0.9 and more sections
        /// follow, the panel shows the next section's rotation, since that turn comes next.
        /// </summary>
        public FoldRotorGlob(FoldRotorSelectProxy proxy) : base(proxy, proxy.Tech)
        {
            var simFrame = mTech.SimFrame;
            var step = simFrame.Step;
            var op = simFrame.Op;
            mSection = op.Section;
            mSections = mTech.UnskippedSections;
            if (op == mSection.Ops.Last() && step.FoldLie(simFrame.Lie) > 0.9 && mSection != mSections.Last())
            {
                mSection = op.NextOp.Section;
            }
        }

        public override void GetUI(List<GElement> set)
        {
            // Assigned first so that the simulation frame moves to the rotation being edited
            // before the controls are built.
            NeedsTwoRotations = mSection.NeedsTwoRotations;

            set.Add(new GTextBox(EGTag.Rotate, this, "Rotation") { ReadOnly = true });
            set.Add(new GTextBox(EGTag.XOffset, this, "XCenter", -3000, 3000, 1) { ToolTip = 882 });
            set.Add(new GTextBox(EGTag.YOffset, this, "YCenter", -3000, 3000, 1) { ToolTip = 883 });
            set.Add(new GButton(EGTag.Propagate, PropagateCenter) { ToolTip = 884 });
            // RotOptimize(false) only checks whether a shared center exists; the button appears
            // only when it would succeed.
            if (mSection.NeedsTwoRotations && RotOptimize(false))
            {
                set.Add(new GButton(EGTag.RotOptimize, () => RotOptimize(true)) { ToolTip = 942 });
            }

            if (mSection.RotCenterDifferent)
            {
                set.Add(new GCheckBox(EGTag.UseInterCenter, this, "UseInterCenter"));
                if (UseInterCenter)
                {
                    set.Add(new GTextBox(EGTag.InterCenterX, this, "XOffsetIC", -1000, 1000, 1) { ToolTip = 1020 });
                    set.Add(new GTextBox(EGTag.InterCenterY, this, "YOffsetIC", -1000, 1000, 1) { ToolTip = 1021 });
                }
            }

            set.Add(new GTextBox(EGTag.SpeedPercent, this, "SpeedPercent", 1, 100, 1));

            if (mSections.Count > 1)
            {
                set.Add(new GNavigate(GNavigate.EDir.Next, EGTag.NextSection, () => { GotoSection(1); }) { ToolTip = 880 });
                set.Add(new GNavigate(GNavigate.EDir.Prev, EGTag.PrevSection, () => { GotoSection(-1); }) { ToolTip = 881 });
            }
        }
        /// <summary>
        /// Draws a ball and the section name at each unskipped section's final-op first-flex
        /// socket, a cross at the part center, and a circle for each rotation center in use, joined
        /// by lines. Positions come from the pose sheet for the current op and fold lie, moved by
        /// the part shift.
        /// </summary>
        public override void OnDraw()
        {
            var simFrame = mTech.SimFrame;
            var step = simFrame.Step;
            var poses = mTech.CreatePoseSheet(step.Op.SeqNo, step.FoldLie(simFrame.Lie));
            var mov = step.PartShift(simFrame.Lie);


            Lux.Color = BA.Clr(192, 192, 198);

            // Flexes
            foreach (var section in mTech.UnskippedSections)
            {
                var op = section.Ops.Final();
                var pos = (op.Flexes[0].Socket.Org * poses[op.Flexes[0]].XfmToMC) * mov;
                Lux.Layer = VNo.RotCenterBall;
                Lux.DrawBillboardCircle(pos, 20);

                Lux.Layer = VNo.RotCenterText;
                Lux.DrawBillboardText(section.Name, pos, 12);
            }

            // true center and shifted center of rotation
            Lux.Layer = VNo.Normal;
            const int d = 50;
            const int offset = 40;
            // Overlay shapes are drawn 1 above the part thickness.
            var topZ = mTech.Thickness + 1;
            Lux.Color = BA.Clr(255, 255, 0);

            var plane = mTech.Model.Baseplane;
            var poseCen = (mTech.Centering.Center * (poses[plane].XfmToMC * mov));
            var pcen = poseCen.Org;
            pcen.Z = topZ;
            var cross = new[] {pcen.Move(offset, offset, 0), pcen.Move(-offset, -offset, 0), pcen.Move(offset, -offset, 0), pcen.Move(-offset, offset, 0)};
            using (new LuxNoHLR())
            {
                Lux.Draw(EDraw.Line, cross);
            }

            // Centers in the order the part passes them: the previous side's shift (if two
            // rotations or an intermediate center are used), this section's intermediate center,
            // then its own shift. Each is turned by -theta into the base-plane frame.
            var displacements = new List<Vector2>();
            if (mSection.PrevSide != null)
            {
                if (mSection.NeedsTwoRotations || mSection.UseInterCenter)
                {
                    var rc0 = mSection.PrevSide.Centering;
                    displacements.Add(rc0.CenterShift.Rotated(-rc0.Theta));
                }
            }
            var rc = mSection.Centering;
            if (mSection.UseInterCenter)
            {
                displacements.Add(rc.InterCenter.Rotated(-rc.Theta));
            }
            displacements.Add(rc.CenterShift.Rotated(-rc.Theta));

            var centers = displacements.Select(a => pcen + poseCen.VecX * a.X + poseCen.VecY * a.Y).ToList();
            foreach (var center in centers)
            {
                var points = Pline.MakeCircle(P2(center.X, center.Y), d + 1).Discretize(0.1, 0).ToList();
                Lux.Draw(EDraw.NarrowPline, points.Select(a => P3(a.X, a.Y, topZ)));
            }

            Lux.Draw(EDraw.Lines, centers);
        }

        /// <summary>
        /// Copies this section's shift to every later section, turned by the difference in theta,
        /// so a quarter-turn later section gets the same shift rotated by π/2.
        /// </summary>
        void PropagateCenter()
        {
            foreach (var section in mSections.After(mSection))
            {
                var ctr = mSection.Centering.CenterShift;
                var rot0 = mSection.Centering.Theta;
                var rotN = section.Centering.Theta;
                section.Centering.CenterShift = ctr.Rotated(rotN - rot0);
            }
            mTech.Redraw();
        }

        /// <summary>
        /// Looks for one center that serves both this turn and the previous one. Each section's
        /// center gets a line at angle π/2 - theta (500 is only a second point to fix the line),
        /// and the two lines are intersected. It fails with an intermediate center, no previous
        /// side, parallel lines, or a rotor fraction below 0.6, and it stores the result only when
        /// commit is true.
        /// </summary>
        bool RotOptimize(bool commit)
        {
            var tech = mSection.FTech;
            var mod = tech.Model;
            var plane = mod.Baseplane;
            var pSheet = new PoseSheet(mod, PoseTech.Fold, true);
            var cen = tech.Centering.Center.Org * pSheet[plane].XfmToMC;

            if (mSection.UseInterCenter)
            {
                return false;
            }

            var cs = mSection.Centering;
            var c1 = ((Point2)cs.CenterShift.Rotated(-cs.Theta)).Move(cen.X, cen.Y);
            var c2 = c1.RadialMove(500, Math.PI/2 - cs.Theta);

            if (mSection.PrevSide == null)
            {
                return false;
            }

            var csp = mSection.PrevSide.Centering;
            var p1 = ((Point2)csp.CenterShift.Rotated(-csp.Theta)).Move(cen.X, cen.Y);
            var p2 = p1.RadialMove(500, Math.PI/2 - csp.Theta);
            Point2 intxy = default(Point2);
            bool rc = Geo.LineXLine(p1, p2, c1, c2, ref intxy);
            if (!rc)
            {
                return false;
            }

            // The intersection is moved back relative to the part center and turned by theta, into
            // the same frame as CenterShift.
            var opt0 = intxy.Move(-cen.X, -cen.Y).Rotate(cs.Theta);
            var frac = cs.GetRotorFraction(opt0.Rotate(-cs.Theta));
            if (frac < 0.6)
            {
                return false;
            }

            if (commit)
            {
                mSection.Centering.CenterShift = (Vector2)opt0;
                NeedsTwoRotations = mSection.NeedsTwoRotations;
                mTech.Redraw();
                Glob.Refresh();
            }
            return true;
        }

        /// <summary>
        /// Last applied value: -1 is unknown and forces the next assignment to move the frame, 0 is
        /// false and 1 is true.
        /// </summary>
        int _needs2Rotations = -1;

        /// <summary>
        /// Write-only. When the value changes on a rotary machine, it moves the simulation frame to
        /// the first op's Closed step (first section) or the previous op's Release step. The lie is
        /// the two-stage finished lie, or 0.8 when one rotation is enough.
        /// </summary>
        bool NeedsTwoRotations
        {
            set
            {
                if (!mTech.Rotary)
                {
                    return;
                }
                var i2Rot = value ? 1 : 0;
                if (i2Rot != _needs2Rotations)
                {
                    if (mSection == mSections[0])
                    {
                        var op1 = mSection.Ops[0];
                        var lie = value ? FS2StageRotateSide0.FinishedLie : 0.8;
                        mTech.SimFrame = new FSimFrame(op1[EFPhase.Closed], lie);
                    }
                    else
                    {
                        var op0N = mSection.Ops[0].PrevOp;
                        var lie = value ? FS2StageRotateSideN.FinishedLie : 0.8;
                        mTech.SimFrame = new FSimFrame(op0N[EFPhase.Release], lie);
                    }
                    Glob.Refresh();
                }
                _needs2Rotations = i2Rot;
            }
        }

        #region Expander2

        /// <summary>
        /// Read-only label such as "to L1" for the first section or "L1 &gt; L2" for the rest; the
        /// empty setter satisfies the read-only text box binding.
        /// </summary>
        string Rotation
        {
            get => mSection == mSections[0] ? "to " + mSection.Name : mSections.Prev(mSection).Name + " > " + mSection.Name;
            set {}
        }

        bool UseInterCenter
        {
            get => mSection.UseInterCenter;
            set
            {
                mSection.UseInterCenter = value;
                Glob.Refresh();
                mTech.Redraw();
            }
        }

        Vector2 OffsetIC
        {
            get => mSection.Centering.InterCenter;
            set
            {
                mSection.Centering.InterCenter = value;
                mTech.Redraw(true);
            }
        }

        /// <summary>
        /// Each axis setter rebuilds the vector from the other axis's current value, so a single
        /// box edit keeps the other component.
        /// </summary>
        double XOffsetIC
        {
            get => OffsetIC.X;
            set => OffsetIC = V2(value, YOffsetIC);
        }

        double YOffsetIC
        {
            get => OffsetIC.Y;
            set => OffsetIC = V2(XOffsetIC, value);
        }

        Vector2 Center
        {
            get => mSection.Centering.CenterShift;
            set
            {
                mSection.Centering.CenterShift = value;
                // A new shift can change whether two rotations are needed, so the frame is updated
                // before redrawing.
                NeedsTwoRotations = mSection.NeedsTwoRotations;
                mTech.Redraw(true);
            }
        }

        double XCenter
        {
            get => Center.X;
            set => Center = V2(value, YCenter);
        }

        double YCenter
        {
            get => Center.Y;
            set => Center = V2(XCenter, value);
        }

        double SpeedPercent
        {
            get => mSection.Centering.Speed;
            // Rounds half up and clamps before the cast: 49.6 stores 50, 0.2 stores 1, and 100.4
            // stores 100.
            set => mSection.Centering.Speed = (int)(value + .5).Clamp(1, 100);
        }

        #endregion

        /// <summary>
        /// Cycles through unskipped sections with wrap-around; resetting the cached flag makes the
        /// NeedsTwoRotations assignment always move the frame for the new section.
        /// </summary>
        void GotoSection(int delta)
        {
            _needs2Rotations = -1;
            var i = mSections.IndexOf(mSection);
            var n = mSections.Count;
            mSection = mSections[(i + n + delta) % n];
            _needs2Rotations = -1;
            NeedsTwoRotations = mSection.NeedsTwoRotations;
            Glob.Refresh();

            Redraw();
        }
    }
}
