/*
 * Builds the editing panel for one deposit stage of a cell and writes the user's edits back into
 * the cell's shared deposit plan (mPlan), its deposits and its regrips. GetUI lays out a header,
 * pattern choices and page tabs, then the controls of the current page (part, trajectory, repeat
 * grid or sequence), and ends with the simulation controls and navigation. Most properties below
 * are referenced only by the name strings handed to the UI helpers, so renaming one means changing
 * its string too. Many setters also assign SimIndex = int.MaxValue, which clamps the simulation to
 * the last part of the deposit. Switching to another Part page replaces mDeposit, so every later
 * read follows the newly chosen deposit.
 */
using System.Collections.Generic;
using System.Linq;
using static Flux.MiscExtensions;

namespace Flux
{
    internal class BDepositGlob : BCellGlob
    {
        /// <summary>
        /// Returns null when the deposit is no longer in its cell's Deposits list, so callers must
        /// handle a null result.
        /// </summary>
        public static Glob Make(BCDeposit dep)
        {
            return dep.Cell.Deposits.Contains(dep) ? new BDepositGlob(dep) : null;
        }

        readonly BDepositExpert mExpert;
        readonly BDepositPlan mPlan;
        /// <summary>
        /// Not readonly because the Page setter replaces it when the user moves to another deposit.
        /// </summary>
        BCDeposit mDeposit;
        /// <summary>
        /// Defaults to EPageType.Part, the enum's zero value, so a new glob opens on a part page.
        /// </summary>
        EPageType PType;
        /// <summary>
        /// One-based page index; for Part pages it is the deposit's position in mCell.Deposits plus
        /// one.
        /// </summary>
        int PIndex = 1;

        BDepositGlob(BCDeposit dep) : base(dep.Cell, dep)
        {
            mDeposit = dep;
            mPlan = dep.Cell.DPlan;
            mExpert = dep.Cell.DepositExpert;
            // A plan with no parts is first filled by the expert, because the properties below
            // index mPlan.Parts.
            if (mPlan.Parts.Count == 0)
                mExpert.Initialize();
            // When built for a tooltip, the simulation index and page are left untouched.
            // Otherwise the simulation jumps to the last part and the page follows this deposit's
            // position.
            if (!Hub.PickingForTooltip)
            {
                SimIndex = int.MaxValue;
                PIndex = mCell.Deposits.IndexOf(mDeposit) + 1;
            }
            // A RegripId of -1 means no regrip, so mRegripName keeps its default mNone.
            if (mDeposit.RegripId != -1)
                mRegripName = mDeposit.Regrip.NavTag;
        }

        public override void GetUI(List<GElement> set)
        {
            // The order matters: header, optional gripper button, pattern, page tabs, page
            // content, simulation controls, then links and navigation. SimulateTo runs last, once
            // every control exists.
            Header(XL(typeof(BCDeposit)) ?? "");
            if (mCell.Gripper is BGripperS && Experimental.CanTurnGripper)
                Button(EGTag.TurnGripper, TurnGripper, 4717);
            Choices(EGTag.Pattern, "Pattern", "Patterns", true);
            Tabs(EGTag.Pages, "Page", "Pages");
            switch (PType)
            {
                case EPageType.Part:
                    AddPartUI(PIndex, set);
                    break;
                case EPageType.PartPlus:
                    AddPartPlusUI();
                    break;
                case EPageType.Repeat:
                    AddRepeatUI();
                    break;
                case EPageType.Sequence:
                    AddSequenceUI();
                    break;
            }
            // Both simulation controls are bounded by this deposit's part count, matching the
            // clamp in the SimIndex setter.
            int n = CParts;
            Number(EGTag.Simulate, nameof(SimIndex), 1, n, 1, 0, 4747);
            Slider(EGTag.Simulate1, nameof(SimIndex1), 1, n, null, true, true);
            // QtyChanged refreshes the ranges and enable states of controls that were just
            // created.
            QtyChanged();
            set.Add(MakeHyperlink(mCell, EGTag.Waypoints));
            set.Add(MakeHyperlink(mCell, EGTag.RegripStn));
            AddNavPrevNextStages(set);
            Navigate(GNavigate.EDir.Down, EGTag.EditPallet, mDeposit.Shelf, 5038);
            mTech.SimulateTo(mDeposit);
        }

        protected override void OnTechPropChanged(object sender, EProp prop)
        {
            // If the tech's simulation stage moves to a different stage, the selection follows it.
            if (prop == EProp.SimStage)
            {
                IBSimStage ds = mTech.SimStage;
                if (ds != mDeposit)
                    BHub.Selection = ds;
            }
        }

        public override void GetTips(List<GElement> set)
        {
            BCDeposit cd = mDeposit;
            // Developer builds also append the deposit's UID to the tip header.
            string tip = XL(typeof(BCDeposit)) + " " + cd.NavTag;
            if (BA.DeveloperMC)
                tip += $" #{cd.UID}";
            Header(tip);
            Info("GripperXfm", mDeposit.GripperHoldXfm.ToCS());
            // The drop frame shown is that of the plan part at this deposit's index.
            Info("DropCS", mCell.DPlan.Parts[mDeposit.NDeposit].DropCS);
        }

        //------------------------------------------------------------------
        // Trajectory related properties

#pragma warning disable IDE0051, IDE0060

        bool Trajectory { get { return mTrajectory; } set { mTrajectory = value; Refresh(); } }
        bool mTrajectory;

        double TPos { get { return mTPos; } set { mTPos = value; } }
        double mTPos;

        double TXShift { get; set; }
        double TYShift { get; set; }
        double TZShift { get; set; }

        void AddTBefore()
        {
        }

        void AddTAfter()
        {
        }

        void RemoveT()
        {
        }

        string Part1Name { get { return "Part 1"; } }
        string Part2Name { get { return "Part 2"; } }
        string TPosName { get { return "Drop -1"; } }

#pragma warning restore IDE0051, IDE0060

        //------------------------------------------------------------------
        // Common

        int CParts => mPlan.CParts(mDeposit.NDeposit);
        /// <summary>
        /// True when the current pattern needs a second part, which adds the D2 tab.
        /// </summary>
        bool NeedPart2 => mPlan.Pattern.TwoParts();

        // Page
        (EPageType type, int index) Page
        {
            get => (PType, PIndex);
            set
            {
                // Goto turns a relative step into an absolute Part page, wrapping around. With 3
                // deposits and PIndex 3, step +1 gives (2+1+3)%3 = 0, which is page 1. With PIndex
                // 1, step -1 gives (0-1+3)%3 = 2, which is page 3. Adding n keeps the sum
                // non-negative for a -1 step.
                if (value.type == EPageType.Goto)
                {
                    int n = mCell.Deposits.Count;
                    int i = (PIndex - 1 + value.index + n) % n;
                    value = (EPageType.Part, i + 1);
                }
                // Picking the page already shown does nothing, so no extra refresh or
                // re-simulation happens.
                if (PType == value.type && PIndex == value.index)
                    return;
                (PType, PIndex) = value;
                if (PType == EPageType.Part)
                {
                    // A Part page switches the edited deposit, selects it, simulates up to it and
                    // moves the simulation index to its last part.
                    mDeposit = mCell.Deposits[PIndex - 1];
                    BHub.Selection = mDeposit;
                    mTech.SimulateTo(mDeposit);
                    SimIndex = int.MaxValue;
                }
                Refresh();
            }
        }
        /// <summary>
        /// These localized strings are both choice texts and markers; RegripName compares the
        /// chosen text against them.
        /// </summary>
        static string mNone = XL(578);
        static string mAdd = XL(1144);

        /// <summary>
        /// Manual plans show previous/next arrows around the current deposit's tab (D followed by
        /// NDeposit+1); other plans show D1. The T1, D2, R and S tabs follow, and the last two are
        /// always present.
        /// </summary>
        List<GChoiceItem> Pages
        {
            get
            {
                List<GChoiceItem> items = new List<GChoiceItem>();
                void AddPage(EPageType type, int index, string text, string tooltip) =>
                    items.Add(new GChoiceItem((type, index), true, tooltip) { Text = text });

                if (mPlan.IsManual)
                {
                    int n = mDeposit.NDeposit + 1;
                    AddPage(EPageType.Goto, -1, $"<", "Go to the previous deposit");
                    AddPage(EPageType.Part, n, $"D{n}", $"Part {n} settings");
                    AddPage(EPageType.Goto, 1, $">", "Go to the next deposit");
                }
                else
                {
                    AddPage(EPageType.Part, 1, "D1", "Part 1 settings");
                }
                if (Trajectory)
                {
                    AddPage(EPageType.PartPlus, 1, "T1", "Part 1 trajectory");
                }
                if (NeedPart2)
                {
                    AddPage(EPageType.Part, 2, "D2", "Part 2 settings");
                }
                AddPage(EPageType.Repeat, 0, "R", "Repeat grid");
                AddPage(EPageType.Sequence, 0, "S", "Deposit sequence");
                return items;
            }
        }

        // Pattern
        EBDeposit Pattern
        {
            get { return mPlan.Pattern; }
            set
            {
                // The single-part regrip flag is read before the pattern changes and put back
                // afterwards if the new plan is single-part too. Leaving a two-part plan therefore
                // restores false.
                bool regrip = !mPlan.TwoParts && mPlan.Parts[0].UseRegrip;
                mPlan.Pattern = value;
                if (!mPlan.TwoParts)
                    mPlan.Parts[0].UseRegrip = regrip;
                BHub.ClearSelection();
                AList<BCDeposit> ad = mCell.Deposits;
                // After a pattern change the last deposit of the cell is selected, and the expert
                // then recomputes pitches.
                BHub.Selection = ad[ad.Count - 1];  // Last
                mExpert.PitchForGentlerDrop();
            }
        }

        List<GChoiceItem> Patterns
        {
            get
            {
                // Unavailable patterns stay listed but disabled, with the localized reason as
                // their tooltip.
                return mExpert.Patterns.Select(a => new GChoiceItem(
                    a.Pattern, a.Available, a.Available ? null : XL(a.XId))).ToList();
            }
        }

        // SimIndex
        int SimIndex
        {
            // The value is one-based outside and stored zero-based. The setter clamps to
            // 0..CParts-1, so int.MaxValue picks the last part. With CParts 12, int.MaxValue-1
            // clamps to 11 and the getter returns 12. Zero clamps to 0 and reads back as 1.
            get { return mSimIndex + 1; }
            set
            {
                mSimIndex = IntExtensions.Clamp(value - 1, 0, CParts - 1);
                // Every deposit of the cell gets the same per-deposit index.
                mCell.Deposits.ForEach(a => a.SimIndex = mSimIndex);
                // This finds the plan entry for this deposit and index to get its cell-wide
                // position. First throws if no entry matches.
                int overall = mCell.DPlan.Enum().First(a => a.NDeposit == mDeposit.NDeposit && a.NSpecific == mSimIndex).NOverall;
                mCell.DepositSimIndex = overall;
                Glob.DataToScreen(EGTag.Simulate1);
            }
        }
        /// <summary>
        /// Each setter pushes only the other control (Simulate1 here, Simulate1 there), which keeps
        /// the number box and slider in step without looping.
        /// </summary>
        int SimIndex1 { get { return SimIndex; } set { SimIndex = value; Glob.DataToScreen(EGTag.Simulate); } }
        int mSimIndex;

        // Repeat page
        void QtyChanged()
        {
            BDepositPlan plan = mCell.DPlan;
            Glob.SetRange(EGTag.Simulate, 1, CParts);
            Glob.SetRange(EGTag.Simulate1, 1, CParts);
            // The X/Y gap needs at least two columns, and the Y gap needs two rows and a plan that
            // is not inclined. Inclined plans also disable the Y stack shift.
            Glob.Enable(EGTag.GapXY, Columns > 1);
            Glob.Enable(EGTag.GapY, Rows > 1 && !plan.IsInclined);
            Glob.Enable(EGTag.PositionY, !plan.IsInclined);
        }

        /// <summary>
        /// Zero when the shelf does not hold a BPallet.
        /// </summary>
        double BackWallTilt => ((mDeposit.Shelf.Item as BPallet)?.BackWallTilt ?? 0);

        // Part page
        bool FreezeRest { get { return Part.FreezeRest; } set { Part.FreezeRest = value; } }
        double Height { get { return Part.Height; } set { Part.Height = value; } }

        int NPart => mDeposit.NDeposit;
        /// <summary>
        /// The plan part edited on the Part page, chosen by this deposit's index.
        /// </summary>
        BDepositPlan.Part Part => mPlan.Parts[NPart];
        double Pitch
        {
            get { return Part.DPitch; }
            set
            {
                // Inclined plans share one pitch across all parts; otherwise only the current part
                // changes.
                foreach (BDepositPlan.Part part in mPlan.Parts)
                    if (mPlan.IsInclined || part == Part)
                        part.DPitch = value;
            }
        }

        // Regrip
        List<GChoiceItem> Regrips
        {
            get
            {
                // The list starts with mNone, then the tags of pre-deposit regrips. mAdd is
                // offered only while this deposit has no regrip.
                List<GChoiceItem> regrips = new List<GChoiceItem>{new GChoiceItem(mNone)};
                regrips.AddRange(from a in mCell.Regrips where a.PreDeposit select new GChoiceItem(a.NavTag));
                if (mDeposit.RegripId == -1)
                    regrips.Add(new GChoiceItem(mAdd, true, 4749));
                return regrips;
            }
        }
        string RegripName
        {
            get => mRegripName;
            set
            {
                mRegripName = value;
                // Three cases: mNone clears the link, mAdd turns regrip on and then shows the
                // deposit's Regrip tag, and any other text links the pre-deposit regrip with that
                // tag. First throws if none has it.
                if (mRegripName.Equals(mNone))
                {
                    mDeposit.RegripId = -1;
                    UseRegrip = false;
                }
                else if (mRegripName.Equals(mAdd))
                {
                    UseRegrip = true;
                    mRegripName = mDeposit.Regrip.NavTag;
                }
                else
                {
                    BCRegrip rg = mCell.Regrips.First(a => a.PreDeposit && a.NavTag.Equals(mRegripName));
                    mDeposit.RegripId = rg.UID;
                    UseRegrip = true;
                }
                Refresh();
                // After the link changes, pre-deposit regrips that no deposit references any more
                // are removed. Stages are then reset.
                mCell.Regrips.RemoveIf(a => a.PreDeposit && mCell.Deposits.None(d => d.RegripId == a.UID));
                mTech.ResetStages();
            }
        }
        string mRegripName = mNone;

        // Separator
        bool SepSheet
        {
            get { return Part.Separator; }
            set
            {
                Part.Separator = value;
                // Turning the separator on selects the top separator proxy of this part's deposit.
                if (value)
                    BHub.Selection = new BSeparatorInfo.Proxy(Part.Deposit.SeparatorInfo, BSeparatorInfo.EKind.Top, 0);
            }
        }

        // DeltaShift
        double StaggerX { get { return Stagger.X; } set { Stagger = new Vector2(value, StaggerY); } }
        double StaggerY { get { return Stagger.Y; } set { Stagger = new Vector2(StaggerX, value); } }
        Vector2 Stagger { get { return Part.Stagger; } set { Part.Stagger = value; } }

        // IntraStagger
        double IntraStaggerX { get { return IntraStagger.X; } set { IntraStagger = new Vector2(value, IntraStaggerY); } }
        double IntraStaggerY { get { return IntraStagger.Y; } set { IntraStagger = new Vector2(IntraStaggerX, value); } }
        Vector2 IntraStagger { get { return Part.IntraStagger; } set { Part.IntraStagger = value; } }

        bool UseRegrip
        {
            get { return Part.UseRegrip; }
            set
            {
                // In an inclined pair, 1 - NPart picks the other part (0 and 1 swap). Its yaw is
                // read before the change and then assigned to this part through Yaw, which also
                // refreshes the dependent displays.
                if (mPlan.IsInclinedPair)
                {
                    double yaw = mPlan.Parts[1 - NPart].DYaw;
                    Part.UseRegrip = value;
                    Yaw = yaw;
                }
                else
                {
                    Part.UseRegrip = value;
                }
            }
        }

        int Batch
        {
            get { return Part.Batch; }
            // A new batch size can change the part count, so the simulation moves back to the last
            // part.
            set { Part.Batch = value; SimIndex = int.MaxValue; }
        }

        double WeaveN
        {
            get { return mPlan.WeaveN; }
            // The value is rounded with RoundN before it is stored.
            set { mPlan.WeaveN = value.RoundN(); SimIndex = int.MaxValue; }
        }

        double WeaveGap
        {
            get { return mPlan.WeaveGap; }
            set { mPlan.WeaveGap = value; }
        }

        double Yaw
        {
            get { return Part.DYaw; }
            set
            {
                Part.DYaw = value;
                // Stagger and pitch displays are refreshed alongside the yaw.
                Glob.DataToScreen(EGTag.DeltaShift, EGTag.Part2ShiftY, EGTag.PitchAngle);
            }
        }

        void AddManual()
        {
            // The new part continues the stagger step of the last two parts. With a previous
            // stagger of (10,0) and a last one of (20,5), it gets (20,5)+(10,5) = (30,10). With a
            // single part it copies the last stagger.
            BDepositPlan.Part p0 = mPlan.Parts[mPlan.Parts.Count - 1];
            Vector2 stagger = p0.Stagger;
            if (mPlan.Parts.Count >= 2)
            {
                BDepositPlan.Part p1 = mPlan.Parts[mPlan.Parts.Count - 2];
                stagger += p0.Stagger - p1.Stagger;
            }
            // The new part reuses the last part's canonical drop frame and regrip flag. It is
            // auto-pitched before its deposit is created, and that deposit is then selected.
            BDepositPlan.Part part = new BDepositPlan.Part(mPlan, p0.CanonicalDropCS) { Stagger = stagger, UseRegrip = p0.UseRegrip };
            mPlan.Parts.Add(part);
            part.AutoPitch();
            mCell.Deposits.Add(part.MakeDeposit());
            BHub.Selection = part.Deposit;
        }

        void DoAutoPitch()
        {
            using Hourglass hourglass = new();
            if (mPlan.IsInclined)
            {
                // The pitch is taken from the back wall tilt: a 10-degree tilt gives 80, or -80 on
                // a south shelf.
                Pitch = (90 - BackWallTilt) * (mDeposit.Shelf.IsSouth ? -1 : 1);
            }
            else
            {
                // Optimize deposit pitch for gentle drops
                foreach (BDepositPlan.Part part in mPlan.Parts.After(Part).Prepend(Part).TakeWhile(a => a.AutoPitch())) { ; }
            }
            // After pitching, GoCode is fired, the cell's code is marked dirty and the yaw/pitch
            // displays are refreshed. The hourglass is disposed when the method returns.
            mTech.PFire(EProp.GoCode);
            mCell.CodeDirty();
            Glob.DataToScreen(EGTag.YawAndPitch, EGTag.PitchAngle);
        }

        void RemoveManual()
        {
            // At least one deposit is always kept. The frame is moved to the second-to-last
            // deposit before the last part and deposit are removed.
            if (mCell.Deposits.Count > 1)
            {
                mPlan.Parts.RemoveLast();
                mTech.Frame = new SFrame(mCell.Deposits[mCell.Deposits.Count - 2]);
                mCell.Deposits.RemoveLast();
            }
        }

        /// <summary>
        /// Columns and rows are clamped to 1..20 and layers to 1..500. Every change refreshes the
        /// control ranges and moves the simulation to the last part.
        /// </summary>
        int Columns { get { return Qty.X; } set { Qty = new(value.Clamp(1, 20), Rows, Layers); } }
        int Rows { get { return Qty.Y; } set { Qty = new(Columns, value.Clamp(1, 20), Layers); } }
        int Layers { get { return Qty.Z; } set { Qty = new(Columns, Rows, value.Clamp(1, 500)); } }
        NPoint3 Qty { get { return mPlan.Qty; } set { mPlan.Qty = value; QtyChanged(); SimIndex = int.MaxValue; } }

        /// <summary>
        /// Gaps are clamped to ±1000 and stack shifts to ±2000.
        /// </summary>
        double GapX { get { return Gap.X; } set { Gap = new Vector2(value.Clamp(-1000, 1000), GapY); } }
        double GapY { get { return Gap.Y; } set { Gap = new Vector2(GapX, value.Clamp(-1000, 1000)); } }
        Vector2 Gap { get { return mPlan.XYGap; } set { mPlan.XYGap = value; } }

        double StackDX { get { return StackShift.X; } set { StackShift = new Vector2(value.Clamp(-2000, 2000), StackDY); } }
        double StackDY { get { return StackShift.Y; } set { StackShift = new Vector2(StackDX, value.Clamp(-2000, 2000)); } }
        Vector2 StackShift { get { return mPlan.StackShift; } set { mPlan.StackShift = value; } }

        int Corner1 { get { return GetStart(0); } set { SetStart(0, value); } }
        int Corner2 { get { return GetStart(1); } set { SetStart(1, value); } }
        string[] Corners => XLSplit(4739);
        /// <summary>
        /// The corner is stored as ECorner and shown as its byte value, which is the index into
        /// Corners.
        /// </summary>
        int GetStart(int n) => (byte)mPlan.Parts[n].StartCorner;
        void SetStart(int n, int value)
        {
            for (int i = 0; i < mPlan.Parts.Count; i++)
            {
                // Part n always changes. Manual, by-pile and inclined-pair plans copy the corner
                // to every part.
                if (i == n || mPlan.IsManual || mPlan.ByPile || mPlan.IsInclinedPair)
                    mPlan.Parts[i].StartCorner = (ECorner)(byte)value;
            }
        }

        int Direction1 { get { return GetDirection(0); } set { SetDirection(0, value); } }
        int Direction2 { get { return GetDirection(1); } set { SetDirection(1, value); } }
        string[] Directions => XLSplit(4740);
        /// <summary>
        /// Choice 1 means YFirst and choice 0 means X first.
        /// </summary>
        int GetDirection(int n) => mPlan.Parts[n].YFirst ? 1 : 0;
        void SetDirection(int n, int value) => mPlan.Parts[n].YFirst = value == 1;

        int Stacking
        {
            // Choice 1 is by pile and choice 0 is by layer.
            get { return mPlan.ByPile ? 1 : 0; }
            set { mPlan.ByPile = value == 1; PileChanged(); }
        }
        string[] Stackings { get { return new string[] { XL(4737), XL(4738) }; } }

        void PileChanged()
        {
            bool enabled = true;
            // When stacking by pile with two parts, part 2 copies part 1's direction and corner,
            // and its two controls are disabled. Otherwise they stay enabled.
            if (mPlan.ByPile && mPlan.TwoParts)
            {
                Direction2 = Direction1;
                Corner2 = Corner1;
                Glob.DataToScreen(EGTag.StartCorner2, EGTag.XYFirst2);
                enabled = false;
            }
            Glob.Enable(EGTag.StartCorner2, enabled);
            Glob.Enable(EGTag.XYFirst2, enabled);
        }

        // UI

        void AddPartUI(int index, List<GElement> set)
        {
            bool isBasket = mPlan.IsBasket;
            bool hasJaw = mCell.UsingJawGripper;
            bool isSimple = mPlan.IsSimple;
            bool isInclined = mPlan.IsInclined;
            bool isWeave = mPlan.IsWeave;
            bool isAlterNating = mPlan.IsAlternating;
            bool isInclinedPair = mPlan.IsInclinedPair;
            bool isManual = mPlan.IsManual;
            bool first = mDeposit.NDeposit == 0;
            NumberPair(EGTag.YawAndPitch, "Yaw", -360, 360, 5, 4702, ",",
                       EGTag.PitchAngle, "Pitch", -150, 150, isInclined ? 1 : 5, 5056, 2, false);
            if (isWeave)
                set[set.Count - 2].Disabled = true;
            if (mPlan.IsAlternatingBatch)
            {
                NumberPair(EGTag.BatchDeltaShift, "IntraStaggerX", -2000, 2000, 5, ",",
                       EGTag.BatchPart2ShiftY, "IntraStaggerY", -2000, 2000, 5, 4423, 1, isManual && first);
                Number(EGTag.BatchCount, "Batch", 1, 50, 1, -1);
            }
            if (!isBasket && !isInclined && !isWeave)
            {
                NumberPair(EGTag.DeltaShift, "StaggerX", -2000, 2000, 5, ",",
                       EGTag.Part2ShiftY, "StaggerY", -2000, 2000, 5, 4423, 1, isManual && first);
            }
            if (isInclinedPair && index > 1)
            {
                NumberPair(EGTag.DeltaShift, "StaggerX", -2000, 2000, 1, ",",
                       EGTag.Part2ShiftZ, "StaggerY", -2000, 2000, 1, 4923, 1);
            }
            if (isWeave)
            {
                NumberPair(EGTag.WeaveN, "WeaveN", 2, 20, 1, 4750, ",",
                       EGTag.WeaveGap, "WeaveGap", 0, 1000, 5, 4751, 1);
            }
            // zmin is how far the hull bottom at the drop frame lies above the one at the rest
            // frame, truncated, minus 1. With 30 and 10 it is 19, so non-basket heights start at
            // 1-19 = -18. A negative zmin leaves the minimum at 1.
            int zmin = (int)(mPlan.Hull.GetBound(Part.DropCS).ZMin - mPlan.Hull.GetBound(Part.RestCS).ZMin) - 1;
            if (!Trajectory && !isInclined)
                Number(EGTag.Height, "Height", isBasket ? 1 : 1 - System.Math.Max(0, zmin), isBasket ? 700 : 100, 1, 1, 5055);
            // The pitch-optimize button appears for manual plans, for later parts of alternating
            // plans, and on the first page of an inclined plan whose back wall is tilted.
            if (isManual || (isAlterNating && index > 1) || (isInclined && BackWallTilt > 0 && index == 1))
                Button(EGTag.PitchOptimize, DoAutoPitch, 4752);
            if (isManual)
            {
                Button(EGTag.Add, AddManual, 4753);
                // The extra flag is true when only one part remains or this is not the last
                // deposit, which matches RemoveManual removing only the last one.
                Button(EGTag.Remove, RemoveManual, 4754, mPlan.Parts.Count <= 1 || NPart != mCell.Deposits.Count - 1, true);
            }
            // Jaw grippers get none of the regrip, separator or freeze-rest controls.
            if (!hasJaw)
            {
                if (!mTech.LastOp.RegripDuringBend)
                    Choices(EGTag.Regrip, "RegripName", "Regrips", true).NoGang = true;
                if (isSimple)
                    CheckBox(EGTag.AddSeparator, "SepSheet", 4735);
                if (isSimple || (isAlterNating || mPlan.IsAlternatingBatch) && index == 1)
                    CheckBox(EGTag.FreezeRest, "FreezeRest", 4760);
            }
            AddMaskButton(mDeposit, set);
        }

        void AddPartPlusUI()
        {
            Slider(EGTag.Trajectory, "TPos", -2, 1, null, false, true);
            Button(EGTag.TBefore, AddTBefore, 4744);
            Button(EGTag.TAfter, AddTAfter, 4745, false, true);
            Button(EGTag.TRemove, RemoveT, 4746);
            Label(EGTag.None, "TPosName");
            Number(EGTag.XShift, "TXShift", -500, 500, 1, 1, 4743);
            Number(EGTag.YShift, "TYShift", -500, 500, 1, 1, 4743);
            Number(EGTag.ZShift, "TZShift", -500, 500, 1, 1, 4743);
        }

        void AddRepeatUI()
        {
            bool isBasket = mPlan.IsBasket;
            bool isInclined = mPlan.IsInclined;
            NumberPair(EGTag.Grid, "Columns", 1, 20, 1, "x",
                       EGTag.Rows, "Rows", 1, 20, 1, 4422, -1);
            if (!isBasket && !isInclined)
                Number(EGTag.Layers1, "Layers", 1, 500);
            if (!isBasket)
            {
                NumberPair(EGTag.GapXY, "GapX", -500, 500, 5, ",",
                       EGTag.GapY, "GapY", -500, 500, 5, 4736);
            }
            NumberPair(EGTag.StackShift, "StackDX", -1000, 1000, 10, ",",
                       EGTag.PositionY, "StackDY", -1000, 1000, 10, 4748, -1);
            // QtyChanged is posted instead of called, so its range and enable settings can reach
            // the grid controls created above.
            BA.Post(QtyChanged);
        }

        void AddSequenceUI()
        {
            // Stacking order is offered only for plans that are neither basket nor inclined. It is
            // disabled when the plan uses separators.
            if (!mPlan.IsBasket && !mPlan.IsInclined)
            {
                GChoices gc = Choices(EGTag.Stack, "Stacking", "Stackings");
                if (mPlan.UsesSeparator)
                    gc.Disable(4947);
            }
            // Part labels and the second corner/direction pair appear only for two-part patterns.
            // PileChanged is posted to set their enable state.
            bool isTwoParts = Pattern.TwoParts();
            if (isTwoParts)
                Label(EGTag.None, "Part1Name");
            Choices(EGTag.StartCorner, "Corner1", "Corners");
            Choices(EGTag.XYFirst, "Direction1", "Directions");
            if (isTwoParts)
            {
                Label(EGTag.None, "Part2Name");
                Choices(EGTag.StartCorner2, "Corner2", "Corners");
                Choices(EGTag.XYFirst2, "Direction2", "Directions");
            }
            BA.Post(PileChanged);
        }

        void TurnGripper()
        {
            // Toggles the alternate gripper and re-simulates so the new orientation is shown.
            mDeposit.AltGripper = !mDeposit.AltGripper;
            mTech.SimulateTo(mDeposit);
        }

        enum EPageType
        {
            Part = 0,
            PartPlus = 1,
            Repeat = 2,
            Sequence = 3,
            /// <summary>
            /// Goto is never a shown page; the Page setter turns it into a Part page.
            /// </summary>
            Goto = 4,
        }
    }
}
