using System.Collections.Immutable;

namespace Flux
{
	/// <summary>A stage of a simulation (a bend, a fold, a transfer move...): one box of the Navigator, made of steps.</summary>
	public interface ISimStage
	{
		/// <summary>The root this stage belongs to</summary>
		ISimRoot Root { get; }

		/// <summary>The steps of the stage, played in order</summary>
		ImmutableArray<ISimStep> ISteps { get; }

		/// <summary>The short label of the stage's box ("1", "2a"...)</summary>
		string NavTag { get; }

		/// <summary>The status cells under the stage's box, one per row</summary>
		IEnumerable<ISimCell> Cells { get; }

		/// <summary>The small icons at the bottom corners of the box (null: none)</summary>
		string LeftIcon { get; }
		string RightIcon { get; }

		/// <summary>The group the stage belongs to (a setup, a side...): a Color32 or any object; null for none</summary>
		object Section { get; }

		object Tooltip { get; }

		/// <summary>Clicking the only selected stage again</summary>
		void OnClick();
	}

	/// <summary>A step of a stage: how long it plays and how its lie is eased.</summary>
	public interface ISimStep
	{
		/// <summary>Playing time of the step (s)</summary>
		double Duration { get; }

		/// <summary>How the slider's lie maps onto the step's own lie</summary>
		EXferFn XferFn { get; }

		/// <summary>Text for the slider's tooltip at this lie</summary>
		string Describe(double lie);
	}

	/// <summary>A status cell of a stage in one row of the Navigator's grid.</summary>
	public interface ISimCell
	{
		ESRow Name { get; }

		/// <summary>0 ok, 1 warning, 2 error</summary>
		int Severity { get; }

		string Icon { get; }
		object Tooltip { get; }
		void OnClick();
	}

	/// <summary>How a step's lie (0..1) is eased from the slider's.</summary>
	public enum EXferFn { Linear, Ease, Accelerate, Decelerate, FadeIn, BandIn, BandOut }

	/// <summary>The rows of the Navigator's status grid (sorted by this order).</summary>
	public enum ESRow { Tools, Gauge, Collision, Overtravel, Force, Robot, Gripper, Regrip }
}
