/*
 * Edits and draws a stance peg. Its sliders set tilt and tilt direction, and every change
 * recomputes the wrist posture on the trim simulator. Drawing shows a magenta dome made of a base
 * circle and an upright arch. The point lists are cached, and only the arch in world coordinates
 * is rebuilt when the tilt direction changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
    [Glob(Draw = true, RedrawOnZoom = true)]
    internal class StancePegGlob : Glob
    {
        private List<Point3f> _domeBasePts;
        private List<Point3f> _domeArchPts;
        private List<Point3> _domeArchPts0;
        /// <summary>
        /// These are the dome radius and the tolerance used to turn its curves into line segments.
        /// </summary>
        private const double DomeRadius = 8.4;
        private const double DomeThreshold = 0.04;

        public StancePegGlob(StancePeg peg) : base(peg)
        {
        }

        public StancePeg Peg => (StancePeg) Obj;

        public override void GetUI(List<GElement> @set)
        {
            set.Add(new GHeader("Stance peg"));
            set.Add(new GSlider("Tilt angle", EGTag.Angle, -TrimTech.MaxStanceTilt, TrimTech.MaxStanceTilt, Peg.Tilt,
                TiltSetter));
            set.Add(new GSlider("Tilt direction", EGTag.Angle, -Math.PI / 2, Math.PI / 2, Peg.TiltDir,
                TiltDirSetter));
        }

        public override void GetTips(List<GElement> @set)
        {
            set.Add(new GHeader("Stance peg"));
            // The tip shows the size of the tilt in degrees, ignoring its sign.
            set.Add(new GInfo("Tilt", Math.Abs(Peg.Tilt.R2D()).ToS((int) FX.Env.UIDecimals)));
        }

        public override void OnDraw()
        {
            Lux.Color = Color32.Magenta;
            Lux.Draw(EDraw.DualLines, DomeBasePts);
            Lux.Draw(EDraw.DualLines, DomeArchPts);
        }

        protected override void OnAttach()
        {
            RepostureWrist();
        }

        /// <summary>
        /// Clears the posture that OnAttach and the setters put on the simulator.
        /// </summary>
        protected override void OnDetach()
        {
            Peg.Contour.Tech.TrimSim.CurrentPosture = null;
        }

        private void TiltDirSetter(EGTag tag, double tiltDir)
        {
            Peg.TiltDir = tiltDir;
            RepostureWrist();
            // Drops the placed arch so the next draw rebuilds it with the new direction. The base
            // circle does not depend on direction, so it is kept.
            _domeArchPts = null;
            Redraw();
        }

        private void TiltSetter(EGTag tag, double tilt)
        {
            Peg.Tilt = tilt;
            RepostureWrist();
        }

        private void RepostureWrist()
        {
            var stance = Peg.ReconstructStance();
            var wfm = Peg.Contour.Tech.TrimMachine.OffsetWristXform;
            (double swivel, double point) = wfm.ComputeWristPosture(stance.Vector);
            Peg.Contour.Tech.TrimSim.CurrentPosture = new PostureInfo(stance.Point, (swivel, point));
        }

        private IEnumerable<Point3f> DomeBasePts
        {
            get
            {
                // The circle is built once in the peg frame's XY plane and kept from then on.
                if (_domeBasePts == null)
                {
                    var xfm = Matrix3.To(Peg.CS);
                    _domeBasePts = Pline.MakeCircle(Point2.Zero, DomeRadius).Discretize(DomeThreshold)
                        .Select(a => a.ToPoint3(0) * xfm)
                        .Select(a => new Point3f(a.X, a.Y, a.Z)).ToList();
                }

                return _domeBasePts;
            }
        }

        private IEnumerable<Point3f> DomeArchPts
        {
            get
            {
                if (_domeArchPts0 == null)
                {
                    var domeArch = new Pline();
                    domeArch.Add(Geo.P2(DomeRadius, 0));
                    domeArch.Add(Geo.P2(-DomeRadius, 0), Geo.P2(0, 0), true);
                    domeArch.Close();
                    _domeArchPts0 = domeArch.Discretize(DomeThreshold).Select(a => a.ToPoint3(0)).ToList();
                }

                if (_domeArchPts == null)
                {
                    // Points are multiplied on the left, so each arch point is first rotated -π/2
                    // about X to stand the flat profile upright. It is then turned about Z by
                    // TiltDir and placed in the peg frame.
                    var xfm = Matrix3.Rotation(Vector3.ZAxis, Peg.TiltDir) * Matrix3.To(Peg.CS);
                    xfm = Matrix3.Rotation(EAxis.X, -Math.PI / 2) * xfm;
                    _domeArchPts = _domeArchPts0.Select(a => a * xfm)
                        .Select(a => new Point3f(a.X, a.Y, a.Z)).ToList();
                }

                return _domeArchPts;
            }
        }
    }
}
