namespace Flux
{
    /// <summary>A layout with the parts placed on it, saved together (for undo): each part in its own file form,
    /// then the layout</summary>
    public class LayPackage
    {
        public LayPackage(Layout lay) : this(lay, lay.Children.Select(a => a.OriginalTech.Dwg?.Owner).Where(a => a != null).Distinct().ToList()) { }

        LayPackage(Layout lay, List<Part> parts)
        {
            Lay = lay;
            Parts = parts;
        }

        public Layout Lay { get; }
        public List<Part> Parts { get; }

        internal const string Header = "FXLAYPKG 1";

        internal void Write(TextWriter w)
        {
            w.WriteLine(Header);
            w.WriteLine($"File {Lay.Filename}");
            foreach (var p in Parts)
            {   w.WriteLine($"Part {p.Info.FileName}");
                PartFile.Write(p, w);
                w.WriteLine("EndPart");
            }
            Lay.Write(w);
        }

        /// <summary>Reads a package (the header read already); the parts get their cutting technology from the
        /// layout's configuration</summary>
        internal static LayPackage Read(TextReader r)
        {
            var parts = new Dictionary<string, Part>(StringComparer.OrdinalIgnoreCase);
            var file = r.ReadLine()?[5..];
            string line;
            while ((line = r.ReadLine()) != null && line.StartsWith("Part "))
            {   var text = new StringWriter();
                for (string l; (l = r.ReadLine()) != null && l != "EndPart";)
                    text.WriteLine(l);
                var part = PartFile.Read(new StringReader(text.ToString()));
                if (part == null) continue;
                part.Info.FileName = line[5..];
                parts[part.Info.FileName] = part;
            }
            // line is the layout's header
            var lay = line == null ? null : Layout.Read(new StringReader(line + "\n" + r.ReadToEnd()), parts);
            if (lay != null) lay.Filename = file is { Length: > 0 } ? file : null;
            return lay == null ? null : new LayPackage(lay, [.. parts.Values]);
        }
    }
}
