/*
 * Renders a preview of a file into a given Border. Each Render call cancels the previous call's
 * token source and starts a new one. It picks a loader by file extension, producing a Part, a
 * BendSetup or a ready Figure, and draws a thumbnail at 504 pixels times the display scale. A call
 * whose token was cancelled by a newer call returns without touching the border, so only the
 * latest file shows. Load failures leave the border empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Flux;
public static class OpenFileThumbnails {
	static CancellationTokenSource? sCTS = null!;

	/// <summary>
	/// Creates a new source on first use after Render has cleared the old one.
	/// </summary>
	static CancellationTokenSource CTS => sCTS ?? (sCTS = new());

	public static async void Render(Border border, string file) {
		try {
			// Setting the field to null makes CTS create a fresh source, whose token this call
			// captures as its own.
			if (sCTS is not null) {
				sCTS.Cancel();
				sCTS = null;
			}
			var token = CTS.Token;
			if (file.IsFile() && !Debug.GetBool(EDbg.UIReadOpenExt)) { // bypass for test
				Part? part = null;
				BendSetup? setup = null;
				Figure? figure = null;
				var ext = Path.GetExtension(file).ToLower();
				var keys = new Dictionary<string, object>() { ["Thumbnail"] = true, ["WhiteToBlack"] = true };
				// At a display scale of 1.5 this is 756 by 756 pixels, shown in a 252 unit image,
				// so the bitmap has twice the resolution of its display size.
				var size = Geo.P2N((int) (504 * BA.DPIScale), (int) (504 * BA.DPIScale));
				try {
					switch (ext) {
						case ".dxf": part = new Part() { Dwg = await new DXFReader(file, keys).LoadAsync(CTS.Token) }; break;
						case ".bsetup": setup = BendSetup.Load(file); break;
						case ".arv": // libarv
							var d = new TBendLibImport();
							d.Load([file], true, true, true);
							// Takes the first tool from any result group in that order. Only when
							// there is none does it fall back to the first disk.
							var tool = d.Imported.Concat(d.Updated).Concat(d.Duplicate).Concat(d.Unsupported).Concat(d.Skipped).FirstOrDefault();
							if (tool is not null) { part = new Part() { Dwg = new Drawing2() }; if (tool.Shape is not null) foreach (var r in tool.Shape) { part!.Dwg.Add(r.Clone()); } }
							else { var i = d.Disks.FirstOrDefault(); if (i is not null) { part = new Part() { Dwg = new Drawing2() }; part.Dwg.Add(i.Shape.Clone()); } }
							break;
						case ".geo": case ".wzg": part = new Part() { Dwg = await new GEOReader(file, keys).LoadAsync(CTS.Token) }; break;
						case ".mesh": part = new Part() { Model = new MeshReader(file).MakeModel() }; break;
						case ".3d": part = await M3DReader.LoadAsync(file, CTS.Token); break;
						case ".igs": case ".iges": part = new Part() { Model = await new IGESReader(file, keys).LoadAsync(CTS.Token) }; // TXTBEND-2511: IDM Format with Some Entities Having Level = 0
							// When the IGES model comes back empty, the file is read again as a 2D
							// drawing and the model is dropped.
							if (part.Model is not null && part.Model.Entities.Count == 0) { part.Dwg = new IGESReader(file, keys).Load2D(); part.Model = null!; }
							break;
						case ".xml": part = new Part() { Dwg = new FoldModelGeomDumper(XDocument.Load(file)).Dump(true) }; break;
						case ".tdata": part = GetDwgFromTData(file, keys) is Drawing2 dwg ? new Part() { Dwg = dwg } : null; break;
						case ".pdg": part = PDGThumbnailReader.LoadFrom(file); break;
						case ".obj":
							var mesh = await new OBJReader(file) { AutoSmooth = false }.LoadAsync(CTS.Token);
							if (mesh is null) break; // error while reading
							part = new Part() { Model = new Model3() }; part.Model.Entities.Add(new E3Mesh(mesh)); break;
						case ".fxdiag": case ".fx": part = Part.LoadFX(file, Part.EFXLoadFlags.ReadFigure | Part.EFXLoadFlags.ReadModel | Part.EFXLoadFlags.ReadOnly); break;
						case ".fxlyt": figure = LoadThumbnailFromStream(file); break;
						case ".fxjob": figure = LoadThumbnailFromStream(file); break;
						default:
							// Any other extension is tried with the tessellating reader only when
							// the permit flag is set and the reader accepts the file.
							if (Permit.Hoops && HoopsReader.CanReadFile(file))
								part = new Part() { Model = await new HoopsReader(file, keys) { OnlyTessellation = true }.LoadAsync(CTS.Token) }; // IGES conversion: faster conversion in low `Levels of Detail (ACIS)` option but not 3d model, bbox and curves
							break;
					}
				} catch (Exception) { /* TXTBEND-2393: ThumbnailFileOpening does not alway load the correct file icon in TubeExplorer */ }
				if (token.IsCancellationRequested) {
					part = null; setup = null;
					return;
				}
				// A part takes precedence over a setup. A figure from .fxlyt or .fxjob is used as
				// it is.
				if (part is not null) { part.SetInfo(keys); figure = part.MakeThumbnail(size, Theme.ThumbnailBgrd); }
				else if (setup is not null) figure = setup.MakeThumbnail(size, Theme.ThumbnailBgrd);
				if (figure is not null) {
					var image = new Image() { Source = figure.Bitmap, Width = 252, Height = 252, Stretch = System.Windows.Media.Stretch.Uniform };
					border.Child = image;
				} else border.Child = null;
			}
		} catch {
			border.Child = null;
		}
	}

	/// <summary>
	/// If the file cannot be read as a zip archive, the catch returns null. An error opening the
	/// file itself goes to the caller's catch.
	/// </summary>
	static Figure? LoadThumbnailFromStream(string file) {
		using var fs = File.OpenRead(file);
		try { // new zip: fxlyt/odf, old zip: fx/tar, old uncompressed: fxlyt/tar
			using ZipArchive za = new(fs, ZipArchiveMode.Read, false);
			return za.GetFigure("Thumbnail"); // ZipArchives always return Entries in Create order instead of alphabetical
		} catch (Exception) { }
		return null;
	}

	/// <summary>
	/// Reads the profile.dxf entry from a zip archive; any failure gives null.
	/// </summary>
	internal static Drawing2? GetDwgFromTData(string file, Dictionary<string, object> keys) {
		try {
			var stream = File.OpenRead(file); using ZipArchive za = new(stream, ZipArchiveMode.Read);
			using var se = za.Open("profile.dxf"); return new DXFReader(se, keys).Load();
		} catch (Exception) { }
		return null;
	}
}
