namespace Flux {
	partial class BendMountDragger {
		/// <summary>Drags the mounts along the table (X only) from pt: their drawn views show the held-back shadow, the
		/// other mounts of their kind block them, and the bends made on them alone (their station's every tool dragged)
		/// move with them; finished runs when the drag ends.</summary>
		public BendMountDragger(BendMount[] bms, Point3 pt, Action finished) : base(bms, pt, finished) {
			mOldPts		= bms.Select(a => a.MountPt).ToArray();
			mOldSpans	= bms.Select(a => a.XSpan).ToArray();
			mdxBlock	= mSetup.GetBlockZones(bms);
			mVMs		= bms.Select(a => Lux.FindVMByObj(a) as BendMountVM).Where(a => a != null).ToArray();
			var moving	= bms.ToHashSet();
			mDragOps	= mSetup.Owner.Ops.Where(a => a.Setup == mSetup && a.PunchMounts.Concat(a.DieMounts).ToList() is { Count: > 0 } st && st.All(moving.Contains)).ToArray();
			mOldOpX		= mDragOps.Select(a => a.MappingX).ToArray();
		}
	}
}
