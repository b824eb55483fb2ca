/*
 * Supplies hover tips for a mount's sensor disk: the pair's two disk names, its angle and
 * unit-scaled thickness ranges for the material, the sim op's angle, and the flange length at that
 * angle.
 */
using System.Collections.Generic;

namespace Flux;

class SensorDiskGlob : Glob {
	private readonly BendMount		mMount;

	public SensorDiskGlob(SensorDiskProxy proxy) : base(proxy)
		=> mMount = proxy.Mount;

public override	void		GetTips(List<GElement> set) {
	BSensorPair? sp = mMount.SensorPair;
	// A mount without a sensor pair shows no tips.
	if (sp == null)
		return;

	double ud = UI.UnitScale;
	BSensorPair.Range range = sp.GetRange(((Tech) mMount.Setup.Owner).Owner.Info.Material);
	double kzAngle = mMount.Setup.Owner.SimOp!.IntAngle;
	Infos(616.XL(), sp.Disks[0].Name, 617.XL(), sp.Disks[1].Name,
		EGTag.AngleD, $"{range.Angle.Min}° ~ {range.Angle.Max}°", EGTag.Thickness, $"{(range.Thickness.Min*ud).ToS(2)} ~ {(range.Thickness.Max*ud).ToS(2)}",
		EGTag.BendAngle, kzAngle);
	set.Add(new GInfo(618.XL(), EGTag.Length, sp.GetFlange(kzAngle.R2D())));
	}
}
