/*
 * Maps a position along a stance path, from 0 to 1, to a posture and shows it in the simulator.
 * The stances become a posture list, built with the machine's wrist transform and the reference
 * swivel angle, at construction and again on each path change. Setting Lie stops any running
 * simulation and displays the posture at that position.
 */
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
    internal class StancePathJogger
    {
        private readonly TrimTech mTech;
        private readonly double mRefSwivelAngle;
        private List<PostureInfo> mPostures;
        /// <summary>
        /// Position along the path. The Lie setter keeps it within 0 to 1, and it starts just above
        /// zero.
        /// </summary>
        private double _lie = 1e-6;

        public StancePathJogger(TrimTech tech, StancePath spath, double refSwivelAngle)
        {
            mTech = tech;
            mRefSwivelAngle = refSwivelAngle;
            mPostures = ToPostures(spath).ToList();
        }

        public double Lie
        {
            get => _lie;
            set
            {
                // An unchanged value returns early, so the simulation keeps running and the
                // posture is not refreshed.
                if (value == _lie)
                    return;
                // Out-of-range input is clamped, so 1.5 becomes 1 and -0.2 becomes 0.
                if (value < 0)
                    _lie = 0;
                else if (value > 1)
                    _lie = 1;
                else
                    _lie = value;
                StopSim();
                Sim.CurrentPosture = GetPostureAtLie(_lie);
            }
        }

        public void HideWrist()
        {
            Sim.CurrentPosture = null;
        }

        public void StancePathModified(StancePath spath)
        {
            // The posture list is rebuilt, then the posture at the unchanged Lie is shown without
            // stopping the simulation.
            mPostures = ToPostures(spath).ToList();
            Sim.CurrentPosture = GetPostureAtLie(Lie);
        }

        public void StartSim()
        {
            StopSim();
        }

        public void StopSim()
        {
            Sim.Stop();
        }

        private PostureInfo GetPostureAtLie(double lie)
        {
            return PostureInfo.GetPostureAtLie(mPostures, lie);
        }

        private IEnumerable<PostureInfo> ToPostures(StancePath spath)
        {
            return PostureInfo.CreatePoseContinuousPostureInfos(spath.Stances, Wfm, mRefSwivelAngle);
        }

        private TrimSim Sim => mTech.TrimSim;
        private TrimCollider Collider => mTech.TrimCollider;
        private OffsetWristXform Wfm => mTech.TrimMachine.OffsetWristXform;
    }
}
