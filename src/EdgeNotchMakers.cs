/*
 * Three edge notch modes differ here only in their parameters. Each seeds its Arg boxes from
 * static fields holding the last values used, and Completed writes them back, so the next notch of
 * that kind starts from them. The V cut also keeps width, depth and angle consistent as they are
 * typed, deriving one from the two most recently edited.
 */
using System;

namespace Flux
{
	internal sealed class EdgeRecessMaker : EdgeNotchMaker
	{
		private static double Off = AnInch;
		private static double COff = 2 * AnInch;
		private static double W = 2 * AnInch;
		private static double H = AnInch;

		//--------------------------------------------------|

		public EdgeRecessMaker(Drawing2 dwg)
			: base(dwg, EMode.EdgeRecess, 1, 2525, 2526)
		{
			Arg[0] = Off;
			Arg[1] = COff;
			Arg[2] = W;
			Arg[3] = H;
		}

		//--------------------------------------------------|

		protected override void Completed()
		{
			base.Completed();
			Off = Arg[0];
			COff = Arg[1];
			W = Arg[2];
			H = Arg[3];
		}
	}

	//-------------------------------------------------------|

	internal sealed class EdgeUCutMaker : EdgeNotchMaker
	{
		private static double Off = AnInch;
		private static double COff = 2 * AnInch;
		private static double W = 2 * AnInch;
		private static double D = AnInch;
		private static double R = AnInch / 2;

		//--------------------------------------------------|

		public EdgeUCutMaker(Drawing2 dwg)
			: base(dwg, EMode.EdgeU, 1, 2527, 2528)
		{
			Arg[0] = Off;
			Arg[1] = COff;
			Arg[2] = W;
			Arg[3] = D;
			Arg[4] = R;
		}

		//--------------------------------------------------|

		protected override void Completed()
		{
			base.Completed();
			Off = Arg[0];
			COff = Arg[1];
			W = Arg[2];
			D = Arg[3];
			R = Arg[4];
		}

	}

	//-------------------------------------------------------|

	internal sealed class EdgeVCutMaker : EdgeNotchMaker
	{
		private static double Off = AnInch;
		private static double COff = 2 * AnInch;
		private static double W = 2 * AnInch;
		private static double D = AnInch;
		private static double Ang = Math.PI / 2;

		/// <summary>
		/// The last two edited boxes, 0-based; boxes 0 and 1 never enter here because TypedIn
		/// returns before updating them.
		/// </summary>
		private int mnPrevModifiedIdx;
		private int mnPrevModifiedIdx2;

		//--------------------------------------------------|

		public EdgeVCutMaker(Drawing2 dwg)
			: base(dwg, EMode.EdgeV, 1, 2529, 2530)
		{
			SetInputType(4, EWidgetInput.Angle);
			Arg[0] = Off;
			Arg[1] = COff;
			Arg[2] = W;
			Arg[3] = D;
			Arg[4] = Ang;
		}

		//--------------------------------------------------|

		protected override void Completed()
		{
			base.Completed();
			Off = Arg[0];
			COff = Arg[1];
			W = Arg[2];
			D = Arg[3];
			Ang = Arg[4];
		}

		protected override void TypedIn(int box, double value)
		{
			base.TypedIn(box, value); //Value will already be filled in basic index
			if (box < 2) return; //Offsets don't affect the V shape

			var w = Arg[2];
			var d = Arg[3];
			var tanHalf = Math.Tan(Arg[4] / 2);

			// The tens digit is the other recent edit and the units digit is the current box. 23
			// or 32 means width and depth are known, which gives angle 2·atan(w/2 / d); for
			// example w = 2 and d = 1 give π/2.
			int scenario = (mnPrevModifiedIdx == box ? mnPrevModifiedIdx2 : mnPrevModifiedIdx) * 10 + box;
			switch (scenario)
			{
				default: break;

				case 23:
				case 32:
					if (!w.IsZero() && !d.IsZero()) Set(4, Math.Atan2(w / 2, d) * 2, true);
					break;

				case 24:
				case 42:
					// With width and angle known, the depth is the half width divided by tan of
					// the half angle.
					if (!tanHalf.IsZero()) Set(3, w / (2 * tanHalf), true);
					break;

				case 34:
				case 43:

					// With depth and angle known, d now holds the half width. That sets the width,
					// and one offset moves so that Arg[1] minus Arg[0] equals the half width; the
					// offset edited last is kept.
					d *= tanHalf;
					Set(2, 2 * d, true);
					if (IsOffsetModifiedLast) Set(0, Arg[1] - d, true);
					else Set(1, Arg[0] + d, true);

					break;
			}

			if (mnPrevModifiedIdx != box)
			{
				mnPrevModifiedIdx2 = mnPrevModifiedIdx;
				mnPrevModifiedIdx = box;
			}
		}

	}
}
