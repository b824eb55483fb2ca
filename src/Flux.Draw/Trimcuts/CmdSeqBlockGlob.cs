/*
 * Presents either a traversal or a trim command-sequence block. Both constructors store the
 * presenter's CmdSeq as Obj and only record which kind it is, and that flag changes nothing but
 * the header text. Tooltips show length, command count and the entry and exit poses. The panel
 * offers Sim, a Jog slider over the block length, a sphere-plot checkbox and, for trim blocks, a
 * link down to the owning contour. The jogger and the attitude plot are each built lazily from the
 * block's posture interpolator and kept for later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
    [Glob(Draw = true)]
    class CmdSeqBlockGlob : Glob
    {
        public CmdSeqBlockGlob(TraversalCmdSeqPresenter traversalPresenter) : base(traversalPresenter.CmdSeq)
        {
            mIsTrimcutPath = false;
        }

        public CmdSeqBlockGlob(TrimCmdSeqPresenter trimPresenter) : base(trimPresenter.CmdSeq)
        {
            mIsTrimcutPath = true;
        }

        public TrimTech Tech => CmdSeq.Tech;

        OffsetWristCmdSeqBlockBase CmdSeq => (OffsetWristCmdSeqBlockBase)Obj;

        public override void GetTips(List<GElement> set)
        {
            set.Add(new GHeader(mIsTrimcutPath ? "Cut path" : "Traversal path"));

            set.Add(new GInfo("Length", CmdSeq.Length.ToS(2)));
            set.Add(new GInfo("Cmd count", CmdSeq.FanCmds.Count()) { Developer = true });

            var beg = CmdSeq.PoseRange.Start;
            var end = CmdSeq.PoseRange.End;

            set.Add(new GInfo("Path entry pose", beg) { Developer = true });
            set.Add(new GInfo("Path exit pose", end) { Developer = true });
            // Exit swivel minus entry swivel, converted from radians to degrees. For example,
            // entry 0.1 and exit 0.3 give 0.2 rad, shown as 11.46.
            set.Add(new GInfo("Path swivel change", (end.Swivel - beg.Swivel).R2D().ToS(2)) { Developer = true });
        }

        public override void GetUI(List<GElement> set)
        {
            set.Add(new GHeader(mIsTrimcutPath ? "Cut path" : "Traversal path"));


            set.Add(
                new GButton(
                    "Sim",
                    Jogger.Start
                ));


            // Slider offsets run from 0 to CmdSeq.Length and go to the jogger unchanged through
            // JogPositionSetter.
            set.Add(
                new GSlider(
                    "Jog",
                    EGTag.None,
                     0,
                     CmdSeq.Length,
                     0,
                    JogPositionSetter
                )
                { OneLine = true, Developer = true });

            // Starts unchecked to match the plot, which is created with DisablePlot set.
            set.Add(new GCheckBox("Sphere plot", false, ShowSpherePlot) { Developer = true });

            // Only a TrimCmdSeqBlock has an Owner whose Contour can be the navigation target, so
            // traversal blocks get no link.
            if (CmdSeq is TrimCmdSeqBlock trimCmdSeq)
                set.Add(new GNavigate(GNavigate.EDir.Down, EGTag.TrimContour, trimCmdSeq.Owner.Contour));
        }

        protected override void OnDetach() => Jogger.Reset();

        /// <summary>
        /// Runs on every draw. Visibility depends on the plot's DisablePlot flag, which only the
        /// checkbox clears.
        /// </summary>
        public override void OnDraw() => Plot.DrawSphercalPlot();

        void JogPositionSetter(EGTag tag, double offset) => Jogger.PositionJog(offset);

        CmdSimJogger Jogger => _jogger ?? (_jogger = new CmdSimJogger(Tech, CmdSeq.GetSimPostureIntr()));

        void ShowSpherePlot(bool show)
        {
            // Redraw is needed so that the change shows without waiting for another draw trigger.
            Plot.DisablePlot = !show;
            Redraw();
        }

        AttitudeVectorPlot Plot
        {
            get
            {
                if (_plot == null)
                {
                    // Built on first access from the same posture interpolator the jogger uses,
                    // and disabled so the checkbox's initial false state is accurate.
                    _plot = AttitudeVectorPlot.Create(CmdSeq.GetSimPostureIntr());
                    _plot.DisablePlot = true;
                }
                return _plot;
            }
        }


        CmdSimJogger _jogger;
        AttitudeVectorPlot _plot;
        readonly bool mIsTrimcutPath;
    }
}
