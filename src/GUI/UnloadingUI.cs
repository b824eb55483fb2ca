/*
 * Panel for the unload stage. It edits the tech's unloading info (rotation, rotor shifts,
 * pushback, final part Y, manual mode and lane) and lists tips about it. The constructor binds the
 * panel to the given unload stage and to the tech's last valid op. OnStageChanged is overridden to
 * only clear the selection. Focusing a field, or changing certain settings, moves the sim frame
 * through GotoFrame and ShowPhase to the unload phase where that setting shows.
 */
using Flux.Internal;
using static Flux.G;

namespace Flux
{
	internal class FUnloadingGlob : FoldGlob
	{
		private readonly FUnloadInfo mInfo ;
		private readonly FUnloadStage mUnload ;

		public FUnloadingGlob (FUnloadStage stage)
			: base (stage, stage.Tech)
		{
			FUnloadInfo  unload = mTech.Unloading;
			FUnloadStage stage0 = stage ;
			FoldOp       op0    = mTech.LastValidOp ;

			mInfo = unload;
			mUnload = stage0 ;
			mOp = op0 ;
		}

		protected override void OnStageChanged ()
		{
			BHub.ClearSelection () ;
		}

		public override void OnFocused (GElement elem)
		{
			GotoFrame (elem.Tag) ;
		}

		public  override void GetTips (List<GElement> set)
		{
			Header (4934) ;

			Info ( EGTag.UnloadRotate, $"{(Rotation.R2D ()).ToS (0)}°") ;
			if (mInfo.CouldDoPushback)
				Info (EGTag.BackUnloading, ( BackUnloading ? 130 : 131 )) ;
			if (! mInfo.CouldDoPushback && ! mInfo.CouldUseKB40)
			{
				string str = (-mInfo.HubThree.Org.Y) . ToS (0);
				if ( ManualMode) str += "*";
				Info (EGTag.PartFinalY, str) ;  // + (manual?)
			}
			if (mInfo.CouldUseKB40)
				Info (EGTag.UnloadLane, mInfo.Lane.XL ()) ;
		}

		public override void GetUI (List<GElement> set)
		{
			// Nothing here is editable when the op's section needs manual extraction.
			if (mOp.Section.NeedsManualExtract)
				return ;

			Header (4929) ;

			// The angle is in radians within -PI..PI; the tips convert it to degrees.
			Number (EGTag.UnloadRotate, "Rotation", -PI, PI, 10, 1, 4930, mTech.LastSection.NeedsGripperLift) ;

			// Rotor fields appear only for a non-zero rotation. A double plan adds the initial
			// rotor pair, and its X field (Count-2) is disabled.
			if ( ! Rotation.IsZero ())
			{
				NumberPair (EGTag.RotorPos,  "RotorX", -1000, 1000, 10, ",",
							EGTag.RotorY   , "RotorY", -1000, 1000, 10, 4931) ;
				if (mInfo.Plan.Double) {
					NumberPair (EGTag.RotorPos0, "RotorX0", -1000, 1000, 10, ",",
								EGTag.RotorY0,   "RotorY0", -1000, 1000, 10, 4933) ;
					set [ set .Count - 2] .Disabled = true ;
				}
			}

			if (mInfo.CouldDoPushback)
				CheckBox (EGTag.BackUnloading, "BackUnloading") ;

			if ( ! BackUnloading && ! mInfo.CouldUseKB40)
			{
				// The lower bound is the negated hub Y: hub two when rotation is used, else the
				// op's hub at stage 1. The upper bound is the negated minimum hub Y minus 5.
				double y = mInfo.UsingRotation
							? mInfo.HubTwo.Org.Y
							: mOp.HubAt1.Org.Y ;
				Number (EGTag.PartFinalY, "PartPos", -y.RoundN (), -mInfo.HubYMin.RoundN () - 5, 10, 0, 4932, ! mInfo.ManualMode) ;
				CheckBox (EGTag.Override, "ManualMode") ;
			}

			if (mInfo.CouldUseKB40)
				Choices (EGTag.UnloadLane, "UnloadLane", "UnloadLanes") ;

			// The slider spans every unload step. Subtracting 1E-4 keeps the top just under
			// Steps.Count; for example, 3 steps give 0 to 2.9999.
			Slider (EGTag.Simulate, "SimulateLie", 0, mUnload.Steps.Count - 1E-4, mTech) ;

			AddMaskErrorUI (mUnload) ;

			//
			//	DBG
			//
			Button ("RotatePlan",
					() =>
					{
						mInfo.Plan.Dump () ;
					}) ;
		}

		private bool ManualMode
		{
			get => mInfo.ManualMode ;
			set
			{
				mInfo.ManualMode = value ;
				GotoFrame (EGTag.Override) ;
				Glob.Refresh () ;
			}
		}
		private double PartPos
		{
			get => - mInfo.HubThree.Org.Y ;
			set
			{
				mInfo.HubYTarget = -value ;
				Glob.Refresh () ;
			}
		}
		private bool BackUnloading
		{
			// Reads as on only when pushback is possible and has not been disabled.
			get => ! mInfo.DisablePushback && mInfo.CouldDoPushback ;
			set
			{
				mInfo.DisablePushback = ! value ;
				GotoFrame (EGTag.BackUnloading) ;
				Glob.Refresh () ;
			}
		}
		private bool GotoFrame (EGTag tag)
		{
			// Each tag tries its phases in order and stops at the first one the unload stage has.
			// Other tags, or no phase found, return false.
			switch (tag)
			{
				case EGTag.UnloadRotate :
					return ShowPhase (EFPhase.UnloadRotate, 1)
						|| ShowPhase (EFPhase.UnloadBlank, 0) ;
				case EGTag.RotorPos :
				case EGTag.RotorY :
					return ShowPhase (EFPhase.UnloadRotate, 1) ;
				case EGTag.RotorPos0 :
				case EGTag.RotorY0 :
					return ShowPhase (EFPhase.UnloadRotate, 0) ;
				case EGTag.BackUnloading :
					return ShowPhase (EFPhase.UnloadHorizontal, .67)
						|| ShowPhase (EFPhase.UnloadComplete, 1)
						|| ShowPhase (EFPhase.UnloadBlank, 1) ;
				case EGTag.PartFinalY :
				case EGTag.Override :
					return ShowPhase (EFPhase.UnloadComplete, 1)
						|| ShowPhase (EFPhase.UnloadBlank, 1) ;
			}

			return false ;
		}

		private double Rotation
		{
			get => mInfo.RotAngle ;
			set
			{
				mInfo.RotAngle = value ;
				Glob.Refresh () ;
				mTech.Redraw (rev:true) ;
			}
		}
		private Vector2 Rotor
		{
			get => mInfo.FinalCenterShift ;
			set
			{
				bool was = mInfo.Plan.Double ;

				mInfo.FinalCenterShift = value ;
				// A full refresh happens only when the shift switched the plan between single and
				// double, because that adds or removes the initial rotor fields.
				if (was != mInfo.Plan.Double)
					Glob.Refresh () ;

				mTech.Redraw (rev:true) ;
			}
		}
		private double RotorX
		{
			get => Rotor.X ;
			set
			{
				Rotor = Rotor. WithX (value) ;
				Glob.Refresh () ;
			}

		}
		private double RotorY
		{
			get => Rotor.Y ;
			set => Rotor = Rotor. WithY (value) ;

		}
		private Vector2 Rotor0
		{
			get => mInfo.InitialCenterShift ;
			set
			{
				mInfo.InitialCenterShift = value ;
				mTech.Redraw (rev:true) ;
			}
		}
		private double RotorX0
		{
			get => Rotor0.X ;
			set => Rotor0 = Rotor0. WithX (value) ;
		}
		private double RotorY0
		{
			get => Rotor0.Y ;
			set => Rotor0 = Rotor0. WithY (value) ;
		}

		private FZCode.EUnloadLane UnloadLane
		{
			get => mInfo.Lane ;
			set
			{
				mInfo.Lane = value ;
				Glob.Refresh () ;
			}
		}
		private List<GChoiceItem> UnloadLanes
		{
			get
			{
				List<GChoiceItem>
					current = new List <GChoiceItem> () ;
				// The two right sub-lanes get true as their second argument when the unload size Y
				// is at most 725. For example, 700 gives true and 800 gives false.
				float mRightBottom = mInfo.UnloadSize.Y ;

				current.Add (new GChoiceItem (FZCode.EUnloadLane.None));
				current.Add (new GChoiceItem (FZCode.EUnloadLane.Left));
				current.Add (new GChoiceItem (FZCode.EUnloadLane.Right));
				current.Add (new GChoiceItem (FZCode.EUnloadLane.RightTop, mRightBottom <= 725, null));
				current.Add (new GChoiceItem (FZCode.EUnloadLane.RightBottom, mRightBottom <= 725, null));
				return current;
			}
		}

		private bool ShowPhase (EFPhase phase, double lie = 1)
		{
			FoldStep? step = mUnload[phase];

			if (step is null)
				return false ;

			// For the rotate step, lie 1 becomes the Max of the last rotate range and any other
			// lie becomes the Min of the first range, so 1 and 0 show the end and start of the
			// rotation.
			if (phase == EFPhase.UnloadRotate)
			{
				List<DRange> rangy = ((FSRotateEx) step) . RotateLies .ToList () ;
				lie = lie .EQ (1) ? rangy [rangy .Count-1] .Max : rangy [0] .Min ;
			}

			// After the frame moves, the view is nudged and the Simulate slider is synced to the
			// new lie.
			mTech.SimFrame = new FSimFrame (step, lie) ;
			mTech.DoNudge () ;
			Glob.DataToScreen (EGTag.Simulate) ;

			return true;
		}
	}
}
