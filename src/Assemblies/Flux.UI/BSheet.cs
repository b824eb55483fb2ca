/*
 * Presents the bend operations of a BendTech as an editable grid, with one column per non-skipped
 * operation and one row per setting from enum E, for a base table class that calls these
 * overrides. Groups decides which row groups appear from the machine's capabilities, and Rows then
 * picks the rows inside each group. GetData and SetData read and write the cells, while GetScope,
 * GetRange and IsReadOnly limit what may be entered. A row whose editability or display depends on
 * another cell is refreshed through Table.Refresh after that cell is set. The retract direction of
 * each operation is kept only in this sheet: it is derived from the first gauge's pullback on
 * first use and then reused by every retract read and write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static Flux.MiscExtensions;
using static Flux.BStringExtensions;
using static Flux.FloatExtensions;
using static Flux.LinqExtensions;
using static Flux.IntExtensions;
using static System.Math;
using System.Collections;

namespace Flux
{
	//************************************************************************************************
	class BSheet: FXRotTableData
	{
		/// <summary>
		/// Each member is a row key. The attribute on a member is read by GetSemantics, and a
		/// member with no attribute gets semantics 0. CMFunc1 to CMFunc4 must stay consecutive,
		/// because several methods turn them into 1..4 by subtracting CMFunc1.
		/// </summary>
		internal enum E { [Angle] Angle, [Degree] AngleCorrection, [Length] Length, [Force] Force, [Speed] VClosing, [Position] ZSafety, [Position] HemMute, [Speed] VPinch, [Position] PinchCorrect, 
			[Time] PinchHold, [Speed] VBend, [Time] PressHold, DecompressMode, [Length] ZDecompress, [Speed] VDecompress, [Length] ZOpening, [Speed] VOpening,
			RetractDir, [Length] Retract, [Length] Retract1, [Length] Retract2, [Position] X1, [Position] X2, [Position] Y1, [Position] Y2, [Position] Z1, [Position] Z2,
			ParallelRetract, MoveStrategy, BendGuardMode, [Length] BoxHeight, [Position] IAxis, FootSwitch, StepChange, 
			[Time] StepChangeDelay, [Speed] VX, [Speed] VY1, [Speed] VY2, [Speed] VY5, [Speed] VZ1, [Speed] VZ2, [Speed] VY, [Speed] VZ, ACBSystem, ACBMode, [Degree] ACBSpringback, ACBRefBend, 
			ACBChannels, ACBQualityWarn, ACBQualityError, CMFunc1, CMFunc2, CMFunc3, CMFunc4, G1Step1, G1Step2, G1Step3,
			G2Step1, G2Step2, G2Step3, [Length] X1Retract, [Length] X2Retract, [Length] YRetract, [Length] ZRetract, [Length] Y1Retract, [Length] Y2Retract, [Length] Z1Retract, [Length] Z2Retract }
		enum EGrp { Basic, RamCycle, BG, ACB, Safety, Speed, CMFuncs, BGTrajectory, BGDiagonal };
		enum EYesNo { No, Yes };
		enum EOnOff { Off, On };
		/// <summary>
		/// Shows the boolean RamAutoDecompress as a two-choice list: Auto for true and Manual for
		/// false.
		/// </summary>
		private enum ERelax { Auto, Manual };
		private enum EDir { X, Y, Z };

		private readonly BendTech mTech;
		private readonly BendMachine mMC;
		private readonly BendOp[] mOps;
		/// <summary>
		/// Caches the semantics read by reflection so that each row's attribute is looked up only
		/// once.
		/// </summary>
		private readonly Dictionary<E, ESemantics> mRowSemantics = new Dictionary<E, ESemantics>();
		/// <summary>
		/// Holds the chosen retract direction of each operation. It is filled lazily by
		/// GetRetractDir or overwritten by SetRetractDir, and nothing here ever removes an entry.
		/// </summary>
		private readonly Dictionary<BendOp, EDir> mRetractDir = new Dictionary<BendOp, EDir>();

		//------------------------------------------------------------------------------------------
		public BSheet(BendTech tech) { mMC = (mTech = tech).BMachine;
			// Columns index into this filtered array, not into tech.Ops, so column n is the n-th
			// non-skipped operation. Noop reads each op's BoxHeight, which runs its getter once at
			// construction.
			foreach (BendOp op in mOps = tech.Ops.Where(a => !a.IsSkipped).ToArray()) op.BoxHeight.Noop(); }

		//------------------------------------------------------------------------------------------
		public override IList<object> Groups
		{
			get
			{
				// Basic, RamCycle and BG always come first and Speed is always present. The
				// remaining groups are inserted in this fixed order only when the machine or tech
				// supports them.
				var glist = new List<object>() { EGrp.Basic, EGrp.RamCycle, EGrp.BG };
					if (mTech.HasBGTrajectory) glist.Add(EGrp.BGTrajectory);
					if (mTech.BMachine.CanBGMoveDiagonal) glist.Add(EGrp.BGDiagonal);
					if (mMC.HasBendGuard) glist.Add(EGrp.Safety);
					if (mMC.HasAnyACB) glist.Add(EGrp.ACB);
					glist.Add(EGrp.Speed);
					if (Experimental.JupiduOutput && mMC.HasAnyCMFuncs) glist.Add(EGrp.CMFuncs);
				return glist;
			}
		}

		//----------------------------------------------------------------------------------------------
		public override int Cols => mOps.Length;
		public override double ColWidth => 100;
		/// <summary>
		/// The header is built from the operation's zero-based SeqNo plus one, so the first bend is
		/// shown as 1.
		/// </summary>
		public override string ColName(int n) => XL(263, mOps[n].SeqNo + 1);
		public override string GetPrintable(object row)
		{
			// The stored Extra value keeps a leading flag character in front of the display text,
			// so it is stripped here. For n = 2 with no entry, the fallback "0CMFunc2" is shown as
			// "CMFunc2". Every other row returns null.
			if (row is E subRow && subRow >= E.CMFunc1 && subRow <= E.CMFunc4)
			{
				int n = subRow - E.CMFunc1 + 1;
				string cmFunc = mMC.Extra.SafeGet($"CMFunc{n}", $"0CMFunc{n}");
				return cmFunc.Substring(1, cmFunc.Length - 1);
			}
			return null;
		}

		public override ESemantics GetSemantics(object row)
		{
			var rowNo = (E)row;
			if (!mRowSemantics.TryGetValue(rowNo, out var semantics))
			{
				var memberInfos = typeof(E).GetMember(rowNo.ToString());
				var attribute = memberInfos[0].GetCustomAttribute<SemanticsAttribute>();
				// GetCustomAttribute<SemanticsAttribute> also finds attributes derived from
				// SemanticsAttribute. A member without one is cached as 0, so the lookup is not
				// repeated for it.
				mRowSemantics.Add(rowNo, semantics = attribute?.Value ?? 0);
			}
			return semantics;
		}

		//------------------------------------------------------------------------------------------
		public override IList<object> GetScope(object row, int col)
		{
			var rowNo = (E)row;
			switch (rowNo)
			{
			case E.ACBMode:
				{
					var lst = new List<object>();
					// Off and Std are always offered. Dim and Pre are dropped when the operation
					// lists them in BadACModes.
					var badModes = mOps[col].BadACModes;
					lst.Add(EACBMode.Off);
					if (!badModes.ContainsKey(EACBMode.Dim)) lst.Add(EACBMode.Dim);
					if (!badModes.ContainsKey(EACBMode.Pre)) lst.Add(EACBMode.Pre);
					lst.Add(EACBMode.Std);
					return lst;
				}
			case E.BendGuardMode:
				{
					var lst = new List<object>();
					bool tb8f = mMC.NCName.ContainsIC("TRUBEND 8");
					// Values 1 to 6 are offered, or 1 to 10 when the NC name contains the checked
					// model text. Value 0 is never offered.
					for (int n = 1; n <= (tb8f ? 10 : 6); n++) lst.Add((Sheaf.EBendSafety)n);
					// With a DSP safety system, any choice whose name ends in Stop is removed from
					// the list.
					if (mMC.HasDSPSafetySystem) lst.RemoveAll(a => a.ToString().EndsWithIC("Stop"));
					return lst;
				}
			case E.StepChange:
				{
					var lst = new List<object>();
					// Offers the first five transition values, 0 to 4.
					for (int n = 0; n < 5; n++) lst.Add((Sheaf.EBGTransition)n);
					return lst;
				}
			case E.MoveStrategy: return (List<object>)mMC.GetValues(SH.BendInitialMoveStrategy);
			default: return base.GetScope(row, col);
			}
		}

		//------------------------------------------------------------------------------------------
		public override object GetData(object row, int col)
		{
			var op = mOps[col];
			var opSettings = op.Settings;
			BendOpSettings set;
			var gauges = op.Gauges;

			set = opSettings;

			object v;

			// The first pass covers values stored directly on the operation, its settings or its
			// gauges. A non-null result is returned at once, and rows left null fall through to
			// the computed cases below.
			switch ((E)row)
			{
			case E.ACBMode: v = op.ACBMode; break;
			case E.ACBSystem: v = op.ACBSystem; break;
			case E.Angle: v = op.IntAngle; break;
			case E.AngleCorrection: v = set.AngleCorrection; break;
			case E.BendGuardMode: v = set.BendSafetyMethod; break;
			case E.BoxHeight: v = op.BoxHeight; break;
			case E.DecompressMode: v = set.RamAutoDecompress ? ERelax.Auto : ERelax.Manual; break;
			case E.Force: v = op.BendingForce; break;
			case E.FootSwitch: v = set.FootSwitch; break;
			case E.G1Step1: v = op.GetBGRetractStr(0, 0); break;
			case E.G1Step2: v = op.GetBGRetractStr(0, 1); break;
			case E.G1Step3: v = op.GetBGRetractStr(0, 2); break;
			case E.G2Step1: v = op.GetBGRetractStr(1, 0); break;
			case E.G2Step2: v = op.GetBGRetractStr(1, 1); break;
			case E.G2Step3: v = op.GetBGRetractStr(1, 2); break;
			case E.HemMute: v = op.HemMutePoint; break;
			case E.IAxis: v = op.IAxisPosition; break;
			case E.Length: v = op.DeformingLength; break;
			case E.MoveStrategy: v = set.BGMovePath; break;
			case E.ParallelRetract: v = set.BGParallelRetract ? EYesNo.Yes : EYesNo.No; break;
			case E.PinchCorrect: v = set.RamPinchCorrect; break;
			case E.PinchHold: v = set.RamPinchDelay; break;
			case E.PressHold: v = set.RamBendDelay; break;
			// Retract and Retract1 both show the first gauge's pullback along the chosen
			// direction. Retract2 shows the second gauge's pullback.
			case E.Retract: case E.Retract1: v = GetRetract(op, 0); break;
			case E.Retract2: v = GetRetract(op, 1); break;
			case E.RetractDir: v = GetRetractDir(op); break;
			case E.StepChange: v = op.BGTransition; break;
			case E.StepChangeDelay: v = set.BGTransitionDelay; break;
			case E.VBend: v = op.BendSpeed; break;
			case E.VClosing: v = set.RamVClosing; break;
			case E.VDecompress: v = set.RamVDecompress; break;
			case E.VOpening: v = set.RamVOpen; break;
			case E.VPinch: v = set.RamVPinch; break;
			case E.VX: v = set.BGXSpeed; break;
			// Several rows share one stored value: VY reads the same field as VY1, and VY5 the
			// same field as VY2. The row set chosen in Rows decides which of them is shown.
			case E.VY1: case E.VY: v = set.BGY1Speed; break;
			case E.VY2: case E.VY5: v = set.BGY2Speed; break;
			case E.VZ1: case E.VZ: v = set.BGZ1Speed; break;
			case E.VZ2: v = set.BGZ2Speed; break;
			case E.X1Retract: v = gauges[0].Retract[0].X; break;
			case E.X2Retract: v = gauges[1].Retract[0].X; break;
			case E.Y1Retract: case E.YRetract: v = gauges[0].Retract[0].Y; break;
			case E.Y2Retract: v = gauges[1].Retract[0].Y; break;
			case E.Z1Retract: case E.ZRetract: v = gauges[0].Retract[0].Z; break;
			case E.Z2Retract: v = gauges[1].Retract[0].Z; break;
			case E.ZDecompress: v = set.RamZDecompress; break;
			// The same IsTrumpf choice between OpenStrokeTr and OpenStroke is used in GetRange for
			// ZDecompress and in SetData for ZOpening.
			case E.ZOpening: v = mMC.IsTrumpf ? op.OpenStrokeTr : op.OpenStroke; break;
			case E.ZSafety: v = op.MutePosition; break;
			default: v = null; break;
			}

			if (v != null) return v;

			switch ((E)row)
			{
			case E.ACBChannels: case E.ACBMode: case E.ACBRefBend: case E.ACBSpringback: case E.ACBSystem:
				{
					// ACB rows show empty when the operation's ACB system is Off.
					if (op.ACBSystem == EACBSystem.Off) return null;
					switch ((E)row)
					{
					// RefBend is an index into mTech.Ops, which includes skipped operations, and
					// it is shown as that operation's SeqNo plus one. For example, RefBend 2 with
					// Ops[2].SeqNo 4 shows 5. An index outside the list shows 0.
					case E.ACBRefBend: return op.ACB.RefBend.Between(0, mTech.Ops.Count - 1) ? mTech.Ops[op.ACB.RefBend].SeqNo + 1 : 0;
					case E.ACBSpringback: return op.ACB.SpringbackD;
					case E.ACBChannels: return op.ACBSystem != EACBSystem.Tasc6000 ? null : op.ACB.Channels.ToCSV(",", "'");
					}
				}
				break;

			case E.ACBQualityWarn: case E.ACBQualityError:
				{
					var settings = new BendCAMSettings(op);
					// The error value shown is never below the warning value: warn 0.8 with error
					// 0.5 shows 0.8.
					return (E)row == E.ACBQualityWarn ? settings.ACBWarnTolerance : Max(settings.ACBWarnTolerance, settings.ACBErrorTolerance);
				}

			case E.CMFunc1: case E.CMFunc2: case E.CMFunc3: case E.CMFunc4:
				{
					var n = (E)row - E.CMFunc1 + 1;
					return ((EOnOff)(op.GetCMFValue(n) ? 1 : 0));
				}

			case E.X1: case E.X2: case E.Y1: case E.Y2: case E.Z1: case E.Z2:
				{
					// Gauge positions are shown in a frame shifted by NCXCenter in X and lowered
					// by the die height in Z. For example, mapping Z 0, gauge Z 150 and die height
					// 100 show Z 50. GetRange applies the same shift to the stroke limits.
					var pts = gauges.Select(a => op.MappingPt + a.Vec + Geo.V3(mMC.NCXCenter, 0, -op.DieHeight)).ToArray();
					switch ((E)row)
					{ case E.X1: return pts[0].X; case E.X2: return pts[1].X; case E.Y1: return pts[0].Y; case E.Y2: return pts[1].Y; case E.Z1: return pts[0].Z; case E.Z2: return pts[1].Z; }
				}
				break;
			}

			return null;
		}

		//------------------------------------------------------------------------------------------
		public override void GetRange(object row, int col, out double min, out double max)
		{
			var op = mOps[col];
			var set = mMC.Settings.OpDefault;
			// The Z limit starts as the open height minus the punch and die heights, for example
			// 500 − 200 − 100 = 200. IsTrumpf machines also subtract the mute position. The "dld"
			// extension subtracts the default RamZSafety and a further 11, so with a safety of 10
			// the limit becomes 179.
			var maxZ = mMC.OpenHeight - op.PunchHeight - op.DieHeight;
			if (mMC.IsTrumpf) maxZ -= op.MutePosition;
			if (mMC.NCExtension == "dld") maxZ = maxZ - mMC.Settings.OpDefault.RamZSafety - 11;
			var datum = Geo.V3(mMC.NCXCenter, 0, -op.DieHeight);
			// The gauge stroke boxes are shifted by the same datum that GetData uses, so the
			// limits on X1..Z2 compare against the values as displayed.
			var b1 = mMC.Gauges[0].Stroke + datum;
			var b2 = mMC.Gauges[1].Stroke + datum;
			// This lower bound stays 10 for rows that set only a maximum, such as VClosing and the
			// gauge speeds.
			min = 10;

			switch ((E)row)
			{
			// The maximum bend speed depends on the die's V width, and 10 is used when the
			// operation has no die.
			case E.VBend: double dieW = op.UsedDie?.VWidth ?? 10; min = 1; max = mMC.GetMaxBendSpeed(dieW); break;
			case E.VClosing: max = set.RamVClosing; break;
			case E.VPinch: case E.VDecompress: min = 1; max = 20; break;
			case E.ZSafety: min = 2; max = maxZ; break;
			case E.HemMute:
				min = 16; max = 50;
				var hpm = op.IsHem ? op.PunchMounts.FirstOrDefault(a => a.Tool.IsHemPunch) : null;
				// For a hem operation that has a hem punch, that punch's minimum replaces the
				// default lower bound of 16.
				if (hpm != null) min = ((BPunch)hpm.Tool).MinHemMutePoint;
				break;
			case E.PinchCorrect: max = 25.4; min = -max; break;
			case E.PinchHold: case E.PressHold: min = 0; max = 10; break;
			case E.ZOpening: min = 0; max = maxZ; break;
			case E.ZDecompress: min = 0; max = mMC.IsTrumpf ? op.OpenStrokeTr : op.OpenStroke; break;
			case E.VOpening: min = 150; max = 220; break;
			case E.Retract: case E.Retract1: case E.Retract2: min = -500; max = 500; break;
			case E.BoxHeight: min = 0; max = maxZ; break;
			case E.StepChangeDelay: min = 0; max = 20; break;
			case E.VX: max = set.BGXSpeed; break;
			case E.VY1: case E.VY: max = set.BGY1Speed; break;
			case E.VY2: case E.VY5: max = set.BGY2Speed; break;
			case E.VZ1: case E.VZ: max = set.BGZ1Speed; break;
			case E.VZ2: max = set.BGZ2Speed; break;
			case E.ACBQualityError: min = 0.5; max = 1.5; break;
			case E.ACBQualityWarn: min = 0.3; max = 1.3; break;
			case E.X1: min = b1.XMin; max = b1.XMax; break;
			case E.Y1: min = b1.YMin; max = b1.YMax; break;
			case E.Z1: min = b1.ZMin; max = b1.ZMax; break;
			case E.X2: min = b2.XMin; max = b2.XMax; break;
			case E.Y2: min = b2.YMin; max = b2.YMax; break;
			case E.Z2: min = b2.ZMin; max = b2.ZMax; break;
			// Rows without their own limits are left unbounded.
			default: min = Double.MinValue; max = Double.MaxValue; break;
			}
		}

		//------------------------------------------------------------------------------------------
		public override bool IsReadOnly(object row, int col)
		{
			var op = mOps[col];
			switch ((E)row)
			{
			// These rows are always read-only because they are computed or fixed values.
			case E.Angle: case E.Length: case E.Force: case E.IAxis: case E.ACBSystem: case E.ACBChannels: return true;
			// Each conditional lock below depends on another cell. SetData refreshes the locked
			// row when that cell changes, for example DecompressMode refreshes ZDecompress.
			case E.ZDecompress: return op.Settings.RamAutoDecompress;
			case E.ACBSpringback: return op.ACBMode != EACBMode.Std;
			case E.ACBRefBend: return op.ACBMode != EACBMode.Pre;
			case E.StepChangeDelay: return op.BGTransition != Sheaf.EBGTransition.Time;
			case E.BoxHeight: 
				var bs = op.Settings.BendSafetyMethod;
				// Box height can be edited only with the RampPos or DSP bend safety methods.
				return bs != Sheaf.EBendSafety.RampPos && bs != Sheaf.EBendSafety.DSP;
			case E.HemMute: return !op.IsHem;
			default: return false;
			}
		}

		//------------------------------------------------------------------------------------------
		public override bool SetData(object row, int col, object obj)
		{
			var op = mOps[col];
			var pd = op.Settings;

			// Pattern matching pulls out the incoming value. Float-backed rows use v,
			// double-backed rows (ZSafety, BoxHeight and positions) use vd, and the gauge step
			// rows use sv. A value of the other type leaves the variable at 0.
			float v = 0;
				if (obj is float f) v = f;
			double vd = 0;
				if (obj is double d) vd = d;
			var sv = obj as string;

			// The tech is marked dirty before the switch, so this happens for every row, including
			// those that only log.
			mTech.CodeDirty = true;

			switch ((E)row)
			{
			case E.AngleCorrection: pd.AngleCorrection = v; break;
			case E.VClosing: pd.RamVClosing = v; break;
			case E.VPinch: pd.RamVPinch = v; break;
			case E.PinchCorrect: pd.RamPinchCorrect = v; break;
			case E.VBend: op.BendSpeed = v; break;
			// Changing the mute position also marks the operation's die protection status as
			// dirty.
			case E.ZSafety: op.MutePosition = vd; op.Dirty(EBStatus.DieProtection); break;
			case E.HemMute: op.HemMutePoint = v; break;
			case E.PinchHold: pd.RamPinchDelay = v; break;
			case E.PressHold: pd.RamBendDelay = v; break;
			case E.ZDecompress: pd.RamZDecompress = v; break;
			case E.VDecompress: pd.RamVDecompress = v; break;
			case E.VOpening: pd.RamVOpen = v; break;
			case E.ZOpening:
				if (mMC.IsTrumpf) op.OpenStrokeTr = v; else op.OpenStroke = v;
				// On robotic techs, the ram opening in the routing is set to v plus OpenStroke −
				// OpenStrokeTr. Both strokes are read after the assignment above.
				if (mTech.Robotic)
				{
					var diff = op.OpenStroke - op.OpenStrokeTr;
					op.Routing.SetRamOpeningUI(v + diff);
				}
				// The stroke is locked after any edit to this cell, whichever field was written.
				op.IsOpenStrokeLocked = true;
				break;
			case E.BoxHeight: op.BoxHeight = vd; break;
			case E.StepChangeDelay: pd.BGTransitionDelay = v; break;
			case E.VX: pd.BGXSpeed = v; break;
			case E.VY1: pd.BGY1Speed = v; break;
			case E.VY2: case E.VY5: pd.BGY2Speed = v; break;
			case E.VZ1: pd.BGZ1Speed = v; break;
			case E.VZ2: pd.BGZ2Speed = v; break;
			// VY and VZ write both gauges' speeds, so setting VY to 300 sets BGY1Speed and
			// BGY2Speed to 300. VY1 and VZ1 write only the first gauge.
			case E.VY: pd.BGY1Speed = pd.BGY2Speed = v; break;
			case E.VZ: pd.BGZ1Speed = pd.BGZ2Speed = v; break;
			// Changing the direction re-projects the stored pullbacks, so all three retract rows
			// are refreshed because any of them may be showing.
			case E.RetractDir: SetRetractDir(op, (EDir)obj);
				Table.Refresh(E.Retract, col); Table.Refresh(E.Retract1, col); Table.Refresh(E.Retract2, col); break;
			// Index −1 applies the value to every gauge, while 0 and 1 address a single gauge.
			case E.Retract: SetRetract(op, v, -1); break;
			case E.Retract1: SetRetract(op, v, 0); break;
			case E.Retract2: SetRetract(op, v, 1); break;
			// The diagonal rows change one axis of the first retract point and leave its other
			// axes as they are.
			case E.X1Retract: SetRetract(op, v, 0, EAxis.X); break; 
			case E.X2Retract: SetRetract(op, v, 1, EAxis.X); break;
			case E.YRetract: SetRetract(op, v, -1, EAxis.Y); break;
			case E.Y1Retract: SetRetract(op, v, 0, EAxis.Y); break; 
			case E.Y2Retract: SetRetract(op, v, 1, EAxis.Y); break;
			case E.ZRetract: SetRetract(op, v, -1, EAxis.Z); break;
			case E.Z1Retract: SetRetract(op, v, 0, EAxis.Z); break;
			case E.Z2Retract: SetRetract(op, v, 1, EAxis.Z); break;
			case E.DecompressMode:
				switch ((ERelax)obj)
				{	case ERelax.Auto: pd.RamAutoDecompress = true; break;
					case ERelax.Manual: pd.RamAutoDecompress = false; break; }
				Table.Refresh(E.ZDecompress, col);
				break;
			case E.ParallelRetract: pd.BGParallelRetract = (EYesNo)obj == EYesNo.Yes; break;
			case E.MoveStrategy: pd.BGMovePath = (Sheaf.EBGMovePath)obj; break;
			case E.FootSwitch: pd.FootSwitch = (Sheaf.EFootSwitch)obj; break;
			case E.BendGuardMode:
				pd.BendSafetyMethod = (Sheaf.EBendSafety)obj;
				Table.Refresh(E.BoxHeight, col); break;
			case E.StepChange: op.BGTransition = (Sheaf.EBGTransition)obj; Table.Refresh(E.StepChangeDelay, col); break;
			case E.ACBMode: op.ACB.Mode = (EACBMode)obj; Table.Refresh(E.ACBRefBend, col); Table.Refresh(E.ACBSpringback, col); break;
			// Changing the warning value refreshes the error row, because the error row displays
			// the larger of the two. An error below the warning is stored as the warning: warn 0.9
			// with 0.6 entered stores 0.9.
			case E.ACBQualityWarn: case E.ACBQualityError:
				{
					var s = new BendCAMSettings(op);
					if ((E)row == E.ACBQualityWarn)
					{
						s.ACBWarnTolerance = v;
						Table.Refresh(E.ACBQualityError, col);
					}
					else s.ACBErrorTolerance = Max(v, s.ACBWarnTolerance);
				}
				break;
			case E.ACBSpringback: op.ACB.SpringbackD = v; break;
			case E.CMFunc1: case E.CMFunc2: case E.CMFunc3: case E.CMFunc4:
				{
					var n = (E)row - E.CMFunc1 + 1;
					// Any value other than EOnOff.On switches the function off.
					op.SetCMFValue(n, Equals(obj, EOnOff.On));
				}
				break;
			// The gauge step rows return the setter's own result instead of the unconditional true
			// at the end.
			case E.G1Step1: return op.SetBGRetractStr(0, 0, sv);
			case E.G1Step2: return op.SetBGRetractStr(0, 1, sv);
			case E.G1Step3: return op.SetBGRetractStr(0, 2, sv);
			case E.G2Step1: return op.SetBGRetractStr(1, 0, sv);
			case E.G2Step2: return op.SetBGRetractStr(1, 1, sv);
			case E.G2Step3: return op.SetBGRetractStr(1, 2, sv);

			case E.X1: case E.X2: case E.Y1: case E.Y2: case E.Z1: case E.Z2:
				// The current position is rebuilt with only the NCXCenter shift, and the edited
				// coordinate replaces it. For Z the die height removed in GetData is added back:
				// with a die height of 100, entering Z1 = 20 passes Z = 120 to SetBGPos.
				var pts = op.Gauges.Select(a => op.MappingPt + a.Vec + Geo.V3(mMC.NCXCenter, 0, 0)).ToArray();
				switch ((E)row)
				{
				case E.X1: pts[0].X = vd; op.SetBGPos(0, pts[0]); break;
				case E.Y1: pts[0].Y = vd; op.SetBGPos(0, pts[0]); break;
				case E.Z1: pts[0].Z = vd + op.DieHeight; op.SetBGPos(0, pts[0]); break;
				case E.X2: pts[1].X = vd; op.SetBGPos(1, pts[1]); break;
				case E.Y2: pts[1].Y = vd; op.SetBGPos(1, pts[1]); break;
				case E.Z2: pts[1].Z = vd + op.DieHeight; op.SetBGPos(1, pts[1]); break;
				}
				break;

				// An unhandled row is only logged, and the method still returns true.
				default: Log.OutL("Set[{0}.{1}] = {2}", row, col, obj); break;
			}

			return true;
		}

		//------------------------------------------------------------------------------------------
		public override IList<object> Rows(object group)
		{
			// When mutes is true, the rows VClosing, PinchCorrect, VOpening and MoveStrategy are
			// added.
			var mutes = !mMC.IsDelem;

			switch ((EGrp)group)
			{
			case EGrp.RamCycle:
				var lst = new List<object>();
				if (mutes) lst.Add(E.VClosing);
				lst.AddM(E.ZSafety, E.HemMute, E.VPinch);
				if (mutes) lst.Add(E.PinchCorrect);
				lst.AddM(E.PinchHold, E.VBend, E.PressHold, E.DecompressMode, E.ZDecompress, E.VDecompress, E.ZOpening);
				if (mutes) lst.Add(E.VOpening);
				return lst.ToArray();

			case EGrp.BG:
				lst = new List<object>();
				// Plain retract rows appear only when neither the trajectory group nor the
				// diagonal group is shown, because those groups provide their own retract rows.
				if (!mTech.HasBGTrajectory && !mTech.BMachine.CanBGMoveDiagonal)
				{
					var ncEx = mMC.NCExtension;
					if (ncEx == "bnc" || ncEx == "jupidu" || mMC.IsTrumpf && mMC.NCExtension == "dld") lst.Add(E.RetractDir);
					// A single Retract row is used when the gauges move together or their count is
					// not 2. Otherwise each gauge gets its own row.
					if (mMC.BGYTogether || mMC.BGCount != 2 || mMC.BGRetractTogether) lst.Add(E.Retract);
					else lst.AddM(E.Retract1, E.Retract2);
				}
				// A single-gauge machine gets only first-gauge position rows, because the
				// second-gauge cases index pts[1] and gauges[1].
				if (mMC.BGCount == 1) lst.AddM(E.X1, E.Y1, E.Z1);
				else lst.AddM(E.X1, E.X2, E.Y1, E.Y2, E.Z1, E.Z2);
				// ParallelRetract is listed here only without a trajectory, because the
				// BGTrajectory group already lists it.
				if (!mTech.HasBGTrajectory) lst.Add(E.ParallelRetract);
				if (mutes) lst.Add(E.MoveStrategy);
				return lst.ToArray();

			case EGrp.BGTrajectory: return new object[] { E.G1Step1, E.G1Step2, E.G1Step3, E.G2Step1, E.G2Step2, E.G2Step3,
				 	E.ParallelRetract };
				
			case EGrp.BGDiagonal:
				// The Zero6 system gets separate Y and Z rows per gauge. Other systems get shared
				// YRetract and ZRetract rows, which SetData writes to both gauges.
				if (mMC.BGSystem == BendMachine.EBGSystem.Zero6) return new object[] { E.X1Retract, E.X2Retract, E.Y1Retract, E.Y2Retract, E.Z1Retract, E.Z2Retract };
				else return new object[] { E.X1Retract, E.X2Retract, E.YRetract, E.ZRetract };
				
			case EGrp.Safety:
				if (mTech.Cell is not null)
				{
					return new object[] { E.IAxis };
				}
				else if (mMC.IAxisType == 0)
				{
					return new object[] { E.BendGuardMode, E.BoxHeight, E.FootSwitch };
				}
				else
				{
					return new object[] { E.BendGuardMode, E.BoxHeight, E.IAxis, E.FootSwitch };
				}

			case EGrp.Speed:
				lst = new List<object>() { E.StepChange, E.StepChangeDelay };
				if (!mMC.BGXManual) lst.Add(E.VX);
				// Y speed uses one shared row when the gauges move together or there is only one
				// gauge. Otherwise it uses a per-gauge pair, and VY5 is the second row for the
				// Tasc6000 system.
				if (mMC.BGYTogether || mMC.BGCount == 1) lst.Add(E.VY);
				else if (mMC.BGSystem == BendMachine.EBGSystem.Tasc6000) lst.AddM(E.VY1, E.VY5);
				else lst.AddM(E.VY1, E.VY2);
				if (mMC.BGZTogether || mMC.BGCount == 1) lst.Add(E.VZ);
				else lst.AddM(E.VZ1, E.VZ2);
				return lst.ToArray();

			case EGrp.ACB:
				var col = new List<object>();
				if (mMC.HasACBLaser)
				{
					// The ACBSystem choice is shown only with a laser and at least one of the
					// classic or wireless systems. The list named col holds rows.
					if (mMC.HasACBClassic || mMC.HasACBWireless) col.Add(E.ACBSystem);
				}

				col.AddM(E.ACBMode, E.ACBSpringback, E.ACBRefBend, E.ACBChannels);
				if (mMC.IsTouchPoint) col.AddM(E.ACBQualityWarn, E.ACBQualityError);
				return col;

			case EGrp.CMFuncs:
				col = new List<object>();
				for (int n = 1; n <= 4; n++)
				{
					if (mMC.Extra.TryGetValue($"CMFunc{n}", out var s))
					{
						// Only functions whose Extra value starts with a "0" or "1" flag character
						// get a row, which matches the character that GetPrintable strips.
						if (s.StartsWith("0") || s.StartsWith("1")) col.Add(E.CMFunc1 + (n - 1));
					}
				}
				return col;

			default:
				lst = new List<object>() { E.Angle, E.Length, E.Force };
					// AngleCorrection is placed second, between Angle and Length, on these
					// machines.
					if (mMC.IsTouchPoint || mMC.IsTasc6000) lst.Insert(1, E.AngleCorrection);
				return lst;
			}
		}

		//------------------------------------------------------------------------------------------
		private EDir GetRetractDir(BendOp op)
		{
			if (!mRetractDir.ContainsKey(op))
			{
				EDir dir;

				// The first choice follows the first gauge's pullback: Z if it is non-zero,
				// otherwise X if it is non-zero, otherwise Y. For example, (0, 5, 0) gives Y and
				// (3, 0, 2) gives Z.
				var v = op.Gauges[0].Pullback;
				if (!v.Z.IsZero()) dir = EDir.Z;
				else if (!v.X.IsZero()) dir = EDir.X;
				else dir = EDir.Y;
				
				mRetractDir[op] = dir;
			}
			return mRetractDir[op];
		}

		//------------------------------------------------------------------------------------------
		private float GetRetract(BendOp op, int index)
		{
			// Returns the selected gauge's pullback component along the cached direction. Index 1
			// requires a second gauge.
			var v = op.Gauges[index].Pullback;
			switch (GetRetractDir(op))
			{
			default:
			case EDir.Y: return v.Y;
			case EDir.X: return v.X;
			case EDir.Z: return v.Z;
			}
		}

		//------------------------------------------------------------------------------------------
		private static void SetRetract(BendOp op, float v, int n, EAxis axis)
		{
			// Index −1 recurses over gauges 0 and 1. Otherwise one axis of the first retract point
			// is changed and the point is passed to SetPullback, so its other axes keep their
			// values.
			if (n == -1) { SetRetract(op, v, 0, axis); SetRetract(op, v, 1, axis); }
			else
			{
				var pd = op.Gauges[n].Retract[0];
				switch (axis)
				{
				case EAxis.X: pd.X = v; break;
				case EAxis.Y: pd.Y = v; break;
				case EAxis.Z: pd.Z = v; break;
				}
				op.Gauges[n].SetPullback(pd, false);
			}
		}

		//------------------------------------------------------------------------------------------
		private void SetRetractDir(BendOp op, EDir dir)
		{
			// Only the component along the new direction carries over and the other components are
			// cleared. For example, a pullback of (0, 5, 0) switched to X becomes (0, 0, 0). When
			// the gauges move together, gauge 0's value is copied to all gauges.
			mRetractDir[op] = dir;
			if (mMC.BGYTogether) SetRetract(op, GetRetract(op, 0), -1);
			else for (int n = 0; n < 2; n++) SetRetract(op, GetRetract(op, n), n);
		}

		//------------------------------------------------------------------------------------------
		private void SetRetract(BendOp op, float v, int n)
		{
			var gauges = op.Gauges;

			// Index −1 covers every gauge in op.Gauges, unlike the axis overload, which always
			// uses gauges 0 and 1.
			if (n == -1) { for (int k = 0; k < gauges.Length; k++) SetRetract(op, v, k); }
			else
			{
				var r = Vector3f.Zero;
				switch (GetRetractDir(op))
				{
				case EDir.X: r.X = v; break;
				case EDir.Z: r.Z = v; break;
				// The pullback becomes a vector with only one non-zero component. A negative Y
				// retract is raised to 0 (−3 is stored as (0, 0, 0)), while X and Z keep their
				// sign.
				default: if (v < 0) v = 0; r.Y = v; break;
				}
				gauges[n].SetPullback(r, false);
			}
		}
	};
}
