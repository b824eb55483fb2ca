/*
 * Lets the user drag one of the op's ACB laser positions along X in a plane through the picked
 * point that holds the X and Z axes. The constructor captures the start X, the phase and clamp
 * limits. Each Move shifts the start by the drag distance, clamps it, makes it relative to the
 * mapping point and writes it back. Finish runs the callback and sets an undo mark.
 */
using System;

namespace Flux
{
	class ACBLaserDragger : DragInPlane
	{
		public ACBLaserDragger( BendOp op, Point3 pt, ELCBWhich which, int index, Action finished ) : base( new PlaneDef( pt, pt+Vector3.XAxis, pt+Vector3.ZAxis ) )
		{
			mOp=op;
			mWhich=which;
			// With the laser active, index maps straight onto the phase value: index 2 gives
			// (ELCBPhase)(1+1)=2.
			mType=mOp.ACB.IsLaserActive ? (ELCBPhase)(1+(byte)(index-1)) : ELCBPhase.Prebend;
			// Front and back start from the same value, read for mWhich.
			mFrontX0=mOp.ACB.GetPosition( mType, which );
			mBackX0=mOp.ACB.GetPosition( mType, which );
			mFinished=finished;

			BendMachine	bm=mOp.Tech.BMachine;
			// Limits are in machine X measured from NCXCenter: table 4000 with centre 2000 gives
			// -2000..2000.
			mMin=-bm.NCXCenter;
			mMax=bm.TableLength-bm.NCXCenter;
			if( op.Tech.BMachine.IsTandem )
			{
				// Tandem halves get separate ranges: gap 200 and table 4000 give gap=100,
				// len=1900, so 246..1774 on the tandem side and -1764..-251 on the other.
				double	gap=bm.TandemGap/2, len=bm.TableLength/2-gap;
				( mMin, mMax )=mWhich is ELCBWhich.FrontTandem or ELCBWhich.BackTandem ? ( gap+146, gap+len-226 ) : ( -gap-len+236, -gap-151 );
			}
			mTogether=bm.ACBLaser.AlwaysBoth;
		}

		protected override void Action( DragOperation.EAct act )
		{
			if( mOp.ACB.IsParked( mWhich ) )
				return;
			if( act==DragOperation.EAct.Move )
			{
				var ofs=Pt.X-Anchor.X;
				var big=mWhich is ELCBWhich.FrontTandem or ELCBWhich.BackTandem;
				// With front start 500, a 30 drag and MappingPt.X 100, the result is 530 clamped,
				// minus 100, rounded to 430.
				if( mWhich is ELCBWhich.Front or ELCBWhich.FrontTandem || mTogether )
					mOp.ACB.SetPosition( mType, big ? ELCBWhich.FrontTandem : ELCBWhich.Front,
										 ((mFrontX0+ofs).Clamp( mMin, mMax )-mOp.MappingPt.X).Round(0), LCBPos.ECoord.Machine );
				if( mWhich is ELCBWhich.Back or ELCBWhich.BackTandem || mTogether )
					mOp.ACB.SetPosition( mType, big ? ELCBWhich.BackTandem : ELCBWhich.Back,
										 ((mBackX0+ofs).Clamp( mMin, mMax )-mOp.MappingPt.X).Round(0), LCBPos.ECoord.Machine );
			}
			if( act==DragOperation.EAct.Finish )
			{
				mFinished();
				Undo.Mark( 4910.XL() );
			}
		}

		readonly double		mFrontX0, mBackX0;
		readonly BendOp		mOp;
		readonly ELCBWhich	mWhich;
		readonly Action		mFinished;
		readonly double		mMin, mMax;
		readonly ELCBPhase	mType;
		readonly bool		mTogether;
	}
}
