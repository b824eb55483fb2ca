namespace Flux
{
	/// <summary>The part's press-brake bending and the switch to the bending view.</summary>
	public partial class Part
	{
		/// <summary>The bending of the part (null until the part is switched to bending)</summary>
		public BendTech BendTech { get; set; }

		/// <summary>Makes the bending technology unless there is one made from the current flat (or always with ForceRetool or Rematerialized): the
		/// bend lines of the drawing (unfolded from the model first if needed, folded into it if there is none), collinear ones of the same angle and
		/// radius in one stroke, a hem with its pre-bend, tools from the machine's inventory (mc, default:
		/// BendMachine.Default) in one setup, and a valid order. Failed, with no bending left and a message unless Silent, if there are no
		/// bend lines or no press brake.</summary>
		public EResult DoSwitchToBending(EDoFlags flags = EDoFlags.None, BendMachine mc = null)
		{
			if (BendTech != null && !flags.HasFlag(EDoFlags.ForceRetool) && !flags.HasFlag(EDoFlags.Rematerialized)
				&& BendTech.Ops.All(a => a.Lines.All(l => Dwg?.Entities.Contains(l) == true)) && OutlineText() == mBentOutline)
				return EResult.OK;
			if (Dwg == null && !DoUnfold(flags))
				return EResult.Failed;
			mc ??= BendTech?.BMachine ?? BendMachine.Default;
			var lines = Dwg.Bendlines.Where(a => a.Kind is E2Bendline.EKind.Bend or E2Bendline.EKind.Prebend).ToList();
			if (mc == null || lines.Count == 0)
			{	if (!flags.HasFlag(EDoFlags.Silent))
					FX.Out(EOut.Warning, mc == null ? "There is no press brake installed." : "The part has no bends.");
				BendTech = null;									// its lines are gone: no bending to show or write (as ShowBending expects)
				return EResult.Failed;
			}
			DoSwitchTo3D();											// the view and its panels pose the folded model
			var tech = new BendTech(this, mc);
			foreach (var l in lines)
			{
				var op = tech.Ops.FirstOrDefault(a => tech.CanGroup([a, new BendOp(tech, [l])]));
				if (op != null) op.Lines.Add(l);
				else tech.Ops.Add(new BendOp(tech, [l]));
			}
			foreach (var hem in tech.Ops.Where(a => a.Kind == EBendKind.Flat).ToList())
				tech.AddPreBend(hem);
			var setup = new BendSetup(tech);
			foreach (var op in tech.Ops.Where(a => a.PrebendOf == null))
			{
				if (op.Setup != null) continue;
				op.DoAssignSetup(setup);
				if (op.PunchMounts.Any() && op.DieMounts.Any() && !op.ErrPunchSpan && !op.ErrDieSpan) continue;
				int err = 0;
				var die = setup.AddMount(BTool.EKind.Die, op, ref err);
				var punch = die == null ? null : setup.AddMount(BTool.EKind.Punch, op, ref err);
				if (punch == null && die != null) setup.Mounts.Remove(die);
				op.DoAssignSetup(setup);
			}
			foreach (var pre in tech.Ops.Where(a => a.PrebendOf != null))
				pre.DoAssignSetup(pre.PrebendOf.Setup, pre.PrebendOf.NStation);
			tech.AutoSequence();
			BendTech = tech;
			mBentOutline = OutlineText();							// the outline its depths, box and checks were measured on
			IsDirty = true;
			return EResult.OK;
		}

		/// <summary>The drawing's outline (its plines on the part's layers) in the part file's lines, not the bend lines the
		/// bending view edits.</summary>
		string OutlineText() => string.Join("\n", FlatText().Split('\n').Where(a => a.StartsWith("PLINE|")
			&& Dwg.Layers.ElementAtOrDefault(int.Parse(a.Split('|')[1]))?.IsGeometry != false)	// as E2PlinesStd (a hidden layer's are not)
			.Select(a => a.Split('|', 4)[3]));						// their shapes (not a colour, nor a layer's place in the list)

		string mBentOutline;
	}
}
