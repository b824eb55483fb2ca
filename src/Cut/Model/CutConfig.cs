namespace Flux
{
    /// <summary>What a cutting technology is cut with: the machine, the material and thickness, and the laser database
    /// page chosen for them. Settings set here override the page's, which override the book's and the machine's.
    /// As the filter of a settings dialog it shows every setting.</summary>
    public class CutConfig : ISheafSite, INotifyPropChanged, ISheafEditFilter
    {
        public CutConfig(CutMachine machine, string materialName, double thickness, LaserDBPage page = null)
        {
            mMachine = machine;
            mMaterialName = materialName;
            mThickness = thickness;
            mPage = page;
        }

        public CutMachine Machine
        {
            get => mMachine;
            set { if (mMachine != value) { mMachine = value; mPage = null; PFire(EProp.Machine); } }
        }
        CutMachine mMachine;

        public string MaterialName
        {
            get => mMaterialName;
            set { if (mMaterialName != value) { mMaterialName = value; mPage = null; PFire(EProp.Config); } }
        }
        string mMaterialName;

        public Material Material => Flux.Material.Find(mMaterialName, true);

        /// <summary>Is the part of this configuration's material (by any of the material's names)?</summary>
        public bool IsPartMaterialOK(PartInfo info)
            => Flux.Material.Find(info.MatlName, false) is { } m && m == Flux.Material.Find(mMaterialName, false);

        /// <summary>"material, page gas" as shown in titles</summary>
        public string FullMatrlDescription => LaserPage == null ? mMaterialName : $"{mMaterialName}, {LaserPage.GasType}";

        public double Thickness
        {
            get => mThickness;
            set { if (mThickness != value) { mThickness = value; mPage = null; PFire(EProp.Thickness); } }
        }
        double mThickness;

        public Sheaf.EFilm Film { get; set; }
        public Sheaf.ETreatment SurfaceTreatment { get; set; }

        /// <summary>The laser database page: the one set, else the best page of the machine's book for the material
        /// and thickness (null when the machine has none)</summary>
        public LaserDBPage LaserPage
        {
            get => mPage ??= mMachine == null ? null : LaserDBBook.Get(mMachine.Id).FindPage(Material, mThickness, Film, SurfaceTreatment);
            set { mPage = value; PFire(EProp.Config); }
        }
        LaserDBPage mPage;

        /// <summary>The cutting settings (wire joints, sheet, speeds)</summary>
        public CutCAMSettings Settings => new(this);
        /// <summary>The sequence and routing settings</summary>
        public LaserSeqSettings SettingsLaserSeq => new(this);

        // ISheafSite
        public Dictionary<SH, object> SHDict { get; set; }
        public ISheafSite SHParent => (ISheafSite)LaserPage ?? mMachine;
        public string SHName => mMaterialName;

        // INotifyPropChanged
        public void PWatch(PropChangedHandler handler, [System.Runtime.CompilerServices.CallerFilePath] string file = "",
                           [System.Runtime.CompilerServices.CallerLineNumber] int line = 0) => BA.PWatch(ref mPCHandler, handler, file, line);
        public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
        public void PFire(EProp prop) => mPCHandler.Fire(this, prop);
        PropChangedHandler mPCHandler;
    }
}
