/*
 * Edits the manual steps of one fold operation inside the fold editor. mStep is the step being
 * edited; StepId, Shift, FoldLie, WaitTime, BendCompletion and Axis wrap it and are bound by name
 * in GetUI. GetUI works out the allowed shift range for the step's axis from the generic sim
 * step's phase-0 positions and the machine strokes. Setters that change motion rebuild the tech's
 * SimFrame for the current step through ResetFrame, and most also call Glob.Refresh to redraw the
 * UI.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Flux.Internal;

namespace Flux;

class ManualStepsGlob : FoldGlob {
    /// <summary>
    /// Display value only: GetUI fills it with the axis position at phase 0 before building the
    /// number field.
    /// </summary>
    double Position0;
    /// <summary>
    /// Must be an element of mOp.ManualSteps, because StepId is derived from its index in that
    /// list.
    /// </summary>
    FoldOp.ManualStep mStep;

    public ManualStepsGlob(object obj, FoldTech tech)
        : base(obj, tech) {
        // First() throws on an empty list, so the operation needs at least one manual step. The
        // frame is built for step 0, since mStep is the first step.
        mStep = mOp.ManualSteps.First();
        mTargetFrame = new FSimFrame(((FSimStage)mOp).Steps[StepId], 1.0);
        mTech.SimFrame = mTargetFrame;
        BHub.Selection = ((FSimStage)mOp).Steps.FirstOrDefault() as FoldStep;
    }

    /// <summary>
    /// Keeps the frame passed in and does not replace the tech's SimFrame.
    /// </summary>
    public ManualStepsGlob(object obj, FoldTech tech, FSimFrame frame) : base(obj, tech, frame) {
        mStep = mOp.ManualSteps.First();
    }

    public override void GetUI(List<GElement> a) {

        // Only a generic sim step provides the hub, jaw and blade positions used below, so other
        // steps get no UI.
        if (((FSimStage)mOp).Steps[StepId] is not FSGeneric s)
            return;

        Header($"{EGTag.ManualSteps.XL()} • {4437.XL()} #{mOp.SeqNo + 1}");
        if (mOp.ManualSteps.Count > 0)
            Choices(EGTag.Steps, "StepId", "StepDescriptions", true, false);
        Choices(EGTag.MachineAxis, "Axis", "AxisNames", false, false);

        double posMin = double.MinValue, posMax = double.MaxValue;
        double defPos_0 = 0;
        double shiftMin;
        double shiftMax;

        switch (Axis) {
        case FZCode.EAxis.Z31a: {
            // Shift limits are relative to the gripper Z. For example, GripperPos.Z = 20 gives a
            // range of -30 to 60.
            double Shiftmin = (-10.0 - mOp.GripperPos.Z);
            double Shiftmax = (80 - mOp.GripperPos.Z);

            defPos_0 = s.HubPosition(0.0).Org.Z;
            shiftMin = Shiftmin;
            shiftMax = Shiftmax;

            break;
        }
        case FZCode.EAxis.X31: {
            double h = s.JawPos(0.0);
            // The lowest shift brings the jaw to 0; the upper limit is fixed at 600.
            double Shiftmin = (0 - h);
            double Shiftmax = (600);

            defPos_0 = h;
            shiftMin = Shiftmin;
            shiftMax = Shiftmax;

            break;
        }
        case FZCode.EAxis.X73: {
            double p = s.BladePos(0.0).Y;
            double Shiftmin = (mTech.FMachine.BladeXStroke.Min - p);
            double Shiftmax = (mTech.FMachine.BladeXStroke.Max - p);

            defPos_0 = p;
            shiftMin = Shiftmin;
            shiftMax = Shiftmax;

            break;
        }
        case FZCode.EAxis.R73: {
            double p = s.BladePos(0.0).Z;
            // The allowed blade Z runs from -(BladeYMax + BladeGapZ) to BladeYMax, and the current
            // Z is subtracted to give the shift range.
            DRange shiftRange = new DRange(-mTech.FMachine.BladeYMax - mTech.FMachine.BladeGapZ,
                                            mTech.FMachine.BladeYMax);
            double Shiftmin = (shiftRange.Min - p);
            double Shiftmax = (shiftRange.Max - p);

            defPos_0 = p;
            shiftMin = Shiftmin;
            shiftMax = Shiftmax;

            break;
        }
        case FZCode.EAxis.Y31:
        case FZCode.EAxis.TC4X: {
            double h = s.HubPosition(0.0).Org.Y;
            double Shiftmax;
            double Shiftmin;
            
            // With an HFlex machine holding with the rotor, the rotor Y stroke applies. Otherwise
            // the range is -TableLength to 10, relative to the gripper Y.
            if (mTech.FMachine.Kind == FoldMachine.EKind.HFlex && mOp.Section.HoldWithRotor) {
                double stroke_Min = (mTech.RotorYStroke.Min - h);
                double stroke_Max = (mTech.RotorYStroke.Max - h);

                Shiftmax = stroke_Max;
                Shiftmin = stroke_Min;
            }
            else {
                double stroke_Min = (-mTech.FMachine.TableLength - mOp.GripperPos.Y);
                double stroke_Max = (10 - mOp.GripperPos.Y);

                Shiftmax = stroke_Max;
                Shiftmin = stroke_Min;
            }

            // The range is negated and swapped. For example, GripperPos.Y = 100 and TableLength =
            // 2000 give -2100 to -90, which becomes 90 to 2100.
            double t = -Shiftmin;
            Shiftmin = -Shiftmax;
            Shiftmax = t;

            defPos_0 = s.HubPosition(0.0).Org.Y;
            shiftMin = Shiftmin;
            shiftMax = Shiftmax;

            break;
        }
        default:
            shiftMin = posMin;
            shiftMax = posMax;
            break;
        }
        
        Position0 = defPos_0;
        Number(EGTag.Position, "Position0", -9999, 9999, 1, -1, 8003, true);
        Number(EGTag.DeltaShift, "Shift", shiftMin, shiftMax, 1, -1);
        Number(EGTag.WaitTime, "WaitTime", 0, 5000, 1000);
        // The lower limit is the first phase split as a percent. For example, a split of 0.4 gives
        // 40, which matches FoldLie 0.
        Number(EGTag.BendCompletion, "BendCompletion", (int)(mOp.Flexes[0].PhaseSplits[0] * 100.0), 100, 1, -1);
        Button(EGTag.Add, AddManualStep);
        // Remove is disabled at one step, so at least one step always stays for mStep.
        Button(EGTag.Remove, RemoveManualStep, 0, mOp.ManualSteps.Count <= 1);
        Navigate(GNavigate.EDir.Prev, EGTag.Prev, () => {
            if (StepId > 0)
                StepId--;
        });
        Navigate(GNavigate.EDir.Next, EGTag.Next, () => {
            if (StepId < mOp.ManualSteps.Count - 1)
                StepId++;
        });
        TempSet.Add(new GNavigate(GNavigate.EDir.Down, EGTag.EditBend, mOp) { Name = 4437.XL() + " #" + (mOp.SeqNo + 1) });
    }

    void AddManualStep() {
        const int MAXSTEP = 20;
        // At most 20 steps are allowed. A new step is inserted after the current one with a shift
        // of 0 and the current FoldLie, and it becomes the current step.
        if (mOp.ManualSteps.Count >= MAXSTEP) {
            FX.Out(EOut.Error, 4392.XL());
            return;
        }
        int index = StepId + 1;
        mOp.AddManualStep((FZCode.EAxis)mOp.GetFZ31AxisX(), 0.0, FoldLie, index);
        mStep = mOp.ManualSteps[index];
        Glob.Refresh();
        ResetFrame();
    }

    void RemoveManualStep() {
        int index = mOp.ManualSteps.IndexOf(mStep);
        mOp.RemoveManualStep(index);
        // The step now at the same index is selected, or the previous one when the last was
        // removed. For example, removing index 2 of 3 selects index 1.
        mStep = mOp.ManualSteps[index >= mOp.ManualSteps.Count ? index - 1 : index];
        Glob.Refresh();
        ResetFrame();
    }

    void ResetFrame() {
        mTech.SimFrame = new FSimFrame(((FSimStage)mOp).Steps[StepId], 1);
    }

    double Shift {
        get => mStep.Shift;
        set {
            mStep.Shift = value;
            Glob.Refresh();
            ResetFrame();
        }
    }

    double FoldLie {
        get => mStep.FoldLie;
        // Unlike Shift, this rebuilds only the frame and does not call Glob.Refresh.
        set {
            mStep.FoldLie = value;
            ResetFrame();
        }
    }

    int WaitTime {
        get => mStep.WaitTime;
        set => mStep.WaitTime = value;
    }

    /// <summary>
    /// Maps FoldLie 0 to 1 onto flexSplit to 1 as a percent. For example, split 0.4 and FoldLie 0.5
    /// give (0.6 × 0.5 + 0.4) × 100 = 70, and the setter maps 70 back to (0.7 - 0.4) / 0.6 = 0.5.
    /// </summary>
    int BendCompletion
    {
        get
        {
            double flexSplit = mOp.Flexes[0].PhaseSplits[0];
            double splitPhaseOffset = 1 - flexSplit;
            return (int)Math.Round((splitPhaseOffset * mStep.FoldLie + flexSplit) * 100);
        }

        set
        {
            double flexSplit = mOp.Flexes[0].PhaseSplits[0];
            double splitPhaseOffset = 1 - flexSplit;
            this.FoldLie = (value / 100.0 - flexSplit) / splitPhaseOffset;
        }
    }

    int StepId {
        // Reads 0 when there are no steps. The setter ignores values at or above the step count.
        get => mOp.ManualSteps.Count > 0 ? mOp.ManualSteps.IndexOf(mStep) : 0;
        set {
            if (value < mOp.ManualSteps.Count) {
                mStep = mOp.ManualSteps[value];
                Glob.Refresh();
                ResetFrame();
            }
        }
    }

    FZCode.EAxis Axis {
        get => mStep.Axis;
        set {
            mStep.Axis = value;
            ResetValues();
            Glob.Refresh();
            // Resets the generic step's blade, jaw, hub and fold-lie values to their phase-0
            // values, then zeroes Shift through its setter, which also rebuilds the frame.
            void ResetValues() {
                if (((FSimStage)mOp).Steps[StepId] is FSGeneric f) {
                    f.Blade1 = f.BladePos(0.0);
                    f.Jaw1 = f.JawPos(0.0);
                    f.Hub1 = f.HubPosition(0.0);
                    f.FoldLie1 = f.FoldLie(0.0);
                }
                Shift = 0.0;
            }
        }
    }

    IEnumerable<GChoiceItem> StepDescriptions {
        get {
            List<GChoiceItem> r = new List<GChoiceItem>();
            // Labels read "index. axis: shift", and each choice value is the zero-based index that
            // StepId takes.
            for (int i = 0; i < mOp.ManualSteps.Count; i++)
                r.Add(new GChoiceItem(i + 1 + ". " + mOp.ManualSteps[i].Axis + ": " + mOp.ManualSteps[i].Shift.ToS(), i, true, null));
            return r;
        }
    }

    StackPanel GetAxisToolTip(FZCode.EAxis axis) {
        BitmapSource i = UI.GetInfoImage($"eaxis/{axis}.png");
        // The info image is shown at half its size as the axis tooltip.
        return new StackPanel().Add(new Image() 
        { 
            Width = i.Width / 2, 
            Height = i.Height / 2, 
            Margin = Geo.Thk(1.0), 
            Stretch = Stretch.Uniform, 
            Source = i 
        });
    }

    List<GChoiceItem> AxisNames => Enum.GetValues<FZCode.EAxis>().Select(AxisChoice).ToList();

    GChoiceItem AxisChoice(FZCode.EAxis a)
    {
        object name = a.XL();
        object value = a;
        // Y31 and Z31a are enabled only when the operation does not hold with the rotor, and TC4X
        // only when it does. Every other axis is always enabled.
        bool active = (a == FZCode.EAxis.Y31 || a == FZCode.EAxis.Z31a) ? (!mOp.HoldWithRotor) : (a != FZCode.EAxis.TC4X || mOp.HoldWithRotor);
        return new GChoiceItem(name, value, active, GetAxisToolTip(a));
    }
}
