using System.Globalization;
using System.Reflection;

namespace Flux
{
	/// <summary>A KB40 pallet: the stations (rectangles on the pallet frame where stacks of blanks lie) and the parts
	/// stacked on them, each with how the KB40 loader picks it (KB40Pallet.Data). Saved as text: a "Station" line per
	/// station, then a "[Part]" block of "Name = value" lines per part.</summary>
	public class KB40Pallet
	{
		/// <summary>How far a part's stack is got ready</summary>
		public enum EState { Ready, NoStation, OutOfStation, Overlap }

		/// <summary>A station: its id, its size and its lower left corner on the pallet</summary>
		public record Station(int Id, Size2 Size, Point2 Position)
		{
			/// <summary>
			/// The station runs from Position to Position + Size.
			/// </summary>
			public Bound2 Bound => new(Position, Position + new Vector2(Size.X, Size.Y));
		}

		/// <summary>An empty pallet with the default stations</summary>
		public KB40Pallet() => mStations = LoadStations(DefaultFile) ?? MakeDefault(1);

		/// <summary>The pallet of a fold technology: its part on the first station</summary>
		public KB40Pallet(FoldTech tech) : this()
		{
			// With no drawing there is no outline, and the flat's origin goes at the station's
			// corner.
			var outer = tech.Owner.Dwg?.OuterPlinesStd.FirstOrDefault();
			var d = new Data { Pallet = this, PartFile = tech.Owner.Info.FileName ?? "", Outer = outer };
			// This shifts the outline's lower left corner onto the first station's corner.
			// Example: an outline with XMin -50 and YMin 20 on a station at (250, 175) gives Pos
			// (300, 155). There is always a first station here, because the default constructor
			// never leaves the list empty.
			d.Pos = mStations[0].Position + (outer == null ? new Vector2(0, 0) : new Vector2(-outer.Bound.XMin, -outer.Bound.YMin));
			Parts.Add(d);
			d.State = d.Check();
		}

		/// <summary>The frame of the pallet (mm)</summary>
		public static Drawing2 FrameDwg
		{
			get
			{
				var d = new Drawing2();
				d.Add(Pline.MakeRectangle(0, 0, FrameSize.X, FrameSize.Y));
				return d;
			}
		}
		public static readonly Size2 FrameSize = new(3000, 1600);

		/// <summary>The stations saved as the default (SaveDefault in the station panel)</summary>
		public static string DefaultFile => Path.Combine(FX.DataDir, "kb40-stations.txt");

		/// <summary>The file the pallet was saved to (null if never saved)</summary>
		public string File { get; set; }

		public Station[] Stations
		{
			get => mStations;
			// Null is stored as no stations. Every part is rechecked, because changed stations can
			// move stacks on or off them.
			set { mStations = value ?? []; Parts.ForEach(a => a.State = a.Check()); }
		}
		Station[] mStations;

		public List<Data> Parts { get; } = [];

		/// <summary>The station and part the panels show (-1 none)</summary>
		public int SelStation { get; set; } = -1;
		public int SelPart { get; set; } = -1;

		/// <summary>The frame with everything on it</summary>
		public Bound2 Bound => new(mStations.Select(a => a.Bound).Append(FrameDwg.Bound));

		/// <summary>Puts back the default stations: one over most of the frame, or four in a 2 × 2 grid</summary>
		public void SetDefaultPallets(int n)
		{
			Stations = MakeDefault(n);
			// Keeps the selection within the new stations; -1 stays -1.
			SelStation = Math.Min(SelStation, mStations.Length - 1);
		}

		/// <summary>
		/// Any n other than 1 gives four stations. Example: i = 3 lies at (1600, 833).
		/// </summary>
		static Station[] MakeDefault(int n) => n == 1
			? [new Station(1, new Size2(2500, 1250), new Point2(250, 175))]
			: [.. Enumerable.Range(0, 4).Select(i => new Station(i + 1, new Size2(1400, 700), new Point2(100 + i % 2 * 1500, 67 + i / 2 * 766)))];

		/// <summary>Adds the part of a file on the first station</summary>
		public Data AddPart(string file)
		{
			var part = Part.LoadFX(file, Part.EFXLoadFlags.ReadOnly);
			var d = new Data { Pallet = this, PartFile = file, Outer = part?.Dwg?.OuterPlinesStd.FirstOrDefault() };
			// The flat's origin goes at the corner; unlike the FoldTech constructor, the outline
			// is not shifted. With no stations Pos stays at the origin.
			if (mStations.Length > 0) d.Pos = mStations[0].Position;
			Parts.Add(d);
			d.State = d.Check();
			return d;
		}

		/// <summary>Takes a part's stack off the pallet</summary>
		public void RemovePart(Data d)
		{
			int i = Parts.IndexOf(d);
			if (i < 0) return;
			Parts.RemoveAt(i);
			// The selection follows the same part: it becomes -1 if that part was removed, and
			// drops by one if the part was after the removed one.
			SelPart = SelPart == i ? -1 : SelPart > i ? SelPart - 1 : SelPart;
			// The removed stack may have overlapped others, so all are rechecked.
			Parts.ForEach(a => a.State = a.Check());
		}

		/// <summary>The corners of the stations (the reference points a stack can be measured from)</summary>
		public IEnumerable<Point2> StnCorners => mStations.SelectMany(a => new[] { new Point2(a.Bound.XMin, a.Bound.YMin), new Point2(a.Bound.XMax, a.Bound.YMin), new Point2(a.Bound.XMax, a.Bound.YMax), new Point2(a.Bound.XMin, a.Bound.YMax) });

		/// <summary>The largest Y shift for Z3 that keeps the part's stack on its station</summary>
		public double GetZ3YShiftMaxValue(Data d)
		{
			var st = d.GetStation();
			// The result is 0 without a station or outline, and never negative.
			return st == null || d.Outer == null ? 0 : Math.Max(0, st.Bound.YMax - new Bound2(d.Footprint()).YMax);
		}

		public void Save() => Save(File);

		public void Save(string file)
		{
			using var w = new StreamWriter(file);
			mStations.Save(w);
			foreach (var d in Parts)
			{
				w.WriteLine("[Part]");
				d.Save(w);
			}
		}

		/// <summary>Reads a pallet saved by Save</summary>
		public static KB40Pallet Load(string file)
		{
			// Stations come only from the file. A file with no station lines gives a pallet with
			// none; there is no fallback to the defaults.
			var p = new KB40Pallet { File = file };
			var lines = System.IO.File.ReadAllLines(file);
			p.mStations = ParseStations(lines);
			Data d = null;
			foreach (var line in lines)
				if (line.Trim() == "[Part]") p.Parts.Add(d = new Data { Pallet = p });
				else d?.Read(line);
			foreach (var a in p.Parts)
			{
				// The outline is not saved, so it is read again from the part file when that file
				// exists.
				if (a.Outer == null && System.IO.File.Exists(a.PartFile))
					a.Outer = Part.LoadFX(a.PartFile, Part.EFXLoadFlags.ReadOnly)?.Dwg?.OuterPlinesStd.FirstOrDefault();
				// States are checked only once every part is read, since the overlap test needs
				// them all.
				a.State = a.Check();
			}
			return p;
		}

		/// <summary>
		/// Returns null when the file is missing or has no stations, so the caller falls back to
		/// the defaults.
		/// </summary>
		static Station[] LoadStations(string file) => System.IO.File.Exists(file) && ParseStations(System.IO.File.ReadAllLines(file)) is { Length: > 0 } s ? s : null;

		static Station[] ParseStations(IEnumerable<string> lines)
		{
			static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);
			// Line format: "Station id x y width height", position before size. Lines of another
			// word count are skipped; a bad number throws.
			return [.. lines.Select(a => a.Split(' ', StringSplitOptions.RemoveEmptyEntries))
							.Where(a => a.Length == 6 && a[0] == "Station")
							.Select(a => new Station(int.Parse(a[1], CultureInfo.InvariantCulture), new Size2(D(a[4]), D(a[5])), new Point2(D(a[2]), D(a[3]))))];
		}

		/// <summary>A part on the pallet: where its stack lies, how many, how the loader's head, vacuum cups and
		/// centring treat it</summary>
		public class Data
		{
			public enum EPage { Part, Head, Vacuum, Cycle, Center }
			public enum ECenterMode { Center, Corner }

			public KB40Pallet Pallet { get; set; }
			public EPage Page { get; set; }
			public string PartFile { get; set; } = "";
			/// <summary>The part's outline (in the flat)</summary>
			public Pline Outer { get; set; }
			/// <summary>Where the flat's origin lies on the pallet, and the stack's turn (radians)</summary>
			public Point2 Pos { get; set; }
			public double StackTheta { get; set; }
			public int StackQuantity { get; set; } = 1;
			public bool IsFlipped { get; set; }
			public Point2 HeadPos { get; set; }
			public Point2 RefPt { get; set; }
			public Point2 StnRefPoint { get; set; }
			public ECenterMode CenteringMode { get; set; }
			public int CycleType { get; set; }
			public int LX1LZ2CycleType { get; set; }
			/// <summary>-1: write the loader's XML when the stack is ready; 0 never; 1 always</summary>
			public int OutputXML { get; set; } = -1;
			public double YShiftForZ3 { get; set; }
			public bool UpperVacuum { get; set; } = true;
			public bool LowerVacuum { get; set; }
			public bool CentralVacuum { get; set; }
			public bool CentralVacuumM1 { get; set; }
			public bool CentralVacuumM2 { get; set; }
			public bool CentralVacuumM3 { get; set; }
			public bool Stripper { get; set; }
			public bool AirBlow { get; set; }
			public bool DoubleSheet { get; set; }
			public bool RAxis { get; set; }
			public bool InvertTX1 { get; set; }
			public bool CenteringCups { get; set; }
			public bool UpperCenteringCups { get; set; }
			public bool CenteringCupsAirBlow { get; set; }
			public EState State { get; set; }
			/// <summary>What is wrong with the stack ("" if nothing)</summary>
			public string Error => State == EState.Ready ? "" : State.ToString();

			/// <summary>Takes how the loader's head picks the stack (head position, cycle, vacuum cups and their
			/// helpers) from another stack of the part</summary>
			public void CopyHeadSettingsFrom(Data d)
			{
				if (d == null || d == this) return;
				(HeadPos, CycleType) = (d.HeadPos, d.CycleType);
				(UpperVacuum, LowerVacuum, CentralVacuum, CentralVacuumM1, CentralVacuumM2, CentralVacuumM3)
					= (d.UpperVacuum, d.LowerVacuum, d.CentralVacuum, d.CentralVacuumM1, d.CentralVacuumM2, d.CentralVacuumM3);
				(Stripper, AirBlow, DoubleSheet, RAxis) = (d.Stripper, d.AirBlow, d.DoubleSheet, d.RAxis);
			}

			/// <summary>The station the stack's outline starts on (null if none)</summary>
			public Station GetStation() => Pallet?.Stations.FirstOrDefault(a => a.Bound.Contains(Footprint().FirstOrDefault()));

			/// <summary>The stack's outline on the pallet</summary>
			public Point2[] Footprint()
			{
				// With no outline, the footprint is just the position.
				if (Outer == null) return [Pos];
				double c = Math.Cos(StackTheta), s = Math.Sin(StackTheta);
				// Turns each node by StackTheta about the flat's origin, then moves it by Pos.
				return [.. Outer.Nodes.Select(p => new Point2(Pos.X + p.X * c - p.Y * s, Pos.Y + p.X * s + p.Y * c))];
			}

			/// <summary>Ready if the stack lies within one station and overlaps no other stack</summary>
			public EState Check()
			{
				var st = GetStation();
				if (st == null) return EState.NoStation;
				var fp = Footprint();
				// The station is found from the footprint's first point alone; every other point
				// must lie in that same station.
				if (fp.Any(p => !st.Bound.Contains(p))) return EState.OutOfStation;
				var mine = new Bound2(fp);
				// Overlap is tested on bounding boxes, so two stacks count as overlapping when
				// their boxes meet, even if their outlines do not.
				if (Pallet.Parts.Any(o => o != this && new Bound2(o.Footprint()).Intersects(mine))) return EState.Overlap;
				return EState.Ready;
			}

			/// <summary>
			/// Every public settable property is saved, except these four. A new settable property
			/// is saved and read with no other change.
			/// </summary>
			static IEnumerable<PropertyInfo> Saved => typeof(Data).GetProperties()
				.Where(a => a.CanWrite && a.Name is not (nameof(Pallet) or nameof(Page) or nameof(State) or nameof(Outer)));

			/// <summary>The values saved and written to the fold program (name, text)</summary>
			internal IEnumerable<(string Name, string Text)> Values
				=> Saved.Select(p => (p.Name, p.GetValue(this) is Point2 pt ? pt.X.ToString(CultureInfo.InvariantCulture) + "," + pt.Y.ToString(CultureInfo.InvariantCulture)
																			 : Convert.ToString(p.GetValue(this), CultureInfo.InvariantCulture)));

			internal void Save(TextWriter w)
			{
				foreach (var (name, text) in Values)
					w.WriteLine(name + " = " + text);
			}

			internal void Read(string line)
			{
				int eq = line.IndexOf('=');
				// Lines with no "=" or no name are skipped.
				if (eq <= 0) return;
				var p = typeof(Data).GetProperty(line[..eq].Trim());
				// Only saved properties can be set; unknown names are ignored.
				if (p == null || !Saved.Contains(p)) return;
				var v = line[(eq + 1)..].Trim();
				var t = p.PropertyType;
				// A Point2 is split at its comma, an enum is read by name, and anything else is
				// converted. Text that does not parse throws.
				object o = t == typeof(Point2) ? new Point2(double.Parse(v.Split(',')[0], CultureInfo.InvariantCulture), double.Parse(v.Split(',')[1], CultureInfo.InvariantCulture))
						 : t.IsEnum ? Enum.Parse(t, v)
						 : Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
				p.SetValue(this, o);
			}
		}
	}
}
