namespace Flux
{
    /// <summary>A step of a cutting technology: something the machine does on one drawing entity (cut a contour,
    /// mark a point or a text, cut scrap...). Its settings are inherited from its cut configuration, then from its
    /// cutting condition's own settings, then from the laser page (and on up).</summary>
    public abstract class CutStep : ISheafSite
    {
        protected CutStep(Entity2 entity, CutConfig config)
        {
            Entity = entity;
            Config = config;
        }

        /// <summary>The drawing entity the step works on</summary>
        public Entity2 Entity { get; protected set; }
        public CutConfig Config { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>Set when the user changed the step (auto-tooling then keeps it)</summary>
        public bool UserModified { get; set; }

        /// <summary>Does the step cut its whole entity (not a part of it)?</summary>
        public virtual bool IsFullCut => true;
        /// <summary>Does the step mark the surface instead of cutting through?</summary>
        public virtual bool IsMarking => false;
        /// <summary>Does the step leave wire joints?</summary>
        public virtual bool IsWirejointed => false;

        /// <summary>Where the step's number is shown</summary>
        public Point2 LabelPoint => StartPt;

        /// <summary>The paths the head cuts, each starting at its pierce point, in cutting order</summary>
        public abstract IReadOnlyList<Pline> Toolpaths { get; }

        /// <summary>Where the head pierces first</summary>
        public Point2 StartPt => Toolpaths.Count > 0 ? Toolpaths[0].P1 : Point2.Nil;
        /// <summary>Where the head stops cutting last</summary>
        public Point2 EndPt => Toolpaths.Count > 0 ? Toolpaths[^1].P2 : Point2.Nil;

        /// <summary>Length of the cut (lead-ins included)</summary>
        public double CutLength => Toolpaths.Sum(a => a.Perimeter);

        /// <summary>Number of pierces</summary>
        public int PierceCount => Toolpaths.Count;

        public Bound2 Bound => new(Toolpaths);
        public Bound2 GetBound(Matrix2 xfm) => new(Toolpaths.Select(a => a.Xformed(xfm)));

        /// <summary>Does a path of the step cross the rectangle (or lie in it)?</summary>
        public bool Crossing(Bound2 b) => Crossing(b, null);
        public bool Crossing(Bound2 b, Matrix2 xfm)
        {
            foreach (var p in Toolpaths)
            {   var q = xfm == null ? p : p.Xformed(xfm);
                if (!q.Bound.Intersects(b))
                    continue;
                if (q.Nodes.Any(b.Contains))
                    return true;
                for (int i = 0; i < 4; i++)
                    if (q.GetIntersections(b.GetCorner(i), b.GetCorner(i + 1), false).Count > 0)
                        return true;
            }
            return false;
        }

        /// <summary>Does other do the same: same kind and the same paths (withSettings: and the same settings set)?</summary>
        public bool IsIdentical(CutStep other, bool withSettings)
        {
            if (other == null || other.GetType() != GetType())
                return false;
            var a = Toolpaths;
            var b = other.Toolpaths;
            if (a.Count != b.Count || Enumerable.Range(0, a.Count).Any(i => !a[i].Nodes.SequenceEqual(b[i].Nodes)))
                return false;
            if (!withSettings)
                return true;
            var x = SHDict ?? [];
            var y = other.SHDict ?? [];
            return x.Count == y.Count && x.All(kv => y.TryGetValue(kv.Key, out var v) && Equals(v, kv.Value));
        }

        /// <summary>The lines a measuring tool snaps to besides the drawing: the paths the head cuts</summary>
        public virtual IEnumerable<Pline> GetSpSnapPlines() => Toolpaths;

        /// <summary>Can the step run the other way (with doIt, turns it)?</summary>
        public virtual bool Flip(bool doIt) => false;

        /// <summary>The laser settings of the step (leads, pierce)</summary>
        public LaserCAMSettings Settings => new(this);

        /// <summary>Time (s) to cut the step: the pierces and the cut length at the cutting feed</summary>
        public virtual double CutTime
        {
            get
            {   var s = Config?.Settings;
                return s == null ? 0 : PierceCount * s.PierceTime + CutLength / s.CutFeed * 60;
            }
        }

        public abstract CutStep Clone();

        /// <summary>The same step with its settings, made on another entity (a similar contour)</summary>
        public CutStep Clone(Entity2 entity)
        {
            var c = Clone();
            c.Entity = entity;
            return c;
        }

        // ISheafSite
        public Dictionary<SH, object> SHDict { get; set; }
        public ISheafSite SHParent => this is LaserStep { CC: { } cc } ? new SheafHolder(Config.SHName, Config.SHDict, cc) : Config;
        public virtual string SHName => GetType().Name;
    }

    /// <summary>A step done by the laser (all the steps here), with its cutting condition and pierce</summary>
    public abstract class LaserStep : CutStep
    {
        protected LaserStep(Entity2 entity, CutConfig config) : base(entity, config) { }

        /// <summary>The id of the condition chosen by the user (-1: chosen by the size and layer of the geometry)</summary>
        public int CCId { get; set; } = -1;

        /// <summary>The cutting condition used: the one chosen, else the page's condition for the area and layer</summary>
        public LaserCondition CC
        {
            get
            {   var page = Config?.LaserPage;
                if (page == null)
                    return null;
                return page.GetCC(CCId) is { Kind: ELaserConditionKind.Cut } cc ? cc
                     : page.GetCondition(ELaserConditionKind.Cut, GeomArea, Entity?.Layer?.Name);
            }
        }

        /// <summary>The area that chooses the condition (that of a closed contour; 0 otherwise)</summary>
        protected virtual double GeomArea => 0;

        /// <summary>The piercing method</summary>
        public EPierce Pierce { get => Settings.Pierce; set => Settings.Pierce = value; }

        /// <summary>Cuts with the condition's speed when it has one, else with the machine's cutting feed</summary>
        public override double CutTime
        {
            get
            {   var speed = CC?.GetF("Speed") ?? 0;
                var s = Config?.Settings;
                if (speed <= 0 || s == null)
                    return base.CutTime;
                return PierceCount * s.PierceTime + CutLength / speed * 60;
            }
        }
    }
}
