namespace Flux
{
	public partial class FoldSection
	{
		/// <summary>The back gauges the side is pushed against when re-centred (machine coordinates, the left at
		/// negative x): as set, else as the back gauge placer first places them (Nil when it cannot)</summary>
		public Point3 BGLeft
		{
			get { EnsureGauges(); return mBGLeft; }
			set { mBGLeft = value; mBGSet = true; GaugesChanged(); }
		}
		public Point3 BGRight
		{
			get { EnsureGauges(); return mBGRight; }
			set { mBGRight = value; mBGSet = true; GaugesChanged(); }
		}
		Point3 mBGLeft = Point3.Nil, mBGRight = Point3.Nil;
		bool mBGSet, mBGCorner;

		/// <summary>The side's back gauges as a gauging at the side's turn</summary>
		public FoldGaugePos Gauges => new(null, Centering.Theta, BGLeft, BGRight, BGCorner ? FoldGaugePos.EKind.Corner : FoldGaugePos.EKind.Normal);

		/// <summary>Sets the back gauges as the placer found them (corner: they touch the ends of a short edge)</summary>
		internal void SetBackGauges(Point3 left, Point3 right, bool corner)
		{
			(mBGLeft, mBGRight, mBGCorner, mBGSet) = (left, right, corner, true);
			if (!mPlacingFirst) GaugesChanged();
		}

		void EnsureGauges()
		{
			if (mBGSet) return;
			mBGSet = mPlacingFirst = true;
			try
			{
				if (!FTech.BGPlacer.Place(this, 0, false)) (mBGLeft, mBGRight) = (Point3.Nil, Point3.Nil);
			}
			finally { mPlacingFirst = false; }
		}
		bool mPlacingFirst;

		/// <summary>No back gauges can be placed for the side</summary>
		public bool IsBGMIssing => BGLeft.IsNil || BGRight.IsNil;

		/// <summary>The gauges touch the ends of an edge too short for their spread</summary>
		public bool BGCorner { get { EnsureGauges(); return mBGCorner; } }

		/// <summary>A gauge reaches into the edge (it touches the part behind the edge's line)</summary>
		public bool BGFinger => !IsBGMIssing && (BGLeft.Y > 1e-3 || BGRight.Y > 1e-3);

		/// <summary>How far the gripper backs out after the part is gauged (mm; NaN: as the tooling finds)</summary>
		public float GripperOutAfterGauging { get => mGripperOut; set { mGripperOut = value; GaugesChanged(); } }
		float mGripperOut = float.NaN;

		/// <summary>The part is re-centred against the back gauges before the side (it slips in the gripper)</summary>
		public bool DoRecenter { get => mRecenter; set { mRecenter = value; GaugesChanged(); } }
		bool mRecenter;

		/// <summary>The part is pushed against the back gauges by the pusher</summary>
		public bool UsePusher { get => mUsePusher && SuitableForPusher; set { mUsePusher = value; GaugesChanged(); } }
		bool mUsePusher;

		/// <summary>The pusher can push the side's part: the back edge is straight, long enough for a pair of gauges</summary>
		public bool SuitableForPusher => new FoldGaugeEdge(FTech, Centering.Theta, true).Straight;

		/// <summary>The gripper lets go of its place for the re-centring: it grips again where the tooling puts it,
		/// the part not pushed in</summary>
		public void ResetGripForRecenter()
		{
			DYPushIn = 0;
			ResetGripPosition(Point3.Nil, false);
		}

		/// <summary>The gripper holds the side where the tooling puts it</summary>
		public void ResetGripPosition() => ResetGripPosition(Point3.Nil, false);

		void GaugesChanged()
		{
			Ops.ForEach(a => a.ResetSteps());
			FTech.CodeDirty = true;
		}
	}
}
