using System.Globalization;

namespace Flux
{
	/// <summary>A backgauge finger's place for a bend: Vec from the op's mapping point (X along the table, Y the depth
	/// behind the die centre, Z the height over the die top), the finger surface the sheet touches, and the retraction
	/// after the sheet is clamped, in up to three moves (Retract, each a move from the last place).</summary>
	public sealed class BGPos
	{
		public BGPos(BendOp op, int nbg, Vector3 vec, int nSurface = 0)
			=> (Op, NBG, Vec, NSurface) = (op, nbg, vec, nSurface);

		public BendOp	Op			{ get; }
		/// <summary>The finger (0 the left, 1 the right)</summary>
		public int		NBG			{ get; }
		public Vector3	Vec			{ get; private set; }
		/// <summary>The finger's surface the sheet touches (index in BendTech.GetBGSurfNames; out of it: none)</summary>
		public int		NSurface	{ get; private set; }

		/// <summary>Depth behind the die centre, height over the die top, place along the table</summary>
		public double	X			=> Vec.Y;
		public double	Z			=> Vec.Z;
		public double	R			=> Op.MappingPt.X + Vec.X;

		/// <summary>Does the sheet lie against one of the finger's surfaces?</summary>
		public bool		IsEngaged	=> NSurface >= 0 && NSurface < Op.Tech.GetBGSurfNames(NBG).Count();

		/// <summary>The retraction moves (relative, at most three; unused ones zero)</summary>
		public Vector3f[] Retract	{ get; private set; } = new Vector3f[3];

		/// <summary>The whole retraction (the sum of the moves)</summary>
		public Vector3f	Pullback	=> new(Retract.Sum(a => a.X), Retract.Sum(a => a.Y), Retract.Sum(a => a.Z));

		/// <summary>The number of retraction moves used (the last non-zero one)</summary>
		public int		Steps		=> Array.FindLastIndex(Retract, a => a.Length > 1e-6) + 1;

		/// <summary>Moves the finger to vec (from the mapping point); nSurface NaN keeps the surface, another value sets it
		/// (out of range: placed freely, not against a surface)</summary>
		public void Set(Vector3 vec, double nSurface, bool fire = true)
		{
			Vec = vec;
			if (!double.IsNaN(nSurface)) NSurface = (int)nSurface;
			Changed(fire);
		}

		/// <summary>Retracts in one move by v (the other moves cleared)</summary>
		public void SetPullback(Vector3f v, bool fire) { Retract = [v, default, default]; Changed(fire); }

		/// <summary>Sets the retraction moves (a copy of r, at most three)</summary>
		public void SetRetraction(Vector3f[] r, bool fire = false)
		{
			Retract = new Vector3f[3];
			Array.Copy(r, Retract, Math.Min(3, r.Length));
			Changed(fire);
		}

		/// <summary>A retraction move as text "x,y,z"</summary>
		public string GetRetractStr(int idx)
		{
			var v = Retract[idx];
			return string.Format(CultureInfo.InvariantCulture, "{0:0.###},{1:0.###},{2:0.###}", v.X, v.Y, v.Z);
		}

		/// <summary>Sets a retraction move from text "x,y,z" (or a single number: a pull back along Y); false if it does not parse</summary>
		public bool SetRetractStr(int idx, string s)
		{
			var w = (s ?? "").Split([',', ';', ' '], StringSplitOptions.RemoveEmptyEntries);
			var v = new double[3];
			if (w.Length is not (1 or 3)) return false;
			for (int i = 0; i < w.Length; i++)
				if (!double.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
			Retract[idx] = w.Length == 1 ? new Vector3f(0, v[0], 0) : new Vector3f(v[0], v[1], v[2]);
			Changed(true);
			return true;
		}

		public BGPos Clone() => new(Op, NBG, Vec, NSurface) { Retract = (Vector3f[])Retract.Clone() };

		void Changed(bool fire)
		{
			Op.Tech.CodeDirty = true;
			if (fire) Op.Tech.PFire(EProp.Validate);
		}

		public override string ToString() => $"BG{NBG + 1} {Vec}";
	}
}
