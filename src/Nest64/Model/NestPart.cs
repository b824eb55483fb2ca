namespace Flux
{
    /// <summary>A part of a nest job: its file and part, how many are wanted (a range), its priority, the rotations and
    /// grain it may be nested with, its group and its part gap.</summary>
    public class NestPart
    {
        /// <summary>The angles a part may be nested at (A… = the first allowed angle, E… = every that much)</summary>
        public enum ERotationConstraints { Free, A90, A180, A360, A90E180, A90E360 }

        /// <summary>The states under their older names</summary>
        public static class EStatus
        {
            public const ENestPartState Missing = ENestPartState.Missing, Invalid = ENestPartState.Invalid,
                MaterialMismatch = ENestPartState.MaterialMismatch, Valid = ENestPartState.Valid;
        }

        /// <summary>Wanted and nested quantities</summary>
        public class Qty
        {
            public int Min, Max, Nested;
            /// <summary>How many are still needed to reach the minimum</summary>
            public int Required => Math.Max(0, Min - Nested);
            public bool Complete => Nested >= Min;
            public bool Finished => Nested >= Max;
            /// <summary>Are fewer nested than the minimum or more than the maximum?</summary>
            public bool NestedCountOutOfRange => Nested < Min || Nested > Max;
        }

        public NestPart(NestJob job, Part part, string filename)
        {
            Job = job;
            Part = part;
            Filename = filename;
            UID = ++sLastUID;
            if (part != null) part.Info.NestID = UID;
        }
        static int sLastUID;

        public NestJob Job { get; }
        public Part Part { get; private set; }
        public string Filename { get; set; }
        public int UID { get; internal set; }
        public int Index { get; set; }
        public string Name => Part?.DisplayName ?? Path.GetFileNameWithoutExtension(Filename);
        public Qty Quantity { get; } = new() { Min = 1, Max = 1 };
        /// <summary>Lower numbers are nested first</summary>
        public int Priority { get; set; } = 1;
        public ERotationConstraints Rotate { get; set; }
        public EGrain Grain { get; set; }
        public int Group { get; set; }
        public bool Commonline { get; set; }
        public string CSVPath { get; set; }
        public string OrderName { get; set; }
        /// <summary>Gap to the other parts (0: the job's)</summary>
        public float PartGap { get; set; }

        public string PartQtyDisplayTxt => Quantity.Min == Quantity.Max ? Quantity.Max.ToString() : $"{Quantity.Min}-{Quantity.Max}";
        public Size2 PartSize { get { var b = Part?.Dwg?.Bound ?? Bound2.Empty; return b.IsEmpty ? new Size2() : new Size2(b.Width, b.Height); } }

        public ENestPartState State
        {
            get
            {   if (Part?.Dwg == null) return ENestPartState.Missing;
                if (!Part.Dwg.OuterPlinesStd.Any()) return ENestPartState.Invalid;
                if (!mIgnoreMismatch && Job != null && (!Part.Thickness.EQ(Job.Config.Thickness, 1e-6)
                    || !string.IsNullOrEmpty(Part.MatlName) && !string.Equals(Part.MatlName, Job.Config.MaterialName, StringComparison.OrdinalIgnoreCase)))
                    return ENestPartState.MaterialMismatch;
                return Part.CutTech == null ? ENestPartState.Invalid : ENestPartState.Valid;
            }
        }
        bool mIgnoreMismatch;

        /// <summary>Nests the part although its material or thickness is not the job's</summary>
        public void IgnoreMaterialMismatch() => mIgnoreMismatch = true;

        /// <summary>Makes the part's cutting technology for the job's machine (unless it has one)</summary>
        public void PrepTooling()
        {
            if (Part != null && Part.CutTech == null && Part.Dwg != null)
            {   Part.CutTech = new FlatTech(Part.Dwg, Job.Config);
                Part.CutTech.DoTooling(true);
            }
        }

        /// <summary>A part with a grain may only turn half round (to keep its grain along the sheet's)</summary>
        public void AutoSetRotationAndGrain()
        {
            if (Grain != EGrain.None && Rotate == ERotationConstraints.Free)
                Rotate = ERotationConstraints.A180;
        }

        /// <summary>The angles it may be nested at</summary>
        public double[] Angles => Nester.Angles(Rotate);

        /// <summary>Reads the part from its file if it is not loaded yet (see LoadPart)</summary>
        public void Load(bool doTooling)
        {
            if (Part != null) return;
            Part = LoadPart(Filename, Job.Config, doTooling);
            if (Part != null) Part.Info.NestID = UID;
        }

        /// <summary>Reads a part file (.fx, or a drawing as .dxf), null if it cannot be read; tooled with config
        /// (unless doTooling is false) when it has no cutting technology</summary>
        public static Part LoadPart(string path, CutConfig config, bool doTooling = true)
        {
            try
            {   Part part;
                if (path.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase))
                {   part = new Part { Dwg = new DXFReader(path, null).Load(), Thickness = config.Thickness, MatlName = config.MaterialName };
                    part.Info.FileName = path;
                    part.Info.Name = Path.GetFileNameWithoutExtension(path);
                }
                else
                    part = Part.LoadFX(path, Part.EFXLoadFlags.All);
                if (doTooling && part?.Dwg != null && part.CutTech == null)
                {   part.CutTech = new FlatTech(part.Dwg, config);
                    part.CutTech.DoTooling(true);
                }
                if (part != null) part.IsDirty = false;
                return part;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or FormatException or ArgumentException)
            {   return null;
            }
        }

        public override string ToString() => $"{Index + 1}. {Name} ({PartQtyDisplayTxt})";
    }
}
