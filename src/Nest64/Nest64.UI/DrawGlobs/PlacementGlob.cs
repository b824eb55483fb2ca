/*
 * Handles drawing, mouse input, tool buttons and tips for one or several selected placements
 * inside a flat arranger. The first placement supplies the owner, angle and nest bound, while the
 * selection bound, grips and snap drawing cover every selected placement. Pressing on the
 * invariant-point grip or on a snap point starts a PlacementMover, and pressing on a corner marker
 * starts a PlacementStepper. While either widget is attached, drawing and mouse handling stop
 * here. Cached bounds and the snap drawing are cleared when an Edited change arrives, so they are
 * rebuilt from the moved placements. The rotation step is static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Flux
{
	using Placement=FlatArranger.Placement;

	[Glob(Draw = true, Mouse = EMouse.Wheel|EMouse.Moved|EMouse.LeftUp|EMouse.LeftDown|EMouse.RightDown, RedrawOnZoom = true)]
	internal class PlacementsGlob:Glob
	{
		/// <summary>
		/// Selected placements; the first one drives owner lookup, angle, position boxes and
		/// single-placement behaviour.
		/// </summary>
		private readonly Placement[] Pcmts;

		public PlacementsGlob(Placement placement):base(placement)
		{
			Pcmts=new[]{placement};
		}

		/// <summary>
		/// Needs at least one placement, because the first one goes to the base. ToArray takes a
		/// new array, so later writes to the caller's array do not reach this glob.
		/// </summary>
		public PlacementsGlob(Placement[] placements):base(placements[0])
		{
			Pcmts=placements.ToArray();
		}

		private FlatArranger OwnerFa => Pcmt.Owner;
		private DwgSnap _snap;

		/// <summary>
		/// Lazily unions the exact bounds of all part outlines of every selected placement; stays
		/// cached until an Edited change empties it.
		/// </summary>
		private Bound2d SelectionBound
		{
			get
			{
				if(_selBound.IsEmpty)
				{
					foreach(Placement placement in Pcmts)
					{
						foreach(Pline pline in placement.PartOutlines)
						{
							_selBound.Union(pline.ExactBound);
						}
					}
				}

				return _selBound;
			}
		}

		private Bound2d _selBound=Bound2d.Empty;

		/// <summary>
		/// Point that rotation holds fixed: the selection's lower-left corner when rotating by
		/// lower-left, otherwise the drawing centroid mapped through the placement transform.
		/// </summary>
		private Point2 InvariantPoint
		{
			get
			{
				if(RotateByLB)
				{
					Bound2d bound=SelectionBound;
					return new Point2(bound.XMin, bound.YMin);
				}

				return Pcmt.Tech.Dwg.Centroid*Pcmt.Xfm;
			}
		}

		private bool IsMoving => mMoveWdg?.IsAttached??false;
		private bool IsRepeating => mStepWdg?.IsAttached??false;
		private bool IsSinglePlacement => Pcmts.Length.Equals(1);
		private bool IsWidgetAttached => IsMoving||IsRepeating;
		private PlacementMover mMoveWdg;
		private PlacementStepper mStepWdg;
		private const float sRedMarkerSize=20;

		/// <summary>
		/// Compares in screen pixels: the current mouse position, or the button-down position when
		/// currentPoint is false, within 10 px of the invariant point.
		/// </summary>
		private bool MouseOnInvariantPt(bool currentPoint=true)
		{
			return (currentPoint? GLMouse.Pos: GLMouse.DownPos).DistTo(Lux.WorldToPixel(InvariantPoint))<10;
		}

		/// <summary>
		/// Picks the selection-bound corner nearest the mouse in pixels, skipping lower-left when
		/// the invariant point sits there. For example, distances 25, 6 and 40 pick LeftTop and
		/// return true, because 6 is under 10.
		/// </summary>
		private bool MouseOnTRMarker(bool currentPoint, out ECorner corner)
		{
			Point2 pos=currentPoint? GLMouse.Pos: GLMouse.DownPos;
			corner=ECorner.RightTop;
			double dcur=double.MaxValue;
			Bound2 boundpx=new Bound2(SelectionBound);
			ECorner[] corners={ECorner.RightTop, ECorner.LeftTop, ECorner.RightBottom, ECorner.LeftBottom};

			foreach(ECorner test in corners)
			{
				if(RotateByLB&&test.Equals(ECorner.LeftBottom))
				{
					continue;
				}

				double d=pos.DistTo(Lux.WorldToPixel(boundpx.GetCorner(test)));

				if(d<dcur)
				{
					corner=test;
					dcur=d;
				}
			}

			return dcur<10;
		}

		private Placement Pcmt => Pcmts[0];
		/// <summary>
		/// Several placements, or a single placement whose tech is itself an arranger group, rotate
		/// about their lower-left corner instead of the centroid.
		/// </summary>
		private bool RotateByLB => !IsSinglePlacement||Pcmt.Tech is FlatArranger;

		/// <summary>
		/// Builds a snap drawing from cloned, sheet-transformed tooling plines and full bridge
		/// outlines, so snapping never touches placement geometry; cleared after rotations, move
		/// starts and edits.
		/// </summary>
		private DwgSnap Snap
		{
			get
			{
				if(_snap==null)
				{
					Drawing2 dwg=new Drawing2();

					foreach(Placement pcmt in Pcmts)
					{
						Matrix2 xfm=pcmt.Xfm;

						foreach(IStepCollection.PlineItem pit in pcmt.Tech.Plines)
						{
							dwg.Entities.Add(new E2Pline(pit.Pline.Clone().Xform(xfm)));
						}

						foreach(Pline pline in pcmt.Tech.NestOutline.FullBridgeOutline.Plines)
						{
							dwg.Entities.Add(new E2Pline(pline.Clone().Xform(xfm)));
						}
					}

					_snap=new DwgSnap(dwg)
					{
						ConstructionSnaps=false,
					};
				}

				return _snap;
			}
		}

		private double Angle
		{
			get => Pcmt.Angle;

			// Applies only the change from the current angle: grouped selections go through Rotate
			// so the lower-left stays put, and a single part turns about its centroid.
			set
			{
				if(RotateByLB)
				{
					Rotate(value-Pcmt.Angle);
				}
				else
				{
					Pcmt.RotateAbout(InvariantPoint, value-Pcmt.Angle);
				}
			}
		}

		private double Bottom
		{
			get => Bound.YMin;
			// Each edge setter shifts the placement by target minus current nest-bound edge, e.g.
			// YMin 12 set to 20 moves it up 8. The cached bound refreshes only on the Edited
			// notification.
			set => Pcmt.Pt+=new Vector2(0, value-Bound.YMin);
		}

		private Bound2d Bound
		{
			get
			{
				if(mBound.IsEmpty)
				{
					mBound=Pcmt.GetNestBound();
				}

				return mBound;
			}
		}

		private Bound2d mBound=Bound2d.Empty;

		private double Left
		{
			get => Bound.XMin;
			set => Pcmt.Pt+=new Vector2(value-Bound.XMin, 0);
		}

		private double Right
		{
			get => Bound.XMax;
			set => Pcmt.Pt+=new Vector2(value-Bound.XMax, 0);
		}

		private double Top
		{
			get => Bound.YMax;
			set => Pcmt.Pt+=new Vector2(0, value-Bound.YMax);
		}

		private double AngleStep
		{
			get => mfPrevAngleStep;

			// Stores the shared step and pushes it into an existing mover, so keyboard or wheel
			// rotation during a move uses the new step.
			set
			{
				mfPrevAngleStep=value;

				if(mMoveWdg!=null)
				{
					mMoveWdg.RotateStep=value;
				}
			}
		}

		public override void GetUI(List<GElement> set)
		{
			// Tooling edit is offered only when no selected placement comes from a composite tech,
			// matching the refusal in EditTooling.
			if(!Pcmts.Any(x => x.OriginalTech is ICompositeFlatTech))
			{
				set.Add(new GButton(EGTag.EditTooling, EditTooling)
				{
					NoGang=true,
					ToolTip=2625,
				});
			}

			set.Add(new GButton(EGTag.Delete, Delete)
			{
				NoGang=true,
				ToolTip=2624,
			});

			if(IsSinglePlacement)
			{
				if(Pcmt.Tech is FlatArranger)
				{
					set.Add(new GButton(EGTag.Ungroup, Ungroup));
				}

				// Single placement: the angle box is bounded to −π..2π, and the edge boxes to the
				// float range.
				set.Add(new GTextBox(EGTag.PmAngle, this, nameof(Angle), -3.1415926535897931, 6.2831853071795862, 5)
				{
					Rank=1,
				});

				set.AddM
				(
					new GExpander(EGTag.PmPosition, null)
					{
						Rank=1,
					},

					new GTextBox(EGTag.PmLeft, this, nameof(Left), -3.4028234663852886E+38, 3.4028234663852886E+38, 1)
					{
						Rank=1,
					},

					new GTextBox(EGTag.PmBottom, this, nameof(Bottom), -3.4028234663852886E+38, 3.4028234663852886E+38, 1)
					{
						Rank=1,
					},

					new GTextBox(EGTag.PmRight, this, nameof(Right), -3.4028234663852886E+38, 3.4028234663852886E+38, 1)
					{
						Rank=1,
					},

					new GTextBox(EGTag.PmTop, this, nameof(Top), -3.4028234663852886E+38, 3.4028234663852886E+38, 1)
					{
						Rank=1,
					},

					new GEndExpander(EGTag.PmPosition)
					{
						Rank=1,
					}
				);

				set.Add(new GSelection(EGTag.ToggleSelection, ToggleSelection)
				{
					NoGang=true,
				});
			}
			else
			{
				// Several placements: the expander holds the step box, and its OK/Cancel end runs
				// Rotate with the stored step.
				GExpander msg=new GExpander(EGTag.PmRotate, null)
				{
					ButtonLook=true,
				};

				set.AddM
				(
					msg,

					new GTextBox(EGTag.PmAngleStep, this, nameof(AngleStep), -6.2831853071795862, 6.2831853071795862, 5)
					,

					new GEndExpander(EGTag.OkCancel, Rotate, msg)
				);

				set.Add(new GButton(EGTag.Group, Group));

				set.Add(new GSelection(EGTag.ToggleSelection, ToggleSelection)
				{
					ToolTip=2630,
				});
			}

			if(Pcmt.Owner is Layout layout)
			{
				set.Add(new GNavigate(GNavigate.EDir.Up, EGTag.Layout, layout)
				{
					NoGang=true,
				});
			}

			// Twin-line groups get a navigation into their own tooling view for the first
			// placement.
			if(Pcmt.OriginalTech is CLGroup cl)
			{
				set.Add(new GNavigate(GNavigate.EDir.Down, EGTag.TwinlineTooling, () => BHub.Selection=new CLGroupGlob.CLGroupPlacement(Pcmt))
				{
					ToolTip=2631,
				});
			}

			set.Add(new GSelection(EGTag.SelectSimilar, SelectSimilarParts)
			{
				ToolTip=2626,
			});

			set.Add(new GSelection(EGTag.SelectSameParts, SelectSameParts)
			{
				ToolTip=2627,
			});

			set.Add(new GSelection(EGTag.SelectSimilarPartsInRow, SelectSimilarPartsInRow)
			{
				ToolTip=2628,
			});

			set.Add(new GSelection(EGTag.SelectSimilarPartsInColumn, SelectSimilarPartsInColumn)
			{
				ToolTip=2629,
			});
		}

		public override void GetTips(List<GElement> set)
		{
			// Tips appear only for a single selection: size and part count for a twin-line group;
			// otherwise name, angle in degrees, grain warning, job quantities for part placements,
			// and the count of siblings sharing the original tech.
			if(IsSinglePlacement)
			{
				if(Pcmt.Tech is CLGroup cl)
				{
					set.Add(new GHeader(6373));
					Bound2 bound=((IStepCollection)cl).Bound;
					set.AddM
					(
						new GInfo(6153.XL(), cl.PartCount),
						new GInfo(2597.XL(), $"X:{UI.ToSLen(bound.Width)} Y:{UI.ToSLen(bound.Height)}")
					);
				}
				else
				{
					set.Add(new GHeader(Pcmt.PartName??EGTag.Placement.XL()));
					set.Add(new GInfo(EGTag.PmAngle, $"{Angle.R2D().ToS(1)}°"));

					if(Pcmt.GrainMismatch)
					{
						set.Add(new GInfo(EGTag.Grain, 6069.XL())
						{
							Highlight=true,
						});
					}

					NestJob job=JobEditor.Current?.Job;

					if(job!=null&&Pcmt.IsPartPlacement)
					{
						NestPart part=job.GetPart(Pcmt.OriginalTech.Dwg.Owner.Info.NestID);

						if(part!=null)
						{
							set.Add(new GInfo(EGTag.RequiredPartQty, part.PartQtyDisplayTxt));
							set.Add(new GInfo(EGTag.NestedPartQty, part.Quantity.Nested)
							{
								Highlight=part.Quantity.NestedCountOutOfRange,
							});
						}
					}

					set.Add(new GInfo(EGTag.PartCount, Pcmt.Owner.Children.Count(a => a.OriginalTech==Pcmt.OriginalTech)));
				}
			}
		}

		protected override void OnDetach()
		{
			mMoveWdg?.Detach();
		}

		/// <summary>
		/// Nothing is drawn while a widget is attached, and a single placement draws only when it
		/// is the current glob.
		/// </summary>
		public override void OnDraw()
		{
			if(IsWidgetAttached)
			{
				return;
			}

			if(IsSinglePlacement&&!ReferenceEquals(Current, this))
			{
				return;
			}

			Lux.Layer=ELayer.Grips;

			Point2 ptCenter=InvariantPoint;
			float fMul=1;

			// Hovering the invariant point draws a plus marker and enlarges the circle and arrows
			// by 1.7.
			if(MouseOnInvariantPt())
			{
				Lux.DrawMarker(EMarker2D.Plus0, new CoordSystem(ptCenter.ToPoint3()), 2/Lux.UIScene.PixelsPerMM);
				fMul=1.7F;
			}
			else
			{
				Lux.DrawPointMarker(ptCenter, 12.36F);
			}

			Lux.DrawPointMarker(ptCenter, sRedMarkerSize*fMul, float.MaxValue, EPointMarker2D.Circle);
			// Converts a pixel offset to world units: 20 × 1 × 0.32 = 6.4 px at rest, which places
			// the two rotation arrows diagonally around the circle.
			double fC=sRedMarkerSize*fMul*0.32/Lux.UIScene.PixelsPerMM;
			Lux.DrawCosmeticArrow(new Point2(ptCenter.X+fC, ptCenter.Y+fC), 2.18166, 20*Math.Sqrt(fMul)*0.4, float.MaxValue);
			Lux.DrawCosmeticArrow(new Point2(ptCenter.X-fC, ptCenter.Y-fC), -0.8726, 20*Math.Sqrt(fMul)*0.4, float.MaxValue);
			Bound2d bnd=SelectionBound;
			double fMarkerSize=10.0/Lux.UIScene.PixelsPerMM;
			// Corner markers are 10-pixel L shapes in world units; lower-left is drawn only when
			// it is not the invariant point.
			Lux.Draw(EDraw.IsoLines, Geo.P2(bnd.XMax, bnd.YMax, bnd.XMax-fMarkerSize, bnd.YMax, bnd.XMax, bnd.YMax-fMarkerSize));
			Lux.Draw(EDraw.IsoLines, Geo.P2(bnd.XMin, bnd.YMax, bnd.XMin, bnd.YMax-fMarkerSize, bnd.XMin+fMarkerSize, bnd.YMax));

			if(!RotateByLB)
			{
				Lux.Draw(EDraw.IsoLines, Geo.P2(bnd.XMin, bnd.YMin, bnd.XMin+fMarkerSize, bnd.YMin, bnd.XMin, bnd.YMin+fMarkerSize));
			}

			Lux.Draw(EDraw.IsoLines, Geo.P2(bnd.XMax, bnd.YMin, bnd.XMax, bnd.YMin+fMarkerSize, bnd.XMax-fMarkerSize, bnd.YMin));

			if(MouseOnTRMarker(true, out ECorner corner))
			{
				Vector2 vBase=corner.DirectionVector();
				Vector2 vU=vBase.Rotated(Math.PI/2);
				Point2 pt=new Bound2(bnd).GetCorner(corner);
				Lux.DrawMarker(EMarker2D.Minus, new CoordSystem(pt.ToPoint3(), vBase.ToVector3(), vU.ToVector3()), 2/Lux.UIScene.PixelsPerMM);
			}

			Lux.Layer=ELayer.Glob;
			Lux.DrawRectangle(SelectionBound);

			if(Snap.Snap!=ESnapEvent.None)
			{
				Snap.Draw(true);
			}
		}

		public override void OnMouseOverVM(EMouse em)
		{
			if(IsWidgetAttached)
			{
				return;
			}

			if(IsSinglePlacement&&!ReferenceEquals(Current, this))
			{
				return;
			}

			// Left presses test the current position and right presses the button-down position; a
			// right press turns the widget into drag mode.
			if(em==EMouse.LeftDown||em==EMouse.RightDown)
			{
				if(MouseOnTRMarker(em==EMouse.LeftDown, out ECorner corner))
				{
					StartRepeating(em==EMouse.RightDown);
					GlobHost.ShowPrompt();
					GLMouse.Handled=true;
				}
				else if(MouseOnInvariantPt(em==EMouse.LeftDown))
				{
					// Alt mirrors a single non-composite placement (Shift picks the axis).
					// Otherwise moving starts from the grip with NFP snaps, Ctrl copying and Shift
					// common-line.
					if(UI.AltPressed&&IsSinglePlacement&&!(Pcmt.Tech is ICompositeFlatTech))
					{
						Pcmt.Mirror(UI.ShiftPressed);
					}
					else
					{
						StartMoving(InvariantPoint, UI.CtrlPressed, UI.ShiftPressed, true, em==EMouse.RightDown);
					}

					GlobHost.ShowPrompt();
					GLMouse.Handled=true;
				}
				else if(Snap.Snap!=ESnapEvent.None)
				{
					// Pressing on a snap point moves from that point with NFP snaps off.
					StartMoving(Snap.SnapPt, UI.CtrlPressed, UI.ShiftPressed, false, em==EMouse.RightDown);
					GlobHost.ShowPrompt();
					GLMouse.Handled=true;
				}
				
			}
			else if(em==EMouse.Wheel)
			{
				// A Ctrl or Shift wheel within 8 px of the grip rotates. For one placement, a
				// notch of 120 gives 5° with Ctrl and 0.1° otherwise; several placements turn by
				// the shared step in the wheel's direction.
				if(UI.CtrlPressed||UI.ShiftPressed)
				{
					if(GLMouse.Pos.DistTo(Lux.WorldToPixel(InvariantPoint))<8)
					{
						if(IsSinglePlacement)
						{
							Angle+=(GLMouse.WheelDelta*(UI.CtrlPressed? 5: 0.1)/120).D2R();
						}
						else
						{
							Rotate(mfPrevAngleStep*Math.Sign(GLMouse.WheelDelta));
						}

						Undo.Mark(6466.XL());
						GLMouse.Handled=true;
					}
				}
			}
			else if(em==EMouse.Moved)
			{
				if(MouseOnInvariantPt())
				{
					Snap.ClearSnap();
					GlobHost.ShowPrompt(6060.XL());
				}
				else if(MouseOnTRMarker(true, out _))
				{
					Snap.ClearSnap();
					GlobHost.ShowPrompt(6061.XL());
				}
				else
				{
					Snap.Compute(GLMouse.Pos2D);
					GlobHost.ShowPrompt(null);
				}

				Redraw();
			}
			else if(em==EMouse.LeftUp)
			{
				// Consumes the release over a grip or snap so it does not reach selection
				// handling.
				if(MouseOnInvariantPt()||MouseOnTRMarker(true, out _)||Snap.Snap!=ESnapEvent.None)
				{
					GLMouse.Handled=true;
				}
			}
		}

		/// <summary>
		/// An edit invalidates the selection bound and snap drawing; a single placement also
		/// refreshes its cached nest bound and the position boxes.
		/// </summary>
		protected override void OnObjPropChanged(object obj, EProp prop)
		{
			if(prop==EProp.Edited)
			{
				_selBound=Bound2d.Empty;
				_snap=null;

				if(IsSinglePlacement)
				{
					mBound=Bound2d.Empty;
					UpdatePositionUI();
				}

				Redraw();
			}
		}

		private void Delete()
		{
			foreach(Placement pcmt in Pcmts)
			{
				pcmt.Remove();
			}

			BHub.PostClearSelection();
		}

		/// <summary>
		/// Refuses composite techs, then opens tooling edit and zooms to the area when needed. It
		/// selects the first full-cut step whose entity is an outer polyline.
		/// </summary>
		private async void EditTooling()
		{
			if(Pcmts.Any(a => a.OriginalTech is ICompositeFlatTech))
			{
				FX.Out(EOut.Error, 6059);
				return;
			}

			BHub.ClearSelection();

			FlatArranger.EditTooling mode=new FlatArranger.EditTooling(Pcmts, true);

			Bound2 bound=new Bound2(SelectionBound);

			// When all placements share one tech, the first placement's own bound replaces the
			// selection bound.
			if(Pcmts.All(a => a.Tech==Pcmt.Tech))
			{
				bound=Pcmt.GetBound();
			}

			// Zooms to 1.3× the bound after a 200 ms wait for multiple placements, or when the
			// bound lies wholly outside the view or wholly inside it.
			if(Pcmts.Length>1||(!Lux.UIScene.Bound2.Intersects(bound)||Lux.UIScene.Bound2.Contains(bound)))
			{
				await Task.Delay(200);

				bound=bound.InflatedF(1.3);
				Lux.UIScene.ZoomRegion(bound);
			}

			foreach(Placement on in mode.Pcmts)
			{
				if(on.Tech.AllSteps.FirstOrDefault(s => s.IsFullCut&&s.Entity is E2Pline pline&&pline.Pline.IsOuter) is CutStep cs)
				{
					BHub.SetSelection(new CutStepInstance(cs, on.Tech, on));
					return;
				}
			}
		}

		/// <summary>
		/// Needs two or more placements. Children keep their positions relative to the selection's
		/// lower-left corner, and the new group is placed back at that corner with angle 0.
		/// </summary>
		private void Group()
		{
			if(Pcmts.Length<2)
			{
				return;
			}

			FlatArranger fa=OwnerFa;
			Bound2d bound=SelectionBound;
			Vector2 offset=new Vector2(bound.XMin, bound.YMin);
			FlatArranger cmgrp=new FlatArranger(((IStepCollection)OwnerFa).Config);

			foreach(Placement pcmt in Pcmts)
			{
				pcmt.Remove();
				cmgrp.Children.Add(new Placement(pcmt.Tech, pcmt.Pt-offset, pcmt.Angle, pcmt.Mirrored));
			}

			Placement npcmt=new Placement(cmgrp, new Point2(bound.XMin, bound.YMin), 0);
			fa.Children.Add(npcmt);
			BA.Post(() => { BHub.Selection=npcmt; });
		}

		private void Rotate()
		{
			Rotate(mfPrevAngleStep);
		}

		/// <summary>
		/// Rotates outlines about the invariant point only to measure the new bound, then shifts so
		/// that bound's lower-left lands on the invariant point. For example, a rotated minimum of
		/// (−5,−3) about (0,0) gives a shift of (5,3).
		/// </summary>
		private void Rotate(double fAngle)
		{
			Point2 ptInvariant=InvariantPoint;
			Bound2 bound=Bound2.Empty;

			foreach(Placement pcmt in Pcmts)
			{
				foreach(Pline pline in pcmt.PartOutlines)
				{
					bound.Union(pline.Rotate(ptInvariant, fAngle).Bound);
				}
			}

			Vector2 vXfm=new Vector2(ptInvariant.X-bound.XMin, ptInvariant.Y-bound.YMin);

			foreach(Placement pcmt in Pcmts)
			{
				pcmt.Pt=pcmt.Pt.Rotate(ptInvariant, fAngle)+vXfm;
				pcmt.Angle+=fAngle;
			}

			_snap=null;
		}

		private void SelectSameParts()
		{
			BHub.Selection=OwnerFa.Children.Where(a => Pcmts.Any(x => x.OriginalTech==a.OriginalTech)).ToArray();
		}

		private void SelectSimilarParts()
		{
			BHub.Selection=OwnerFa.Children.Where(a => Pcmts.Any(x => x.Similar(a))).ToArray();
		}

		/// <summary>
		/// The first similar selected placement decides: lower edges must match within 1% of its
		/// height.
		/// </summary>
		private void SelectSimilarPartsInRow()
		{
			BHub.Selection=OwnerFa.Children.Where(a =>
			{
				foreach(Placement pcmt in Pcmts)
				{
					if(pcmt.Similar(a))
					{
						Bound2 bo=pcmt.GetBoundSansTooling();

						return bo.YMin.EQ(a.GetBoundSansTooling().YMin, bo.Height*0.01);
					}
				}

				return false;
			}).ToArray();
		}

		/// <summary>
		/// Like the row case but matches right edges within 1% of width.
		/// </summary>
		private void SelectSimilarPartsInColumn()
		{
			BHub.Selection=OwnerFa.Children.Where(a =>
			{
				foreach(Placement pcmt in Pcmts)
				{
					if(pcmt.Similar(a))
					{
						Bound2 bo=pcmt.GetBoundSansTooling();

						return bo.XMax.EQ(a.GetBoundSansTooling().XMax, bo.Width*0.01);
					}
				}

				return false;
			}).ToArray();
		}

		private void StartMoving(Point2 ptClick, bool iCopy, bool commonline, bool nfpSnaps, bool dragMode)
		{
			// A single placement steps 5° while moving, and a group uses the shared step.
			mMoveWdg=new PlacementMover(OwnerFa, ptClick, iCopy, commonline, nfpSnaps, dragMode)
			{
				OnDetach=Redraw,
				RotateStep=IsSinglePlacement? IntExtensions.D2R(5): mfPrevAngleStep,
			};

			_snap=null;
			Redraw();
		}

		private void StartRepeating(bool dragMode)
		{
			// Shift state is read once here to configure the stepper.
			mStepWdg=new PlacementStepper(OwnerFa, dragMode, UI.ShiftPressed)
			{
				OnDetach=Redraw,
			};

			Redraw();
		}

		/// <summary>
		/// Selects every sibling in the owner that is not currently selected.
		/// </summary>
		private void ToggleSelection()
		{
			BHub.Selection=OwnerFa.Children.Except(Pcmts).ToArray();
		}

		/// <summary>
		/// Re-adds each child of the group to the owner with the group placement's transform
		/// prepended, keeping their sheet positions.
		/// </summary>
		private void Ungroup()
		{
			if(Pcmt.Tech is FlatArranger fa)
			{
				FlatArranger owner=OwnerFa;
				Pcmt.Remove();

				foreach(Placement pcmt in fa.Children)
				{
					owner.Children.Add(pcmt.Prepend(Pcmt));
				}

				BHub.PostClearSelection();
			}
		}

		private void UpdatePositionUI()
		{
			DataToScreen(EGTag.PmLeft, EGTag.PmRight, EGTag.PmBottom, EGTag.PmTop, EGTag.PmAngle);
		}

		/// <summary>
		/// Static, so the chosen rotation step carries over between selections; it starts at 90°.
		/// </summary>
		private static double mfPrevAngleStep=Math.PI/2;
	}
}
