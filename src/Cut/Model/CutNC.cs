using System.Globalization;
using System.Text;

namespace Flux
{
    /// <summary>Writes the plain NC program (G-code) of a cut sequence: per atom a rapid move to the pierce point,
    /// the laser page's condition switched on (M03/M05 around each path), G01 lines and G02/G03 arcs (I, J relative to
    /// the start of the arc), feed from the condition's speed or the machine's cutting feed; M00 after an atom that stops
    /// the machine.</summary>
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
            foreach (var atom in seq.Atoms)
            {   var step = atom.Step;
                double feed = (step as LaserStep)?.CC?.GetF("Speed") ?? 0;
                if (feed <= 0)
                    feed = config?.Settings.CutFeed ?? 3000;
                sb.AppendLine($"( ATOM {atom.Label} {step.GetType().Name} )");
                foreach (var path in atom.Toolpaths)
                {   sb.AppendLine($"N{++n} G00 X{F(path.P1.X)} Y{F(path.P1.Y)}");
                    sb.AppendLine(step is LaserText ? "M07" : "M03");                // marking or cutting beam on
                    bool first = true;
                    foreach (var s in path.Segs)
                    {   var feedWord = first ? $" F{F(feed)}" : "";
                        if (s.IsCurved)
                            sb.AppendLine($"N{++n} {(s.IsCCW ? "G03" : "G02")} X{F(s.B.X)} Y{F(s.B.Y)} I{F(s.Center.X - s.A.X)} J{F(s.Center.Y - s.A.Y)}{feedWord}");
                        else
                            sb.AppendLine($"N{++n} G01 X{F(s.B.X)} Y{F(s.B.Y)}{feedWord}");
                        first = false;
                    }
                    sb.AppendLine(step is LaserText ? "M08" : "M05");
                }
                if (atom.MachineStop)
                    sb.AppendLine("M00");
            }
            sb.AppendLine("M30");
            return sb.ToString();
        }

        static string F(double v) => Math.Round(v, 3).ToString("0.###", CultureInfo.InvariantCulture);
    }
}
