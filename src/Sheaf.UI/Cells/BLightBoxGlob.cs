/*
 * Shows a backlit light box component: the tooltip gives its name, aperture width × height and
 * height, and the panel only offers a link up to the part-on-light-box view while simulating the
 * cell's pickup to its LiftAbort phase.
 */
using System.Collections.Generic;

namespace Flux;

class BLightBoxGlob : BCellGlob
{
	readonly BCPickup mPickup;
	readonly BLightBox mBox;

	BLightBoxGlob(BCComponent comp, BLightBox box) : base(comp.Owner, comp)
	{
		mBox = box;
		mPickup = comp.Owner.Pickup;
	}

	public override void GetTips(List<GElement> set)
	{
		var aperture = mBox.Aperture;
		GInfo.Multiple(set,
			       EGTag.Name, mBox.Name,
			       EGTag.Size2, $"{aperture.Width.ToS(0)} x {aperture.Height.ToS(0)}",
			       EGTag.Height, mBox.Size.Z.ToS(0));
	}

	public override void GetUI(List<GElement> set)
	{
		Header(1173);
		Navigate(GNavigate.EDir.Up, EGTag.EditPickup2, new BCPartOnLBProxy(mCell), 1174);
		mTech.SimulateTo(mPickup, EBPhase.LiftAbort, 1);
	}

	public static BLightBoxGlob Make(BCComponent comp)
	{
		// Any other component, or a light box that is not a backlight, gets no glob.
		if ( comp.Item is BLightBox box && comp.IsBacklight )
			return new BLightBoxGlob(comp, box);
		return null;
	}
}
