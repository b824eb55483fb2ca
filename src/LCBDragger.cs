/*
 * Drags the laser positions of a bend op's ACB along X in a vertical XZ plane through the picked
 * point. On each move, the X offset from the drag anchor is added to the front and/or rear
 * positions read at construction. The result is clamped to the table range measured from NCXCenter
 * and rounded to a whole number. Finish calls the supplied callback.
 */
using System;

namespace Flux
{
    internal class LCBDragger : DragInPlane
    {
        //
        // Fields
        private readonly double     mFrontX0;
        private readonly double     mBackX0;
        private readonly BendOp     mOp;
        private readonly ACBSettings.ELasers mWhich;
        private readonly Action     mFinished;
        private readonly double     mMin;
        private readonly double     mMax;

        //
        // Creation & Destruction
        public LCBDragger(BendOp op, Point3 pt, ACBSettings.ELasers which, Action finished) : 
            base(new PlaneDef(pt, pt+Vector3.XAxis, pt+Vector3.ZAxis))
        {
            mOp         = op;
            mWhich      = which;
            // Start positions are read once here, so each move applies the total drag offset to
            // the original values instead of adding up per-move steps.
            mFrontX0    = mOp.ACB.GetPosition(1, true);
            mBackX0     = mOp.ACB.GetPosition(1, false);
            mFinished   = finished;

            BendMachine  bm  = mOp.Tech.BMachine;
            // The range is relative to NCXCenter: for example, TableLength 3000 and NCXCenter 1000
            // give -1000 to 2000.
            mMin        = -bm.NCXCenter;
            mMax        = bm.TableLength - bm.NCXCenter;
        }

        //
        // Operations
        protected override void Action(EAct act)
        {
            if  (act == EAct.Move)
            {
                double  delta = Pt.X - Anchor.X;
                if  (mWhich == ACBSettings.ELasers.FrontLaser  ||  mWhich == ACBSettings.ELasers.Both)
                    mOp.ACB.SetPosition(
                        1,
                        ACBSettings.ELasers.FrontLaser,
                        (mFrontX0 + delta).Clamp(mMin, mMax).Round(0)
                    );
                if  (mWhich == ACBSettings.ELasers.RearLaser  ||  mWhich == ACBSettings.ELasers.Both)
                    mOp.ACB.SetPosition(
                        1,
                        ACBSettings.ELasers.RearLaser,
                        (mBackX0 + delta).Clamp(mMin, mMax).Round(0)
                    );
            }

            // Checked apart from Move, so the callback runs only when the drag ends.
            if  (act == EAct.Finish)
                     mFinished();
        }
    }
}
