using Flux.Internal;

namespace Flux
{
	public partial class FoldOp
	{
		/// <summary>A move of one machine axis that the user sets for a fold made by hand-set steps: the axis moves by
		/// Shift from where the step before left it while the bend goes to FoldLie, then waits WaitTime ms.</summary>
		public class ManualStep(FZCode.EAxis axis, double shift, double foldLie)
		{
			public FZCode.EAxis Axis { get; set; } = axis;
			public double Shift { get; set; } = shift;

			/// <summary>How far the bend is made at the end of the step (0 flat, 1 done)</summary>
			public double FoldLie { get; set; } = foldLie;

			/// <summary>The wait at the end of the step (ms)</summary>
			public int WaitTime { get; set; }
		}

		/// <summary>The hand-set steps a post-bend is made with on the machine (one step, of the jaw, to start with: the fold's steps are made from them from then on)</summary>
		public List<ManualStep> ManualSteps
		{
			get
			{
				if (mManualSteps == null) { mManualSteps = [new ManualStep(GetFZ31AxisX(), 0, 1)]; ResetSteps(); }
				return mManualSteps;
			}
		}
		List<ManualStep> mManualSteps;

		/// <summary>The fold is made by its hand-set steps</summary>
		bool UsesManualSteps => IsPostBend && mManualSteps is { Count: > 0 };

		/// <summary>The axis a new manual step moves: the jaw's X31, which any holding allows</summary>
		public FZCode.EAxis GetFZ31AxisX() => FZCode.EAxis.X31;

		/// <summary>Inserts a manual step at index (kept within the list)</summary>
		public void AddManualStep(FZCode.EAxis axis, double shift, double foldLie, int index)
		{
			ManualSteps.Insert(Math.Clamp(index, 0, ManualSteps.Count), new ManualStep(axis, shift, foldLie));
			ManualChanged();
		}

		/// <summary>Removes the manual step at index (the last one stays)</summary>
		public void RemoveManualStep(int index)
		{
			if (ManualSteps.Count <= 1 || index < 0 || index >= ManualSteps.Count) return;
			ManualSteps.RemoveAt(index);
			ManualChanged();
		}

		void ManualChanged()
		{
			ResetSteps();
			Tech.CodeDirty = true;
		}

		/// <summary>One generic step per manual step, each starting where the one before ended</summary>
		IEnumerable<FoldStep> MakeManualSteps()
		{
			FSGeneric prev = null;
			foreach (var m in ManualSteps)
				yield return prev = new FSGeneric(this, m, prev);
		}
	}
}
