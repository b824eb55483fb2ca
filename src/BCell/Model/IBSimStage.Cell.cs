using System.Runtime.CompilerServices;

namespace Flux
{
	/// <summary>What the robot cell adds to every stage of the bending simulation (the cell's own stages and the bends,
	/// during which the robot holds the part): waypoints, cell checks with masking, inputs to recompute.</summary>
	public partial interface IBSimStage
	{
		/// <summary>The steps (the steps of ISteps as bending steps)</summary>
		IReadOnlyList<IBSimStep> Steps => [.. ISteps.OfType<IBSimStep>()];
		/// <summary>Place in the simulation</summary>
		int Index => Root?.IStages.IndexOf(this) ?? -1;
		/// <summary>The robot poses the user set, by phase</summary>
		BWaypoints Waypoints => sWaypoints.GetValue(this, _ => []);
		/// <summary>The checks before masking</summary>
		EBStatus RawState => State;
		/// <summary>The robot cell's checks, before and after masking (a bend's: its steps' robot poses)</summary>
		EBCStatus CRawState => PoseChecks(Steps);
		EBCStatus CState => CRawState & ~sMasks.GetValue(this, _ => new StrongBox<EBCStatus>()).Value;
		/// <summary>Masks (or unmasks) the stage's current cell errors: the robot goes on despite them</summary>
		void MaskErrors(bool mask)
		{
			var box = sMasks.GetValue(this, _ => new StrongBox<EBCStatus>());
			box.Value = mask ? box.Value | (CRawState & EBCStatus.Errors) : 0;
		}
		/// <summary>An input of the stage changed: the code and the stage's poses must be redone</summary>
		void IDirty(EBInput what)
		{
			if (Root is BendTech t) { t.CodeDirty = true; t.PFire(EProp.SimRebuild); }
		}
		/// <summary>What the gripper holds during the stage (the stage itself when it grips)</summary>
		IGripSource GetGripSource() => this as IGripSource;

		/// <summary>The checks of the robot's poses at the ends of the steps: one it cannot reach, one past a limit</summary>
		static EBCStatus PoseChecks(IEnumerable<IBSimStep> steps)
		{
			EBCStatus s = 0;
			foreach (var p in steps.Select(a => a.RobotPose(1)).OfType<BRobotPose>())
			{
				if (p.IsIKBroken()) s |= EBCStatus.Unreachable;
				else if (p.AnyOvertravel) s |= EBCStatus.Overtravel;
			}
			return s;
		}

		static readonly ConditionalWeakTable<IBSimStage, BWaypoints> sWaypoints = [];
		static readonly ConditionalWeakTable<IBSimStage, StrongBox<EBCStatus>> sMasks = [];
	}

	/// <summary>What the robot cell adds to a step: the robot's pose.</summary>
	public partial interface IBSimStep
	{
		/// <summary>The robot's pose at a lie of the step (null when no robot moves)</summary>
		BRobotPose RobotPose(double lie) => null;
		/// <summary>The robot's pose at the end of the step</summary>
		BRobotPose RobotPose() => RobotPose(1);
		/// <summary>How far the bend has gone at a lie of the step (0 flat, 1 bent)</summary>
		double BendLie(double lie) => 0;
		/// <summary>The bend the step belongs to (null for a cell stage's step)</summary>
		BendOp Op => null;
		/// <summary>May the user set the robot's pose at this step?</summary>
		bool CanWaypoint() => Phase.CanWaypoint();
	}
}
