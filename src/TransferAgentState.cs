/*
 * Records a transfer tech's frame along with the base scene state, and in ApplyTo restores both,
 * base state first, so the tech returns to the saved stage, step and lie.
 */
namespace Flux
{
    internal class TransferAgentState : AgentState
    {
        //
        // Fields
        private  TransferTech   mTech;
        private  SFrame         mFrame;

        //
        // Creation & Destruction
        public TransferAgentState(Scene scene, TransferTech tech) : base(scene)
        {
            mTech  = tech;
            mFrame = tech.Frame;
        }

        //
        // Operations
        public override void  ApplyTo(Scene scene)
        {
            base.ApplyTo(scene);
            mTech.Frame = mFrame;
        }
    }
}
