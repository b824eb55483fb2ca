namespace Flux
{
    /// <summary>A laser cutting machine (index type "Cut"): its laser head, its speeds and its NC output, all read
    /// from its settings (mc:&lt;id&gt;/settings.curl) and its laser database (LaserDBBook).</summary>
    public partial class CutMachine : Machine
    {
        /// <summary>The machine new cutting technologies use: the one last chosen, else the first installed</summary>
        public static CutMachine Default
        {
            get => sDefault ??= MCIndex.Installed.Where(a => a.Type == "Cut").Select(a => Get(a.Id, silent: true)).OfType<CutMachine>().FirstOrDefault();
            set => sDefault = value;
        }
        static CutMachine sDefault;

        /// <summary>The laser head (every cutting machine here is a laser, with every piercing method, cutting each
        /// contour once in its direction and without sheet edge detection)</summary>
        public LaserHead Cut => mHead ??= new LaserHead(Enum.GetValues<EPierce>(), false, false);
        LaserHead mHead;

        /// <summary>The punching head: this program drives no punching machines, so always null</summary>
        public object Punch => null;

        /// <summary>The sheet unloader: none of the machines here has one, so always null</summary>
        public object Unloader => null;

        /// <summary>The table the sheet lies on</summary>
        public CutTable Table => new(new Size2(Settings.TableLength, Settings.TableWidth));

        /// <summary>Does a sheet of that size fit on the table (a table of size 0 takes any sheet)?</summary>
        public bool WillSheetFitInMachiningBound(Size2 sheet)
        {
            var t = Table.Size;
            return (t.X <= 0 || sheet.X <= t.X + GeoTol.Eps) && (t.Y <= 0 || sheet.Y <= t.Y + GeoTol.Eps);
        }

        /// <summary>The NC control (from the settings)</summary>
        public string ControlType => Settings.ControlType ?? "";

        /// <summary>May NC programs be written for the machine? Not in a trial or viewer licence</summary>
        public bool IsNCAllowed => !Permit.Trial && !Permit.Viewer;

        /// <summary>The settings of the machine (leads, wire joints, speeds...)</summary>
        public CutCAMSettings Settings => new(this);

        public override Sheaf FullSettings => Settings;

        /// <summary>The laser database of the machine</summary>
        public LaserDBBook Book => LaserDBBook.Get(Id);

        /// <summary>Traverse (rapid) speed in mm/min</summary>
        public double RapidFeed => Settings.RapidFeed;

        /// <summary>The file extension of its NC programs</summary>
        public string NCExtension => Settings.NCExtension is { Length: > 0 } ext ? ext : ".nc";

        /// <summary>Is this a laser whose NC names pages the Trumpf way (checked when naming pages)?</summary>
        public bool IsTrumpfLaser => Name?.Contains("Trumpf", StringComparison.OrdinalIgnoreCase) == true;
    }
}
