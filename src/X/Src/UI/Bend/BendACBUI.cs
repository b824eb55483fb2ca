/*
 * Edits and describes the automatic-bend-control settings of one bend op in a property panel.
 * GetTips lists the mode, system, sensor data and any error or warning flags of the op. GetUI
 * builds controls that are bound by name to the private properties below; their setters write into
 * the op's ACB settings and then call Refresh to rebuild the panel or DataToScreen to update
 * single fields. Laser positions are shown in NC coordinates: GetP adds NCXCenter and SetP removes
 * it again. Mouse-over picking draws an arrow marker and a sweep triangle for the hovered laser,
 * and OnAttach/OnDetach subscribe to the tech so the panel follows the simulated op.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static Global.Constants;

//================================================================================================================

namespace Flux
{
	[Glob(Draw = true, RedrawOnZoom = true, Mouse = EMouse.Mouse1 | EMouse.Mouse4)]
	partial class ACBSettingsGlob : Glob
	{
		readonly ACBSettings	mACB;
		readonly BendTech		mTech;
		readonly BendOp			mOp;

		//-----------------------------------------------------------------------------------------------------------

		public ACBSettingsGlob(ACBSettings set) : this(set.Op)
		{
		}

		/// <summary>
		/// Builds the panel for the tech's current simulated op; NextBend and OnTechPropChanged
		/// create such proxies so the panel moves along with the simulation.
		/// </summary>
		public ACBSettingsGlob(ACBSelectProxy proxy) : this(proxy.Tech.SimOp)
		{
		}

		//-----------------------------------------------------------------------------------------------------------

		public override void		GetTips			(List<GElement> set)
		{
			// Read first because the ACBModes getter fills mReason while building its cached list;
			// the Off branch below relies on that value.
			var modes						= ACBModes;
			if (mACB.Mode==EACBMode.Off)
			{
				Info						(EGTag.ACBMode, mACB.Mode.XL());

				// mReason equals B.ACBLaserActiv only when BadACModes has no Laser entry, so a
				// reason line appears only when laser mode is blocked.
				if (mReason!=B.ACBLaserActiv)
					Info					(EGTag.Reason, mReason.XL());
			}
			else
			{
				//................................................................
				Infos						(EGTag.ACBSystem, mACB.System.XL(),
											 EGTag.ACBMode  , mACB.Mode.XL());

				var mode					= mACB.Mode;
				// Stays null unless the mode is Laser, the system is Disk and a sensor mount
				// exists; the overload block below needs it to be non-null.
				BSensorPair obj				= null;

				switch (mode)
				{
					case EACBMode.Laser:

						if (mACB.System==EACBSystem.Disk)
						{
							obj				= mSensorMount?.SensorPair;
							Info			(EGTag.Sensor	, obj?.NiceName);

							// Listed only when Channels holds an int array, joined with ", " and
							// each entry quoted.
							if (mACB.Channels is int[] channels)
								Info		(EGTag.ACBChannel, channels.ToCSV(", ", "'"));
						}
						else if (mACB.System==EACBSystem.Low)
						{
							// A single measurement is the plain case, so the count is shown only
							// from two upward.
							if (mACB.Measurements>1)
								Info		(EGTag.Measures, mACB.Measurements);

							if (mACB.Lasers.IsAnyOf(ACBSettings.ELasers.FrontX, ACBSettings.ELasers.BackX))
								Info		(EGTag.Sensor, mACB.Lasers.XL());

							Info			(EGTag.TraceLength, mACB.GetTraceLength(-1) + "mm");
						}
						break;

					case EACBMode.Reference:
						// RefBend is stored zero-based and shown one-based, e.g. 2 is shown as
						// "Bend 3".
						Info				(EGTag.RefBend	, $"Bend {mACB.RefBend+1}");
						break;

					case EACBMode.Springback:
						Info				(EGTag.Springback , mACB.SpringbackD);
						break;
				}
				//................................................................
				if (mOp.WarnACBOffRange || mOp.ErrACBReference || mOp.WarnACBFlange || mOp.ErrACBHole || 
					mOp.ErrBGACBCrash || mOp.ErrACBCrash || mOp.ErrACBTraceLength || mOp.WarnACBTraceLength || 
					mOp.WarnACBOneLaserUsed || mOp.ErrACBLaserCrash || mOp.ErrRobotACBLaserCrash || mOp.ErrGripperACBLaserCrash ||
					mOp.ErrACBDiskOverload)
					set.Add(new GSeparator(""));

				//................................................................
				if (mOp.ErrACBDiskOverload && obj!=null)
				{
					// The check yields the sensor pair's limits and two flags: over picks the
					// thickness lines and minanglr picks the angle lines below.
					var(sel, over, minanglr)=obj.CheckThicknessAndAngle(mOp);

					// Trace: over and minanglr gives ERRORINSUFFICANTSENSOR, over alone gives
					// ERRORINSUFFICANTSENSORANGLE, and when over is false ALERT is used whatever
					// minanglr is.
					int	info				= over
												? minanglr
													? B.ERRORINSUFFICANTSENSOR
													: B.ERRORINSUFFICANTSENSORANGLE
												: B.ERRORINSUFFICANTSENSORALERT;

					Info					(EGTag.Error, info.XL());

					if (over)
					{
						// Any colon in the pair's thickness text is shown as '~'; the next line
						// shows the part thickness with two decimals for comparison.
						Info				(B.INSUFFSENSORPAIRSTHICKNESS.XL(), $"{sel.Thickness} mm".Replace(':','~'));
						Info				(B.INSUFFSENSORPAIR.XL()  		 , mOp.Owner.Thickness.ToS(2)+" mm");
					}

					// IntAngle is in radians and is converted to whole degrees, e.g. 1.5708 gives
					// 90.
					var d					= Math.Round(mOp.IntAngle.R2D());

					if (minanglr)
					{
						Info				(B.INSUFFSENSORPAIRSANGLE.XL()	,  $"{sel.Angle}°".Replace(':', '~'));
						Info				(B.INSUFFSENSORPAIRANGLE.XL()	,  $"{d}°");
					}
				}
				//................................................................
				if (mOp.ErrACBLaserCrash)
					Info					(EGTag.Error, B.ERROACBLASERCOLLISION.XL());

				if (mOp.ErrACBCrash)
					Info					(EGTag.Error, B.ERROACBCOLLISION.XL());

				if (mOp.ErrRobotACBLaserCrash)
					Info					(EGTag.Error, B.ERRORROBOTACBLASERCRASH.XL());

				if (mOp.ErrGripperACBLaserCrash)
					Info					(EGTag.Error, B.ERRORGRIPPERACBLASERCRASH.XL());

				if (mOp.ErrBGACBCrash)
					Info					(EGTag.Error, B.ERROBGACBCOLLISION.XL());

				if (mOp.ErrACBHole)
					Info					(EGTag.Error, B.ERROACBHOLE.XL());

				// The message is formatted with the one-based reference bend number, matching the
				// RefBend line above.
				if (mOp.ErrACBReference)
					Info					(EGTag.Error, B.ERROACBREF.XL(mOp.ACB.RefBend+1));

				// A trace-length error hides the matching warning, so at most one trace-length
				// line is shown.
				if (mOp.ErrACBTraceLength)
					Info					(EGTag.Error, B.ERROACBTRACELENGTH.XL());
				else if (mOp.WarnACBTraceLength)
					Info					(EGTag.Warning, B.WARNINGACBTRACELENGTH.XL());

				if (mOp.WarnACBOffRange)
					Info					(EGTag.Warning, B.WARNACBOFFRANGE.XL());

				if (mOp.WarnACBFlange)
					Info					(EGTag.Warning, B.WARNACBFLANGE.XL());

				if (mOp.WarnACBOneLaserUsed)
					Info					(EGTag.Warning, B.WARNINGACBONELASERUSED.XL());

				if (mOp.WarnACBLaserShadowed)
					Info					(EGTag.Warning, B.WARNINGACBSHADOW.XL(mOp.ShadowedMeasurements.Join(", ")));
				//................................................................
			}
		}

		//-----------------------------------------------------------------------------------------------------------

		public override void		OnFocused		(GElement elem)
		{
			// Focusing the trigger angle field simulates the op to the TU_TOOL phase at 0.66; any
			// other field moves the laser preview to the current measurement.
			if (elem.Tag==EGTag.PrepAngle)
				mOp.Owner.SimulateTo(EBPhase.TU_TOOL, 0.66);
			else
				mOp.ACB.GotoLaserMeasure(Index);
		}

		//-----------------------------------------------------------------------------------------------------------

		public override void		GetUI			(List<GElement> set)
		{
			bool						isTandem= mOp.Tech.BMachine.IsTandem;
			var							bm		= mTech.BMachine;
			double						min		= 0,
										max		= bm.TableLength;

			// Machines whose post enum name starts with this prefix get a narrower X range: e.g. a
			// 4000 mm table gives 235 to 3850 for every position field below.
			if (bm.EPost.ToString().StartsWith("TRUBEND_8"))
			{
				min=235;
				max=max-150;
			}

			bool						fixl	= bm.HasFixedLaser;

			//................................................... Header
			Header							(B.ACBSETTINGS.XL()+" "+(mOp.SeqNo+1));

			//.................................................. 
			if (mTech.BMachine.HasACBLaser && mTech.BMachine.HasACBDisk)
			{
				// The system choice is offered only when the machine has both systems.
				Choices						(EGTag.ACBSystem	, "ACBSystem", "ACBSystems", false, false, 0);

				// The copy button appears only when the ops use more than one distinct system,
				// e.g. some Disk and some Low.
				var count					= mTech.Ops.DistinctBy(a=>a.ACBSystem).Count();

				if (count>1)
					Button					(EGTag.CopyToAll	, CopytoAll, B.COPYACBTOALLBENDS);
			}

			//................................................... Mode: Off, Laser, Reference, Springback
			Choices							(EGTag.ACBMode		, "ACBMode", "ACBModes", false, false, 0);

			//................................................... Laser mount
			if (mACB.IsLaserActive)
			{
				var lcb						= mOp.Owner.BMachine.ACBLaser;
				Choices						(EGTag.ACBLasers	, "WhichLaser", "ACBLasers", false, !lcb.AllowSkew, 0);

				var fullspan				= mOp.XFullSpan;
				var len						= fullspan.Length;
				
				// The measure count can be edited only for spans longer than ACB2SensorLength; the
				// upper limit is 3 beyond ACB3SensorLength and 2 otherwise, capped by the
				// machine's MaxLaserMeasures, e.g. a long span with a cap of 2 gives 2.
				if (len > mOp.Owner.Settings.ACB2SensorLength)
				{
					var maxMeasures			= Math.Min(len>mOp.Owner.Settings.ACB3SensorLength? 3 : 2, (int)mTech.BMachine.ACB.MaxLaserMeasures);

					if (mTech.BMachine.ACBLaser.MaxMeasures > 1)
						Number				(EGTag.Measures, "Measures", 1, maxMeasures, 1);
				}
			}
			
			if (mACB.Mode==EACBMode.Reference)
				Choices						(EGTag.RefBend	, "RefBend", "RefBends", false, false, 0);

			if (mACB.Mode.IsAnyOf(EACBMode.Laser, EACBMode.Springback))
			{
				if (mACB.System==EACBSystem.Disk && mSensorMount!=null)
					Choices					(EGTag.Sensor, "Sensor", "Sensors", true, false, 0);
			}

			
			if (mACB.Mode==EACBMode.Springback)
				Number						(EGTag.NegAngleD, "SpringbackD", 0, 30, 0.1, -1, 0, false, mACB);

			if (mACB.IsLaserActive)
			{
				if (mOp.ACB.Measurements> 1)
					set.Add					(new GSlider(null, EGTag.Index, 1, mOp.ACB.Measurements, Index, (e,f) => Index=f.RoundN()));

				if (isTandem)
				{
					// gap is the length of one tandem half, e.g. table 8000 and tandem gap 500
					// give 3750, so mTandemOrg2 is 4250, the start of the right half that
					// PositionR is measured from.
					double gap				= (bm.TableLength - bm.TandemGap) / 2;
					mTandemOrg2				= bm.TableLength - gap;

					// The flag passed at the end is true when the left laser is not in use; the
					// right field below does the same for the right laser.
					Number					(EGTag.ACBPositionL, "PositionL", 235, gap-150, 5, -1, 4924, !mACB.IsLeftLaserUsed);
					Number					(EGTag.ACBPositionR, "PositionR", 145, gap-225, 5, -1, 4925, !mACB.IsRightLaserUsed);
				}
				else if (!fixl)
				{
					// The laser choice decides which fields appear: Back_Front shows one shared
					// PositionX, FrontX shows FrontX, BackX shows BackX, and Front_Back shows both
					// FrontX and BackX.
					if (mACB.Lasers==ACBSettings.ELasers.Back_Front)
						Number				(EGTag.ACBPositionX, "PositionX", min, max, 5, -1, 4009);

					if (mACB.Lasers.IsAnyOf(ACBSettings.ELasers.FrontX, ACBSettings.ELasers.Front_Back))
						Number				(EGTag.ACBFrontX, "FrontX", min, max, 5, -1, 403);

					if (mACB.Lasers.IsAnyOf(ACBSettings.ELasers.BackX, ACBSettings.ELasers.Front_Back))
						Number				(EGTag.ACBBackX, "BackX", min, max, 5, -1, 404);
				}

				// Read-only text; SetP and the Index setter push new values into it through
				// DataToScreen.
				Text						(EGTag.TraceLength	, "TraceLength", 0, null, false, true);

				//............................................... Lasers

				if (bm.HasLCBVariants)
				{
					//........................................... Prep WHere:
					set.Add					(new GChoices(EGTag.PrepWhere, this, "PrepWhere", "PrepStrategies", true)
											{
												WideCombo = true,
												Disabled  = isTandem
											});

					// The free prep position box appears only for the User strategy; the same
					// pattern repeats in the prep-only branch below.
					if (PrepWhere==ACBSettings.EPrepStrategy.User)
						set.Add				(new GTextBox(EGTag.PrepPos, this, "PrepPosX", min, max, 10));
				}
				else if (!fixl)
				{
					Choices					(EGTag.PrepTiming	, "PrepTiming", "PrepTimings", true);
				}
				
				// The trigger angle can range from the op's inner angle up to π.
				if (mOp.UsingACBLaser && mOp.ACB.PrepSchedule == ACBSettings.EPrepSchedule.SteeringAngle)
					Number					(EGTag.PrepAngle	, "TriggerAngle", mOp.IntAngle, Math.PI, 1, -1, 4382, false, mACB);

				if (!fixl)
					Choices					(EGTag.RemoveWhere	, "RemoveWhere", true, isTandem);

				// The remove position field appears only when the remove strategy is UserPos.
				if (RemoveWhere==ACBSettings.ERmvStrategy.UserPos)
					Number					(EGTag.RemovePos, "RemovePosX", min, max, 10, -1);
			}
			else if (mACB.IsOnlyPrepPossible)	// if no lasers, then just prep 
			{
				set.Add						(new GChoices(EGTag.PrepWhere, this	, "PrepWhere", "PrepStrategies", true)
											{
												WideCombo=true,
												Disabled=isTandem
											});

				if (PrepWhere==ACBSettings.EPrepStrategy.User)
					set.Add					(new GTextBox(EGTag.PrepPos, this, "PrepPosX", min, max, 10));
			}

			//................................................... Quality Tolerance
			if (mTech.BMachine.IsTouchPoint && mACB.Mode.IsAnyOf(EACBMode.Laser, EACBMode.Springback))
			{
				using	(new Expander(this, EGTag.ACBQuality))
				{
					Number					(EGTag.ACBQualityWarn	, "ACBQualityWarn", 0.3, 1.3, 0.1);
					Number					(EGTag.ACBQualityError	, "ACBQualityError", 0.5, 1.5, 0.1);
				}
			}

			//................................................... Speed
			if (mACB.Mode==EACBMode.Laser)
			{
				if (mTech.BMachine.IsTouchPoint)
					CheckBox				(EGTag.ACBSpeed, nameof(ACBSpeed), false, 14000);
			}

			//................................................... Up && prev/next
			Navigate						(GNavigate.EDir.Up  , EGTag.EditBendOp, mOp);

			if (mTech.Ops.Count>1)
			{
				Navigate					(GNavigate.EDir.Prev, EGTag.PrevOp, () => NextBend(-1), 401);
				Navigate					(GNavigate.EDir.Next, EGTag.NextOp, () => NextBend( 1), 402);
			}
		}

		/// <summary>
		/// Set only in GetUI's tandem branch and read by PositionR, so it is 0 until a tandem panel
		/// has been built.
		/// </summary>
		double							mTandemOrg2;

		//-----------------------------------------------------------------------------------------------------------

		float							ACBQualityWarn
		{
			// Warn and error tolerances keep warn ≤ error: setting warn to 1.2 while error is 0.8
			// raises error to 1.2, and the other field is updated on screen.
			get => BSet.ACBWarnTolerance;
			set
			{ 
				BSet.ACBWarnTolerance	= value;
				BSet.ACBErrorTolerance	= Math.Max(BSet.ACBErrorTolerance, value);

				DataToScreen			(EGTag.ACBQualityError);
			}
		}

		float							ACBQualityError
		{
			get => BSet.ACBErrorTolerance;
			set
			{ 
				BSet.ACBErrorTolerance	= value;
				// Mirror of the warn setter: lowering error to 0.6 while warn is 0.9 lowers warn
				// to 0.6.
				BSet.ACBWarnTolerance	= Math.Min(BSet.ACBWarnTolerance, value);

				DataToScreen			(EGTag.ACBQualityWarn);
			}
		}

		//-----------------------------------------------------------------------------------------------------------

		BendCAMSettings					BSet
		{
			// Each access wraps mOp in a new BendCAMSettings object, so the tolerance setters
			// above work through a fresh wrapper each time.
			get => new BendCAMSettings	(mOp);
		}

		ACBSettings.EPrepSchedule		PrepTiming
		{
			get => mOp.ACB.PrepSchedule;
			set
			{
				// The panel is rebuilt only when the schedule switches into or out of
				// SteeringAngle, because only that schedule shows the trigger angle field.
				bool needRefresh		= (mOp.ACB.PrepSchedule==ACBSettings.EPrepSchedule.SteeringAngle) != (value==ACBSettings.EPrepSchedule.SteeringAngle);
				mOp.ACB.PrepSchedule	= value;
				if (needRefresh)
					Refresh();
			}
		}

		List<GChoiceItem>				PrepTimings
		{
			get
			{
				var prepTiming			= new List<ACBSettings.EPrepSchedule>
											{
												ACBSettings.EPrepSchedule.Standstill,
												ACBSettings.EPrepSchedule.OnMove
											};

				// BeforeBearing is offered only for non-robotic techs; the list order is fixed, so
				// SteeringAngle is always last.
				if (!mOp.Tech.Robotic)
					prepTiming	   .Add(ACBSettings.EPrepSchedule.BeforeBearing);

				prepTiming		   .Add(ACBSettings.EPrepSchedule.SteeringAngle);

				return prepTiming.Select(a => new GChoiceItem(a.XL(), a)).ToList();
			}
		}

		//-----------------------------------------------------------------------------------------------------------

		ACBSettings.ERmvStrategy		RemoveWhere
		{
			get => mOp.ACB.RmvStrategy;
			set
			{
				// Choosing UserPos first sets the standby RetractBack position to 0 in internal
				// coordinates; then the strategy is stored and the rebuild shows the RemovePos
				// field.
				if (value==ACBSettings.ERmvStrategy.UserPos)
					mOp.ACB.SetPosition		(ELCBPhase.Standby, ELCBWhich.RetractBack, 0, LCBPos.ECoord.Intern);

				mOp.ACB.RmvStrategy										= value;
				Refresh();
			}
		}

		ACBSettings.EPrepStrategy		PrepWhere
		{
			get => mOp.ACB.PrepStrategy;
			set
			{
				// For the User strategy the prep RetractBack position is set first, to NaN when
				// only prep is possible and to 0 otherwise.
				if (value==ACBSettings.EPrepStrategy.User)
					mOp.ACB.SetPosition		(ELCBPhase.PreMeasure, ELCBWhich.RetractBack, mOp.ACB.IsOnlyPrepPossible ? double.NaN : 0, LCBPos.ECoord.Intern);

				mOp.ACB.PrepStrategy									= value;
				Refresh();
			}
		}

		List<GChoiceItem>				PrepStrategies
		{
			get
			{
				var strategies			= new List<ACBSettings.EPrepStrategy>
											{
												ACBSettings.EPrepStrategy.User,
												ACBSettings.EPrepStrategy.FixedPosition
											};

				// MeasurePosition is offered, in first place, only while a laser is active.
				if (mACB.IsLaserActive)
					strategies.Insert(0, ACBSettings.EPrepStrategy.MeasurePosition);

				return strategies.Select(a => new GChoiceItem(a.XL(), a)).ToList();
			}
		}

		//-----------------------------------------------------------------------------------------------------------

		static ACBSelectProxy			PickACB(out Point3 world)
		{
			// world is set on every path, so callers get Point3.Zero whenever null is returned.
			world						= Point3.Zero;

			// No picking while the mouse is dragging.
			if (GLMouse.IsDragging)
				return null;

			var pick					= Lux.Pick();
			if (pick==null)
				return null;

			// Each type test that fails returns null, so only a mechanism whose selection proxy is
			// an ACBSelectProxy is picked.
			if (!(pick.VModel is MechanismVM sel_mvm))
				return null;

			if (!(sel_mvm.Obj is Mechanism sel_mec))
				return null;

			if (!(sel_mec.SelectionProxy is ACBSelectProxy select))
				return null;

			world						= pick.PtWorld;
			return select;
		}

		//-----------------------------------------------------------------------------------------------------------

		int								Index
		{
			// Index is clamped to 1..Measurements on both read and write, e.g. a stored 3 reads as
			// 2 after the measure count drops to 2, and a stored 0 reads as 1.
			get => mIndex.Clamp(1, mOp.ACB.Measurements);
			set
			{
				mIndex					= value.Clamp(1, mOp.ACB.Measurements);
				// Moves the laser preview to the measurement and updates the fields that depend on
				// the index.
				mOp.ACB.GotoLaserMeasure(mIndex);
				DataToScreen			(EGTag.ACBPositionX, 
										 EGTag.ACBFrontX  , 
										 EGTag.ACBBackX   , 
										 EGTag.TraceLength);
			}
		}

		int								mIndex;

		//-----------------------------------------------------------------------------------------------------------

		public override void		OnMouseOverVM	(EMouse em)
		{
			var proxy					= PickACB(out var world);
			if (proxy == null)
			{
				PtArrow					= Point3.Nil;
				return;
			}

			// A Mouse1 press starts a dragger for the hovered laser with the current Index and
			// Refresh as callback; the arrow is left unchanged.
			if (em.HasFlag(EMouse.Mouse1))
			{
				new ACBLaserDragger		(mOp, world, proxy.Which, Index, Refresh);
				return;
			}

			var acb						= mOp.ACB;
			var lcb						= mTech.BMachine.ACBLaser;
			// x comes from the current measurement phase (Measure01 + Index − 1) while a laser is
			// active and from PreMeasure otherwise; front lasers use the top of the Y bound, all
			// others the bottom, and z is the middle of the Z bound.
			var x						= acb.GetPosition(acb.IsLaserActive ? ELCBPhase.Measure01 + (byte)(Index - 1) : ELCBPhase.PreMeasure, proxy.Which);
			var y						= proxy.Which.IsAnyOf(ELCBWhich.ExtractFront, ELCBWhich.RetractFront) ? lcb.Bound.YSpan.Max : lcb.Bound.YSpan.Min;
			var z						= lcb.Bound.ZSpan.Mid;

			// Kept so that OnDraw draws the sweep triangle of the laser that was last hovered.
			mWhich						= proxy.Which;
			PtArrow						= Geo.P3(x, y, z);
		}

		//-----------------------------------------------------------------------------------------------------------

		int								Measures
		{
			get => mOp.ACB.Measurements;
			set
			{
				mOp.ACB.Measurements	= value;
				Refresh					();
			}
		}

		string[]						Sensors
		{
			get
			{ 
				if (mSensorMount==null)
					return Array.Empty<string>();
				else
				{ 
					// The pairs are reloaded on each read; while not all pairs are shown, a "show
					// all" entry is added after them, at index mPairs.Length.
					mPairs				= mSensorMount.GetPossibleSensorPairs(!mAllSensorPairs, 1);
					var ret				= mPairs.Select(a => a.NiceName).ToList();

					if (!mAllSensorPairs)
						ret.Add			(B.ACBSHOWALLSENSORPAIRS.XL());

					return ret.ToArray();
				}
			}
		}

		int								Sensor
		{
			// mPairs is filled only by the Sensors getter, so this getter relies on Sensors having
			// been read before.
			get => mPairs.IndexOf(mSensorMount?.SensorPair);
			set
			{
				// An index at or past the end of the array is the "show all" entry: it sets the
				// flag and rebuilds, which loads the full pair list.
				if (value >= mPairs.Length)
				{
					mAllSensorPairs		= true;
					Refresh				();
				}
				else if (mSensorMount!=null)
					mSensorMount.SensorPair = mPairs[value];
			}
		}

		readonly BendMount				mSensorMount;
		BSensorPair[]					mPairs;
		bool							mAllSensorPairs;

		bool							ACBSpeed
		{
			get => mACB.ACBSpeed;
			set
			{
				mACB.ACBSpeed			= value;
				Refresh					();
			}
		}

		//-----------------------------------------------------------------------------------------------------------

		protected override void			OnAttach			()
		{
			// Only the Low system moves the laser preview to the current measurement when the
			// panel opens.
			if (mOp.ACBSystem==EACBSystem.Low)
				mOp.ACB.GotoLaserMeasure(Index);

			// Paired with PUnwatch in OnDetach, so tech changes stop reaching this panel once it
			// is detached.
			mTech.PWatch				(OnTechPropChanged);
		}

		//-----------------------------------------------------------------------------------------------------------

		protected override void			OnDetach			()
		{
			mTech.PUnwatch				(OnTechPropChanged);
		}

		//-----------------------------------------------------------------------------------------------------------

		public override void		OnDraw			()
		{
			// Nothing is drawn until mouse-over has set an arrow point; the marker size is 10
			// pixels converted to mm, so it keeps the same size on screen.
			if (!PtArrow.IsNil)
			{
				Lux.Layer				= ELayer.AActive;

				var cs					= new CoordSystem(PtArrow, Vector3.XAxis, Vector3.ZAxis);
				Lux.DrawMarker			(EMarker2D.Down, cs, 10.0/ Lux.UIScene.PixelsPerMM, false);

				if (mOp.ACB.IsLaserActive)
				{
					Lux.Layer			= ELayer.Secondary;

					// The triangle belongs to the current measurement and to the laser stored in
					// mWhich.
					var tri				= mOp.ACB.GetSweepTriangle(Index, mWhich);
					Lux.Draw			(EDraw.LineLoop, tri);
				}
			}
		}

		//-----------------------------------------------------------------------------------------------------------

		EACBMode						ACBMode
		{
			get => mACB.Mode;
			set
			{
				mACB.Mode				= value;
				Refresh					();
			}
		}

		ACBSettings.ELasers				WhichLaser
		{
			get => mACB.Lasers;
			set
			{
				mACB.Lasers				= value;
				// Switching to Back_Front copies the current measurement's front X into back X, so
				// both start at the same position.
				if (value==ACBSettings.ELasers.Back_Front)
					BackX				= FrontX;

				Refresh					();
			}
		}

		List<GChoiceItem>				ACBModes
		{
			get
			{
				// Built once and cached; the ACBSystem setter clears it. Off is always enabled,
				// and every other mode is enabled only when BadACModes has no entry for it;
				// otherwise that entry is shown as the reason.
				if (mACBMounts==null)
				{
					mACBMounts			= new List<GChoiceItem>();
					var badModes		= mOp.BadACModes;

					mACBMounts.Add		(new GChoiceItem(EACBMode.Off, true, B.ACBELEMENTOFF));


					if (!badModes.TryGetValue(EACBMode.Laser, out mReason))
						mReason			= B.ACBLaserActiv;

					mACBMounts.Add		(new GChoiceItem(EACBMode.Laser, mReason==B.ACBLaserActiv, mReason));

					if (!badModes.TryGetValue(EACBMode.Reference, out var refr))
						refr			= B.ACBREFERENCEACTIV;

					mACBMounts.Add		(new GChoiceItem(EACBMode.Reference, refr==B.ACBREFERENCEACTIV, refr));

					if (!badModes.TryGetValue(EACBMode.Springback, out var spnb))
						spnb			= B.ACBSPRINGBACKACTIV;

					// On TouchPoint machines the Springback mode is labelled "ACB Smart".
					mACBMounts.Add		(new GChoiceItem(mTech.BMachine.IsTouchPoint ? "ACB Smart" : EACBMode.Springback, EACBMode.Springback, spnb==B.ACBSPRINGBACKACTIV, spnb));
				}

				return mACBMounts;
			}
		}

		List<GChoiceItem>				mACBMounts;
		int								mReason;

		//-----------------------------------------------------------------------------------------------------------

		int								ACBSystem
		{
			get => (int)mACB.System;
			set
			{ 
				// Setting the same system again does nothing; otherwise the new system goes to
				// this op and to every later op in Reference mode whose RefBend is this op's
				// SeqNo, e.g. op 5 referencing op 2 changes along with op 2.
				if ((int)mACB.System==value)
					return;

				List<BendOp> ops	= new List<BendOp>() { mOp };

				foreach (var op in mTech.Ops.After(mOp))
				{
					if (op.ACB.Mode == EACBMode.Reference && op.ACB.RefBend == mOp.SeqNo)
						ops.Add(op);
				}

				ops.ForEach(a => a.ACB.System = (EACBSystem)value);

				// Cleared so the mode list and its reasons are rebuilt by the next read.
				mACBMounts = null;

				Refresh();
			}
		}

		List<Tuple<string, int>>		ACBSystems => new List<Tuple<string, int>>
													  {
														  Tuple.Create(EACBSystem.Disk.XL()	, (int)EACBSystem.Disk),
														  Tuple.Create(EACBSystem.Low.XL()	, (int)EACBSystem.Low)
													  };

		//-----------------------------------------------------------------------------------------------------------

		double							FrontX
		{
			// Phase Measure01 plus Index − 1 selects the current measurement, e.g. Index 2 gives
			// Measure01 + 1.
			get => GetP(ELCBPhase.Measure01 + (byte)(Index - 1), ELCBWhich.ExtractFront);
			set => SetP(ELCBPhase.Measure01 + (byte)(Index - 1), ELCBWhich.ExtractFront, value, LCBPos.ECoord.Intern);
		}

		double							BackX
		{
			get => GetP(ELCBPhase.Measure01 + (byte)(Index - 1), ELCBWhich.ExtractBack);
			set => SetP(ELCBPhase.Measure01 + (byte)(Index - 1), ELCBWhich.ExtractBack, value, LCBPos.ECoord.Intern);
		}

		double							PositionX
		{
			get => FrontX;
			// Reads the front X but writes through SwitchFront_RetractBack.
			set => SetP(ELCBPhase.Measure01 + (byte)(Index - 1), ELCBWhich.SwitchFront_RetractBack, value, LCBPos.ECoord.Intern);
		}

		double							PositionL
		{
			get => GetP(ELCBPhase.Measure01			, ELCBWhich.ExtractFront);
			set => SetP(ELCBPhase.Measure01			, ELCBWhich.SwitchFront_RetractBack, value, LCBPos.ECoord.Intern);
		}

		double							PositionR
		{
			// Shown relative to the right tandem half: a stored 4400 with mTandemOrg2 4250 is
			// shown as 150, and a written 150 is stored as 4400.
			get => GetP(ELCBPhase.Measure01			, ELCBWhich.ExtractGap) - mTandemOrg2;
			set => SetP(ELCBPhase.Measure01			, ELCBWhich.ExtractGap_SwitchBack, value + mTandemOrg2, LCBPos.ECoord.Intern);
		}

		double							RemovePosX
		{
			get => GetP(ELCBPhase.Standby			, ELCBWhich.ExtractFront);
			// Remove and prep positions are written in Extern coordinates, so SetP does not
			// subtract MappingPt.X for them.
			set => SetP(ELCBPhase.Standby			, ELCBWhich.SwitchFront_RetractBack, value, LCBPos.ECoord.Extern);
		}

		double							PrepPosX
		{
			get => GetP(ELCBPhase.PreMeasure		, ELCBWhich.ExtractFront);
			set => SetP(ELCBPhase.PreMeasure		, ELCBWhich.SwitchFront_RetractBack, value, LCBPos.ECoord.Extern);
		}

		string							TraceLength
		{
			get => mOp.ACB.GetTraceLength(Index) + "mm";
		}

		//-----------------------------------------------------------------------------------------------------------

		double							GetP(ELCBPhase phase, ELCBWhich which)
											=> (mOp.ACB.GetPosition(phase, which)+mTech.BMachine.NCXCenter).RoundN();

		/// <summary>
		/// Reverses GetP's NCXCenter shift and, for Intern coordinates, also subtracts the op's
		/// MappingPt.X, e.g. NCXCenter 2000, MappingPt.X 100 and an input of 2500 store 400. GetP
		/// adds back only NCXCenter and rounds.
		/// </summary>
		void							SetP(ELCBPhase phase, ELCBWhich which, double value, LCBPos.ECoord coord)
		{
			value -= mTech.BMachine.NCXCenter;

			if (coord == LCBPos.ECoord.Intern)
				value -= mOp.MappingPt.X;

			mOp.ACB.SetPosition(phase, which, value, coord);
			DataToScreen(EGTag.TraceLength);
		}

		//-----------------------------------------------------------------------------------------------------------

		Point3							PtArrow
		{
			get => mptArrow;
			set
			{
				// Both early returns avoid a Redraw when the arrow has not moved or stays Nil.
				if (mptArrow.IsNil && value.IsNil)
					return;

				if (mptArrow.EQ(value))
					return;

				mptArrow				= value;
				Redraw					();
			}
		}

		Point3							mptArrow;
		ELCBWhich						mWhich;

		//-----------------------------------------------------------------------------------------------------------

		int								RefBend
		{
			get => mACB.RefBend;
			set => mACB.RefBend = value;
		}

		List<Tuple<string, int>>		RefBends
		{
			get
			{
				// Each entry pairs a one-based label with the zero-based SeqNo that the RefBend
				// setter stores.
				var ret					= new List<Tuple<string, int>>();

				foreach (var op in mRefBends)
					ret.Add				(Tuple.Create($"Bend {op.SeqNo + 1}", op.SeqNo));

				return ret;
			}
		}

		List<BendOp>					mRefBends;

		//-----------------------------------------------------------------------------------------------------------

		void							CopytoAll()
		{ 
			// Gives every op this op's system, then rebuilds the panel and redraws the tech.
			foreach (var op in mTech.Ops) 
			{ 
				var s				= op.ACB;
				if (s.System!=mOp.ACB.System)
					s.System		= mOp.ACBSystem;
			}

			Refresh					();
			mTech.Redraw			();
		}

		//-----------------------------------------------------------------------------------------------------------

		void							NextBend		(int delta)
		{
			// The op at SeqNo + delta, looked up through Mod, becomes the simulated op, and a new
			// proxy replaces the selection.
			mTech.SimOp				= mTech.Ops.Mod(mOp.SeqNo+delta);
			BHub.Selection			= new ACBSelectProxy(mTech);
		}

		//-----------------------------------------------------------------------------------------------------------

		void							OnTechPropChanged(object sender, EProp prop)
		{
			// Only SimOp changes matter: a null SimOp clears the selection, and any other value
			// selects a fresh proxy for it.
			if (prop==EProp.SimOp)
			{
				if (mTech.SimOp==null)
					BHub.ClearSelection();
				else
					BHub.Selection	= new ACBSelectProxy(mTech);
			}
		}
	}
}
