namespace Flux
{
	/// <summary>The bending scene: the part's cross-section through the bend being made, posed at the frame (each flange
	/// turned by the angles of the parallel bends made so far), drawn at both ends of the part along the table; as
	/// children the mounts of the simulated op's setup, the brake (its backgauge fingers), its tables, bending aids and
	/// angle lasers (nodes whose SelectionProxy a pick selects), the part's pieces posed at the frame, and the robot cell
	/// (in its own stages too). Z is the height over the beam (the die top at the op's DieHeight).</summary>
	public class BendTechVM : VModel
	{
		public BendTechVM(BendTech tech) : base(tech) => mTech = tech;

		/// <summary>Where the ram (the punches' beam) is over the beam at the frame shown (mm): the die top, the opening
		/// and the punch</summary>
		public double RamPosition => (mTech.SimOp?.DieHeight ?? 0) + mTech.PoseAt(mTech.Frame).Opening + (mTech.SimOp?.PunchHeight ?? 0);

		protected override void OnShow()
		{
			mTech.PWatch(OnTechPropChanged);
			BHub.SelectionFilter = mFilter = Select;
		}
		protected override void OnHide()
		{
			mTech.PUnwatch(OnTechPropChanged);
			if (BHub.SelectionFilter == mFilter) BHub.SelectionFilter = null;
		}

		/// <summary>What a pick in the view selects: a machine part's panel object (its SelectionProxy), the bend a piece of
		/// the part's bend is made by (a flat piece: the bend simulated)</summary>
		object Select(object o) => o switch {
			List<object> list		=> list.Select(Select).ToList(),
			Mechanism { SelectionProxy: { } p } => p,
			E3Flex f				=> mTech.Ops.FirstOrDefault(a => a.Flexes.Contains(f)) ?? mTech.SimOp ?? o,
			E3Plane					=> mTech.SimOp ?? o,
			_						=> mCache.Values.Select(a => a is XfmVModel x ? x.Child : a).OfType<MechanismVM>().SelectMany(a => a.Mech.EnumTree).Select(a => a.SelectionProxy)
										 .FirstOrDefault(p => p != null && p.Equals(o)) ?? o };	// a panel's own proxy: the node's, which its drag looks for

		public override VModel GetChildVM(int n)
		{
			mKids ??= MakeKids();
			return n < mKids.Count ? mKids[n] : null;
		}

		List<VModel> MakeKids()
		{
			var old = mCache;
			mCache = [];
			VModel Keep(object key, Func<VModel> make) => mCache[key] = old.TryGetValue(key, out var vm) ? vm : make();
			void Part(string name, Bound3 box, object proxy, Matrix3 xfm)
				=> ((MechanismVM)Keep(name, () => MechanismVM.Make(new Mechanism(name, BendGeometry.Box(box).ToModel()) { SelectionProxy = proxy }))).Mech.Xfm = xfm;

			if (mTech.Cell is { } cell) Keep(cell, () => new BCellVM(cell));
			var op = mTech.SimOp;
			var bm = mTech.BMachine;
			var view = mTech.Settings.View;
			_ = mTech.SimBGMinder;
			if (bm == null || op == null) return [.. mCache.Values];
			foreach (var m in op.Setup?.Mounts ?? []) Keep(m, () => new BendMountVM(m));
			Keep(mTech.SimMechanism, () => MechanismVM.Make(mTech.SimMechanism));
			double half = bm.TableLength / 2, die = op.DieHeight;
			Part("Table", new Bound3(-half, -60, -100, half, 60, 0), new BendTableProxy(mTech), Matrix3.Identity);
			if (view.ShowBendAid.On())
			{	Part("SSTable", new Bound3(-300, -400, -30, 300, 0, 0), new SSTableProxy(mTech), Matrix3.Translation(new Vector3(0, op.SSTablePos.Y, op.SSTablePos.Z)));
				for (int i = 0; i < bm.BACount; i++)
				{	var t = bm.BendAids[i].Table;
					Part($"BA{i + 1}", new Bound3(t.XMin, t.YMin, -50, t.XMax, t.YMax, 0), new BendAidProxy(mTech, i), Matrix3.Translation(new Vector3(op.BAPos[i].X, 0, die + op.BAPos[i].Z)));
				}
			}
			foreach (var c in op.Setup?.ClampProxies ?? [])					// the clamps under the ram, picked for ClampProxyGlob (its ClampDragger)
				((XfmVModel)Keep(c, () => new XfmVModel("Clamp", Matrix3.Identity, MechanismVM.Make(new Mechanism("Clamp", BendGeometry.Box(bm.ClampMesh.Bound).ToModel()) { SelectionProxy = c }), c)))
					.Xfm = Matrix3.Translation(new Vector3(op.Setup.ClampPos[c.Id], 0, RamPosition));
			if (bm.HasACBLaser && view.ShowBACBLaser.On())
			{	var b = bm.ACBLaser.Bound;
				var phase = op.ACB.IsLaserActive ? (ELCBPhase)op.ACB.ShownMeasure : ELCBPhase.PreMeasure;
				foreach (var which in new[] { ELCBWhich.Front, ELCBWhich.Back })
					Part($"ACB{which}", which == ELCBWhich.Front ? new Bound3(b.XMin, b.YMin, b.ZMin, b.XMax, b.YMin + 60, b.ZMax) : new Bound3(b.XMin, b.YMax - 60, b.ZMin, b.XMax, b.YMax, b.ZMax),
						 new ACBSelectProxy(mTech, which), Matrix3.Translation(new Vector3(op.ACB.GetPosition(phase, which), 0, die)));
			}
			if (mTech.Model != null && mTech.SimStage is BendOp)				// in a cell stage the robot holds the part
			{	var sheet = op.GetPoseSheet((mTech.SimStep as BendOp.Step)?.BendLie(mTech.Frame.Lie) ?? 0);
				foreach (var e in sheet.Entities)
					((XfmVModel)Keep(e, () => new XfmVModel(e.ToString(), Matrix3.Identity, Entity3VM.Make(e)))).Xfm = sheet[e].XfmToMC * Matrix3.Translation(new Vector3(0, 0, die));
			}
			return [.. mCache.Values];
		}

		public override void Draw()
		{
			if (mTech.SimStage is not BendOp op) return;						// in a cell stage the robot holds the part
			var pose = mTech.PoseAt(mTech.Frame);
			var section = Section(op, pose.Angles);
			var xs = mTech.OutlinePts.Select(a => op.MappingX + op.ToTableX(a)).DefaultIfEmpty(0).ToList();
			Lux.Color = Color32.Blue;
			foreach (var x in new[] { xs.Min(), xs.Max() })
				Lux.Draw(EDraw.LineStrip, section.Select(a => new Point3(x, a.X, op.DieHeight + a.Y)));
		}

		/// <summary>The cross-section (across, up) through op's bend line at the die centre: from the line outwards on
		/// each side to the part's edge, turning at each parallel bend by its posed angle (op's own half to each side)</summary>
		public List<Point2> Section(BendOp op, double[] angles)
		{
			var n = new Vector2(-op.Dir.Y, op.Dir.X);
			var o = op.Lines[0].Pts[0];
			var across = mTech.OutlinePts.Select(p => (p - o).Dot(n)).DefaultIfEmpty(0).ToList();
			var bends = mTech.Ops.Select((a, i) => (S: (a.Lines[0].Pts[0] - o).Dot(n), A: angles.ElementAtOrDefault(i), Op: a))
								 .Where(a => a.Op != op && Math.Abs(a.Op.Dir.Dot(op.Dir)) > 0.999).ToList();
			double half = angles.ElementAtOrDefault(mTech.Ops.IndexOf(op)) / 2;
			List<Point2> Chain(int side)
			{
				var pts = new List<Point2> { new(0, 0) };
				double heading = half, s0 = 0;
				foreach (var b in bends.Where(a => a.S * side > 1e-6).OrderBy(a => Math.Abs(a.S)).Append((S: side > 0 ? across.Max() : across.Min(), A: 0.0, Op: null)))
				{
					double len = Math.Abs(b.S - s0);
					var last = pts[^1];
					pts.Add(new(last.X + side * len * Math.Cos(heading), last.Y + len * Math.Sin(heading)));
					heading += b.A;
					s0 = b.S;
				}
				return pts;
			}
			var left = Chain(-1);
			left.Reverse();
			return [.. left, .. Chain(1).Skip(1)];
		}

		void OnTechPropChanged(object sender, EProp prop)
		{
			if (prop is not (EProp.SimFrame or EProp.SimRebuild or EProp.Validate or EProp.Positions)) return;
			var old = mKids ?? [];
			mKids = MakeKids();
			foreach (var gone in old.Except(mKids)) gone.Removed(this);
			ChildAdded();
			Redraw();
		}

		readonly BendTech mTech;
		List<VModel> mKids;
		Dictionary<object, VModel> mCache = [];
		Func<object, object> mFilter;
	}
}
