namespace Flux
{
	/// <summary>The vacuum gripper's cups as rings at the frame shown.</summary>
	public partial class BendTech
	{
		/// <summary>Draws each cup of the cell's cup gripper as a ring of its diameter in the robot's tip frame at the
		/// frame shown: green for the cups on the part with the hold in use there, gray for those off it</summary>
		public void DrawGripperRings()
		{
			if (Cell.Gripper is not BCupGrip g || SimStep?.RobotPose(Frame.Lie) is not { } pose) return;
			var tip = Matrix3.To(pose.TipCS);
			var on = new HashSet<int>();
			if (SimStage?.GetGripSource() is { } src && BCellUtil.Outline(this) is { } o)
				on.UnionWith(g.CupsOnPart(src.GripperHoldXfm, o, BCellUtil.Holes(this), src.GripConfig as BCupGripConfig));
			for (int i = 0; i < g.Cups.Count; i++)
			{
				var c = g.Cups[i];
				double r = BSuctionCup.All[Math.Clamp(c.Type, 0, BSuctionCup.All.Count - 1)].Diameter / 2;
				Lux.Color = on.Contains(i) ? Color32.Green : Color32.Gray(128);
				Lux.Draw(EDraw.LineLoop, Enumerable.Range(0, 24).Select(k => k * Math.PI / 12)
					.Select(a => new Point3(c.Pos.X + r * Math.Cos(a), c.Pos.Y + r * Math.Sin(a), 0) * tip));
			}
		}
	}
}
