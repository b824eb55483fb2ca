namespace Flux
{
	/// <summary>Where the part is centred on the machine for a side (or, for the whole technology, at loading): the
	/// centre of the base plane, the turn (Theta) that brings the side to the blade, and how the KB40 loader stacks it.</summary>
	public partial class FPartCentering
	{
		/// <summary>How the KB40 loader brings parts: by the bottom arm, on the work surface, on both sides, or one part
		/// alone; Flat (laid on the table against the back gauges) or KB40 (against the front gauges) for the loading panel</summary>
		public enum ELoadMode { BottomArm, WorkSurface, BothSides, OnlyOnePart, Flat, KB40 }

		internal FPartCentering(FoldTech tech) => mTech = tech;
		internal FPartCentering(FoldSection section) => (mTech, mSection) = (section.FTech, section);

		/// <summary>The turn of the part (radians about the machine's Z) that brings the side's flanges to the front (+Y;
		/// the part behind the blade line at -Y, as the panels show the gripper's and hub's Y)</summary>
		public double Theta => mSection == null ? mTech.UnskippedSections.FirstOrDefault()?.Centering.Theta ?? 0
												: Geo.NormalizeAngle(Math.PI / 2 - mSection.Theta);

		/// <summary>The centre of the base plane's outline, in model coordinates (axes of the base plane)</summary>
		public CoordSystem Center
		{
			get
			{
				var b = mTech.Model.Baseplane;
				var bnd = b == null || b.TrueShape.Length == 0 ? new Bound2(0, 0, 0, 0) : b.TrueShape[0].Bound;
				var c = new Point3((bnd.XMin + bnd.XMax) / 2, (bnd.YMin + bnd.YMax) / 2, 0);
				return b == null ? new CoordSystem(c, Vector3.XAxis, Vector3.YAxis) : CoordSystem.World * Matrix3.Translation(new Vector3(c.X, c.Y, 0)) * b.Xfm;
			}
		}

		/// <summary>True if the part is loaded turned over</summary>
		public bool FlipFlat => mSection?.Flipped ?? mTech.UnskippedSections.FirstOrDefault()?.Flipped ?? false;

		public ELoadMode KB40LoadMode { get; set; } = ELoadMode.OnlyOnePart;
		public double KB40StackTheta { get; set; }
		public bool KB40Flipped { get; set; }
		public double KB40FeedTheta { get; set; }

		private protected readonly FoldTech mTech;
		private protected readonly FoldSection mSection;
	}
}
