namespace Flux
{
	public partial class BCellTech
	{
		/// <summary>Adds a regrip before op (PostBend: right after the bend before it, at the brake; op null: after the
		/// last bend): at the station, at the clamp or during the bend (the flavor); align puts the part's grip centre on
		/// the station's centre. The stages are rebuilt.</summary>
		public BCRegrip AddRegrip(BendOp op, BCRegrip.EFlavor flavor, bool align)
		{
			var rg = new BCRegrip(this, flavor != BCRegrip.EFlavor.PostBend ? op : op == null ? Tech.LastOp : op.PrevOp, flavor == BCRegrip.EFlavor.PostBend)
			{
				Flavor = flavor == BCRegrip.EFlavor.PostBend ? BCRegrip.EFlavor.Clamp : flavor,
				// not aligned: the part's grip centre stays at the brake's centre (X 0), off the station's centre
				PartOnStnCenter = align || RegripStns.FirstOrDefault() is not { } stn ? Point3.Zero : new Point3(-stn.Pos.X, 0, 0),
			};
			Regrips.Add(rg);
			Tech.CodeDirty = true;
			Tech.PFire(EProp.SimRebuild);
			return rg;
		}
	}
}
