namespace Flux
{
	/// <summary>The robot cell in the bending scene (a child of BendTechVM), posed at the frame shown: the components on
	/// its floor (a pick selects the component), the camera's field on the blank to be picked (a pick edits its
	/// pictures), and while the view shows the robot (ShowBRobot) the robot, its rail and arm drawn as lines (a pick opens
	/// its waypoints), with the gripper at its tip (a pick selects the gripper, a cup the cup).</summary>
	public class BCellVM : VModel
	{
		public BCellVM(BCellTech cell) : base(cell)
		{
			mCell = cell;
			mRobot = new TrimObjVM(new BRobotRailProxy(), DrawRobot);
		}

		/// <summary>The robot's pose at the frame shown (at home when the step moves no robot)</summary>
		BRobotPose Pose => mCell.Tech.SimStep?.RobotPose(mCell.Tech.Frame.Lie) ?? mCell.HomePose;

		public override VModel GetChildVM(int n) => (mKids ??= MakeKids()).ElementAtOrDefault(n);

		List<VModel> MakeKids()
		{
			var old = mCache;
			mCache = [];
			VModel Keep(Mechanism m) => mCache[m] = old.GetValueOrDefault(m) ?? MechanismVM.Make(m);
			List<VModel> kids = [.. mCell.Components.Where(a => a.IsOnFloor).Select(a => Keep(a.Mech))];
			if (mCell.Pickup is { } p && !mCell.UsingJawGripper)
			{	// the camera's field on the blank where its (first) picture is taken
				var f = p.Images.FirstOrDefault()?.Focus ?? BCellUtil.Outline(mCell.Tech)?.Bound.Midpoint ?? Point2.Zero;
				double w = p.ImagingSize.Width / 2, h = p.ImagingSize.Height / 2, t = mCell.Tech.Thickness;
				mCamera.Model = BendGeometry.Box(new Bound3(f.X - w, f.Y - h, t, f.X + w, f.Y + h, t + 1)).ToModel();
				mCamera.Xfm = p.ImagingPartXfm;
				kids.Add(Keep(mCamera));
			}
			mGripper = null;
			if (mCell.Tech.Settings.View.ShowBRobot.On())
			{
				kids.Add(mRobot);
				if (mCell.GripperBC is { } g) kids.Add(mGripper = new XfmVModel(g.Item.Name, Matrix3.To(Pose.TipCS), Keep(g.Mech)));
			}
			return kids;
		}

		/// <summary>The rail on the floor, the sled's post up to the shoulder, the upper arm, the forearm and the tool</summary>
		void DrawRobot()
		{
			var p = Pose;
			var arm = mCell.Arm;
			double x = p.Axes[0], a = p.Axes[1].D2R(), b = p.Axes[2].D2R(), floor = mCell.CellOrigin.Z;
			var shoulder = new Point3(x, arm.RailY, arm.RailZ);
			var elbow = shoulder + new Vector3(Math.Cos(b) * Math.Cos(a), Math.Cos(b) * Math.Sin(a), Math.Sin(b)) * arm.UpperArm;
			Lux.Color = Color32.Orange;
			if (arm.Limits is { Length: > 0 } l) Lux.Draw(EDraw.Lines, new Point3(l[0].Min, arm.RailY, floor), new Point3(l[0].Max, arm.RailY, floor));
			Lux.Draw(EDraw.LineStrip, new Point3(x, arm.RailY, floor), shoulder, elbow, p.WristPt, p.TipPt);
		}

		protected override void OnShow() => mCell.Tech.PWatch(OnTechPropChanged);
		protected override void OnHide() => mCell.Tech.PUnwatch(OnTechPropChanged);

		void OnTechPropChanged(object sender, EProp prop)
		{
			if (prop is EProp.Shape or EProp.SimRebuild or EProp.Components)
			{
				var old = mKids ?? [];
				mKids = MakeKids();
				foreach (var gone in old.Except(mKids)) gone.Removed(this);
				ChildAdded();
			}
			else if (prop == EProp.SimFrame && mGripper != null) mGripper.Xfm = Matrix3.To(Pose.TipCS);
			else if (prop != EProp.SimFrame) return;
			Redraw();
		}

		readonly BCellTech mCell;
		readonly VModel mRobot;
		readonly Mechanism mCamera = new("Camera") { SelectionProxy = new BCameraProxy() };
		XfmVModel mGripper;
		List<VModel> mKids;
		Dictionary<Mechanism, VModel> mCache = [];
	}
}
