namespace Flux
{
	/// <summary>What the tool pickers show and sort by: the priority the user gives a tool, its text, and its radius,
	/// angle and V width where it has them; the kinds of adapters and blocks.</summary>
	public abstract partial class BTool
	{
		/// <summary>An adapter that only lengthens the tool stack (nothing is mounted in it)</summary>
		public bool		IsExtender	{ get; set; }

		/// <summary>An adapter holding interchangeable die inserts (its dies cannot be changed on their own)</summary>
		public bool		IsDVHolder	{ get; set; }

		/// <summary>A lower tool for flattening hems (of the catalogue's hemming flavour or group)</summary>
		public bool		IsHemBlock	=> Kind == EKind.Die && (SplFlavor == ESplFlavor.Hemming || Group.Replace("-", "") == nameof(API.EBToolShape.Hemming));

		/// <summary>Priority penalty 0 (first choice) to 4 (last) when tools are picked automatically</summary>
		public int		NPenalty	{ get => mPenalty; set => mPenalty = Math.Clamp(value, 0, 4); }
		int mPenalty;

		/// <summary>The tool's name over its key figures (a punch's radius and angle, a die's V width and angle)</summary>
		public string	DisplayText	=> this switch {
			BPunch p	=> $"{ShortName}\nR{p.Radius:0.##} {p.Angle:0.#}°",
			BDie d		=> $"{ShortName}\nV{d.VWidth:0.##} {d.Angle:0.#}°",
			_			=> ShortName };

		/// <summary>The tip radius of a punch, the shoulder radius of a die, NaN for other tools</summary>
		public double	GetRadius()	=> this switch { BPunch p => p.Radius, BDie d => d.Radius, _ => double.NaN };

		/// <summary>The tip angle of a punch, the V angle of a die (degrees), NaN for other tools</summary>
		public double	GetAngle()	=> this switch { BPunch p => p.Angle, BDie d => d.Angle, _ => double.NaN };

		/// <summary>The V opening of a die, NaN for other tools</summary>
		public double	GetVWidth()	=> this is BDie d ? d.VWidth : double.NaN;
	}
}
