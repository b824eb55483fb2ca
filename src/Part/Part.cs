namespace Flux
{
    /// <summary>The part document: its info, its views (the 2D drawing...), dirty state, saving and loading.</summary>
    public partial class Part
    {
        /// <summary>What LoadFX reads and how the part is handled after.</summary>
        [Flags]
        public enum EFXLoadFlags
        {
            Base = 0, ReadFigure = 1, ReadModel = 2, ReadOnly = 4, NoTooling = 8, DontRegister = 16, ManWorld = 32,
            All = ReadFigure | ReadModel,
        }

        public Part() { }

        public PartInfo Info { get; internal set; } = new();
        public EPartFlags Flags { get; set; }

        /// <summary>The 2D drawing (flat) view; setting it makes this part its owner.</summary>
        [Rep("Drawing")]
        public Drawing2 Dwg
        {
            get => mDwg;
            set
            {
                if (mDwg != null) mDwg.Entities.Changed -= OnDwgChanged;
                mDwg = value;
                if (mDwg != null) { mDwg.Owner = this; mDwg.Entities.Changed += OnDwgChanged; }
            }
        }

        [Rep(6224)]
        public double Thickness
        {
            get => mThickness;
            set { if (mThickness != value) { mThickness = value; IsDirty = true; mDwg?.UpdateBendAnnotations(); if (CutTech != null) CutTech.Config.Thickness = value; } }
        }

        [Rep(6223)]
        public string MatlName
        {
            get => Info.MatlName;
            set { if (Info.MatlName != value) { Info.MatlName = value; IsDirty = true; if (CutTech != null) CutTech.Config.MaterialName = value; } }   // the cutting brought along, as the Cutting view's SwitchedMaterial
        }

        /// <summary>True while the part has changes not saved.</summary>
        public bool IsDirty { get; set; }

        /// <summary>True if the thickness may be typed in (not for read-only parts).</summary>
        public bool CanThicknessBeChanged => !Info.CannotSave;

        /// <summary>A diagnostic part (saved as .fxdiag) is shown read-only with its diagnostic data.</summary>
        public bool Diagnostic => Info.FileName?.EndsWith("diag", StringComparison.OrdinalIgnoreCase) == true;

        [Rep(6222)]
        public string DisplayName => !string.IsNullOrWhiteSpace(Info.Name) ? Info.Name : Info.RootFileName ?? "Untitled";

        /// <summary>The part being edited in the active editor.</summary>
        public static Part Current { get; set; }
        /// <summary>The parts open in editors.</summary>
        public static List<Part> Active { get; } = [];
        public bool IsActive { get; set; }

        /// <summary>Takes the info that an opener passes along (Name, MatlName, Thickness, FileName).</summary>
        public void SetInfo(Dictionary<string, object> keys)
        {
            if (keys == null) return;
            if (keys.TryGetValue("Name", out var n)) Info.Name = n as string;
            if (keys.TryGetValue("MatlName", out var m)) Info.MatlName = m as string;
            if (keys.TryGetValue("FileName", out var f)) Info.FileName = f as string;
            if (keys.TryGetValue("Thickness", out var t)) mThickness = Convert.ToDouble(t, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Saves to the part's file, else (a new part, a drawing) under a name the user picks; false if it
        /// cannot be saved or the user cancelled.</summary>
        public bool Save()
            => string.IsNullOrWhiteSpace(Info.FileName) ? SaveAs() != null : !Info.CannotSave && SaveFX(Info.FileName);

        /// <summary>Writes the part in the program's own format to file; the part then belongs to that file.</summary>
        public bool SaveFX(string file, ESaveFX flags = ESaveFX.None)
        {
            if (Dwg == null) DoUnfold(EDoFlags.Silent);     // the file holds the flat: a model edited since, unfolded first (as L and B)
            if (CutTech != null) DoSwitchToCutting(EDoFlags.Silent, null, null);   // and the cutting of that flat, brought to it with the part's settings as L does
            try
            {
                using (var w = new StreamWriter(file))
                    PartFile.Write(this, w);
                Info.FileName = file;
                IsDirty = false;
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>Reads a part saved by SaveFX (null if the file is not one).</summary>
        public static Part LoadFX(string file, EFXLoadFlags flags)
        {
            Part part;
            using (var r = new StreamReader(file))
                try { part = PartFile.Read(r); }
                catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException or System.Text.Json.JsonException) { return null; }   // a torn file is none either
            if (part == null) return null;
            part.Info.FileName = file;
            if (flags.HasFlag(EFXLoadFlags.ReadOnly)) part.Info.CannotSave = true;
            part.IsDirty = false;
            return part;
        }

        void OnDwgChanged(object sender, AListEventArgs e) => IsDirty = true;

        Drawing2 mDwg;
        double mThickness = 1;
    }
}
