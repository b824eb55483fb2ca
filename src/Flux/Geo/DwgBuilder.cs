namespace Flux
{
    /// <summary>Gathers shapes and points into a loose drawing and opens it in the part editor (to look at
    /// intermediate geometry: a plane's outline, a bend's trims, a bend's local flat).</summary>
    public class DwgBuilder
    {
        /// <summary>The drawing built so far.</summary>
        public Drawing2 Dwg { get; } = new();

        /// <summary>Adds polylines on the current layer (empty ones are skipped).</summary>
        public void Add(IEnumerable<Pline> plines)
        {
            foreach (var pl in plines) Dwg.Add(pl);
        }

        /// <summary>Adds a polyline in a colour (none: the layer's) on the layer drawn with that line type.</summary>
        public void Add(Pline pline, Color32? color = null, ELType lineType = ELType.Normal)
        {
            if (pline == null || pline.Count == 0) return;
            Dwg.Entities.Add(new E2Pline(pline) { Color = color ?? Color32.Nil, Layer = LayerFor(lineType) });
        }

        /// <summary>Adds a point in a colour (none: the layer's).</summary>
        public void Add(Point2 pt, Color32? color = null)
            => Dwg.Entities.Add(new E2Point(pt) { Color = color ?? Color32.Nil });

        /// <summary>Adds a circle in a colour (none: the layer's).</summary>
        public void AddCircle(Point2 center, double radius, Color32? color = null)
            => Add(Pline.MakeCircle(center, radius), color);

        /// <summary>Opens the drawing as a new part.</summary>
        public void Edit() => Hub.Edit(new Part() { Dwg = Dwg });

        Layer2 LayerFor(ELType lineType)
        {
            if (lineType == ELType.Normal) return Dwg.CurrentLayer;
            var name = lineType.ToString();
            var layer = Dwg.Layers.FirstOrDefault(a => a.Name == name);
            if (layer == null) Dwg.Layers.Add(layer = new Layer2(name, Color32.Black, lineType));
            return layer;
        }
    }
}
