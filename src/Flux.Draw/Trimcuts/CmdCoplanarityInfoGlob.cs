/*
 * Shows a coplanarity-info presenter as tooltip rows and, in developer mode only, a panel with a
 * Sim button and a Jog slider. Both controls drive one simulation jogger, which is built on first
 * use and reset when the glob is detached.
 */
using System.Collections.Generic;

namespace Flux
{
    class CmdCoplanarityInfoGlob : Glob
    {
        public CmdCoplanarityInfoGlob(CmdCoplanarityInfoPresenter info) : base(info)
        {
        }

        public CmdCoplanarityInfo CoplanarityInfo => ((CmdCoplanarityInfoPresenter)Obj).CoplanarityInfo;

        public override void GetTips(List<GElement> set)
        {
            set.Add(new GHeader("Coplanarity Info"));

            // The angle is stored in radians and shown in degrees to five decimals.
            set.Add(new GInfo("Angle", CoplanarityInfo.Angle.R2D().ToS(5)));
            set.Add(new GInfo("Cmd count", CoplanarityInfo.CmdCount) { Developer = true });
        }

        public override void GetUI(List<GElement> set)
        {
            // Non-developer sessions get an empty panel, with not even the header.
            if (!BA.DeveloperMC) return;

            set.Add(new GHeader("Coplanarity Info"));

            set.Add(
                new GButton(
                    "Sim",
                    Jogger.Start
                ) { Developer = true });

            // The slider spans zero to the info's Length, and each move is passed to the jogger as
            // an offset along that length.
            set.Add(
                new GSlider(
                    "Jog",
                    EGTag.None,
                    0,
                    CoplanarityInfo.Length,
                    0,
                    JogPositionSetter
                )
                { OneLine = true, Developer = true });
        }

        protected override void OnDetach() => Jogger.Reset();

        void JogPositionSetter(EGTag tag, double offset) => Jogger.PositionJog(offset);

        /// <summary>
        /// The jogger is built from the info's tech and posture interpolator, then reused. OnDetach
        /// goes through this getter too, so detaching creates one if none exists yet.
        /// </summary>
        CmdSimJogger Jogger => _jogger ?? (_jogger = new CmdSimJogger(CoplanarityInfo.Tech, CoplanarityInfo.GetSimPostureIntr()));

        CmdSimJogger _jogger;
    }
}
