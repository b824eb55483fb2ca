namespace Flux
{
	/// <summary>How a tool joins what holds it (top) and what it holds (bottom): a standard tang, a blade that hangs
	/// in a window, or a window other tools' blades hang in.</summary>
	public enum EBValency { Std, Blade, WindowBlade, Window }

	public static class EBValencyExtensions
	{
		public static bool IsBlade(this EBValency v) => v is EBValency.Blade or EBValency.WindowBlade;
	}

	/// <summary>What a tool is as the catalogue groups it: its library, short name, shape group and tool group, its
	/// joins, and its outline.</summary>
	public abstract partial class BTool
	{
		/// <summary>Special kinds of tool (a die whose angle is set by a travelling bunter...)</summary>
		public enum ESplFlavor { None, AngleTB, Radius, Hemming, HemBlock }

		/// <summary>The library the tool is listed in</summary>
		public BToolLibrary	Owner		{ get; set; }
		/// <summary>The name without its catalogue prefix ("WT-P88" is "P88")</summary>
		public string		ShortName	=> Name.Contains('-') ? Name[(Name.LastIndexOf('-') + 1)..] : Name;
		/// <summary>The shape group the catalogue lists the tool in ("Straight", "Gooseneck", "V-Die"...)</summary>
		public string		Group		{ get; set; } = "";
		/// <summary>Tools of one tool group may stand in for each other; AltToolGroup is the group a second catalogue uses</summary>
		public string		ToolGroup	{ get; set; } = "";
		public string		AltToolGroup { get; set; } = "";
		public ESplFlavor	SplFlavor	{ get; set; }
		public EBValency	TopValency	{ get; set; }
		public EBValency	BottomValency { get; set; }
		/// <summary>A punch with a flat or radius tip (for coining), or a die for coining</summary>
		public virtual bool	IsCoining	=> false;

		/// <summary>The tool's section: a punch hangs from 0 down to −Height, a die stands from 0 up to Height</summary>
		public abstract Pline[] Shape { get; }
	}

	public sealed partial class BPunch
	{
		public override bool IsCoining => Angle >= 90 - 1e-4 && Radius > 0;

		public override Pline[] Shape
		{
			get
			{
				double w = Width > 0 ? Width : 26, h = Height > 0 ? Height : 100;
				double tip = Math.Min(w / 2 / Math.Tan(Math.Max(Angle.D2R(), 0.1) / 2), h);
				return [new Pline([new(-w / 2, 0), new(w / 2, 0), new(w / 2, -h + tip), new(0, -h), new(-w / 2, -h + tip)]) { IsClosed = true }];
			}
		}
	}

	/// <summary>A die's V as the catalogue gives it.</summary>
	public sealed partial class BDie
	{
		/// <summary>How the V opening is measured: between the shoulders' tangent points or their sharp corners</summary>
		public enum EVWidthType { Tangent, Sharp }
		public EVWidthType VWidthType { get; set; }

		/// <summary>The angle a travelling bunter sets (NaN: none)</summary>
		public double	TBSAngle	{ get; set; } = double.NaN;
		/// <summary>The V's offset from the die's axis</summary>
		public double	YShift		{ get; set; }
		/// <summary>The V opening between the shoulders' sharp corners (the tangent width plus the radii's share)</summary>
		public double	VWidthBase	=> VWidthType == EVWidthType.Sharp ? VWidth : VWidth + 2 * Radius * Math.Tan(Math.Max(Math.PI - Angle.D2R(), 0) / 4);
		/// <summary>The centre of the right shoulder's radius, from the die's top on its axis</summary>
		public Point2	ShoulderCenter => new(VWidthBase / 2 + Radius * Math.Tan(Math.Max(Math.PI - Angle.D2R(), 0) / 4), -Radius);
		public override bool IsCoining => SplFlavor == ESplFlavor.Radius;

		public override Pline[] Shape
		{
			get
			{
				double v = VWidthBase, h = Height > 0 ? Height : 60, b = Math.Max(2 * v, 40);
				double depth = Math.Min(v / 2 / Math.Tan(Math.Max(Angle.D2R(), 0.1) / 2), h * 0.8);
				return [new Pline([new(-b / 2, 0), new(b / 2, 0), new(b / 2, h), new(YShift + v / 2, h), new(YShift, h - depth), new(YShift - v / 2, h), new(-b / 2, h)]) { IsClosed = true }];
			}
		}
	}

	public sealed partial class BAdapter
	{
		public override Pline[] Shape => [Pline.MakeRectangle(-20, -Math.Max(Height, 1), 20, 0)];
	}
}
