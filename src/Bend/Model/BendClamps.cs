namespace Flux
{
	public partial class BendMachine
	{
		/// <summary>The clamps on the beam: how many (ClampCount), their width (MinPitch: they cannot come closer), the
		/// spacing of their default places (Pitch) and their block (Width x Depth x Height, hanging under the beam)</summary>
		public sealed class ClampDef(BendMachine mc)
		{
			public int		Count		=> mc.ClampCount;
			public double	MinPitch	{ get; set; } = 100;
			public double	Pitch		{ get; set; } = 500;
			public double	Depth		{ get; set; } = 120;
			public double	Height		{ get; set; } = 150;
		}
		public ClampDef Clamp => mClamp ??= new ClampDef(this);
		ClampDef mClamp;

		/// <summary>One clamp's block, its left end at X 0, behind the punch line, its bottom at the ram's bottom</summary>
		public sealed class ClampSolid(Bound3 bound)
		{
			public Bound3	Bound	=> bound;
			public Mesh3	Mesh
			{
				get
				{
					var b = bound;
					var m = Mesh3.MakeFenceWall([new(b.XMin, b.YMin, b.ZMin), new(b.XMin, b.YMin, b.ZMax), new(b.XMax, b.YMin, b.ZMin), new(b.XMax, b.YMin, b.ZMax),
						new(b.XMax, b.YMax, b.ZMin), new(b.XMax, b.YMax, b.ZMax), new(b.XMin, b.YMax, b.ZMin), new(b.XMin, b.YMax, b.ZMax),
						new(b.XMin, b.YMin, b.ZMin), new(b.XMin, b.YMin, b.ZMax)]);
					return m;
				}
			}
		}
		public ClampSolid ClampMesh => new(new Bound3(0, 0, 0, Clamp.MinPitch, Clamp.Depth, Clamp.Height));

		/// <summary>The span the clamps' left ends may take along the table (from its centre)</summary>
		public double ClampMinPos => -TableLength / 2;
		public double ClampMaxPos => TableLength / 2;

		/// <summary>The clamps' left ends spread about the table's centre at Pitch (closer if the table is short)</summary>
		public double[] DefaultClampPos
		{
			get
			{
				var c = Clamp;
				int n = c.Count;
				if (n <= 0) return [];
				double pitch = Math.Max(c.MinPitch, Math.Min(c.Pitch, (ClampMaxPos - ClampMinPos - c.MinPitch) / Math.Max(n - 1, 1)));
				return n.Generate(i => ((i - (n - 1) / 2.0) * pitch - c.MinPitch / 2).Clamp(ClampMinPos, ClampMaxPos - c.MinPitch)).ToArray();
			}
		}
	}

	public partial class BendSetup
	{
		/// <summary>The left ends of the clamps the setup uses, left to right (the brake's defaults until set)</summary>
		public float[] ClampPos
		{
			get => mClampPos ?? BMachine?.DefaultClampPos.Select(a => (float)a).ToArray() ?? [];
			set { mClampPos = [.. value.Order()]; Owner?.Redraw(); }			// the clamps drawn where they now are
		}
		float[] mClampPos;
	}

	public sealed partial class ClampProxy
	{
		double Width => Setup.BMachine.Clamp.MinPitch;

		/// <summary>The span this clamp's left end may move in: between its neighbours (a clamp's width apart) and the beam's ends</summary>
		public double MinPosition => Id > 0 ? Setup.ClampPos[Id - 1] + Width : Setup.BMachine.ClampMinPos;
		public double MaxPosition => Id < Setup.ClampCount - 1 ? Setup.ClampPos[Id + 1] - Width : Setup.BMachine.ClampMaxPos - Width;

		/// <summary>The ram's bottom at the simulated frame (the clamps hang under it): die top, opening and punch</summary>
		public double RamPosition
		{
			get
			{
				var tech = Setup.Owner;
				var op = tech.SimOp;
				return (op?.DieHeight ?? 0) + tech.PoseAt(tech.Frame).Opening + (op?.PunchHeight ?? 0);
			}
		}

		/// <summary>Puts the clamp's left end at from + offset, kept between its neighbours</summary>
		public void Move(double from, double offset)
		{
			var pos = Setup.ClampPos.ToArray();
			pos[Id] = (float)(from + offset).Clamp(MinPosition, Math.Max(MinPosition, MaxPosition));
			Setup.ClampPos = pos;
		}
	}
}
