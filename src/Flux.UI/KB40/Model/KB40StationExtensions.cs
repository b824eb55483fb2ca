/*
 * Writes KB40 stations as text lines; the file overload creates the folder, then delegates to the
 * writer overload.
 */
using System.Globalization;

namespace Flux
{
	/// <summary>Saving KB40 stations: one line each, "Station id x y length width".</summary>
	public static class KB40StationExtensions
	{
		public static void Save(this KB40Pallet.Station[] stations, TextWriter w)
		{
			// Invariant culture keeps the decimal point a dot whatever the machine's locale.
			foreach (var s in stations)
				w.WriteLine(string.Format(CultureInfo.InvariantCulture, "Station {0} {1} {2} {3} {4}", s.Id, s.Position.X, s.Position.Y, s.Size.X, s.Size.Y));
		}

		public static void Save(this KB40Pallet.Station[] stations, string file)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
			using var w = new StreamWriter(file);
			stations.Save(w);
		}
	}
}
