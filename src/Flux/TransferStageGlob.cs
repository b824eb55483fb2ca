/*
 * Tooltip panel for a transfer stage. Robot stages always get one, and other stages only while
 * picking for a tooltip. It names the robot used and the source and target shelves, or one
 * equipment line when both are the same shelf.
 */
using System.Collections.Generic;
namespace Flux;

class TransferStageGlob : Glob {
	TransferStage mStage;

	private TransferStageGlob(TransferStage stage) : base(stage) {
		mStage = stage;
	}

	public static TransferStageGlob Make(TransferStage stage) {
		// Non-robot stages yield null outside tooltip picking.
		if (!Hub.PickingForTooltip && stage.Kind != TransferStage.EKind.Robot) {
			return null;
		}
		return new TransferStageGlob(stage);
	}

	public override void GetTips(List<GElement> set) {
		string GetShelfName(TransferPos pos) {
			// Index and reposition tables get a label appended after the shelf name.
			string aux = pos.Kind switch {
				TransferPos.EKind.IndexTable => $" ({4449.XL()})",
				TransferPos.EKind.RepoTable => $" ({4450.XL()})",
				_ => "",
			};
			return pos.Shelf.Name + aux;
		}
		TransferCell cell = mStage.Tech.Cell;
		set.Add(new GHeader(mStage.Kind.XL()));
		if (mStage.Kind == TransferStage.EKind.Robot) {
			set.Add(new GInfo(EGTag.Robot, mStage.UseRobot2 ? cell.Robot2Name : cell.Robot1Name));
		}
		// Matching shelves collapse into a single Equipment line.
		if (mStage.A.Shelf != mStage.B.Shelf) {
			set.Add(new GInfo(EGTag.From, GetShelfName(mStage.A)));
			set.Add(new GInfo(EGTag.To, GetShelfName(mStage.B)));
		} else {
			set.Add(new GInfo(EGTag.Equipment, GetShelfName(mStage.A)));
		}
	}
}
