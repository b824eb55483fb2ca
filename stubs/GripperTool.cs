// STAND-IN for the gripper-design service. The real cell sends the part to an outside program that designs a vacuum
// gripper for it (or sets a flexible gripper's arms), picking cups of a family and size, and answers with the gripper,
// its arm settings and where it grips the part. That program is not part of this repository. This stand-in answers
// from the part's flat outline: a grid of cups of the chosen size filling the middle of the outline's box (Auto), or
// the arms of a flexible gripper reaching toward the box's corners, the grip on the box's centre.
namespace Flux
{
	public class GripperTool(Part part, EBGripperType type, string cupFamily, int? cupDiameter, bool allowRegrip, string tempName, bool useDesigner, string zipPackage)
	{
		/// <summary>What is selected to open the gripper-design panel: the gripper's component</summary>
		public sealed record Proxy(BCComponent Comp);

		/// <summary>The service's answer types</summary>
		public static class Response
		{
			/// <summary>Where the gripper holds the part in a stage (its centre on the flat part and its turn, degrees)</summary>
			public sealed record GTPosition(string Stage, Point3 Pos, double Angle);
		}

		/// <summary>A cup carrier of a sliding-arm gripper: its slide and stretch (mm) and whether its cup is used</summary>
		public sealed record MCarrier(double[] Position, bool Enabled);

		/// <summary>Arm settings: swinging arms A-D (angle in degrees, push in mm), sliding arms' carriers A1...D2</summary>
		public sealed class MultiPosition
		{
			public double[] A, B, C, D;
			public MCarrier A1, A2, B1, B2, C1, C2, D1, D2;
		}

		public Part Part => part;
		public EBGripperType Type => type;
		public string CupFamily => cupFamily;
		public bool AllowRegrip => allowRegrip;
		public string TempName => tempName;
		public bool UseDesigner => useDesigner;
		public string ZipPackage => zipPackage;

		/// <summary>An answer came</summary>
		public bool Ok { get; private set; }
		/// <summary>The designed gripper (Auto)</summary>
		public BGripper Gripper { get; private set; }
		public List<Response.GTPosition> GripperPos { get; } = [];
		public MultiPosition MultiPos { get; private set; }
		/// <summary>The cup chosen (a name of BSuctionCup.All)</summary>
		public string CupName { get; private set; }

		/// <summary>Asks for the gripper (blocks until the answer)</summary>
		public void Get()
		{
			Ok = false;
			if (part?.BendTech is not { } tech || BCellUtil.Outline(tech) is not { } outline) return;
			var b = outline.Bound;
			var c = new Point2((b.XMin + b.XMax) / 2, (b.YMin + b.YMax) / 2);
			var cups = BSuctionCup.All;
			bool Family(BSuctionCup a) => cupFamily == null || a.Name.StartsWith(cupFamily);
			int cup = cupDiameter is { } d ? cups.FindLastIndex(a => Family(a) && a.Diameter <= d) : cups.FindLastIndex(a => Family(a) && a.Diameter * 3 <= Math.Min(b.Width, b.Height));
			cup = Math.Max(cup, 0);
			CupName = cups[cup].Name;
			double dia = cups[cup].Diameter;
			switch (type)
			{
				case EBGripperType.Auto:
					double pitch = dia * 2;
					int cols = Math.Max(1, (int)((b.Width * 0.8 - dia) / pitch) + 1), rows = Math.Max(1, (int)((b.Height * 0.8 - dia) / pitch) + 1);
					Gripper = BCupGrip.MakeGrid($"{tempName ?? "Designed"} {cupFamily} {rows}x{cols}", rows, cols, pitch, cup);
					BCellComputer.AddDesigned(Gripper);
					break;
				case EBGripperType.MultiGripperS:
					double push = Math.Clamp(Math.Min(b.Width, b.Height) / 2 - dia - 150, -130, 130);
					MultiPos = new() { A = [45, push], B = [135, push], C = [225, push], D = [315, push] };
					break;
				case EBGripperType.MultiGripperM:
					double x = b.Width / 2 - dia, y = Math.Clamp(b.Height / 2 - dia, 0, 300);
					MCarrier At(double slide, double stretch) => new([slide, stretch], true);
					MultiPos = new() { A1 = At(-x, y), A2 = At(-x, -y), B1 = At(-x / 3, y), B2 = At(-x / 3, -y),
						C1 = At(x / 3, y), C2 = At(x / 3, -y), D1 = At(x, y), D2 = At(x, -y) };
					break;
			}
			GripperPos.Add(new("Pickup", new Point3(c.X, c.Y, tech.Thickness), 0));
			Ok = true;
		}
	}
}
