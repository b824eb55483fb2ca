namespace Flux
{
	/// <summary>The bend's neighbours in the sequence, how the sheet is turned for it, and the backgauge choices the
	/// user made (fingers placed by hand, the sheet laid in before the fingers move, the side move first).</summary>
	public partial class BendOp
	{
		/// <summary>The next bend made after this one (null: this is the last)</summary>
		public BendOp NextOp => Tech.Ops.Skip(Math.Max(SeqNo, 0) + 1).FirstOrDefault(a => !a.IsSkipped);
		public bool IsLastOp => NextOp == null;
		/// <summary>The bend made before this one (null: this is the first)</summary>
		public BendOp PrevOp => Tech.Ops.Take(Math.Max(SeqNo, 0)).LastOrDefault(a => !a.IsSkipped);

		/// <summary>The fingers were placed by hand (dragged or typed)</summary>
		public bool BGAdjusted { get; set; }

		/// <summary>The robot lays the sheet in before the fingers move to their places</summary>
		public bool InsertBeforeBG { get; private set; }
		public void SetInsertBeforeBG(bool value, bool fire = true)
		{
			if (InsertBeforeBG == value) return;
			InsertBeforeBG = value;
			Tech.CodeDirty = true;
			if (fire) Tech.PFire(EProp.Validate);
		}

		/// <summary>The fingers make their move along the table (and height) before the move in depth</summary>
		public bool BGSideThenFront { get; set; }

		/// <summary>The sheet is turned over for this bend (its other side faces the backgauge)</summary>
		public bool IsFlipped { get; set; }

		/// <summary>A Z-bend: parallel lines bent the opposite ways in one stroke (an offset tool)</summary>
		public bool IsZBend => Lines.Count > 1 && Lines.Any(l => Math.Sign(l.Angle) != Math.Sign(Lines[0].Angle));

		/// <summary>A Z-bend whose two bends have different angles (turning it end for end changes it)</summary>
		public bool IsAssymetric => IsZBend && Lines.Any(l => Math.Abs(Math.Abs(l.Angle) - Math.Abs(Lines[0].Angle)) > 1e-6);

		/// <summary>A Z-bend made with the sheet turned end for end (the other bend's flange at the backgauge)</summary>
		public bool IsZBendRotated { get; set; }

		/// <summary>Puts the fingers at vecs (from the mapping point) against surface on the side of the bend line</summary>
		internal void PlaceGauges(int side, IEnumerable<Vector3> vecs, int surface)
		{
			GaugeSide = side;
			Gauges = vecs.Select((v, i) => new BGPos(this, i, v, surface)).ToArray();
			Dirty(EBDirty.None);
		}
	}
}
