using System.Globalization;

namespace Flux
{
	/// <summary>How the part is turned: about which centres (machine coordinates) and by how much, in one turn or in
	/// two with a stop at an intermediate centre.</summary>
	public class FRotatePlan
	{
		/// <summary>A turn by Angle (radians) about Center</summary>
		public record Turn(Point2 Center, double Angle);

		/// <summary>The plan for turning the part by angle about the centre shifts from and to (part axes): a single
		/// turn if the centre stays; else (or when asked) two halves, the first about from, the second about to or the
		/// intermediate centre</summary>
		public FRotatePlan(double angle, Vector2 from, Vector2 to, Vector2? inter = null)
		{
			bool two = inter != null || (from - to).Length > 1 && Math.Abs(angle) > 3 * Math.PI / 4;
			if (!two) Turns = [new Turn(new Point2(to.X, to.Y), angle)];
			else
			{
				var mid = inter ?? to;
				Turns = [new Turn(new Point2(from.X, from.Y), angle / 2), new Turn(new Point2(mid.X, mid.Y), angle / 2)];
			}
		}

		public Turn[] Turns { get; }

		/// <summary>Is the part turned in two?</summary>
		public bool Double => Turns.Length > 1;

		/// <summary>Writes the plan to the log</summary>
		public void Dump()
		{
			foreach (var t in Turns)
				Log.OutL(string.Format(CultureInfo.InvariantCulture, "Turn {0:0.#}° about ({1:0.#}, {2:0.#})", t.Angle * 180 / Math.PI, t.Center.X, t.Center.Y));
		}
	}
}
