namespace Flux
{
	public partial class FoldTech
	{
		/// <summary>The user was told once how pre-bends are pressed</summary>
		public bool PostBendWarned { get; set; }

		/// <summary>Makes the fold in two: it pre-bends its bend (to half the angle until set otherwise) and a new fold
		/// at the end of its side finishes it. Returns the new fold (null if the fold is pre-bent already).</summary>
		public FoldOp AddPreBend(FoldOp op)
		{
			if (op.PostBend != null || op.PreBend != null) return null;
			var ff = op.Flexes[0];
			if (ff.PhaseSplits is not { Length: > 0 }) ff.PhaseSplits = [0.5];
			var post = new FoldOp(this, op.Section, op.Flex) { PreBend = op };
			post.Flexes[0] = ff;
			op.PostBend = post;
			op.Section.Ops.Add(post);
			Rebuild();
			return post;
		}

		/// <summary>Makes the bend in one fold again (op either of the two): the finishing fold goes, the pre-bend
		/// fold makes the whole bend. Returns the fold left.</summary>
		public FoldOp RemovePreBend(FoldOp op)
		{
			var pre = op.PreBend ?? op;
			if (pre.PostBend is { } post)
			{
				post.Section.Ops.Remove(post);
				pre.PostBend = null;
			}
			pre.Flexes[0].PhaseSplits = null;
			Rebuild();
			return pre;
		}
	}
}
