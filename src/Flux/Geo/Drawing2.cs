using System.Runtime.CompilerServices;

namespace Flux
{
    /// <summary>A 2D drawing: entities (an observable list), layers, blocks, the current layer, bend lines and dimension settings.</summary>
    [Serializable]
    public partial class Drawing2 : INotifyPropChanged
    {
        public Drawing2()
        {
            Layers.Add(CurrentLayer = new Layer2("0", Color32.Black));
            Entities = new EntityList(this);
            Entities.Changed += (_, _) => { mBound = null; PFire(EProp.Entities); };
        }

        /// <summary>The part this drawing belongs to (null for a loose drawing).</summary>
        public Part Owner { get; set; }

        /// <summary>The entities; adding one puts it in this drawing (on the current layer if it has none).</summary>
        public AList<Entity2> Entities { get; }
        public AList<Layer2> Layers { get; } = [];
        public AList<Block2> Blocks { get; } = [];

        /// <summary>The layer new entities go to.</summary>
        public Layer2 CurrentLayer
        {
            get => mCurrentLayer;
            set { if (mCurrentLayer != value) { mCurrentLayer = value; PFire(EProp.Layer); } }
        }

        /// <summary>The view state the drawing agent keeps with the drawing (camera, mode).</summary>
        public object AgentState { get; set; }

        /// <summary>True once the user has put the bend lines in a sequence.</summary>
        public bool AreBendsSequenced { get; set; }

        public DimSettings DimSettings { get; set; } = new();

        public IEnumerable<E2Pline> E2Plines => Entities.OfType<E2Pline>();
        /// <summary>The polylines on layers that make up the part (not construction, reference, ignored, hidden).</summary>
        public IEnumerable<E2Pline> E2PlinesStd => E2Plines.Where(a => a.Layer?.IsGeometry != false);
        public List<E2Bendline> Bendlines => [.. Entities.OfType<E2Bendline>()];
        public IEnumerable<Entity2> VisibleEntities => Entities.Where(a => a.Layer?.Visible != false);

        /// <summary>Closed part polylines that no other closed part polyline contains (the outer contours).</summary>
        public IEnumerable<Pline> OuterPlinesStd
        {
            get
            {
                var closed = E2PlinesStd.Select(a => a.Pline).Where(a => a.IsClosed).ToList();
                return closed.Where(p => !closed.Any(q => q != p && Contains(q.Bound, p.Bound) && q.Area > p.Area
                                                          && q.Contains(p.P1, 1e-6) == EContainment.Yes)).ToList();
            }
        }

        public bool HasOneOuterPline => OuterPlinesStd.Count() == 1;

        /// <summary>The extent of the part's geometry (entities on geometry layers).</summary>
        public Bound2 Bound => mBound ??= Union(Entities.Where(a => a.Layer?.IsGeometry != false));

        /// <summary>The extent of every entity.</summary>
        public Bound2 FullBound => Union(Entities);

        /// <summary>Forgets the cached bound (after a layer's use or an entity's geometry changed).</summary>
        public void BoundDirty() => mBound = null;

        public bool MultipleLayersUsed => Entities.Select(a => a.Layer).Distinct().Skip(1).Any();
        public bool MultipleColorsUsed => Entities.Select(a => a.DrawColor).Distinct().Skip(1).Any();

        /// <summary>Adds a polyline on the current layer; with chain (the Lines tool's segments) an open one starting where the last entity (an open polyline on
        /// that layer) ends continues it. True once the polyline so made is closed (the chain ended); false if it has no segments.</summary>
        public bool Add(Pline pline, bool chain = false)
        {
            if (pline == null || pline.Count == 0) return false;
            if (!chain || Entities.LastOrDefault() is not E2Pline { Pline: { IsClosed: false } last } ep || ep.Layer != CurrentLayer
                || pline.IsClosed || !last.P2.EQ(pline.P1))
                Entities.Add(ep = new E2Pline(pline));
            else
            {
                var pl = last.Clone();
                pl.TryAppend(pline, 0);
                ep.Pline = pl.Count > 1 && pl.P1.EQ(pl.P2) ? pl.Close() : pl;
            }
            return ep.Pline.IsClosed;
        }

        /// <summary>Puts an entity in the place of another (same index, same layer).</summary>
        public void Replace(Entity2 old, Entity2 with)
        {
            with.Layer ??= old.Layer;
            int i = Entities.IndexOf(old);
            if (i < 0) Entities.Add(with);
            else Entities[i] = with;
        }

        /// <summary>The layer of that name, made (in black) if there is none.</summary>
        public Layer2 GetLayer(string name)
        {
            var layer = Layers.FirstOrDefault(a => a.Name == name);
            if (layer == null) Layers.Add(layer = new Layer2(name, Color32.Black));
            return layer;
        }

        /// <summary>The first layer with that use, else a new one with that use (named name, or after the use).</summary>
        public Layer2 GetStdLayer(Layer2.EUse use, string name)
        {
            var layer = Layers.FirstOrDefault(a => a.Use == use);
            if (layer == null) Layers.Add(layer = new Layer2(name ?? use.ToString(), Color32.Black, ELType.Normal, use));
            return layer;
        }

        /// <summary>Applies a transform to every entity (and block definition).</summary>
        public void XForm(Matrix2 xfm)
        {
            foreach (var e in Entities) e.XForm(xfm);
            mBound = null;
            PFire(EProp.Xfm);
        }

        /// <summary>Makes one segment of a polyline a bend line: the polyline loses that segment (splitting if needed).</summary>
        public E2Bendline ToBendLine(E2Pline ep, Segment seg)
        {
            var segs = ep.Pline.Segs.ToList();
            int ix = segs.FindIndex(a => a.A.EQ(seg.A) && a.B.EQ(seg.B));
            if (ix < 0) return null;
            var runs = new List<List<Segment>>();
            if (ep.Pline.IsClosed)
                runs.Add([.. segs.Skip(ix + 1), .. segs.Take(ix)]);
            else
                runs.AddRange([segs.Take(ix).ToList(), segs.Skip(ix + 1).ToList()]);
            int at = Entities.IndexOf(ep);
            Entities.Remove(ep);
            foreach (var run in runs.Where(a => a.Count > 0))
                Entities.Insert(Math.Min(at++, Entities.Count), new E2Pline(FromSegs(run)) { Layer = ep.Layer });

            var thk = Owner?.Thickness ?? 1;
            var prev = Bendlines.LastOrDefault();
            var r = prev?.Radius ?? thk;
            var kf = prev?.KFactor ?? Owner?.Info.Material?.GetKFactor(thk, r) ?? Material.DefaultKFactor;
            var bend = new E2Bendline([seg.A, seg.B], Math.PI / 2, thk) { Radius = r, KFactor = kf };
            Entities.Add(bend);
            return bend;
        }

        /// <summary>Brings the bend lines up to the part's thickness and clears sequence marks once the sequence is dropped.</summary>
        public void UpdateBendAnnotations()
        {
            foreach (var b in Bendlines)
            {
                if (Owner != null && !b.Thickness.EQ(Owner.Thickness)) b.Thickness = Owner.Thickness;
                if (!AreBendsSequenced) b.SeqDisplay = null;
                b.Redraw();
            }
        }

        /// <summary>A polyline through a run of connected segments.</summary>
        internal static Pline FromSegs(IList<Segment> run)
        {
            var pl = new Pline();
            foreach (var s in run)
                if (s.IsCurved) pl.Add(s.A, s.Center, s.IsCCW);
                else pl.Add(s.A);
            pl.Add(run[^1].B);
            return pl;
        }

        internal static Bound2 Union(IEnumerable<Entity2> ents)
        {
            double x0 = double.MaxValue, y0 = double.MaxValue, x1 = double.MinValue, y1 = double.MinValue;
            foreach (var b in ents.Select(a => a.Bound).Where(a => !a.IsEmpty))
                (x0, y0, x1, y1) = (Math.Min(x0, b.XMin), Math.Min(y0, b.YMin), Math.Max(x1, b.XMax), Math.Max(y1, b.YMax));
            return x0 > x1 ? Bound2.Empty : new Bound2(x0, y0, x1, y1);
        }

        static bool Contains(Bound2 a, Bound2 b) => a.XMin <= b.XMin && a.YMin <= b.YMin && a.XMax >= b.XMax && a.YMax >= b.YMax;

        public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => mPCHandler += handler;
        public void PUnwatch(PropChangedHandler handler) => mPCHandler -= handler;
        public void PFire(EProp prop) => mPCHandler.Fire(this, prop);

        /// <summary>The entity list of a drawing: it sets each entity's drawing and default layer.</summary>
        [Serializable]
        sealed class EntityList(Drawing2 dwg) : AList<Entity2>
        {
            protected override void OnAdded(Entity2 e) { e.SetDwg(dwg); e.Layer ??= dwg.CurrentLayer; }
            protected override void OnRemoving(Entity2 e) { if (e.Dwg == dwg) e.SetDwg(null); }
        }

        [NonSerialized] PropChangedHandler mPCHandler;
        Layer2 mCurrentLayer;
        Bound2? mBound;
    }
}
