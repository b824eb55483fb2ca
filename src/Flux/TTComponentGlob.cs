/*
 * Property panel for one component of a transfer cell. It exists only while the cell is being
 * edited and never for a gripper. Name and item are bound to the component; position and angle
 * rebuild the component's coordinate system and redraw. GetUI fills mItems, which Items then
 * reads, so GetUI must run before the item list is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Flux;

[Glob(Draw = true)]
class TTComponentGlob : Glob {
	TTComponent mComp;
	BCellItem[] mItems;

	private TTComponentGlob(TTComponent comp) : base(comp) {
		mComp = comp;
	}

	public static TTComponentGlob Make(TTComponent comp) {
		if (comp.Item is BGripper) {
			return null;
		}
		// Comparing with true also rejects a part that has no transfer tech.
		if (Part.Current.TransferTech?.Cell.Editing != true) {
			return null;
		}
		return new TTComponentGlob(comp);
	}

	public override void GetUI(List<GElement> set) {
		// Gripper items are left out of the snapshot that Items turns into choices.
		mItems = BCellItem.AllItems.Where(a => a is not BGripper).ToArray();
		set.Add(new GTextBox(EGTag.Name, mComp, nameof(TTComponent.Name)));
		set.Add(new GChoices(EGTag.Item, this, nameof(Item), nameof(Items)) { WideCombo = true });
		GTextBox.MakePair(set, this, EGTag.PositionXY, nameof(PositionX), -20000, 20000, 100, 4428, ",", EGTag.PositionY, nameof(PositionY), -20000, 20000, 100, 4428);
		set.Add(new GTextBox(EGTag.Angle, this, nameof(Rotate), -360, 360, 45));
		set.Add(new GButton(EGTag.Remove, Remove));
	}

	BCellItem Item {
		get => mComp.Item;
		set => mComp.Item = value;
	}

	void Remove() {
		Part.Current.TransferTech.Cell.Components.Remove(mComp);
		BHub.Selection = null;
	}

	public override void OnDraw() {
		CoordSystem ecs = CoordSystem.World;
		BCellUtil.DrawShiftVector(ecs, mComp.CS);
	}

	List<GChoiceItem> Items {
		get {
			Func<object, object> tt = BPalletGlob.RenderBCellItemTooltip;
			return mItems.Select(a => new GChoiceItem(a.Name, a, true, tt)).ToList();
		}
	}

	Point2 Position {
		get => (Point2)mComp.CS.Org;
		set {
			CoordSystem cs = mComp.CS;
			// Only X and Y change; the origin's Z and the axes are kept.
			mComp.CS = cs.WithOrg(Geo.P3(value.X, value.Y, cs.Org.Z));
			Redraw();
		}
	}

	double Rotate {
		get {
			Vector3 vx = mComp.CS.VecX;
			// The angle is that of the X axis in the XY plane, e.g. an X axis of (0,1) gives
			// Atan2(1,0).
			return Math.Atan2(vx.Y, vx.X);
		}
		set {
			// The orientation is replaced by a pure Z rotation of the world axes, so any tilt is
			// dropped; the origin is kept.
			CoordSystem ecs = CoordSystem.World * Matrix3.Rotation(EAxis.Z, value);
			mComp.CS = new CoordSystem(mComp.CS.Org, ecs.VecX, ecs.VecY);
			Redraw();
		}
	}

	double PositionX {
		get => Position.X;
		// Each coordinate setter reads the other one back, so only one coordinate changes.
		set => Position = Geo.P2(value, PositionY);
	}

	double PositionY {
		get => Position.Y;
		set => Position = Geo.P2(PositionX, value);
	}
}
