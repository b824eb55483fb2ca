namespace Flux
{
	/// <summary>What the bend panels (BendOpGlob, BendOpsGlob) use: the model's entities, locks on the automatic
	/// sequencing, grouping into one stroke or a Z-bend.</summary>
	public partial class BendTech
	{
		/// <summary>The entities of the part's model (indexed as BendOp.IsGround)</summary>
		public Entity3[] Ents => Model?.Entities.ToArray() ?? [];

		/// <summary>The order was set by hand: automatic tooling keeps it</summary>
		public bool IsSequenceLocked { get; set; }

		/// <summary>While set, edits do not adjust the bend gap (GAP) of the model</summary>
		public bool NoGAPAdjust { get; set; }

		/// <summary>Makes the ops one stroke: collinear ones (Group), or two parallel ones bent opposite ways as a
		/// Z-bend; returns the op made (null if they cannot)</summary>
		public BendOp Group(IList<BendOp> ops, bool zBend)
		{
			if (!zBend) return Group(ops) ? ops.OrderBy(a => a.SeqNo).First() : null;
			if (ops.Count != 2 || !ops[0].MakesZBendWith(ops[1])) return null;
			var first = ops.OrderBy(a => a.SeqNo).First();
			var other = ops.First(a => a != first);
			first.Lines.AddRange(other.Lines);
			Ops.Remove(other);
			first.Kind = EBendKind.ZBend;
			Changed();
			return first;
		}

		/// <summary>Puts the ops in the given order (refused, false, if it breaks a rule)</summary>
		public bool SetSequence(IList<BendOp> ops) => SetSequence(ops.Cast<ISimStage>().ToList(), false);
	}

	public static class BendOrderExtensions
	{
		/// <summary>Do the ops from index a to b (inclusive) of the order keep every sequencing rule?</summary>
		public static bool IsValidOrder(this List<BendOp> order, int a, int b)
		{
			if (order.Count == 0) return true;
			var tech = order[0].Tech;
			for (int i = Math.Max(a, 0); i <= Math.Min(b, order.Count - 1); i++)
				if (tech.BreaksRule(order[i], order)) return false;
			return true;
		}
	}
}
