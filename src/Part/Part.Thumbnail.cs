namespace Flux
{
    public partial class Part
    {
        /// <summary>A picture of the part: its drawing, or without one the top view of its model (the planes' outlines,
        /// the triangles of its other meshes)</summary>
        public Figure MakeThumbnail(NPoint2 size, Color32 bg)
        {
            var plines = Dwg?.Entities.OfType<E2Pline>().Select(a => a.Pline).ToList() ?? [];
            if (plines.Count == 0 && Model != null)
                plines = Model.Planes.SelectMany(p => p.TrueShape.Select(s => TopView(s, p.Xfm)))
                    .Concat(Model.Entities.Where(a => a is not E3Plane).SelectMany(a => a.EnumMeshes()).SelectMany(m =>
                        Enumerable.Range(0, m.Tris.Count / 3).Select(t => new Pline(m.Tris.Skip(3 * t).Take(3).Select(i => (Point2)m.Pts[i])).Close())))
                    .ToList();
            return Figure.Draw(plines, size, bg, Color32.Black);
        }

        // The outline seen from above: each node moved by the plane's transform, arcs followed in short lines
        static Pline TopView(Pline shape, Matrix3 xfm)
        {
            var res = new Pline();
            foreach (var s in shape.Segs)
            {
                int n = s.IsCurved ? 8 : 1;
                for (int k = 0; k < n; k++)
                    res.Add(xfm.Flatten(s.GetPointAt((double)k / n).ToPoint3()));
            }
            if (shape.IsClosed) res.Close();
            else if (shape.Count > 0) res.Add(xfm.Flatten(shape[shape.Count - 1].B.ToPoint3()));
            return res;
        }
    }
}
