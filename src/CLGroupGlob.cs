/*
 * Gives a placed group of parts a tool panel and a click-driven editor for microjoints on its
 * twinline path. GetUI adds buttons that call straight into the CLGroup, and disables all of them
 * when CLG.IsTIO is false. Left-click chooses a point, which is then drawn as a marker.
 * Right-click turns that point into an added or removed microjoint. Mouse positions go into the
 * part frame through the placement's inverse transform, and the marker goes back out through its
 * forward transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux;

[Glob(Draw = true, Mouse = EMouse.LeftDown | EMouse.RightDown, RedrawOnZoom = true)]
internal class CLGroupGlob : Glob
{
	internal record CLGroupPlacement(FlatArranger.Placement Pcmt);

	private record ClickPoint(Point2 Pt, bool AddMJ);

	public readonly CLGroup CLG;

	public readonly FlatArranger.Placement Pcmt;

	private ClickPoint mCurrentPt;

	public CLGroupGlob(CLGroupPlacement clgPcmt)
		: base(clgPcmt)
	{
		// The 'as' cast gives null when the placement's tech is not a CLGroup, and every later
		// member dereferences CLG without a check.
		CLG = clgPcmt.Pcmt.OriginalTech as CLGroup;
		Pcmt = clgPcmt.Pcmt;
	}

	public override void GetUI(List<GElement> set)
	{
		set.Add(new GHeader(EGTag.TwinlineTooling));
		IList<GElement> list = set;
		GElement[] obj = new GElement[5]
		{
			null,
			null,
			null,
			null,
			null
		};
		GButton gButton = new GButton(EGTag.OnePiece, MakeOnePiece);
		string text = ((object)(XString)6441).XL();
		gButton.ToolTip = text;
		obj[0] = gButton;
		GButton gButton2 = new GButton(EGTag.OnePieceFree, MakeOnePieceFree);
		text = ((object)(XString)6447).XL();
		gButton2.ToolTip = text;
		obj[1] = gButton2;
		GButton gButton3 = new GButton(EGTag.StdFinishing, CLG.ApplyStdFinishingRules);
		text = ((object)(XString)6442).XL();
		gButton3.ToolTip = text;
		obj[2] = gButton3;
		GButton gButton4 = new GButton(EGTag.MicrojointAllIslands, CLG.MicrojointAllIslands);
		text = ((object)(XString)6443).XL();
		gButton4.ToolTip = text;
		obj[3] = gButton4;
		GButton gButton5 = new GButton(EGTag.ClearFinishing, CLG.ClearAllFinishings);
		text = ((object)(XString)6444).XL();
		gButton5.ToolTip = text;
		obj[4] = gButton5;
		list.AddM(obj);
		// Scans every button already in set, including any added before this call, and puts the
		// disabled-reason text above each existing tooltip.
		foreach (GButton item in set.OfType<GButton>())
		{
			if (!CLG.IsTIO)
			{
				item.Disabled = true;
				item.ToolTip = ((object)(XString)6446).XL() + Environment.NewLine + Environment.NewLine + item.ToolTip?.ToString();
			}
		}
		set.Add(new GNavigate(GNavigate.EDir.Up, EGTag.TwinlinePlacement, SelectPlacement));
	}

	protected override void OnAttach()
	{
		base.OnAttach();
		// Picking stays off for as long as this glob is attached, and OnDetach turns it back on.
		Lux.DisablePick = true;
		GlobHost.ShowPrompt(((object)(XString)6445).XL());
	}

	protected override void OnDetach()
	{
		base.OnDetach();
		Lux.DisablePick = false;
		GlobHost.ShowPrompt(null);
	}

	public override void OnDraw()
	{
		if (mCurrentPt != null)
		{
			Lux.Layer = ELayer.Snap;
			// A circle marks a pending add and a cross a pending removal. The size is divided by
			// PixelsPerMM so the marker keeps its on-screen size, which is why the attribute asks
			// for RedrawOnZoom.
			Lux.DrawMarker(mCurrentPt.AddMJ ? EMarker2D.Circle : EMarker2D.Cross, new CoordSystem((mCurrentPt.Pt * Pcmt.Xfm).ToPoint3()), 2.0 / Lux.UIScene.PixelsPerMM, atTop: false);
		}
	}

	public override void OnMouseOverVM(EMouse em)
	{
		// The mouse is taken into the part frame so distances compare with CLG's points, which are
		// in that frame.
		Point2 ptMouse = GLMouse.Pos2D * Pcmt.InvXfm;
		if (em == EMouse.LeftDown)
		{
			Redraw();
			// An existing microjoint wins over the path: the nearest one by squared distance is
			// chosen for removal if it lies inside the pick box.
			Point2 point2 = CLG.GetTwinlineMicrojointPoints().MinByOrDefault((Point2 a) => ptMouse.DistToSq(a));
			if (!point2.IsNil && point2.DistTo(ptMouse) < FX.PickBoxF)
			{
				mCurrentPt = new ClickPoint(point2, AddMJ: false);
				return;
			}
			// Otherwise the nearest path point inside the pick box becomes an add candidate, and a
			// miss clears the choice.
			Point2 point3 = CLG.GetClosestPointOnTwinlinePath(ptMouse);
			if (point3.DistTo(ptMouse) < FX.PickBoxF)
			{
				mCurrentPt = new ClickPoint(point3, AddMJ: true);
			}
			else
			{
				mCurrentPt = null;
			}
		}
		else if (em == EMouse.RightDown)
		{
			// Right-click commits the pending point and marks the event handled; with nothing
			// pending it clears the selection instead.
			if (mCurrentPt != null)
			{
				if (mCurrentPt.AddMJ)
				{
					CLG.AddMicrojointAt(mCurrentPt.Pt);
				}
				else
				{
					CLG.RemoveMicrojointAt(mCurrentPt.Pt);
				}
				Undo.Mark(((object)(XString)6481).XL());
				GLMouse.Handled = true;
			}
			else
			{
				BHub.ClearSelection();
			}
		}
	}

	private void MakeOnePiece()
	{
		CLG.MakeOnePiece();
	}

	private void MakeOnePieceFree()
	{
		// Same action as MakeOnePiece, but passes forceMakeContiguous as false.
		CLG.MakeOnePiece(forceMakeContiguous: false);
	}

	private void SelectPlacement()
	{
		BHub.Selection = Pcmt;
	}
}
