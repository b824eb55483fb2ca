using Flux.Internal;

namespace Flux
{
	public partial class FoldTech
	{
		/// <summary>The gap the jaw may leave at each end of a side (mm)</summary>
		public const double JawEndGap = 20;

		#region Sides and stages
		/// <summary>Finds the sides: the bends leaving the base plane grouped by their edge line, each with the bends
		/// further out on its flanges. The sides are named A, B, ... round the base starting at the front, and folded
		/// in that order, the folds furthest out first.</summary>
		void BuildSections()
		{
			Sections.Clear();
			var b = Model?.Baseplane;
			if (b == null) return;
			var inv = b.InvXfm;
			var groups = new List<(double Theta, double Offset, List<E3Flex> Flexes)>();
			foreach (var f in SheetLinks.Side([b]).SelectMany(p => p.Windward.OfType<E3Flex>()))   // its pieces beside it too (a flange a notch splits)
			{
				var o = f.Socket.Org * inv;
				var n = f.Socket.VecY * inv;
				double theta = Math.Atan2(n.Y, n.X), off = o.X * n.X + o.Y * n.Y;
				int i = groups.FindIndex(g => Math.Abs(Geo.NormalizeAngle(g.Theta - theta)) < 1e-3 && Math.Abs(g.Offset - off) < 0.5);
				if (i < 0) groups.Add((theta, off, [f]));
				else groups[i].Flexes.Add(f);
			}
			// round the base from the front (-Y), counter-clockwise; on one direction the outer edge first
			static double Round(double theta) => (Geo.NormalizeAngle(theta + Math.PI / 2) + 2 * Math.PI + 1e-6) % (2 * Math.PI);
			var dirs = groups.Select(g => Round(g.Theta)).Distinct(new Tol()).OrderBy(a => a).ToList();
			foreach (var g in groups.OrderBy(g => Round(g.Theta)).ThenByDescending(g => g.Offset))
			{
				int d = dirs.FindIndex(a => Math.Abs(a - Round(g.Theta)) < 1e-3);
				int k = groups.Count(h => Math.Abs(Round(h.Theta) - Round(g.Theta)) < 1e-3);
				string name = ((char) ('A' + d)).ToString() + (k > 1 ? (Sections.Count(s => s.Name[0] == 'A' + d) + 1).ToString() : "");
				var ends = g.Flexes.SelectMany(f => new[] { f.Socket.Org * inv, (f.Socket.Org + f.Socket.VecX * f.Length) * inv })
								   .Select(p => new Point2(p.X, p.Y)).ToList();
				var along = new Vector2(-Math.Sin(g.Theta), Math.Cos(g.Theta));
				var pa = ends.MinBy(p => p.X * along.X + p.Y * along.Y);
				var pb = ends.MaxBy(p => p.X * along.X + p.Y * along.Y);
				var sec = new FoldSection(this, name, g.Theta, pa, pb);
				var ops = new List<FoldOp>();
				foreach (var f in g.Flexes)
					Collect(sec, f, ops);
				sec.Ops.AddRange(ops.OrderByDescending(a => a.Depth).ThenBy(a => (a.Flex.Socket.Org * inv - new Point3(pa.X, pa.Y, 0)).Dot(new Vector3(along.X, along.Y, 0))));
				Sections.Add(sec);
			}
		}

		void Collect(FoldSection sec, E3Flex f, List<FoldOp> ops)
		{
			ops.Add(new FoldOp(this, sec, f));
			foreach (var p in SheetLinks.Side(f.Windward))
				foreach (var g in p.Windward.OfType<E3Flex>())
					Collect(sec, g, ops);
		}

		sealed class Tol : IEqualityComparer<double>
		{
			public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-3;
			public int GetHashCode(double a) => 0;
		}

		/// <summary>Makes the sequence of folds and the stages again from the sides' order, and checks them</summary>
		internal void Rebuild()
		{
			Ops = Sections.SelectMany(a => a.Ops).ToList();
			Loading = new FLoadStage(this);
			Unloading = new FUnloadStage(this);
			Rotations = [];
			var stages = new List<FSimStage> { Loading };
			var nav = new List<FSimStage> { Loading };
			FoldSection prev = null;
			foreach (var s in Sections)
			{
				if (!s.IsSkipped && prev != null && Math.Abs(Geo.NormalizeAngle(s.Centering.Theta - prev.Centering.Theta)) > 1e-6)
				{
					var r = new FRotateStage(this, prev, s);
					Rotations.Add(r);
					stages.Add(r);
					nav.Add(r);
				}
				stages.AddRange(s.Ops.Where(a => !a.IsSkipped));
				nav.AddRange(s.Ops);
				if (!s.IsSkipped) prev = s;
			}
			stages.Add(Unloading);
			Stages = [.. stages];
			NavStages = [.. nav, Unloading];
			Ops.ForEach(a => a.ResetSteps());
			Simulate();
			if (mFrame != null && !Stages.Contains(mFrame.Stage)) mFrame = null;
			CodeDirty = true;
			PFire(EProp.SimRebuild);
		}

		/// <summary>Runs the checks of every stage</summary>
		internal void Simulate()
		{
			var was = NavStages.Select(a => a.State).ToList();
			foreach (var op in Ops) op.Check();
			var bnd = Model?.Baseplane?.TrueShape.FirstOrDefault()?.Bound;
			Loading.RawState = bnd != null && Math.Min(bnd.Value.Width, bnd.Value.Height) > FMachine.TableLength ? EFStatus.TooLong : EFStatus.None;
			if (!was.SequenceEqual(NavStages.Select(a => a.State))) mIStages = null;	// found otherwise: the navigator shows the stages anew
		}

		/// <summary>Puts the sides in the order asked (sides not named keep their order after those named) with the
		/// turn-overs asked, and makes the stages again</summary>
		public void Retool(FoldSeqRequest req)
		{
			if (req.UseThisSolution != null) ApplySolution(req, req.UseThisSolution);
			var order = req.Sides.Select(a => a.Section).Where(Sections.Contains).Distinct().ToList();
			foreach (var side in req.Sides.Where(a => Sections.Contains(a.Section)))
				side.Section.Flipped = side.Flipped;
			order.AddRange(Sections.Where(a => !order.Contains(a)));
			Sections.Clear();
			Sections.AddRange(order);
			Rebuild();
		}
		#endregion

		#region Tooling
		/// <summary>The length of jaw the inventory makes up for the side (the longest not over the side's length)</summary>
		public double ENWLengthOf(FoldSection s) => ENWToolName is { } n ? FMachine.GetComposableLength(n, "ENW", s.Length) : s.Length;

		/// <summary>Can the jaw be made up for the side, leaving no more than JawEndGap at each end? (always, for a
		/// machine with a fixed jaw)</summary>
		public bool HasENWComposition(FoldSection s) => ENWToolName == null || ENWLengthOf(s) >= s.Length - 2 * JawEndGap - 1e-6;
		#endregion

		#region Poses
		/// <summary>The part with the fold op made to the share lie, the folds before it done and later ones flat, placed
		/// on the machine: the side's flanges to the front (+Y), the op's bend line on the blade line (y = 0), the side
		/// centred on x = 0, the sheet on the table (z = 0)</summary>
		internal FPoseSheet Pose(FoldOp op, double lie)
		{
			var b = Model.Baseplane;
			int at = Ops.IndexOf(op);
			var frac = new Dictionary<E3Flex, double>();
			for (int i = 0; i < Ops.Count; i++)
			{
				// a bend pre-bent by one fold and finished by another: the furthest it got
				var o = Ops[i];
				double v = o == op ? (o.PreBend != null ? Math.Max(lie, o.PreBendShare) : lie) : i < at && !o.IsSkipped ? (o.PostBend != null ? o.PreBendShare : 1) : 0;
				if (o == op || !frac.TryGetValue(o.Flex, out var had) || v > had) frac[o.Flex] = v;
			}
			var xfm = new Dictionary<Entity3, Matrix3>();
			void Walk(E3Thick t, Matrix3 m)
			{
				xfm[t] = m;
				foreach (var w in t.Windward)
				{
					if (w is E3Flex f)
					{
						double fr = frac.TryGetValue(f, out var v) ? v : 1;
						var r = Matrix3.To(f.GetTailCS()).GetInverse() * Matrix3.To(PartTail(f, fr));
						xfm[f] = m;
						foreach (var p in f.Windward) Walk(p, r * m);
					}
					else Walk(w, m);
				}
			}
			Walk(b, Matrix3.Identity);

			var s = op.Section;
			var toBase = b.InvXfm;
			var n = new Vector3(Math.Cos(s.Theta), Math.Sin(s.Theta), 0);
			var flip = s.Flipped ? Matrix3.Rotation(Point3.Zero, n, Math.PI) * Matrix3.Translation(new Vector3(0, 0, op.Flex.Thickness)) : Matrix3.Identity;
			var turn = Matrix3.Rotation(EAxis.Z, s.Centering.Theta);
			var place = toBase * flip * turn;
			var line = op.Flex.Socket.Org * xfm[op.Flex] * place;
			var mid = new Point3((s.A.X + s.B.X) / 2, (s.A.Y + s.B.Y) / 2, 0) * flip * turn;
			var mc = place * Matrix3.Translation(new Vector3(-mid.X, -line.Y, 0));
			return new FPoseSheet(xfm.ToDictionary(a => a.Key, a => new FPoseSheet.FPose(a.Value, a.Value * mc)));
		}

		/// <summary>Where the bend's windward side starts when the bend is made to the share fr: the bend zone is
		/// unrolled by the rest (1 - fr) of its flat width and turned by fr of the angle</summary>
		static CoordSystem PartTail(E3Flex f, double fr)
		{
			var shift = Matrix3.Translation(f.Socket.VecY * (f.FlatLength * (1 - fr)));
			var s = f.Socket * shift;
			return s * Matrix3.Rotation(f.AxisPoint * shift, s.VecX, (f.IsUp ? 1 : -1) * f.Spine.Angle * fr);
		}
		#endregion
	}
}
