namespace Flux
{
	partial class ACBSettingsGlob
	{
		/// <summary>The panel of op's angle control: its settings, the mount carrying its sensor disks, the bends before
		/// it it may refer to (same angle). Not public: the panel comes for the angle control or a picked laser, not for
		/// every selected bend</summary>
		ACBSettingsGlob(BendOp op) : base(op.ACB)
		{
			mOp			= op;
			mACB		= op.ACB;
			mTech		= op.Owner;
			mSensorMount = op.SensorMount ?? op.PunchMounts.FirstOrDefault(a => !((a.Tool as BPunch)?.SensorPairs).IsBlank());
			mPairs		= mSensorMount?.GetPossibleSensorPairs(true, 1) ?? [];
			mRefBends	= mTech.Ops.Take(Math.Max(op.SeqNo, 0)).Where(a => !a.IsSkipped && Math.Abs(a.Angle - op.Angle) < 1e-6).ToList();
			mIndex		= 1;
			mptArrow	= Point3.Nil;
		}
	}
}
