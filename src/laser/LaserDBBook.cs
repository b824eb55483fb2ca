using System.Globalization;
using System.Text;

namespace Flux
{
    /// <summary>The laser database of a cutting machine: its fields and pages. The factory book ships as
    /// mc:&lt;id&gt;/laserdb.factory.txt; the user's book is mc:&lt;id&gt;/laserdb.txt (a copy of the factory book until
    /// first saved). Its settings are inherited from the machine and overridden by each page.</summary>
    /// <remarks>File format, one item a line: "[Book]", "[Field]", "[Page]" and "[Condition]" start a section; the
    /// lines of a section are "Name = value"; a name starting with '$' is a settings key (SH). A condition belongs to
    /// the page above it.</remarks>
    public class LaserDBBook : ISheafSite
    {
        public LaserDBBook(string macId, bool isFactory = false)
        {
            MacId = macId;
            IsFactory = isFactory;
        }

        /// <summary>The book of a machine (its settings inherited from the machine)</summary>
        public LaserDBBook(CutMachine machine, bool isFactory = false) : this(machine.Id, isFactory) => mMachine = machine;

        /// <summary>The id of the machine this book is for</summary>
        public string MacId { get; }
        public bool IsFactory { get; }
        public List<LaserDBField> Fields { get; } = [];
        public List<LaserDBPage> Pages { get; } = [];

        /// <summary>The machine of the book (null if it is not installed)</summary>
        public CutMachine Machine => mMachine ??= FluxMachineOf(MacId);
        CutMachine mMachine;
        static CutMachine FluxMachineOf(string id) => Flux.Machine.Get(id, silent: true) as CutMachine;

        /// <summary>The factory book of the same machine (this book if it is the factory book)</summary>
        public LaserDBBook Factory => IsFactory ? this : GetFactoryDB(MacId);

        /// <summary>The pages shown and chosen (those of the materials the machine cuts)</summary>
        public IEnumerable<LaserDBPage> AllowedPages => SupportedMaterial == null ? Pages
            : Pages.Where(p => SupportedMaterial.Any(m => m.Name == p.Material || m.AltNames.Contains(p.Material)));

        /// <summary>The materials the machine cuts, or null for all</summary>
        public List<Material> SupportedMaterial { get; set; }

        public int GetNextPageId() => Pages.Count == 0 ? 1 : Pages.Max(a => a.Id) + 1;

        /// <summary>The pages for a material and thickness, best first: the pages of the material ordered by how far
        /// their thickness is, then whether film and treatment match, then use. If no page is of the material, all pages
        /// in the same order. bestUsage is the use count of the best page.</summary>
        public IEnumerable<LaserDBPage> GetLenientPagesFor(Material matl, double thickness, Sheaf.EFilm film,
                                                           Sheaf.ETreatment treatment, out int bestUsage)
        {
            var all = AllowedPages.ToList();
            var same = all.Where(p => IsOfMaterial(p, matl)).ToList();
            var list = (same.Count > 0 ? same : all)
                .OrderBy(p => Math.Round(Math.Abs(p.Thickness - thickness), 4))
                .ThenBy(p => (p.Film == film ? 0 : 1) + (p.SurfaceTreatment == treatment ? 0 : 1))
                .ThenByDescending(p => p.GetUsageCount())
                .ThenBy(p => p.Id)
                .ToList();
            bestUsage = list.Count > 0 ? list.Max(p => p.GetUsageCount()) : 0;
            return list;
        }

        /// <summary>The pages exactly for the material and thickness, best film and treatment match first</summary>
        public IEnumerable<LaserDBPage> GetPagesFor(Material matl, double thickness, Sheaf.EFilm film, Sheaf.ETreatment treatment)
            => GetLenientPagesFor(matl, thickness, film, treatment, out _).Where(p => IsOfMaterial(p, matl) && p.Thickness.EQ(thickness, 1e-4));

        /// <summary>The best page for a material and thickness (null if the book has no pages)</summary>
        public LaserDBPage FindPage(Material matl, double thickness, Sheaf.EFilm film = Sheaf.EFilm.None,
                                    Sheaf.ETreatment treatment = Sheaf.ETreatment.None)
            => GetLenientPagesFor(matl, thickness, film, treatment, out _).FirstOrDefault();

        static bool IsOfMaterial(LaserDBPage p, Material matl)
            => matl != null && (string.Equals(p.Material, matl.Name, StringComparison.OrdinalIgnoreCase)
                                || matl.AltNames.Any(a => string.Equals(a, p.Material, StringComparison.OrdinalIgnoreCase)));

        #region Books of the machines
        /// <summary>The user's book of the machine (the factory book's copy when the user has none); an empty book
        /// if the machine has no database</summary>
        public static LaserDBBook Get(string macId)
        {
            if (!sBooks.TryGetValue(macId, out var book))
            {   book = Load(FileName(macId, false), macId, false) ?? Load(FileName(macId, true), macId, false) ?? new LaserDBBook(macId);
                sBooks[macId] = book;
            }
            return book;
        }

        /// <summary>The factory book of the machine (empty if none ships)</summary>
        public static LaserDBBook GetFactoryDB(int macId) => GetFactoryDB(macId.ToString(CultureInfo.InvariantCulture));

        public static LaserDBBook GetFactoryDB(string macId)
        {
            if (!sFactory.TryGetValue(macId, out var book))
                sFactory[macId] = book = Load(FileName(macId, true), macId, true) ?? new LaserDBBook(macId, true);
            return book;
        }

        /// <summary>Forget the books read so far</summary>
        public static void Reload() { sBooks.Clear(); sFactory.Clear(); }

        static readonly Dictionary<string, LaserDBBook> sBooks = new(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, LaserDBBook> sFactory = new(StringComparer.OrdinalIgnoreCase);

        public static string FileName(string macId, bool factory) => $"mc:{macId}/laserdb{(factory ? ".factory" : "")}.txt";
        #endregion

        #region Load and save
        static LaserDBBook Load(string file, string macId, bool factory)
        {
            using var stream = BA.OpenRead(file);
            if (stream == null)
                return null;
            var book = new LaserDBBook(macId, factory);
            book.Read(new StreamReader(stream));
            return book;
        }

        /// <summary>Reads the book from the text written by Write</summary>
        public void Read(TextReader reader)
        {
            ISheafSite site = this;
            object item = this;
            var sets = new StringBuilder();
            void flush()
            {   if (sets.Length == 0) return;
                var dict = site.SHDict ?? new Dictionary<SH, object>();
                Sheaf.Load(new MemoryStream(Encoding.UTF8.GetBytes(sets.ToString())), dict);
                site.SHDict = dict.Count > 0 ? dict : null;
                sets.Clear();
            }
            LaserDBPage page = null;
            for (string line; (line = reader.ReadLine()) != null;)
            {   line = line.Trim();
                if (line.Length == 0 || line.StartsWith('#'))
                    continue;
                if (line.StartsWith('['))
                {   flush();
                    var head = line.Trim('[', ']').Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    switch (head[0])
                    {   case "Book": item = site = this; break;
                        case "Field":
                            var field = new LaserDBField(head[1], Enum.Parse<LaserDBField.EFieldType>(head[2]));
                            Fields.Add(field);
                            item = field; site = null;
                            break;
                        case "Page":
                            page = new LaserDBPage(this, int.Parse(head[1], CultureInfo.InvariantCulture));
                            Pages.Add(page);
                            item = site = page;
                            break;
                        case "Condition":
                            var cond = new LaserCondition(page, Enum.Parse<ELaserConditionKind>(head[1]), string.Join(' ', head.Skip(2)));
                            page.Conditions.Add(cond);
                            item = site = cond;
                            break;
                    }
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0)
                    continue;
                string key = line[..eq].Trim(), value = line[(eq + 1)..].Trim();
                if (key.StartsWith('$'))
                    sets.Append(key[1..]).Append(" = ").AppendLine(value);
                else
                    SetItem(item, key, value);
            }
            flush();
        }

        void SetItem(object item, string key, string v)
        {
            var inv = CultureInfo.InvariantCulture;
            switch (item)
            {   case LaserDBField f:
                    switch (key)
                    {   case "MetricToInch": f.MetricToInch = double.Parse(v, inv); break;
                        case "Min": f.FMin = double.Parse(v, inv); f.NMin = (int)Math.Max(int.MinValue, Math.Ceiling(f.FMin)); break;
                        case "Max": f.FMax = double.Parse(v, inv); f.NMax = (int)Math.Min(int.MaxValue, Math.Floor(f.FMax)); break;
                        case "Values": f.AllowedFValues = v.Split(',').Select(a => float.Parse(a, inv)).ToList(); break;
                        case "Choices": f.AllowedSValues = v.Split(',').Select(a => a.Trim()).ToList(); break;
                    }
                    break;
                case LaserDBPage p:
                    switch (key)
                    {   case "Name": p.PageName = v; break;
                        case "Material": p.Material = v; break;
                        case "Thickness": p.Thickness = float.Parse(v, inv); break;
                        case "Film": p.Film = Enum.Parse<Sheaf.EFilm>(v); break;
                        case "Treatment": p.SurfaceTreatment = Enum.Parse<Sheaf.ETreatment>(v); break;
                        case "Gas": p.GasType = Enum.Parse<EGasTypes>(v); break;
                        case "Process": p.ProcType = Enum.Parse<ELaserProcessTypes>(v); break;
                        case "Options": p.ProcOptions = Enum.Parse<ELaserProcessOptions>(v); break;
                        case "Remarks": p.Remarks = v; break;
                        case "FocalLength": p.FocalLength = float.Parse(v, inv); break;
                        case "Lense": p.Lense = v; break;
                        case "Usage": p.mUsage = int.Parse(v, inv); break;
                    }
                    break;
                case LaserCondition c:
                    switch (key)
                    {   case "GeomSize": c.GeomSize = float.Parse(v, inv); break;
                        case "Layer": c.Layer = v; break;
                        default:
                            var field = Fields.FirstOrDefault(a => a.Name == key);
                            if (field != null)
                                c.Values.Add(LaserDBFieldValue.Parse(field, v));
                            break;
                    }
                    break;
            }
        }

        /// <summary>Writes the book in the format Read reads</summary>
        public void Write(TextWriter w)
        {
            var inv = CultureInfo.InvariantCulture;
            void sets(ISheafSite site)
            {   if (site.SHDict == null || site.SHDict.Count == 0) return;
                var sw = new StringWriter();
                new Sheaf(site).Save(sw, true);
                foreach (var line in sw.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries))
                    w.WriteLine("$" + line.TrimEnd('\r'));
            }
            w.WriteLine($"# Laser database of machine {MacId}");
            w.WriteLine("[Book]");
            sets(this);
            foreach (var f in Fields)
            {   w.WriteLine($"[Field {f.Name} {f.Type}]");
                if (f.MetricToInch != 1) w.WriteLine("MetricToInch = " + f.MetricToInch.ToString(inv));
                if (f.FMin != double.MinValue) w.WriteLine("Min = " + f.FMin.ToString(inv));
                if (f.FMax != double.MaxValue) w.WriteLine("Max = " + f.FMax.ToString(inv));
                if (f.AllowedFValues != null) w.WriteLine("Values = " + string.Join(",", f.AllowedFValues.Select(a => a.ToString(inv))));
                if (f.AllowedSValues != null) w.WriteLine("Choices = " + string.Join(",", f.AllowedSValues));
            }
            foreach (var p in Pages)
            {   w.WriteLine($"[Page {p.Id}]");
                w.WriteLine("Name = " + p.PageName);
                w.WriteLine("Material = " + p.Material);
                w.WriteLine("Thickness = " + p.Thickness.ToString(inv));
                w.WriteLine("Film = " + p.Film);
                w.WriteLine("Treatment = " + p.SurfaceTreatment);
                w.WriteLine("Gas = " + p.GasType);
                w.WriteLine("Process = " + p.ProcType);
                w.WriteLine("Options = " + p.ProcOptions);
                if (p.Remarks.Length > 0) w.WriteLine("Remarks = " + p.Remarks);
                w.WriteLine("FocalLength = " + p.FocalLength.ToString(inv));
                if (p.Lense.Length > 0) w.WriteLine("Lense = " + p.Lense);
                if (p.GetUsageCount() > 0) w.WriteLine("Usage = " + p.GetUsageCount().ToString(inv));
                sets(p);
                foreach (var c in p.Conditions)
                {   w.WriteLine($"[Condition {c.Kind} {c.Name}]");
                    if (c.GeomSize != 0) w.WriteLine("GeomSize = " + c.GeomSize.ToString(inv));
                    if (c.Layer.Length > 0) w.WriteLine("Layer = " + c.Layer);
                    foreach (var v in c.Values)
                        w.WriteLine($"{v.Field.Name} = {v.Text}");
                    sets(c);
                }
            }
        }

        /// <summary>Saves the user's book (a factory book is never overwritten)</summary>
        public void Save()
        {
            if (IsFactory)
                return;
            using var stream = BA.OpenWrite(FileName(MacId, false));
            using var w = new StreamWriter(stream);
            Write(w);
        }
        #endregion

        /// <summary>The differences of a page from its factory page, to restore the factory values</summary>
        public class LaserPageChangeset
        {
            readonly LaserDBPage mFactory;
            LaserPageChangeset(LaserDBPage factory) => mFactory = factory;

            /// <summary>The changes that restore page to factoryPage, or null if they are the same</summary>
            public static LaserPageChangeset Create(LaserDBPage page, LaserDBPage factoryPage)
            {
                string text(LaserDBPage p)
                {   var b = new LaserDBBook(p.Owner?.MacId ?? "") { };
                    b.Fields.AddRange(p.Owner?.Fields ?? []);
                    var copy = p.WithOptions(p.Id, b, p.PageName, null, p.Thickness, p.SurfaceTreatment, p.Film,
                                             p.GasType, p.ProcType, p.FocalLength, p.Lense, p.ProcOptions);
                    copy.Material = p.Material;
                    b.Pages.Add(copy);
                    var sw = new StringWriter();
                    b.Write(sw);
                    return sw.ToString();
                }
                return text(page) == text(factoryPage) ? null : new LaserPageChangeset(factoryPage);
            }

            /// <summary>Gives page the factory page's values and conditions</summary>
            public void Apply(LaserDBPage page)
            {
                var f = mFactory;
                page.PageName = f.PageName; page.Material = f.Material; page.Thickness = f.Thickness;
                page.Film = f.Film; page.SurfaceTreatment = f.SurfaceTreatment; page.GasType = f.GasType;
                page.ProcType = f.ProcType; page.ProcOptions = f.ProcOptions; page.Remarks = f.Remarks;
                page.FocalLength = f.FocalLength; page.Lense = f.Lense;
                page.SHDict = f.SHDict == null ? null : new(f.SHDict);
                page.Conditions.Clear();
                page.Conditions.AddRange(f.Conditions.Select(a => a.Clone(page)));
            }
        }

        // ISheafSite
        public Dictionary<SH, object> SHDict { get; set; }
        public ISheafSite SHParent => Machine;
        public string SHName => $"Laser DB {MacId}";
    }
}
