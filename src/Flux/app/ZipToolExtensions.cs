using System.IO.Compression;

namespace Flux
{
	/// <summary>Reading the parts of a zipped tool file (.tdata): its data.ini and its profile drawing.</summary>
	public static class ZipToolExtensions
	{
		/// <summary>A section of an ini entry of the zip (null if the entry is missing)</summary>
		public static IniFile GetIni(this ZipArchive z, string entry, string section)
		{
			var e = z.GetEntry(entry);
			if (e == null) return null;
			using var r = new StreamReader(e.Open());
			return new IniFile(r, section);
		}

		/// <summary>A DXF entry of the zip read as a drawing (null if missing or unreadable)</summary>
		public static Drawing2 GetDrawing(this ZipArchive z, string entry, Dictionary<string, object> keys)
		{
			var e = z.GetEntry(entry);
			if (e == null) return null;
			var ms = new MemoryStream();
			using (var s = e.Open())
				s.CopyTo(ms);
			ms.Position = 0;
			return new DXFReader(ms, keys).Load();
		}

		/// <summary>The polylines of a DXF entry of the zip (empty if there are none)</summary>
		public static Pline[] GetPlines(this ZipArchive z, string entry)
			=> z.GetDrawing(entry, null)?.E2Plines.Select(a => a.Pline).ToArray() ?? [];
	}
}
