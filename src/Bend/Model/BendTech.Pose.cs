namespace Flux
{
	/// <summary>The part's pieces posed in the bending simulation and the part's place on the brake.</summary>
	public partial class BendTech
	{
		/// <summary>The part's place on the brake at the frame (the posed pieces times this stand on the machine)</summary>
		public Matrix3 PartSimXfm
		{
			get
			{
				var op = SimOp;
				if (op == null || Model?.Baseplane == null) return Matrix3.Identity;
				double turn = SimStep?.TurnAngle(mFrame.Lie) ?? 0;
				return Placement(op, Math.Abs(turn), Walk(op, turn.LieOn(op.StartTurnAngle, op.EndTurnAngle)));
			}
		}

		/// <summary>The pieces with the ops before op made (a hem's flattening after its pre-bend), op made to the share
		/// fr of its angle and the later ops flat; XfmToMC places them on the brake</summary>
		internal FPoseSheet PoseSheet(BendOp op, double fr)
		{
			if (Model?.Baseplane == null) return new FPoseSheet([]);
			var xfm = Walk(op, fr);
			var mc = Placement(op, Math.Abs(op.Angle * fr), xfm);
			return new FPoseSheet(xfm.ToDictionary(a => a.Key, a => new FPoseSheet.FPose(a.Value, a.Value * mc)));
		}

		/// <summary>The transform of each piece of the model: from the base plane out, each bend of an op turned by the
		/// angle made so far (a bend no op makes stays as modelled)</summary>
		Dictionary<Entity3, Matrix3> Walk(BendOp op, double fr)
		{
			int at = Ops.IndexOf(op);
			var made = new Dictionary<int, double>();
			for (int i = 0; i < Ops.Count; i++)
			{	var o = Ops[i];
				double a = o == op ? Math.Abs(o.Angle) * fr : i < at && !o.IsSkipped ? Math.Abs(o.Angle) : 0;
				foreach (var l in o.Lines)
					if (i <= at || !made.ContainsKey(l.UID)) made[l.UID] = a;
			}
			var xfm = new Dictionary<Entity3, Matrix3>();
			void Go(E3Thick t, Matrix3 m)
			{
				xfm[t] = m;
				foreach (var w in t.Windward)
				{
					if (w is E3Flex f)
					{
						double share = made.TryGetValue(f.BendlineUID, out var a) && f.Spine.Angle > 0 ? a / f.Spine.Angle : 1;
						var shift = Matrix3.Translation(f.Socket.VecY * (f.FlatLength * (1 - share)));
						var s = f.Socket * shift;
						var tail = s * Matrix3.Rotation(f.AxisPoint * shift, s.VecX, (f.IsUp ? 1 : -1) * f.Spine.Angle * share);
						xfm[f] = m;
						foreach (var p in f.Windward) Go(p, Matrix3.To(f.GetTailCS()).GetInverse() * Matrix3.To(tail) * m);
					}
					else Go(w, m);
				}
			}
			Go(Model.Baseplane, Matrix3.Identity);
			return xfm;
		}

		/// <summary>The part on the brake with op's bend (turned by the angle turn) over the die: its line along the
		/// table from the start of the op's span (the first end of its flexes: a notched line has one to a piece), the
		/// bend turning up, the two sides rising alike, the middle of its zone (the bend line) on the die's centre line, the
		/// op's gauged side behind the die (turned round if need be)</summary>
		Matrix3 Placement(BendOp op, double turn, Dictionary<Entity3, Matrix3> xfm)
		{
			var flex = Model.Flexes.FirstOrDefault(a => a.BendlineUID == op.Lines[0].UID);
			if (flex == null || !xfm.TryGetValue(flex, out var m)) return Matrix3.Identity;
			var flip = flex.IsUp ? Matrix3.Identity : Matrix3.Rotation(EAxis.X, Math.PI);
			var tilt = Matrix3.Rotation(EAxis.X, (flex.IsUp ? -1 : 1) * turn / 2);
			var round = op.TurnedRound ? Matrix3.Rotation(EAxis.Z, Math.PI) : Matrix3.Identity;
			var to = Matrix3.To(flex.Socket * m).GetInverse();
			double lo = op.Flexes.Where(xfm.ContainsKey).Min(f => Math.Min((f.Socket.Org * xfm[f] * to * round).X, ((f.Socket.Org + f.Socket.VecX * f.Length) * xfm[f] * to * round).X));
			var line = flex.Windward.FirstOrDefault(xfm.ContainsKey) is { } w ? (flex.Socket.Org * m).Midpoint(flex.GetTailCS().Org * xfm[w]) : flex.Socket.Org * m;
			return to * flip * tilt * round * Matrix3.Translation(new Vector3(op.MappingX + op.XFullSpan.Min - lo, -(line * to * flip * tilt * round).Y, 0));
		}
	}
}
