namespace Flux
{
    /// <summary>Making parts from drawing entities.</summary>
    public static partial class ExtensionsEx
    {
        /// <summary>The part a profile extruded to its ExtrudeLength makes: its flat is the developed blank (straight parts
        /// plus each bend's allowance, from the bend's deduction if one is set, else from the K-factor) across the
        /// extrusion, with a bend line in the middle of each bend zone.</summary>
        public static Part MakeExtrudedDwg(Profile prof)
        {
            double t = prof.Thickness, len = prof.ExtrudeLength, x = 0;
            var part = new Part { Dwg = new Drawing2(), Thickness = t, MatlName = prof.MatlName };
            var bends = new List<E2Bendline>();
            double startSB = 0;
            for (int i = 0; i < prof.Count; i++)
            {
                var s = prof.Segments[i];
                bool bent = i < prof.Count - 1;
                double rm = s.Radius + t / 2, endSB = bent ? rm * Profile.SharpFactor(s.Angle) : 0;
                x += s.Length - startSB - endSB;
                startSB = endSB;
                if (!bent) break;
                double ang = s.Angle.D2R();
                var bend = new E2Bendline([], ang, t, s.Radius) { KFactor = prof.KFactor };
                if (s.Deduction != 0) bend.Deduction = s.Deduction;
                double zone = bend.FlatWidth;
                bend.Pts = [new Point2(x + zone / 2, 0), new Point2(x + zone / 2, len)];
                bends.Add(bend);
                x += zone;
            }
            part.Dwg.Add(Pline.MakeRectangle(0, 0, x, len));
            part.Dwg.Entities.AddRange(bends);
            return part;
        }
    }
}
