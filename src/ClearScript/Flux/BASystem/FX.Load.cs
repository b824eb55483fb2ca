namespace Flux
{
    public static partial class FX
    {
        /// <summary>Loads a part from a part file (.fx), else from a drawing or a model wrapped in a new part, each kind
        /// read as the open dialogs' previews read it (OpenFileThumbnails; the CAD kernel's formats behind its licence);
        /// null, with a message, if the file cannot be read</summary>
        public static Part LoadPart(string file, Part.EFXLoadFlags flags = Part.EFXLoadFlags.Base, Dictionary<string, object> keys = null)
        {
            try
            {   var ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext is ".fx" or ".fxdiag" && Part.LoadFX(file, flags) is Part fx)
                    return fx;
                var part = ext switch
                {   ".dxf"            => new Part { Dwg = new DXFReader(file, keys).Load() },
                    ".geo" or ".wzg"  => new Part { Dwg = new GEOReader(file, keys).LoadAsync(default).GetAwaiter().GetResult() },
                    ".igs" or ".iges" => new Part { Model = new IGESReader(file, keys).LoadAsync(default).GetAwaiter().GetResult() },
                    ".xml"            => new Part { Dwg = new FoldModelGeomDumper(System.Xml.Linq.XDocument.Load(file)).Dump(true) },
                    ".tdata"          => new Part { Dwg = OpenFileThumbnails.GetDwgFromTData(file, keys) },
                    ".obj"            => new OBJReader(file) { AutoSmooth = false }.Load() is Mesh3 mesh ? new Part { Model = new Model3 { Entities = { new E3Mesh(mesh) } } } : null,
                    ".mesh"           => new Part { Model = new MeshReader(file).MakeModel() },
                    ".3d"             => M3DReader.LoadAsync(file, default).GetAwaiter().GetResult(),
                    ".pdg"            => PDGThumbnailReader.LoadFrom(file),
                    _ when Permit.Hoops && HoopsReader.CanReadFile(file) => new Part { Model = new HoopsReader(file, keys).LoadAsync(default).GetAwaiter().GetResult() },
                    _                 => null,
                };
                if (ext is ".igs" or ".iges" && part.Model is { Entities.Count: 0 })     // an IGES drawing
                    (part.Dwg, part.Model) = (new IGESReader(file, keys).Load2D(), null);
                if (part?.Dwg == null && part?.Model == null)
                {   Out(EOut.Error, "{0}: cannot be read as a part, drawing or model", file);
                    return null;
                }
                part.Info.SrcFilename = file;
                part.Info.Name = Path.GetFileNameWithoutExtension(file);
                part.IsDirty = false;
                return part;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or FormatException or System.Xml.XmlException)
            {   Out(EOut.Error, "{0}: {1}", file, e.Message);
                return null;
            }
        }

        /// <summary>Loads a drawing from a DXF file or from a part file's flat view; null, with a message, if the
        /// file is of another kind</summary>
        public static Drawing2 LoadDrawing(string file, Dictionary<string, object> keys = null)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {   case ".dxf":
                    return new DXFReader(file, keys).Load();
                case ".fx" or ".fxdiag":
                    return Part.LoadFX(file, Part.EFXLoadFlags.Base)?.Dwg;
                default:
                    Out(EOut.Error, "{0}: not a drawing", file);
                    return null;
            }
        }
    }
}
