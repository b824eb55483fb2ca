using System.Runtime.CompilerServices;

namespace Flux
{
    /// <summary>Flags an entity of a drawing carries through editing and saving.</summary>
    [Flags]
    public enum E2Flags { None = 0, Cageless = 1 }

    /// <summary>An entity of a 2D drawing: its drawing, layer, colour (Nil = by layer), selection, bound and transform.</summary>
    [Serializable]
    public abstract class Entity2 : INotifyPropChanged
    {
        protected Entity2() => UID = ++sLastUID;

        /// <summary>The drawing holding this entity (set when it is added to one).</summary>
        public Drawing2 Dwg { get; private set; }

        /// <summary>A number unique to this entity in this session.</summary>
        public int UID { get; private set; }

        public E2Flags Flags { get; set; }

        public Layer2 Layer
        {
            get => mLayer;
            set { if (mLayer != value) { mLayer = value; PFire(EProp.Layer); } }
        }

        /// <summary>The entity's own colour; Color32.Nil means the layer's colour.</summary>
        public Color32 Color
        {
            get => mColor;
            set { mColor = value; Redraw(); }
        }

        /// <summary>The colour it is drawn with: its own, else its layer's.</summary>
        public Color32 DrawColor => !mColor.IsNil ? mColor : mLayer?.Color ?? Color32.Black;

        public bool IsSelected
        {
            get => mSelected;
            set { if (mSelected != value) { mSelected = value; PFire(EProp.Selection); } }
        }

        /// <summary>The extent of the entity.</summary>
        public abstract Bound2 Bound { get; }

        /// <summary>Applies a transform to the entity's geometry.</summary>
        public abstract void XForm(Matrix2 xfm);

        /// <summary>The distance from a point to the entity's geometry.</summary>
        public abstract double DistTo(Point2 pt);

        /// <summary>True if the entity lies in or crosses the bound.</summary>
        public virtual bool Crossing(Bound2 b)
        {
            var e = Bound;
            return !e.IsEmpty && e.XMin <= b.XMax && e.XMax >= b.XMin && e.YMin <= b.YMax && e.YMax >= b.YMin;
        }

        /// <summary>A copy of this entity, outside any drawing, with a new UID.</summary>
        public Entity2 Clone()
        {
            var c = (Entity2) MemberwiseClone();
            c.Dwg = null;
            c.UID = ++sLastUID;
            c.mPCHandler = null;
            c.CopyDeep();
            return c;
        }

        public T Clone<T>() where T : Entity2 => (T) Clone();

        /// <summary>Called on a fresh clone to copy the members that must not be shared.</summary>
        protected abstract void CopyDeep();

        /// <summary>Puts the entity in a drawing (or none): drawings call this when it is added or removed.</summary>
        public void SetDwg(Drawing2 dwg) => Dwg = dwg;

        /// <summary>Tells watchers that the geometry changed and must be drawn again.</summary>
        public void Redraw() { PFire(EProp.Xfm); Dwg?.BoundDirty(); }

        public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => mPCHandler += handler;
        public void PUnwatch(PropChangedHandler handler) => mPCHandler -= handler;
        public void PFire(EProp prop) => mPCHandler.Fire(this, prop);

        [NonSerialized] PropChangedHandler mPCHandler;
        Layer2 mLayer;
        Color32 mColor = Color32.Nil;
        bool mSelected;
        static int sLastUID;
    }
}
