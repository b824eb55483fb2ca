using System.Globalization;
using System.Text;

namespace Flux
{
    /// <summary>Writes the plain NC program (G-code) of a cut sequence: per atom the head lifted to the traverse height
    /// (unless the atom before travels low), rapid moves through the waypoints to the pierce point, the pierce method
    /// named where the laser page's condition is switched on (M03/M05 around each path), G01 lines and G02/G03 arcs (I, J
    /// relative to the start of the arc) with the beam offset to the scrap side (G41/G42, G40 at the end), a dwell
    /// (G04) or the named treatment at the corners the user set, the lead-out, feed from the condition's speed or the
    /// machine's cutting feed; M00 after an atom that stops the machine.</summary>
    public static class CutNC
    {
        public static string Write(IStepCollection.CutSeqManager seq, string name)
        {
            var sb = new StringBuilder();
            var config = seq.Tech.Config;
            var page = config?.LaserPage;
            sb.AppendLine($"( {name} )");
            sb.AppendLine($"( MATERIAL {config?.MaterialName} THICKNESS {F(config?.Thickness ?? 0)} PAGE {page?.PageName} )");
            sb.AppendLine("G90 G21");
            int n = 0;
            CutAtom before = null;
            foreach (var atom in seq.Atoms)
            {   var step = atom.Step;
                var settings = step.Settings;
                double feed = (step as LaserStep)?.CC?.GetF("Speed") ?? 0;
                if (feed <= 0)
                    feed = config?.Settings.CutFeed ?? 3000;
                sb.AppendLine($"( ATOM {atom.Label} {step.GetType().Name} )");
                double height = Math.Max(before?.SafeTraverseHeight ?? 0, config?.SettingsLaserSeq.OvershootHeight ?? 0);
                if (before?.LowZTravelAfter != true && height > 0)
                    sb.AppendLine($"G00 Z{F(height)}");
                foreach (var w in atom.TraverseVia ?? [])
                    sb.AppendLine($"N{++n} G00 X{F(w.X)} Y{F(w.Y)}");
                var comp = Compensation(step, atom.Xfm);
                var corners = (step as PlineCut)?.CornerOverrules?.Values.Select(a => (Pt: ((PlineCut)step).Contour.GetNode(a.Node) * atom.Xfm, Ovr: a)).ToList();
                var paths = atom.Toolpaths;
                for (int k = 0; k < paths.Count; k++)
                {   var path = paths[k];
                    sb.AppendLine($"N{++n} G00 X{F(path.P1.X)} Y{F(path.P1.Y)}");
                    sb.AppendLine(step is LaserText ? "M07" : $"M03 ( PIERCE {settings.Pierce} )");     // marking or cutting beam on
                    bool first = true;
                    foreach (var s in path.Segs)
                    {   var feedWord = first ? $" F{F(feed)}" : "";
                        var g = first ? comp : "";
                        if (s.IsCurved)
                            sb.AppendLine($"N{++n} {g}{(s.IsCCW ? "G03" : "G02")} X{F(s.B.X)} Y{F(s.B.Y)} I{F(s.Center.X - s.A.X)} J{F(s.Center.Y - s.A.Y)}{feedWord}");
                        else
                            sb.AppendLine($"N{++n} {g}G01 X{F(s.B.X)} Y{F(s.B.Y)}{feedWord}");
                        first = false;
                        foreach (var c in corners?.Where(a => a.Pt.EQ(s.B, 1e-6)) ?? [])
                            sb.AppendLine(CornerData.IsDwell(c.Ovr.Treatment) ? $"N{++n} G04 P{F(c.Ovr.DwellTime)}" : $"( CORNER {c.Ovr.Treatment} R{F(c.Ovr.Radius)} )");
                    }
                    if (k == paths.Count - 1 && step is TraceCut { Contour.IsClosed: true } tc && settings.EscapeOn && settings.EscLength > 0)
                    {   var end = (tc.EscapeBase + TraceCut.ScrapSide(tc.Contour, tc.EndLie) * settings.EscLength) * atom.Xfm;
                        sb.AppendLine($"N{++n} {(comp != "" ? "G40 " : "")}G01 X{F(end.X)} Y{F(end.Y)}");        // lead-out
                    }
                    else if (comp != "")
                        sb.AppendLine("G40");
                    sb.AppendLine(step is LaserText ? "M08" : "M05");
                }
                if (atom.MachineStop)
                    sb.AppendLine("M00");
                before = atom;
            }
            sb.AppendLine("M30");
            return sb.ToString();
        }

        /// <summary>The beam offset of a closed contour cut ("G41 " left of the travel, "G42 " right, "" none): as set,
        /// or for Auto to the scrap side (as placed: a mirroring placement turns the sides)</summary>
        static string Compensation(CutStep step, Matrix2 xfm)
        {
            if (step is not PlineCut { Contour.IsClosed: true } pc || pc.BeamOffset == PlineCut.EBeamOffset.None)
                return "";
            bool left = pc.BeamOffset == PlineCut.EBeamOffset.Auto ? pc.IsInner == (pc.Trace.Winding == EWinding.CCW)
                                                                   : pc.BeamOffset == PlineCut.EBeamOffset.Left;
            return left != (xfm.Determinant < 0) ? "G41 " : "G42 ";
        }

        static string F(double v) => Math.Round(v, 3).ToString("0.###", CultureInfo.InvariantCulture);
    }
}
