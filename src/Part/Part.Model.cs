namespace Flux
{
    /// <summary>The part's 3D views and the switches between its flat drawing and its sheet-metal model.</summary>
    public partial class Part
    {
        /// <summary>The 3D model (for sheet metal: planes joined by bends); setting it makes this part its owner.</summary>
        public Model3 Model
        {
            get => mModel;
            set { mModel = value; if (value != null) value.Owner = this; }
        }

        /// <summary>The solid (surface) model the part was read from, if any.</summary>
        public Model3 SurfaceModel
        {
            get => mSurfaceModel;
            set { mSurfaceModel = value; if (value != null) value.Owner = this; }
        }

        /// <summary>The part's mechanism (an assembly read with its joints), if any.</summary>
        public Mechanism RawMech { get; set; }

        /// <summary>Lays the sheet-metal model flat into the drawing, with a bend line per bend; false (the drawing
        /// unchanged) if there is no model with planes.</summary>
        public bool DoUnfold(EDoFlags flags = EDoFlags.None)
        {
            if (mModel == null || !mModel.Planes.Any())
            {
                if (!flags.HasFlag(EDoFlags.Silent)) FX.Out(EOut.Warning, "There is no sheet-metal model to unfold.");
                return false;
            }
            var dwg = SheetUnfolder.Unfold(mModel, true);
            if (dwg == null) return false;
            Dwg = dwg;
            if (!mModel.MirrorAfterUnfold) mFoldedFlat = (mDwg, FlatText());   // the model is the flat's own, its bends on its lines (the next way in keeps it); a mirrored flat is folded anew, as the bending sides its bends by the flat
            IsDirty = true;
            return true;
        }

        /// <summary>Folds the drawing along its bend lines into the model; false (the model unchanged) if the drawing
        /// has no closed outline.</summary>
        public bool DoFoldTo3D(EDoFlags flags = EDoFlags.None)
        {
            var model = mDwg == null ? null : SheetFolder.Fold(mDwg, Thickness);
            if (model == null)
            {
                if (!flags.HasFlag(EDoFlags.Silent)) FX.Out(EOut.Warning, "The drawing has no closed outline to fold.");
                return false;
            }
            Model = model;
            mFoldedFlat = (mDwg, FlatText());
            FoldTech = null;                // the folding was made on the old model's bends (F makes it anew)
            return true;
        }

        /// <summary>Makes the 3D model from the drawing unless there is one already that does not come from the drawing,
        /// or that comes from the drawing as it is (the same drawing, its part file text unchanged since the model was folded
        /// from it or unfolded into it: the flexes keep its bend lines).</summary>
        public void DoSwitchTo3D(EDoFlags flags = EDoFlags.None)
        {
            if (mModel == null || !Info.IsSrc3D && mDwg != null && (mDwg, FlatText()) != mFoldedFlat) DoFoldTo3D(flags);
        }

        /// <summary>The drawing's lines of the part file, and its bend lines' UIDs (by which the flexes and the bending find them).</summary>
        string FlatText()
        {
            using var w = new StringWriter();
            PartFile.WriteDwg(w, mDwg);
            return w + string.Join(",", mDwg.Bendlines.Select(a => a.UID));
        }

        Model3 mModel, mSurfaceModel;
        (Drawing2, string) mFoldedFlat;
    }
}
