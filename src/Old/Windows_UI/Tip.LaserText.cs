/*
 * Gives a laser text step its property panel, its hover tooltip, a hover marker and drag-to-move.
 * Mouse-over records the hover point only while the cursor is inside the text's box. A left press
 * after that starts a Dragger, and OnDraw marks the hover point. Panel, hover and drag work only
 * for steps without a placement. The property setters and the Dragger mark the text as
 * user-modified whenever they change it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
	[Glob(Draw = true, Mouse = EMouse.Over | EMouse.LeftDown)]
	class LaserTextGlob : CutStepGlob
	{
		private readonly LaserText mCut;

		// The location where user hovers.
		private Point2 mPtDragFeedback = Point2.Nil;

		public LaserTextGlob(LaserText lt, IStepCollection tech, FlatArranger.Placement pcmt)
			: base(lt, tech, pcmt)
		{
			mCut = lt;
		}

		public LaserTextGlob(LaserTextVM ltvm)
			: this(ltvm.Cut, ltvm.Tech, ltvm.TechPcmt)
		{
		}

		public override void GetUI(List<GElement> set)
		{
			//Allow edit only at top-Level Glob
			if (mTechPcmt != null)
				return;

			set.Add(new GHeader(EGTag.LaserText));
			if (mTechPcmt == null)
				set.Add(new GButton(EGTag.Delete, Delete));
			// The strings name properties in the GLOB properties region, so renaming one of those
			// properties means changing its string too.
			set.Add(new GTextBox(EGTag.Text, this, "Text1"));

			//Allow edit only at top-Level Glob
			if (mTechPcmt == null)
			{
				set.Add(new GTextBox(EGTag.Angle, this, "Angle", -2 * Math.PI, 2 * Math.PI, 5));
				set.Add(new GTextBox(EGTag.Height, this, "Height", 2, 999, 1));
				set.Add(new GTextBox(EGTag.TextXPosition, this, "X", double.MinValue, double.MaxValue, 1));
				set.Add(new GTextBox(EGTag.TextYPosition, this, "Y", double.MinValue, double.MaxValue, 1));
			}
			set.Add(new GSelection(EGTag.SelectAllText, SelectAllText));
		}

		public override void GetTips(List<GElement> set)
		{
			set.Add(new GHeader(EGTag.LaserText));
			GInfo.Multiple(set,
				EGTag.Text, mCut.Text ?? "",
				EGTag.Angle, mCut.Angle,
				EGTag.Height, mCut.FontHeight);
		}

		public override void OnDraw()
		{
			//Draw a marker at user hover position
			if (!mPtDragFeedback.IsNil)
			{
				Lux.Layer = ELayer.Accessory3dMark;
				// The marker size is 2.0 divided by PixelsPerMM, so it keeps the same size on
				// screen at any zoom.
				Lux.DrawMarker(EMarker2D.Plus, new CoordSystem(mPtDragFeedback.ToPoint3(0), mPtDragFeedback.MoveX(1).ToPoint3(0), mPtDragFeedback.MoveY(1).ToPoint3(0)), 2.0 / Lux.UIScene.PixelsPerMM, false);
			}
		}

		public override void OnMouseOverVM(EMouse em)
		{
			if (mTechPcmt != null) /* seuls les découpes de niveau technologie*/
				return;

			//Press mouse after hovering to get a move object
			if (em == EMouse.LeftDown
				&& !mPtDragFeedback.IsNil)
			{
				new Dragger(mCut, this);
				GLMouse.Handled = true;
			}
			//Hover position
			else if (em == EMouse.Over)
			{
				Point2 pt = GLMouse.Pos2D;
				if (mTechPcmt != null)
					pt *= mTechPcmt.InvXfm;
				// The box at offset 0 is built relative to the text and moved to its position
				// before the containment test.
				if (mCut.GetBoxPline(0).Move(mCut.Position.X, mCut.Position.Y).Contains(pt, 0) == EContainment.Yes)
					mPtDragFeedback = pt;
				else
					mPtDragFeedback = Point2.Nil;
				Redraw();
			}
		}
		#region GLOB properties
		/// <summary>
		/// Each setter writes, and sets UserModified, only when the value differs by EQ, so
		/// entering the same value again leaves the flag alone.
		/// </summary>
		public double Angle
		{
			get { return mCut.Angle; }
			set
			{
				if (!mCut.Angle.EQ(value))
				{
					mCut.Angle = value;
					mCut.UserModified = true;
				}
			}
		}

		public float Height
		{
			get { return mCut.FontHeight; }
			set
			{
				if (!mCut.FontHeight.EQ(value))
				{
					mCut.FontHeight = value;
					mCut.UserModified = true;
				}
			}
		}

		public string Text1
		{
			get { return mCut.Text; }
			set
			{
				if (mCut.Text != value)
				{
					mCut.Text = value;
					mCut.UserModified = true;
				}
			}
		}

		public double X
		{
			get { return mCut.Position.X; }
			set { if (!mCut.Position.X.EQ(value)) { mCut.Position = mCut.Position.WithX(value); mCut.UserModified = true; } }
		}

		public double Y
		{
			get { return mCut.Position.Y; }
			set { if (!mCut.Position.Y.EQ(value)) { mCut.Position = mCut.Position.WithY(value); mCut.UserModified = true; } }
		}
		#endregion

		/// <summary>
		/// Selects every LaserText in the same step collection, each paired with this glob's
		/// placement.
		/// </summary>
		private void SelectAllText()
		{
			BHub.Selection = mTech.AllSteps.OfType<LaserText>()
				.Select(x => new CutStepInstance(x, mTech, mTechPcmt));
		}

		/// <summary>action de déplacement du texte</summary>
		private class Dragger : DragOperation2D
		{
			private readonly LaserText Mark;
			private readonly DwgSnap mSnapComputer;

			/// <summary>
			/// The original position and UserModified flag are kept so a cancel can restore both.
			/// </summary>
			private readonly Point2 mPtOriginal;
			private readonly bool mWasUserModified;

			public Dragger(LaserText mark, LaserTextGlob owner)
			{
				Mark = mark;
				mPtOriginal = Mark.Position;
				mWasUserModified = mark.UserModified;

				// Snap geometry is shifted by Anchor minus the text position, so snapping to a
				// shifted point puts the text origin on the real point. With the text at (10,0)
				// and Anchor at (12,3), a corner at (0,0) moves to (2,3). Snapping there gives
				// (10+2-12, 0+3-3), which is (0,0).
				Drawing2 dwg = new Drawing2();
				if (owner.mTech is FlatArranger arranger)
				{
					foreach (var pl in arranger.PartOutlines)
						dwg.Add(pl.Clone().Move(Anchor - Mark.Position));
				}
				else if (owner.mTech.Dwg.OuterPlinesStd.Any())
				{
					foreach (var pl in owner.mTech.Dwg.GetPlacementRegions(Mark.GetBoxPline(0).QuickOffset(1)))
						dwg.Add(pl.Move(Anchor - Mark.Position));
				}
				
				mSnapComputer = new DwgSnap(dwg)
				{
					ConstructionSnaps = false,
				};
			}

			protected override void Action(DragOperation.EAct act)
			{
				if (act == EAct.Move)
				{
					// The snap search radius is twice the pick box.
					Point2 ptsnap = mSnapComputer.Compute(GLMouse.Pos2D, FX.PickBoxF * 2);

					Mark.Position = mPtOriginal + (ptsnap - Anchor);
					Mark.UserModified = true;

					// Refreshes the panel's X and Y boxes with the new position.
					Glob.DataToScreen(EGTag.TextXPosition, EGTag.TextYPosition);
				}
				if (act == EAct.Cancel)
				{
					Mark.Position = mPtOriginal;
					Mark.UserModified = mWasUserModified;

					Glob.DataToScreen(EGTag.TextXPosition, EGTag.TextYPosition);
				}
			}
		}
	}
}
