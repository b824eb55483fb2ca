/*
 * Supplies tooltips and a property panel for a planar face of a part model. The view-model factory
 * returns an object only while a part editor is open. The E3Plane factory returns one only when
 * BA.Testing is set, and that object has no view-model. GetUI depends on the editor skin. Unfold
 * view offers flipping the unfolding. Fold view offers using this plane as the base plane and a
 * shift field, and subscribes to FoldTech changes, which OnDetach releases. UseAsBasePlane
 * rebuilds the folding with the current machine and puts the old FoldTech back if the rebuild
 * yields none.
 */
using System.Linq;
using System.Collections.Generic;
using static Flux.Hub;
using static Flux.BHub;

namespace Flux { 
   //=======================================================================================
   internal class E3PlaneGlob : Glob { 
      private readonly E3Plane		
         mPlane;
      private readonly E3PlaneVM
         mPlaneVM;
      /// <summary>
      /// Kept only so that OnDetach can unwatch the FoldTech subscribed to in Fold view. It stays
      /// null if Fold view was never shown.
      /// </summary>
      private FoldTech
         mTech;

      private E3PlaneGlob(E3PlaneVM e3p, E3Plane ep = null) : base(e3p) { 
         mPlaneVM = e3p;
         // When no plane is passed, it is taken from the view-model's Obj.
         mPlane = ep ?? (E3Plane) e3p.Obj;
      } 
      //----------------------------------------------------------------------------  
      public static E3PlaneGlob Make(E3PlaneVM e3p) {
         if(PartEditor.Current == null)
            return null;
         return new E3PlaneGlob(e3p);
      } 
      //----------------------------------------------------------------------------  
      public static E3PlaneGlob Make(E3Plane ep) {
         if(!BA.Testing)
            return null;
         return new E3PlaneGlob(null, ep);
      } 
      //----------------------------------------------------------------------------  
      public override void GetTips(List<GElement> areas) {
         Pline[] loops = mPlane.TrueShape;
         // The oriented bounding box is computed from the outer loop only. Its two axis lengths,
         // rounded to 0.1, give the displayed size.
         var obb = new OBBComputer(loops[0]).OBB;

         GInfo.Multiple(areas, 
            EGTag.PlaneSize, new Size2(obb[0].Length.Round(1), obb[1].Length.Round(1)),
            EGTag.Thickness, ((E3Thick) mPlane).Thickness,
            EGTag.Area, (mPlane.Area / 100).RoundN() + " cm²"
         );
         // Every loop after the first is counted as a hole.
         if(loops.Length > 1)
            Info(EGTag.PlaneHoles, loops.Length - 1);
         
         // The owning part is found through the view-model's scene. For planes made by the testing
         // factory, mPlaneVM is null and the baseplane line is skipped.
         var part = mPlaneVM?.Scene.GetAncestorObj<Part>(mPlaneVM);
         if(part != null && part.Model.Baseplane == mPlane)
            Info(EGTag.Baseplane, MiscExtensions.XL(130));
         
         Info("UID", mPlane.UID);

         Info("Normal", mPlane.ThickVector);
         if(mPlane.Leeward != null)
            Info("Leeward", mPlane.Leeward.UID);
         Info("Windward", mPlane.Windward.Select(a=>a.UID).ToCSV(",", "'"));
         if(mPlane.IsFlipped)
            Info("Flipped", "Yes");

         // Flags an outer loop that is not counter-clockwise.
         if(mPlane.TrueShape[0].Winding != EWinding.CCW) { 
            Info("Winding CW", "Yes!");
         }
      } 
      //----------------------------------------------------------------------------  
      public override void GetUI(List<GElement> areas) { 
         switch(PartEditor.Current?.Skin) { 
         case EPartView.Unfold:
            Button(EGTag.FlipUnfolding, FlipUnfolding);
            break;
         case EPartView.Fold:
            Part part = PartEditor.Current.Part;
            mTech = part.FoldTech;
            var button = new GButton(EGTag.UseAsBasePlane, UseAsBasePlane);
            // The button is disabled when this plane already grips the first fold section, and the
            // tooltip text id switches between 191 and 190 to match.
            if(mTech.Sections.First().GripPlane == mPlane)
               button.Disabled = true;
            button.ToolTip = button.Disabled ? 191 : 190;
            areas.Add(button);

            FoldSection section = mTech.SimFrame.Stage.Op.Section;
            // Edits CenterX of the section belonging to the current simulation stage's operation,
            // within -1800 to 1800.
            Number(EGTag.PartXShift, nameof(section.CenterX), -1800, 1800, 1, 1, 307, false, section);
            // Refreshes the panel when the simulation stage changes, since the section edited
            // above belongs to that stage.
            mTech.PWatch(OnFoldPropChanged);
            break;
         }
         Button("Collider", ShowCollider);
         Button("Shape", ShowShape);
         Button("STLModel", ShowSTLModel);
      } 
      //----------------------------------------------------------------------------  
      private void FlipUnfolding() {
         Part part = mPlane.Model.Owner;
         // The part is re-unfolded only if it already had a drawing. Otherwise only the mirror
         // flag is toggled.
         var wasComputed = part?.Dwg != null;
         mPlane.Model.MirrorAfterUnfold = !mPlane.Model.MirrorAfterUnfold;
         if(wasComputed)
            part?.DoUnfold(EDoFlags.None);
         if(part != null)
            part.IsDirty = true;
         // The selection is cleared after the flip.
         BHub.ClearSelection();
      } 
      //----------------------------------------------------------------------------  
      private static void OnFoldPropChanged(object sender, EProp prop) { 
         if(prop == EProp.SimStage)
            Glob.Refresh();
      } 
      //----------------------------------------------------------------------------  
      protected override void OnDetach() {
         mTech?.PUnwatch(OnFoldPropChanged);
      } 
      //----------------------------------------------------------------------------  
      private void ShowCollider() {
         var model = new Model3();
         model.Add(new Collider(mPlane.ThickMeshNoHoles));
         Edit(model);
      }
      //----------------------------------------------------------------------------  
      private void ShowShape() {
         var data = new DwgBuilder();
         data.Add(mPlane.TrueShape);
         data.Add(Point2.Zero, Color32.Blue);
         data.AddCircle(Point2.Zero, 5, Color32.Blue);
         data.Edit();
      }
      //----------------------------------------------------------------------------  
      private void ShowSTLModel() => Hub.Edit(mPlane.GetSTLModel().ToModel());
      //----------------------------------------------------------------------------  
      private void UseAsBasePlane() {
         // The editor runs in Unfold skin for the duration of this block. The TmpSkin object is
         // disposed when the block ends.
         using(new PartEditor.TmpSkin(EPartView.Unfold)) {
            var part = PartEditor.Current?.Part;
            if(part == null)
               return;
            mPlane.Model.ResetBaseplane(mPlane);
            mPlane.Model.FixFoldBaseplane = true;
            FoldTech oldTech = part.FoldTech;
            // FoldTech is cleared so that DoSwitchToFolding builds a new one with the old machine.
            // If that yields none, message 4280 is shown and the previous FoldTech is restored.
            part.FoldTech = null;
            part.DoSwitchToFolding(EDoFlags.None, oldTech.FMachine);
            if(part.FoldTech == null) {
               FX.Out(EOut.Pmr, 4280);
               part.FoldTech = oldTech;
            }
         }
      } 
   }
}
