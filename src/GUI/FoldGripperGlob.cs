/*
 * Panel for choosing the gripper, handling mode, grip surface and grip position of the section
 * under the current sim frame; it also lists tips on the gripper's state. Make returns a panel
 * only for the load stage or an unskipped op, unless a tooltip is being picked. The Choices and
 * NumberPair calls bind to properties by name. Their setters write into the section, reset grip
 * positions, redraw and refresh. Section is re-read from the sim frame on each use, so changing
 * section retargets every property.
 */
using Flux.Internal;
using static Flux.MiscExtensions1 ;

namespace Flux
{
	internal class FoldGripperGlob : FoldGlob
	{
		/// <summary>
		/// 1 applies a gripper choice to every section and 0 only to the current one; it is forced
		/// to 0 once the tech has two stations.
		/// </summary>
		private int NUsage { get; set ; } = 1 ;

		private FoldGripperGlob (Flux.Internal.FoldGripperSelectProxy proxy)
			: base (proxy, proxy.Tech)
		{ }

		public static FoldGripperGlob? Make (Flux.Internal.FoldGripperSelectProxy proxy)
		{
			if (Hub.PickingForTooltip)
				return new FoldGripperGlob (proxy) ;

			FSimStage stage = proxy .Tech .SimStage ;

			if (stage is FoldOp {IsSkipped: false} or FLoadStage)
				return new FoldGripperGlob (proxy) ;
			else
				return null ;
		}

		public override void GetUI (List<GElement> set)
		{
			if (mTech.HasTwoStations)
				NUsage = 0 ;

			Header ($"{328.XL ()}{": "}{Section.Name}") ;

			// The per-side choice is offered only for an extruded model with exactly two unskipped
			// sections whose widest op XSpan is under half the table length.
			if (mTech .Model .IsExtrudedF  &&  mTech .UnskippedSections .Count == 2)
				if (mTech .Ops .MaxOrDefault (a => a .XSpanMC .Length)
							  < mTech .FMachine .TableLength/2f)
					Choices (EGTag.PerSideGripper, "NUsage", "Usages", false) ;

			Choices (EGTag.Gripper, "NGripper", "Grippers") ;

			if (Section .HandlingSwitchable)
				Choices (EGTag.Handling, "Handling", "Handlings") ;

			// For a switchable section, the surface choice is hidden while the grip type is not
			// among the gripper's surfaces, which makes NSurface -1.
			if (Surfaces .Length > 1) 	// Rubber, Magnet, Vacuum, Handling
				if (NSurface != -1  ||  ! Section .HandlingSwitchable)
					Choices (EGTag.GripSurface, "NSurface", "Surfaces") ;

			if (Section .GripType <= FZCode.EGrip.Vacuum)
			{
				bool rotary = mTech.Rotary;
				// The Y limit is 140 for magnet grips, 2400 on rotary machines and 600 otherwise.
				double max  =
					Section.GripType == FZCode.EGrip.Magnet ? 140
						: rotary                            ? 2400 : 600;
				NumberPair(EGTag.PositionYZ,
						   "PositionY", -10, max,  1, ",",
						   EGTag.PositionZ, "PositionZ", -10, 150, 1, 0, 1) ;

				// The pair adds two elements, so Count-2 is the Y field and Count-1 the Z field:
				// magnet grips lock Y and rubber grips lock Z.
				if (Section.GripType == FZCode.EGrip.Magnet)
					set [ set .Count - 2] .Disabled = true ;
				if (Section.GripType == FZCode.EGrip.Rubber)
					set [ set .Count - 1] .Disabled = true ;
			}

			if (mTech.Sections .Count (a => ! a .IsSkipped) > 1)
			{
				Navigate (GNavigate.EDir.Next, EGTag.NextSection, () => SetSection (1), 326) ;
				Navigate (GNavigate.EDir.Prev, EGTag.PrevSection, () => SetSection (-1), 327) ;
			}
		}

		public override void GetTips (List<GElement> set)
		{
			FoldOp      op  = mTech.SimFrame.Stage.Op ;
			FoldSection sec = op.Section ;

			Info (328, sec.GripperKind.XL()) ;
			if (sec.GripType == FZCode.EGrip.Magnet)	Info (235) ;
			if (sec.GripType == FZCode.EGrip.Vacuum)	Info (236) ;
			if (sec.WarnWeakGrip)
				Info (EGTag.Warning, 237.XL ()) ;
			if (op.IsSectionEnd  && sec.NeedsManualExtract)
				Info (238) ;
			// This fallback tip appears only when the list is still empty at this point.
			if (set.Count == 0)					Info (239) ;

			{
				double   lie = mTech.SimFrame.Lie ;
				FoldStep step = mTech.SimFrame.Step ;

				Point3 gripperPos = step.GripperPosEx (lie);
				// Lift is reported only above 0.01.
				if (gripperPos.Z > .01)
					Info (EGTag.GripperLift, gripperPos .Z);

				if (BA.DeveloperMC)
				{
					FGripper machineG = step .Op .Section .Gripper ;
					Info ("Gripper-Pos", (gripperPos.Y -machineG.FrontY) .RoundN()) ;
					Info ("Rotor-Pos", (step.Rotor (lie).Y) .RoundN ()) ;
					Info ("Part-Hub", step.HubPosition (lie).Org.Round (0)) ;
				}
				bool tOver, lOver, rOver ;
				if (mTech.DoesGripperOvertravel (mTech.SimFrame.Step, mTech.SimFrame.Lie,
												 out tOver, out lOver, out rOver))
					Info (ES.Warning.XL (), 302 .XL ()) ;
			}
		}

		private string [] Grippers =>
			mTech.FMachine.Grippers .Select (a => a .Kind .XL ()) .ToArray () ;

		private EFGripper GripperKind =>
			Section.GripperKind ;

		private int Handling
		{
			// Maps onto the two-entry Handlings list: 1 means Handling and 0 means any other type.
			// Setting 0 chooses Rubber.
			get => Section.GripType == FZCode.EGrip.Handling ? 1 : 0 ;
			set
			{
				Section.GripType = value == 1 ? FZCode.EGrip.Handling : FZCode.EGrip.Rubber ;
				Glob.Refresh () ;
			}
		}

		private string [] Handlings => 4873 .XLSplit () ;

		private int NGripper
		{
			get => mTech.FMachine.Grippers .IndexOf (a => a .Kind == GripperKind) ;
			set
			{
				FGripper g = mTech.FMachine.Grippers [value] ;

				// Each affected section gets the new gripper kind. A grip type the gripper does
				// not support is swapped for its suggested type, and the grip position is reset.
				foreach (FoldSection sec in mTech .Sections)
					if (NUsage == 1 || sec == Section)
					{
						sec.GripperKind = g .Kind ;
						if ( ! sec .Gripper .Supports (sec .GripType))
							sec .GripType = sec .Gripper .SuggestedGripType ;

						sec .ResetGripPosition (Point3.Nil, false) ;
					}

				// All ops are marked GripDirty. HasTwoStations becomes true when the unskipped
				// sections end up with more than one distinct gripper kind.
				mTech .Ops .ForEach (a => a .Dirty (EFStatus.GripDirty)) ;
				mTech .HasTwoStations = mTech .UnskippedSections
											  .Select (a => a .GripperKind) .Distinct ()
											  .Count () > 1 ;
				mTech .PFire (EProp.Machine) ;

				mTech .Redraw (rev:true) ;
				Glob .Refresh () ;
			}
		}

		private int NSurface
		{
			get => Section.Gripper.AllGripTypes .IndexOf (Section.GripType) ;
			set
			{
				Section .GripType = Section .Gripper .AllGripTypes [value] ;
				Section .ResetGripPosition (Point3.Nil, false) ;
				mTech   .Redraw (rev:true) ;
				Glob .Refresh () ;
			}
		}

		private Point3 Position
		{
			get => Section.Ops .Last () .GripperPos ;
			set
			{
				FoldOp lastOp = Section .Ops .Last () ;
				// Unless the last op is post-bend or the frame already shows that phase, the view
				// first jumps to that op's GripperDescend phase so the new grip position is
				// visible.
				if (! lastOp .IsPostBend  &&  mTech .SimFrame .Step .Phase != EFPhase.GripperDescend)
					mTech .SimFrame = new FSimFrame (lastOp [EFPhase.GripperDescend], 0) ;

				Section.ResetGripPosition (value, true);
				mTech.Redraw (rev:true);
			}
		}

		private double PositionY
		{
			// Y is shown negated: a grip at Y -120 displays as 120, and entering 120 stores -120.
			get => - Position.Y ;
			set => Position = Position .WithY (-value) ;
		}

		private double PositionZ
		{
			get => Position.Z ;
			set => Position = Position .WithZ (value) ;
		}

		private FoldSection Section => mTech .SimFrame .Stage .Op .Section ;

		private void SetSection (int delta)
		{
			FoldSection sec   = Section ;
			var         list  = mTech .Sections .ToList () ;
			int         index = list.IndexOf (sec) ;

			do
			{
				// Adding list.Count keeps the index non-negative for delta -1; for example, index
				// 0 of 3 becomes 2. Skipped sections are passed over.
				index = (index + list.Count + delta) % list.Count ;
				sec   = list [index] ;
			} while (sec.IsSkipped) ;

			// The view lands on the new section's first op at GripperDescend, lie 0.
			mTech .SimFrame = new FSimFrame (sec.Ops [0] [EFPhase.GripperDescend], 0) ;

			Glob .Refresh () ;
		}

		private string [] Surfaces => Section .Gripper .AllGripTypes
										 .Select (a => a .XL ()) .ToArray () ;

		private string [] Usages => 325 .XLSplit () ;
	}
}
