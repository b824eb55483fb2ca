/*
 * Edits a trim cut's approach and contour-entry parameters and simulates the resulting toolpath.
 * Every parameter setter writes to the TrimCutCAM and then discards the jogger. The next Sim or
 * Jog therefore builds a new one from a posture interpolator computed from the current values. The
 * tooltip reports swivel and swing at the start of the path, in degrees.
 */
using System.Collections.Generic;

namespace Flux
{
    class TrimCutTechGlob : Glob
    {
        public TrimCutTechGlob(TrimCutCAM cutTech) : base(cutTech) { }
        public TrimTech Tech => Trimcut.Tech;
        public TrimCutCAM Trimcut => (TrimCutCAM)Obj;

        public override void GetUI(List<GElement> set)
        {
            set.Add(new GHeader("Trim Cut"));

            set.Add(
                new GButton(
                    "Sim",
                    RunSim
                ));


            // The jog range is the toolpath length for this cut, recomputed each time the panel is
            // built, so it reflects edits to the approach.
            var simRange = Tech.OffsetWristToolpath.ComputeLength(Trimcut);
            set.Add(
                new GSlider(
                    "Jog",
                    EGTag.None,
                     0,
                     simRange,
                     0,
                    JogPositionSetter
                )
                { OneLine = true });

            set.Add(
               new GTextBox(
                   "Approach angle", EGTag.Angle, this, nameof(ApproachAngle),
                   0, 20, 1
               ));

            // Shown for reference only; the box is disabled, so the setter below is not reached
            // from this panel.
            set.Add(
                new GTextBox(
                    "Approach radius", EGTag.Length, this, nameof(ApproachRadius),
                    0, 20, 1
                )
                { Disabled = true });

            set.Add(
                new GTextBox(
                    "Approach length", EGTag.Length, this, nameof(ApproachLength),
                    0, 20, 1
                ));

            // The upper bound is the contour length rounded to a whole number, so a contour 123.6
            // long allows offsets from 0 to 124.
            set.Add(
                new GTextBox(
                    "Contour entry", EGTag.Length, this, nameof(ContourEntryOffset),
                    0, Trimcut.Contour.Length.Round(0), 1
                )
                { Developer = true });
        }

        public override void GetTips(List<GElement> set)
        {
            Header("Trim Cut");

            var postureIntr = Tech.OffsetWristToolpath.GetSimPostureIntr(Trimcut);
            // Posture at offset 0, the first point of the simulated path, converted from radians
            // for display.
            var pose = postureIntr.GetOffsetPosture(0).Pose;
            Info("Swivel", pose.Swivel.R2D().ToS(2));
            Info("Swing", pose.Swing.R2D().ToS(2));
        }

        protected override void OnDetach()
        {
            // The null-conditional avoids building a jogger just to reset it when Sim or Jog was
            // never used.
            _jogger?.Reset();
        }

        double ApproachAngle
        {
            get => Trimcut.ApproachAngle;
            set
            {
                Trimcut.ApproachAngle = value;
                RefreshJogger();
            }
        }

        double ApproachRadius
        {
            get => Trimcut.ApproachRadius;
            set
            {
                Trimcut.ApproachRadius = value;
                RefreshJogger();
            }
        }

        double ApproachLength
        {
            get => Trimcut.ApproachLength;
            set
            {
                Trimcut.ApproachLength = value;
                RefreshJogger();
            }
        }

        double ContourEntryOffset
        {
            get => Trimcut.ContourEntryOffset;
            set
            {
                Trimcut.ContourEntryOffset = value;
                RefreshJogger();
            }
        }

        void RunSim() => Jogger.Start();

        /// <summary>
        /// The old jogger is reset before being dropped, and the Jogger getter then rebuilds it on
        /// demand.
        /// </summary>
        void RefreshJogger()
        {
            _jogger?.Reset();
            _jogger = null;
        }

        void JogPositionSetter(EGTag tag, double offset) => Jogger.PositionJog(offset);

        /// <summary>
        /// Built lazily from the current cut parameters. RefreshJogger clears it after each
        /// parameter change.
        /// </summary>
        CmdSimJogger Jogger => _jogger ?? (_jogger = new CmdSimJogger(Tech, Tech.OffsetWristToolpath.GetSimPostureIntr(Trimcut)));

        CmdSimJogger _jogger;
    }
}
