using System.Collections.Immutable;

namespace Flux
{
	/// <summary>A technology that the Navigator shows as a strip of stages (bending, folding, transfer): its stages in
	/// order, the frame shown, the selected stages and the reordering of stages by dragging.</summary>
	public interface ISimRoot : INotifyPropChanged
	{
		/// <summary>The stages in their simulation order</summary>
		ImmutableArray<ISimStage> IStages { get; }

		/// <summary>The frame shown (stage, step, lie); setting it fires EProp.SimFrame</summary>
		SFrame Frame { get; set; }

		/// <summary>The indices of the selected stages</summary>
		int[] SelStages { get; set; }

		/// <summary>The indices of the stages that move together when the current stage is dragged (empty: no drag)</summary>
		int[] DragStages { get; }

		/// <summary>Puts the stages in the given order; with test set only tells whether that order is allowed</summary>
		bool SetSequence(IList<ISimStage> order, bool test);

		/// <summary>True while the root is drawing thumbnails (the frame changes are not the user's)</summary>
		bool Thumbnailing { get; }
	}
}
