namespace Flux
{
	public partial class FoldTech
	{
		/// <summary>The core jaw composition (see JawMinder): as set, else made up for the longest side with no horns</summary>
		public int[] JawComposition
		{
			get => mJaw ?? JawMinder.Compose(Sections.Select(a => a.Length).DefaultIfEmpty(0).Max(), false, false);
			set { mJaw = value; Ops.ForEach(a => a.ResetSteps()); CodeDirty = true; }
		}
		int[] mJaw;
	}
}
