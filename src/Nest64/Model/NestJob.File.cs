/*
 * Saves and loads a nest job as line-based text inside a zipped document. Write emits a header,
 * one Job line, the configuration's settings, each sheet followed by its contours, the parts, then
 * each pattern followed by its layout. Read dispatches on each line's first word, building the job
 * from the Job line and adding every later record to it. Numbers pass through F and D in the
 * invariant culture, so a file reads back the same on any locale.
 */
using System.Globalization;

namespace Flux
{
    public partial class NestJob
    {
        /// <summary>Writes the job to its file (.fxjob, with the first pattern's picture as its thumbnail): settings,
        /// sheets, parts (by file) and patterns (each with its layout)</summary>
        public bool SaveFX(ESaveFX flags)
        {
            // Without a file name nothing is written, false is returned and Modified stays as it
            // was.
            if (string.IsNullOrWhiteSpace(Filename)) return false;
            // Only IO and access errors are caught and turned into false; Modified is cleared only
            // after a successful write.
            try
            {   ZipExtensions.WriteDocument(Filename, "Job", Write, Patterns.FirstOrDefault()?.Layout.Thumbnail);
                Modified = false;
                return true;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return false; }
        }

        internal void Write(TextWriter w)
        {
            w.WriteLine("FXJOB 1");
            // Fields are split by '|' so that Name, the last field, may hold spaces; Read splits
            // into at most 8 fields, so a '|' inside Name stays part of it.
            w.WriteLine($"Job {Config.Machine?.Id}|{Config.MaterialName}|{F(Config.Thickness)}|{F(Bridge)}|{StartCorner}|{NestInHoles}|{LessNestPatterns}|{Name}");
            Layout.WriteSettings(w, Config);
            // Contour lines follow their sheet because Read adds each contour to the last sheet
            // read.
            foreach (var s in Sheets)
            {   w.WriteLine($"Sheet {F(s.Size.X)} {F(s.Size.Y)} {F(s.Margin.Left)} {F(s.Margin.Bottom)} {F(s.Margin.Right)} {F(s.Margin.Top)} {s.Grain} {s.Qty} {s.Priority}");
                foreach (var c in s.SheetContours)
                    w.WriteLine($"Contour {string.Join(" ", c.Nodes.Select(p => $"{F(p.X)},{F(p.Y)}"))}");
            }
            // The field order here must match the f[0] to f[11] indices in Read; the file name is
            // last, so a split into 12 keeps any '|' in it.
            foreach (var p in Parts)
                w.WriteLine($"Part {p.UID}|{p.Quantity.Min}|{p.Quantity.Max}|{p.Priority}|{p.Rotate}|{p.Grain}|{p.Group}|{p.Commonline}|{F(p.PartGap)}|{p.OrderName}|{p.CSVPath}|{p.Filename}");
            foreach (var pat in Patterns)
            {   w.WriteLine($"Pattern {Sheets.IndexOf(pat.Sheet)} {pat.Qty}");
                pat.Layout.Write(w);
                w.WriteLine("EndLayout");
            }
        }

        public static NestJob LoadFX(string file)
        {
            var job = ZipExtensions.ReadDocument(file, "Job", Read);
            if (job != null) job.Filename = file;
            return job;
        }

        public static NestJob LoadFX(Stream stm)
        {
            using var r = new StreamReader(stm);
            return Read(r);
        }

        internal static NestJob Read(TextReader r)
        {
            // A reader without the FXJOB header gives null before anything else is read.
            if (r.ReadLine()?.StartsWith("FXJOB") != true) return null;
            NestJob job = null;
            var parts = new Dictionary<string, Part>(StringComparer.OrdinalIgnoreCase);
            var uids = new Dictionary<int, NestPart>();
            for (string line; (line = r.ReadLine()) != null;)
            {   int sp = line.IndexOf(' ');
                // A line without a space is all key and has an empty rest.
                string key = sp < 0 ? line : line[..sp], rest = sp < 0 ? "" : line[(sp + 1)..];
                var v = rest.Split(' ');
                switch (key)
                {   case "Job":
                        var j = rest.Split('|', 8);
                        // An empty machine id gives a configuration with no machine. Setting,
                        // Sheet, Contour and Part lines use job, so they need the Job line before
                        // them.
                        job = new NestJob(new CutConfig(j[0].Length > 0 ? Machine.Get(j[0], silent: true) as CutMachine : null, j[1], D(j[2])))
                        { Bridge = (float)D(j[3]), StartCorner = Enum.Parse<ECorner>(j[4]), NestInHoles = bool.Parse(j[5]), LessNestPatterns = bool.Parse(j[6]), Name = j[7] };
                        break;
                    case "Setting" or "Page": Layout.ReadSetting(job.Config, key, rest); break;
                    case "Sheet":
                        job.Sheets.Add(new NestSheet { Size = new Size2(D(v[0]), D(v[1])), Margin = new Margin2(D(v[2]), D(v[3]), D(v[4]), D(v[5])),
                                                       Grain = Enum.Parse<EGrain>(v[6]), Qty = int.Parse(v[7]), Priority = int.Parse(v[8]) });
                        break;
                    case "Contour":
                        job.Sheets[^1].SheetContours.Add(new Pline(v.Select(a => a.Split(',')).Select(a => new Point2(D(a[0]), D(a[1])))).Close());
                        break;
                    case "Part":
                        var f = rest.Split('|', 12);
                        // Parts are keyed "#" plus their UID so that Layout.Read can resolve its
                        // placements to them.
                        var part = parts["#" + f[0]] = NestPart.LoadPart(f[11], job.Config);
                        var np = new NestPart(job, part, f[11]) { Priority = int.Parse(f[3]), Rotate = Enum.Parse<NestPart.ERotationConstraints>(f[4]),
                            Grain = Enum.Parse<EGrain>(f[5]), Group = int.Parse(f[6]), Commonline = bool.Parse(f[7]), PartGap = (float)D(f[8]),
                            OrderName = f[9].Length > 0 ? f[9] : null, CSVPath = f[10].Length > 0 ? f[10] : null };
                        (np.Quantity.Min, np.Quantity.Max) = (int.Parse(f[1]), int.Parse(f[2]));
                        uids[int.Parse(f[0])] = np;
                        job.Parts.Add(np);
                        break;
                    case "Pattern":
                        // Layout.Read goes on reading from the same reader, so the layout's lines
                        // never reach this switch.
                        var lay = Layout.Read(r, parts);
                        if (lay != null)
                        {   // the placements' parts take their new ids
                            job.Patterns.Add(new NestPattern(job, job.Sheets[int.Parse(v[0])], lay) { Qty = int.Parse(v[1]) });
                            // Each placement takes the grain of its job part when that part is
                            // found, else keeps its own.
                            foreach (var c in lay.Children)
                                c.Grain = job.GetPart(c.PartID)?.Grain ?? c.Grain;
                        }
                        break;
                }
            }
            // A file with no Job line gives null.
            if (job == null) return null;
            job.UpdatePartIndex();
            // Nested counts are rebuilt from the loaded patterns, and the job then counts as
            // unchanged.
            job.CountNested();
            job.Modified = false;
            return job;
        }

        /// <summary>Makes the NC programs of all patterns</summary>
        public void GenAllOutputs()
        {
            foreach (var p in Patterns)
                p.Layout.GenAllOutputs();
        }

        /// <summary>Saves each pattern's layout as path-1.fxlyt, path-2.fxlyt...</summary>
        public void SaveAllLayouts(string path, ESaveFX flags)
        {
            // A path without an extension gets ".fxlyt".
            var ext = Path.GetExtension(path) is { Length: > 0 } e ? e : ".fxlyt";
            var stem = Path.Combine(Path.GetDirectoryName(path) ?? "", Path.GetFileNameWithoutExtension(path));
            // Names are always numbered, even for one pattern: "out/job.fxlyt" with 2 patterns
            // gives out/job-1.fxlyt and out/job-2.fxlyt.
            for (int i = 0; i < Patterns.Count; i++)
                Patterns[i].Layout.SaveFX($"{stem}-{i + 1}{ext}");
        }

        /// <summary>
        /// "R" round-trips the double, and D parses it back with the same invariant culture.
        /// </summary>
        static string F(double d) => d.ToString("R", CultureInfo.InvariantCulture);
        static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);
    }
}
