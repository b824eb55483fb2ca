namespace Flux
{
	/// <summary>The waypoints of a stage by phase: the custom ones (phases Custom1..CustomN) follow their anchor's step
	/// in Delta order.</summary>
	public sealed class BWaypoints : Dictionary<EBPhase, BWaypoint>
	{
		/// <summary>Adds way as a new custom waypoint right after the step of phase at (an anchor or a custom one):
		/// the later ones of the same anchor move one place on. Null when all custom phases are taken.</summary>
		public BWaypoint Insert(EBPhase at, BWaypoint way)
		{
			var phase = Enumerable.Range((int)EBPhase.Custom1, EBPhase.CustomN - EBPhase.Custom1 + 1).Select(a => (EBPhase)a).FirstOrDefault(a => !ContainsKey(a));
			if (phase == 0) return null;
			var anchor = at.IsCustom() ? this[at].Anchor : at;
			int delta = at.IsCustom() ? this[at].Delta + 1 : 1;
			foreach (var w in Values.Where(a => a.Anchor == anchor && a.Phase != a.Anchor && a.Delta >= delta)) w.Delta++;
			way.Phase = phase;
			way.Anchor = anchor;
			way.Delta = delta;
			this[phase] = way;
			return way;
		}

		/// <summary>Removes a waypoint; the later custom ones of its anchor move one place back</summary>
		public bool RemoveWaypoint(EBPhase phase)
		{
			if (!TryGetValue(phase, out var way)) return false;
			Remove(phase);
			if (phase.IsCustom())
				foreach (var w in Values.Where(a => a.Anchor == way.Anchor && a.Phase != a.Anchor && a.Delta > way.Delta)) w.Delta--;
			return true;
		}

		/// <summary>The phases of the steps: each base phase followed by its custom waypoints in Delta order</summary>
		public List<EBPhase> Order(IEnumerable<EBPhase> basePhases)
			=> basePhases.SelectMany(p => Values.Where(a => a.Anchor == p && a.Phase.IsCustom()).OrderBy(a => a.Delta).Select(a => a.Phase).Prepend(p)).ToList();
	}
}
