/*
 * Supplies tooltips, a property panel and a developer overlay for a trimmed surface entity.
 * GetTips reports the surface type, cylinder or cone size, and axis intercepts for planes seen
 * through the selected insert's transform. It also compares the tessellated bound with a bound
 * built from trim curve endpoints. GetUI offers hole removal for planes, Teach or Unteach for
 * true-shape models, neighbor selection, and a developer choice that highlights every surface of
 * one type. UsedSurfaces and HighlightSurface share one list order, with index 0 meaning none.
 * OnDetach sets the index back to 0, which clears every highlight.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using static Flux.Hub;
using static Flux.BHub;
using static Flux.MiscExtensions;

namespace Flux {
   //=======================================================================================
   [Glob(Draw = true)] 
   class E3SurfaceGlob : Glob {
      readonly E3Surface   mEnt;
      readonly Surface     mSurf;

      /// <summary>
      /// Switches for OnDraw's variants. One draws a fence mesh instead of lines, one keeps only
      /// the first point of each curve, one adds the opposite-side offsets in red, and one draws
      /// NURBS control polygons.
      /// </summary>
      readonly bool	      _drawNormalMesh,
                           _showSegStart,
                           _showInverted,
                           _showNurbCtrlPts;
      /// <summary>
      /// Index into UsedSurfaces. 0 selects the "None" entry.
      /// </summary>
      int			         _highlightSurface = 0;

      public E3SurfaceGlob(E3SurfaceVM e3vm) : base(e3vm) {
         var surf = (E3Surface) e3vm.Obj;
         mEnt  = surf;
         mSurf = surf.Surface;
      } 

      public override void GetTips(List<GElement> areas) {

         Surface     s = mEnt.Surface;
         Header(s.GetType().XL());

         if(s is Cylinder c) 
            GInfo.Multiple(areas,
               EGTag.Radius, c.Radius,
               EGTag.Height, c.Height
            );
         // For cones, the displayed angle is twice the half-angle.
         if(s is Cone c2) 
            GInfo.Multiple(areas,
               EGTag.Radius, c2.Radius,
               EGTag.Height, c2.Height,
               EGTag.Angle, c2.HalfAngle * 2
            );

         E3Insert    insert = null;
         if(BHub.SelectionContainer is E3InsertVM iVM)
            insert = (E3Insert) iVM.Obj;

         // When an insert is the selection container, the plane's normal and point are moved into
         // the insert's space before intercepts are tested.
         Matrix3     m = insert == null ? Matrix3.Identity : insert.Xfm;

         if(s is Plane p) { 
            Vector3  n = p.Normal * m;
            Point3   ptOnFace = p.PtOnFace * m;
            // An intercept is shown only when the transformed normal lies along an axis. For
            // example, a normal of (0,0,-1) through a point at z = 12 reports a Z intercept of 12.
            if(n.X.EQ(1) || n.X.EQ(-1)) 
               Info(EGTag.XIntercept, ptOnFace.X);
            if(n.Y.EQ(1) || n.Y.EQ(-1)) 
               Info(EGTag.YIntercept, ptOnFace.Y);
            if(n.Z.EQ(1) || n.Z.EQ(-1)) 
               Info(EGTag.ZIntercept, ptOnFace.Z);
         }

         Info("UID", mEnt.UID);
            
         // tessBnd comes from the entity's mesh bound, while bufrBnd grows only from the start and
         // end points of the 3D trim curves. Comparing them shows whether the two outlines agree
         // in size.
         Bound3         tessBnd = mEnt.Bound,
                        bufrBnd = Bound3.Empty;
         Info("Tess-Bound", tessBnd.Size.ToS());   
         foreach(Curve3 k in s.XYZTrims.SelectMany(a => a.Curves)) {
            bufrBnd.Union(k.Start);
            bufrBnd.Union(k.End);
         }
         Info("BRep-Bound", bufrBnd.Size.ToS());
 
         if(BA.DeveloperMC && Permit.Trim) {
            int u = s.UVCurves.SelectMany(a => a.Curves).Count();
            int v = s.XYZTrims.SelectMany(a => a.Curves).Count();
            areas.Add(new GInfo("Curves UV, 3d", $"{s.UVCurves.Count()} (E: {u}), {s.XYZTrims.Count()} (E: {v})") { Developer = true });
            if(v != 0) {
               areas.Add(new GSeparator());
               // Only the first trim contour's edge and pair ids are listed.
               var edgeIds = s.XYZTrims.Take(1).SelectMany(a => a.Curves).Select(a => a.EdgeId);
               areas.Add(new GInfo("Edge Ids", String.Join(",", edgeIds)));
               var pairIds = s.XYZTrims.Take(1).SelectMany(a => a.Curves).Select(a => a.PairId);
               areas.Add(new GInfo("Pair Ids", String.Join(",", pairIds)));
            }
         }
      } 

      public override void GetUI(List<GElement> areas) { 

         // Hole removal is offered only for planes with more than one trim contour.
         if(mSurf is Plane && mSurf.XYZTrims.Count() > 1)
            Button("Remove Holes", RemoveHoles);

         Model3 model = mEnt.Model;
         if(     model != null 
             &&  model.Category == Model3.ECategory.TrueShape)
            Button(mEnt.Model.IsIdentified ? EGTag.Unteach : EGTag.Teach, DoTeach);

         Button("Neighbors", SelectNeighbors);
         Button("Connected", SelectConnected);

         if(BA.DeveloperMC && Permit.Trim) {
            areas.Add(new GChoices("Highlight", EGTag.None, this, nameof(HighlightSurface), nameof(UsedSurfaces)) { Developer = true });
         }
      } 

      public override void OnDraw() {
         if(!BA.DeveloperMC || !Permit.Trim)
            return;
         // Holding Ctrl draws the normal offsets on the back side.
         bool		   back = UI.CtrlPressed;
         var		   m = Matrix3.Identity;
         var		   obj = (E3SurfaceVM) this.Obj;
         var		   iVM = obj.Scene.GetAncestorVM<E3InsertVM>(obj);
         if(iVM != null) 
            m = iVM.GetXFM();
         Surface	s = mEnt.Surface;

         foreach(Contour3 trim in s.XYZTrims) { 
            List<Point3>	map = new List<Point3>(),
               inv = new List<Point3>(),
               map2 = new List<Point3>(),
               inv2 = new List<Point3>();                                                                                       
            foreach(var c in trim.Curves) { 
               // Each discretized point is paired with a point 6 units along the surface normal.
               // map holds the pairs in the order curve point then offset point, map2 holds only
               // the offset points, and inv and inv2 do the same on the opposite side.
               foreach(var pt in c.Discretize()) {
                  var uv = s.GetUV(pt);
                  Vector3 			offset = s.EvalNormal(uv.X, uv.Y) * 6;
                  if(back)
                     offset = -offset;
                  map.Add(pt);
                  Point3 pt2 = pt + offset;
                  map.Add(pt2);
                  map2.Add(pt2);
                  inv.Add(pt);
                  Point3 pt3 = pt - offset;
                  inv.Add(pt3);
                  inv2.Add(pt3);
                  // With _showSegStart, only the first point of each curve is kept.
                  if(_showSegStart)
                     break;
               }
               if(_showNurbCtrlPts) {
                  if(c is NurbCurve3 nb) { 
                     Lux.Color = Color32.Cyan;
                     var list = nb.Ctrl.ToList();
                     // Control points are copied into a list and transformed there, so the curve
                     // itself is unchanged.
                     if(!m.IsIdentity)
                        m.Transform(list);
                     Lux.Draw(EDraw.Polygon, list);
                  }
               }
            }
            // The point lists are built in the surface's own space and are moved into the insert's
            // space only once they are complete.
            if(!m.IsIdentity) {
               m.Transform(map);
               m.Transform(map2);
               m.Transform(inv);
               m.Transform(inv2);
            }
            Lux.Color = Color32.Yellow;
            if(_drawNormalMesh && !_showSegStart) 
               using(new LuxShading(EShading.Flat))
                  Lux.DrawMesh(Mesh3.MakeFenceWall(map));
            else {
               Lux.Draw(EDraw.Line, map);
               // Even indices of map are the trim's own points, so this polygon traces the trim
               // outline beneath the normal ticks.
               Lux.Draw(EDraw.Polygon, map.Where((a, idx) => idx % 2 == 0));
            }

            if(!_showSegStart) 
               Lux.Draw(EDraw.Arrow, map2);
            if(_showInverted) {
               Lux.Color = Color32.Red;
               if(_drawNormalMesh && !_showSegStart) 
                  using(new LuxShading(EShading.Flat))
                     Lux.DrawMesh(Mesh3.MakeFenceWall(inv));
               else
                  Lux.Draw(EDraw.Line, inv);
            }
            if(!_showSegStart && _showInverted)
               Lux.Draw(EDraw.Arrow, inv2);

         } 

         Lux.Color = Color32.Magenta;
         // A cone marks each trim curve at its midpoint. It is oriented by the tangent at the
         // middle of the curve's parameter domain and the surface normal there.
         foreach(var c in s.XYZTrims.SelectMany(a => a.Curves)) { 
            var mid   = c.Midpoint;
            var uv    = s.GetUV(mid);
            var n     = s.EvalNormal(uv.X, uv.Y);
            var tan   = c.EvalTangent(c.Domain.T0 + c.Domain.TSpan / 2);
            var cs    = new CoordSystem(mid, tan, n);
            cs.Xform(m);
            var cone = TrimUtil.MakeCone(cs);
            Lux.DrawMesh(cone);
         } 
      }    

      List<string>	UsedSurfaces {
         get {
            var list = new List<string> { "None            " };
            if(mEnt.Model != null)
               list.AddRange(mEnt.Model.Entities.OfType<E3Surface>().Select(a => a.Surface.GetType().Name).Distinct().Sorted());
            return list;
         }
      }

      protected override void OnDetach() {
         HighlightSurface = 0;
      } 

      int HighlightSurface {
         get => _highlightSurface;
         set { 
            // Returns early when the value is unchanged, so the model's entities are not walked
            // again.
            if(_highlightSurface == value)
               return;
            _highlightSurface = value;
            var list = UsedSurfaces;
            foreach(var e3 in mEnt.Model.Entities.OfType<E3Surface>()) {
               // Highlights every surface whose type name matches the chosen entry. Index 0 turns
               // all of them off.
               e3.IsHighlighted = _highlightSurface != 0 && e3.Surface.GetType().Name == list[_highlightSurface];
            }
         }
      }

      private void RemoveHoles() { 
         mSurf.LoftTrimmingCurves();  // make sure biggest contour is first
         // Once the contours are ordered, every trim after index 0 is dropped, leaving only the
         // outer one.
         mSurf.Trims.RemoveRange(1, mSurf.Trims.Count - 1);
         mSurf.Mesh3 = null;		// rebuild thickness mesh
         mSurf.HMesh = null;
         // Both cached meshes are cleared before the shape change is announced, so listeners
         // rebuild from the trimmed surface.
         mEnt.PFire(EProp.Shape);
      } 

      private void DoTeach() { 
         Part part = PartEditor.Current?.Part;
         if(part != null) { 
            var comp = new Component(mEnt.Model) { Name = part.Info.Name };
            Hub.EditModal(comp);
            if(comp.GUID != Guid.Empty) {   // OK not cancel
               // The taught component is copied into the part, the editor is notified and the
               // selection is cleared. Focus returns to the main window after the dialog whether
               // it was confirmed or cancelled.
               comp.CopyTo(part);
               PartEditor.Current.PFire(EProp.Part);
               ClearSelection();
            }
            BA.After(1, () => BA.MainWin.Focus());
         }
      }
      private void SelectNeighbors() {
         BHub.Selection = mEnt.GetNeighbors().ToList();
      } 
      private void SelectConnected() {
         BHub.Selection = mEnt.GetConnectedEnts().ToList();
      }
   }
   //=======================================================================================
}
