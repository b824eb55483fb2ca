/*
 * Hosts the cut tech's view-model in the sketch editor as one switchable child. SwitchVModel keeps
 * one current child, and CutTechShellVM uses its CutTechVM as the default. A click on empty space
 * selects a corner of the edited tech. Otherwise it starts a rectangle selection that gathers cut
 * steps into the selection.
 */
using System;
using System.Collections.Generic;

namespace Flux
{
    public abstract class SwitchVModel : VModel
    {
        public SwitchVModel(object obj = null) : base(obj)
        {
        }
        protected abstract VModel DefaultVModel { get; }
        public VModel CurrentVModel
        {
            get => mCurrent;
            set
            {
                // Assigning null restores the default. The outgoing child is told it was removed
                // before ChildAdded announces the new one.
                if (value is null) value = DefaultVModel;
                if (value == mCurrent) return;
                mCurrent?.Removed(this);
                mCurrent = value;
                ChildAdded(); 
            }
        }
        /// <summary>
        /// Only index 0 yields a child, and only once one is set.
        /// </summary>
        public override VModel GetChildVM(int n) => n == 0 && mCurrent != null ? mCurrent : null;
        VModel mCurrent;        
    }
    /// <summary>
    /// View-model for the <see cref="FlatTech"/> tech currently edited in the
    /// <see cref="EditSketch"/> view.
    /// </summary>
    public class CutTechShellVM : SwitchVModel
    {
        public readonly IStepCollection Tech;
        CutTechVM mEditTechVM;
        public CutTechShellVM(IStepCollection tech) : base(tech)
        {
            Tech = tech;
            CurrentVModel = mEditTechVM = new(tech);
        }        
        protected override VModel DefaultVModel => mEditTechVM;
        public void OnEmptyClick(Point2 pt)
        {
            // Corner picking runs only while the tech editor is current and the event is a plain
            // click. Shift adds the corner to the selection instead of replacing it.
            if (CurrentVModel == mEditTechVM && GLMouse.Event == EMouse.Click)
            {
                var corner = mEditTechVM.PickCorner(pt);
                if (corner != null)
                {
                    if (UI.ShiftPressed) BHub.SetSelection(corner, EModifiers.Shift);
                    else BHub.Selection = corner;
                    return;
                }
            }
            // With picking disabled, the click clears the selection instead of starting a
            // rectangle.
            if (!Lux.DisablePick) new StepSelector(Tech);
            else BHub.ClearSelection();
        }
        public VModel Pick(Point2 pt)
        {
            if (CurrentVModel == mEditTechVM)
            {
                // A corner under the point takes priority, so null is returned and a step beneath
                // that corner is not picked.
                return mEditTechVM.PickCorner(pt) is null ? mEditTechVM.PickStep(pt) : null;
            }
            if (CurrentVModel is CutSeqVM seq) return seq.Pick(pt);
            return null;
        }
    }
    internal class StepSelector : RectSelector2D
    {
        IStepCollection mTech;
        public StepSelector(IStepCollection tech) { mTech = tech; }
        public IStepCollection Tech => mTech;
        protected override void Select(Bound2 bound, bool iCrossing)
        {
            var steps = new List<CutStepInstance>();
            foreach (var step in mTech.AllSteps)
            {
                // The cheap bound test filters first. Crossing mode then keeps steps that cross
                // the rectangle, and window mode keeps only steps it wholly contains.
                if (step.Bound.Intersects(bound)
                 && (iCrossing ? step.Crossing(bound) : bound.Contains(step.Bound)))
                {
                    // Instances are made with no placement.
                    steps.Add(new(step, mTech, null));
                }
            }
            if (UI.ShiftPressed) steps.ForEach(s=>BHub.SetSelection(s, EModifiers.Shift));
            else BHub.Selection = steps;
        }
    }
}
