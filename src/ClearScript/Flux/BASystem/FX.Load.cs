namespace Flux
{
    public static partial class FX
    {
        /// <summary>Loads a part from a part file (.fx) or a drawing (.dxf, wrapped in a new part); null, with a
        /// message, if the file cannot be read</summary>
        public static Part LoadPart(string file, Part.EFXLoadFlags flags = Part.EFXLoadFlags.Base, Dictionary<string, object> keys = null)
        {
            try
            {   var ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext is ".fx" or ".fxdiag")
                    return Part.LoadFX(file, flags);
                var dwg = LoadDrawing(file, keys);
                if (dwg == null)
                    return null;
                var part = new Part { Dwg = dwg };
                part.Info.SrcFilename = file;
                part.Info.Name = Path.GetFileNameWithoutExtension(file);
                part.IsDirty = false;
                return part;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or FormatException)
            {   Out(EOut.Error, $"{file}: {e.Message}");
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
                    Out(EOut.Error, $"{file}: not a drawing");
                    return null;
            }
        }
    }
}
