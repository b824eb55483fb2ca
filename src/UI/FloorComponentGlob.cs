using Flux;
using System.Collections;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;

namespace Flux;

/// <summary>
/// Object glob open for BCComponents on the floor
/// </summary>
[Glob(Draw = true)] // Handles picking and 3D drawing of BCComponent on floor
public class BFloorComponentGlob : BCellGlob {
   readonly BCComponent mComp; // The component we are editing
   readonly bool mOnConveyor;
   readonly BCellItem mItem;
   List<string> mTopPallets = [];
   double[] mArgs;
   bool mConfigChanged;
   BCComponent[] mConveyorPair;
   int mNArm; // Which arm is being edited - dispenser only
   List<string> mFABContainers;
   private BFloorComponentGlob(BCComponent comp) : base(comp.Owner, comp) {
      mComp = comp;
      mItem = comp.Item; // We cache BCComponent.Item because it can change during edits
      // Arm edits work on this copy. See ArmUpdate.
      mArgs = [.. mComp.Args];
      // This is evaluated once per glob and decides whether the position and angle fields are
      // shown and how Item replaces the component.
      mOnConveyor = BPalletConveyor.GetConveyorsUnderneath(comp).Count > 0;
   }
   public static BFloorComponentGlob? Make(BCComponent comp) {
      // Loadmaster items never get this glob.
      if (comp.Item.IsLoadmaster)
         return null;
      if (!comp.IsOnFloor) // Only do floor components
         return null;
      return new BFloorComponentGlob(comp);
   }
   public override void OnDraw() {
      CoordSystem xfm = CoordSystem.World + mCell.CellOrigin;
      BCellUtil.DrawShiftVector(xfm, xfm + (Vector3)mComp.Corner); // Indicate corner point
   }
   protected override void OnDetach() {
      base.OnDetach();
      // Only a FABContainer change sets this flag.
      if (mConfigChanged)
         Hub.ConfigChanged(); // Ask config tab to update if needed
   }
   public override void GetTips(List<GElement> set) {
      if (!mComp.IsInUse)
         Infos(EGTag.Name, mItem.Name, EGTag.Size2, $"{mItem.Size.X.ToS(0)} x {mItem.Size.Y.ToS(0)}");
   }
   double AngleD { // NOT an item
      get => mComp.NHeading;
      set {
         // The heading is rounded, and the X/Y fields are refreshed with it.
         mComp.NHeading = value.RoundN();
         DataToScreen(EGTag.PositionXY);
         DataToScreen(EGTag.YPosition);
      }
   }
   public override void GetUI(List<GElement> set) {
      if (mItem is BDispenser)
         Header(5006);
      // An in-use dispenser can have its item swapped but is never offered Remove.
      if (!mComp.IsInUse || mItem is BDispenser) { // Exception: allow changing used dispensers for debugging removal
         Choices(EGTag.Name, nameof(Item), nameof(Items), boldValue: true).NoGang = true;
         if (!mComp.IsInUse)
            Button(EGTag.Remove, RemoveItem);
      }
      if (!mOnConveyor) {
         NumberPair(EGTag.PositionXY, nameof(XPosition), -30000, 30000, 50, 4428, ",",
                    EGTag.YPosition, nameof(YPosition), -12000, 12000, 50, 4428);
         if (mItem is BPallet or BDispenser or BPalletConveyor || mItem.RotateBy180)
            Choices(EGTag.Angle, nameof(Angle), nameof(Angles)).NoGang = true; // IP support only 0, 90, 180, 270 angles
         else
            Number(EGTag.AngleD, nameof(AngleD), -360, 360, 5); // Misaligned orthogonal items are broken in LM
         if (mComp.CanChangeFloorZ) // Only .send items can change Z
            Number(EGTag.FloorZ, nameof(mComp.FloorZ), -1000, 2000, 10, 1, 4565, false, mComp);
      }
      if (mItem is BPalletConveyor)
         AddPalletOnTop();
      if (mItem is BDispenser && mComp.IsInUse) { // Suction stuff editor
         using (new Expander(this, EGTag.EditSuction, false, "BFloorComponent2")) { // This glob is persistent, so expand mem does need persisting
            Choices(EGTag.CupType, nameof(CupType), nameof(CupTypes));
            Choices(EGTag.ArmNo, nameof(ArmNo), nameof(ArmNames));
            Number(EGTag.ArmAngle, nameof(ArmAngle), -45, 45, 1).UpdateOnType = true;
            Number(EGTag.ArmExtend, nameof(ArmExtension), 0, 245, 10).UpdateOnType = true;
         }
         if (mCell.Pickup.Shelf == mComp) // De-animate any pickup animation
            mTech.SimulateTo(mCell.Pickup, EBPhase.BFloorComponentGlob, 1);
      }
      using (new Expander(this, EGTag.Advanced, false, "BFloorComponent")) {
         if (!mComp.ForPickup && !mComp.ForDeposit && !mComp.HasSeparatorSheet) {
            // && binds tighter than ||. Either a jaw gripper with a dispenser, or no jaw gripper
            // with a pallet that could be picked up.
            if (mCell.UsingJawGripper && mItem is BDispenser || !mCell.UsingJawGripper && mItem is BPallet p && p.CouldPickup) // These are the choices we allow
               Button(EGTag.UseForPickup, UseForPickup);
            if (mItem is BPallet bp && bp.CanUseForDeposit(mCell.DPlan.Pattern) ) // These are the choices we allow
               Button(EGTag.UseForDeposit, UseForDeposit);
         }
         if (mItem is BStorage && File.Exists(BStorage.FABContainerIni))
            Choices(EGTag.FABContainer, nameof(FABContainer), nameof(FABContainers), boldValue: true);
         Button(EGTag.SaveConfig, SaveConfig);
      }
      if (OnFloor.Count > 1) { // Navigate bar is only if more than one to navigate
         if (mItem is BDispenser && mCell.Pickup.Shelf == mComp && mTech.SimStage is BCPickup)
            AddNavCurrentStage(Stage, set); // Back to CurrentState editing
         else if (mCell.Deposits.Any(a => a.SeparatorInfo?.Pallet==mComp))
            Navigate(GNavigate.EDir.Up, EGTag.Separator, mCell.Deposits.Select(a => a.SeparatorInfo).NonNull().FirstOrDefault()); // Fake glob only for navigation
         Navigate(GNavigate.EDir.Prev, EGTag.Prev, () => GotoItem(-1));
         Navigate(GNavigate.EDir.Next, EGTag.Next, () => GotoItem(+1));
      }
   }
   void AddPalletOnTop() { // Pallet on top of a conveyor
      // Reset on every UI build so a pair from an earlier selection is never reused.
      mConveyorPair = null;
      double w = ((BPalletConveyor)mItem).LaneWidth; // Start with fixed width 
      if (BHub.Selection is IList list) { // If multiple conveyors selected, we can mirror jams between them
         List<BCComponent> combo = list.OfType<BCComponent>().Where(a => a.Item is BPalletConveyor).ToList();
         // A multi-selection resets the width to the pair's aligned lane width. If the conveyors
         // are not aligned, this gives 0 and the pallet chooser is not shown.
         w = BPalletConveyor.CheckAlignment(combo).laneWid; // Width of align pair, 0 if not aligned
         if (w > 0)
            mConveyorPair =  [.. combo];
      }
      if (w > 0) {
         mTopPallets = [.. BPalletConveyor.GetPossiblePallets(w).Select(a => a.Name).Sorted()];
         // The "None" choice is offered only when there is no pallet on top or that pallet is not
         // in use, so an in-use pallet cannot be cleared from here.
         if (BPalletConveyor.GetPalletOnTop(mComp)?.IsInUse != true)
            mTopPallets.Insert(0, 578.xl());
         Choices(EGTag.PalletOnTop, nameof(TopPallet), nameof(TopPallets), boldValue: true);
      }
   }
   string[] TopPallets => [.. mTopPallets];
   int TopPallet {
      // With no pallet on top, this selects the "None" entry.
      get => mTopPallets.IndexOf(BPalletConveyor.GetPalletOnTop(mComp)?.Item.Name ?? 578.xl());
      set {
         BCComponent[] set = mConveyorPair ?? [mComp];
         // In a multi-edit every selected conveyor's glob receives this setter, and
         // CreatePalletOnTop already handles the whole pair. Acting only for the first one avoids
         // creating the pallet twice.
         if (mConveyorPair is null || mComp == mConveyorPair[0]) { // Changing one changes both, so just update for the first one in the multi-edit
            (BCComponent? old, BCComponent? nw) = BPalletConveyor.CreatePalletOnTop(set, BPallet.Get(mTopPallets[value]));
            old?.Remove();
            if (nw is not null)
               mCell.Components.Add(nw);
         }
      }
   }
   // Dispenser arms
   double ArmAngle { get => mArgs[ArmNo+1]; set => ArmUpdate(ArmNo + 1, value); }
   double ArmExtension { get => mArgs[ArmNo+5]; set => ArmUpdate(ArmNo + 5, value); }
   int ArmNo { // 0-3
      get => mNArm;
      set {
         mNArm = value;
         DataToScreen(EGTag.ArmAngle); // Update Angle, Extend fields
         DataToScreen(EGTag.ArmExtend);
      }
   }
   string[] ArmNames => 4.Generate(a => $"Arm {a + 1}").ToArray();
   /// <summary>
   /// Only the local copy is edited, and then the whole array is written back so the component sees
   /// one consistent Args.
   /// </summary>
   void ArmUpdate(int idx, double value) {
      mArgs[idx] = value;
      ((BCComponent)mComp).Args = mArgs;
   }

   // Angle is choice based, need to know what angles are available
   int Angle {
      // Returns -1 when the current heading is not one of PossibleHeadings.
      get => NAngles.IndexOf(mComp.NHeading);
      set {
         mComp.NHeading = NAngles[value];
         DataToScreen(EGTag.All);
         Redraw();
         mCell.Recogs = mCell.Recogs.Clear(); // Forces all recognizers to wipe their recog lists (y and heading could affect recog)
      }
   }
   int[] NAngles => mComp.PossibleHeadings;
   string[] Angles => [.. NAngles.Select(a => $"{a}°")];
   // Convert the above functions into X and Y positions, rounded, with an auto-redraw in the setter
   Point3 Center {
      get => mComp.Corner;
      set { mComp.Corner = value; Redraw(); }
   }

   // Cup types
   int CupType { // Copies to all 4
      // Only cup 0 is read. The setter writes the same type to all 4.
      get => CupTypes.IndexOf(mComp.CupTypes[0]);
      set => mComp.CupTypes = BA.MakeArray(CupTypes[value], 4).ToIArray();
   }
   string[] CupTypes => [.. BSuctionCup.All.Cast<BSuctionCup>().Select(a => a.Name)];

   // FAB Container types
   int FABContainer {
      get {
         int ret = FABContainers.IndexOf(((BStorage)mComp.Item).FABContainer!);
         // IndexOf gives -1 for a container name that isn't in the ini list, including null.
         // Clamping maps that to 0, the "None" entry.
         return ret.Clamp(0, int.MaxValue); // Else if wasn't an enterable config
      }
      set {
         // Index 0 is the "None" entry inserted below and is stored as null.
         string? fab = value==0 ? null : FABContainers[value];
         ((BStorage)mComp.Item).FABContainer = fab;
         mConfigChanged = true;
      }
   }
   List<string> FABContainers => FX.Cached(ref mFABContainers, () => {
      IniFile ini = new(BStorage.FABContainerIni, "Types");
      // The ini section holds a Count and then entries keyed "1" to Count.
      List<string> containerSet = [.. ini.GetN("Count").Generate().Select(i => ini.GetS((i+1).ToString()))];
      containerSet.Insert(0, 578.xl()); // "None"
      return containerSet;
   });
   void RemoveItem() {
      BCellItem ci = mComp.Item;
      if (ci is BFurniture or BStorage && mComp.Item.IsUserImported) { // Offer to delete item as well if last copy
         EGTag verb = UI.PickOne(EGTag.DelFromCell, EGTag.DelFromLib, EGTag.Separator, EGTag.Cancel);
         if (verb == EGTag.Cancel)
            return;
         else if (verb == EGTag.DelFromLib) {
            (mComp.Item as BFurniture)?.DeleteFromLib(); // We need to delete now because the cell still has a ref
            (mComp.Item as BStorage)?.DeleteFromLib();
         }
      }
      // Look up the pallet on top before the conveyor is removed, so both can be removed together.
      BCComponent? onTop = BPalletConveyor.GetPalletOnTop(mComp);
      mComp.Remove();
      onTop?.Remove();
      BHub.ClearSelection();
   }
   void GotoItem(int delta) { // Navigate
      List<BCComponent> on = OnFloor;
      // Adding Count before the modulo keeps the index non-negative when stepping back from the
      // first item. With 5 items, index 0 and delta -1 give (0+5-1)%5 = 4, the last item. The
      // navigate bar, the only caller, exists only when Count > 1, so Count is never zero here.
      int next = (on.IndexOf(mComp) + on.Count + delta) % on.Count;
      BHub.Selection = on[next];
   }
   BCellItem Item {
      get => mItem!;
      set { // Setter changes which BFurniture or whatever is at the location
         bool refetch = false;
         if (value is null) {
            // A null value comes from the "<...>" entry added at the end of Items, and it means
            // import a new file.
            if ((value = ImportFurniture()) is null) { // Note that actually doing the import doesn't add it to the cell.Items
               BHub.ClearSelection(); // Any edit will mess up queryable globs, so cancel to be safe
               return;
            }
            refetch = true;
         }
         // The old component leaves the cell before any replacement is added.
         mCell.Components.Remove(mComp);
         if (mComp.IsInUse && mItem is BDispenser) { // Swap dispensers in use with very special code
            BCComponent dispCopy = new(mCell, value, mComp.CS);
            mCell.Components.Add(dispCopy);
            mCell.DispenserExpert.Recompute(true); // Tell recognizers what's what... 2D cuts
            mCell.Pickup.Dirty(EBDirty.Animate); // Lazy way to force gen of the picker program
            mTech.Ops[0].Dirty(EBDirty.Animate); // Also animate entire rack so we can see the new pickers
            mTech.SimulateTo(mTech.Ops[0], EBPhase.Pick, 0);
            BA.After(1, () => BHub.Selection = dispCopy); // Eh? For some reason we don't work without having to double select sometimes
         } else { // Ordinary way
            BCComponent nw;
            if (mOnConveyor) {
               var under = BPalletConveyor.GetConveyorsUnderneath(mComp);
               (_, nw) = BPalletConveyor.CreatePalletOnTop(under, value as BPallet);
            } else {
               nw = BCComponent.AutoPlace(mCell, value);
               // Keep the old heading on the replacement.
               nw.NHeading = mComp.NHeading; // Preserve angle
               // UI Point - one or both could be zero. Preserve original UI reference point to same point on new item, so lifts of machine variants stay in place.
               CoordSystem cs = nw.Item.UIRefPoint.IsZero && mComp.Item.UIRefPoint.IsZero ? nw.Xfm.ToCS().WithOrg(mComp.Xfm.ToCS().Org + mComp.Item.UIRefPoint) // Both are zero, ideal correct case *don't change the formula for this case as it makes everything worse for machines that already work!
                 : !nw.Item.UIRefPoint.IsZero && !mComp.Item.UIRefPoint.IsZero ? nw.Xfm.ToCS().WithOrg(mComp.Xfm.ToCS().Org + mComp.Item.UIRefPoint + (nw.Item.UIRefPoint * -1)) // This item is not zero, original is not zero - same with new item
                 : !nw.Item.UIRefPoint.IsZero && mComp.Item.UIRefPoint.IsZero ? nw.Xfm.ToCS().WithOrg(mComp.Xfm.ToCS().Org + (nw.Item.UIRefPoint * -1)) // This item is not zero, but orig is.
                 : nw.Xfm.ToCS().WithOrg(mComp.Xfm.ToCS().Org + mComp.Item.UIRefPoint); // New item is zero, but the original isn't.
               // The four branches all reduce to old origin + old ref point − new ref point,
               // because a zero ref point drops out of its term. For example, an old origin of
               // (1000,0,0), an old ref of (200,0,0) and a new ref of (50,0,0) give a new origin
               // of (1150,0,0).
               nw.Xfm = Matrix3.To(ref cs); // set the new position with reference point accounted for
            }
            mCell.Components.Add(nw); // First we have to add the new on
            BHub.Selection = nw; // Before deleting old - item can also change, so the selection is different... although Add will select it anyway... but won't invalidate
         }
         mCell.Tech.CodeDirty = true;
         if (refetch)
            Refresh(); // May need this to regenerate list of furniture items
         Redraw(); // Lazy catchall to forcibly re-kick the edited object
      }
   }
   List<GChoiceItem> Items {
      get {
         // Chooser is either a subset of items (in the case of pallets on conveyors with a fixed jam width) or can be everything.
         double laneWid = 0;
         BCellItem[] choices = [.. BCellItem.GetPlaceable(mCell)];
         if (mOnConveyor) {
            var conveyors = BPalletConveyor.GetConveyorsUnderneath(mComp);
            laneWid = BPalletConveyor.GetLaneWidth(conveyors);
            if (laneWid > 0)
               choices = [.. BPalletConveyor.GetPossiblePallets(laneWid)];
         }
         var tt = RenderBCellItemTooltip;

         if (mItem is BDispenser && mComp.IsInUse)
            choices = [.. choices.Where(a => a is BDispenser)]; // Cannot replace a dispenser in use by another item, due to removal issues
         List<GChoiceItem> entries = [.. choices.Select(a => new GChoiceItem(a.Name, a, true, tt))];
         // The import entry is offered only when the choices are not narrowed to pallets of one
         // lane width.
         if (laneWid.IsZero()) 
            entries.Add(new GChoiceItem($"<{4461.xl()}>", null));
         return entries;
      }
   }
   List<BCComponent> OnFloor => [.. mCell.Components.Where(a => a.IsOnFloor)];

   static bool sWarned;

   public static BCellItem? ImportFurniture() { // Called by inline editor for furniture
      string[] filters = ["All 3D files|*.sat;*.sab;*.iam;*.ipt;*.dlv;*.exp;*.model;*.session;*.CATDrawing;*.CATPart;*.CATProduct;*.CATShape;*.CGM;*.3dxml;*.arc;*.mf1;*.unv;*.pkg;*.igs;*.iges;*.ifc;*.ifczip;*.x_t;*.x_b;*.xmt;*.xmt_txt;*.jt;*.prc;*.asm;*.neu;*.prt;*.prt.*;*.xas;*.xpr;*.rdm;*.asm;*.asm.*;*.par;*.pwd;*.psm;*.sldasm;*.sldprt;*.stp;*.step;*.stp.z;*.u3d;*.vda;*.vrml;*.wrl;*.mesh"];
      if (Permit.Boost)
         filters = ["All 3D files |*.sat;*.ipt;*.sldprt;*.igs;*.iges;*.stp;*.step;*.x_t;*.par;*.prt;*.mesh"];
      FileDialog dlg = new(FileDialog.Mode.Open, FileDialog.EPath.Customize) { // Custom = custom dir + last "used"
         RenderThumbnail = OpenFileThumbnails.Render,
         Filters = filters
      };
      if (dlg.Run(BA.MainWin) == false)
         return null;
      string name = Path.GetFileNameWithoutExtension(dlg.FileName); // This empirically isn't dependent on the folder structure of the bundle
      // Names are compared case-insensitively against furniture first and then storage.
      BCellItem? loadItem = BFurniture.All.Cast<BCellItem>().FirstOrDefault(a => a.Name.EqualsIC(name)) ?? BStorage.All.FirstOrDefault(a => a.Name.EqualsIC(name));
      if (loadItem is not null) {
         // A user-imported item with the same name may be replaced after a Yes. Anything else
         // stops the import.
         if (loadItem.IsUserImported) { // Can we auto-replace it or do we have to actually delete it first? Demo and factory models should not be overwritable
            if (MsgBox.Display(MsgBox.EStyle.YesNo, 4562.xl(), 4564.xl()) != MsgBox.EResult.Yes) 
               return null;
         } else {
            MsgBox.Display(MsgBox.EStyle.OK | MsgBox.EStyle.Exclaim, 4562.xl(), 4563.xl()); // No overwrite allowed since this is pre-installed
            return null;
         }
      }
      // Static, so this warning appears only once per run of the program, whichever glob imports.
      if (!sWarned) {
         sWarned = true;
         MsgBox.Display(MsgBox.EStyle.OK | MsgBox.EStyle.Exclaim, 4562.xl(), 4566.xl());
      }
      using (new Hourglass())
         loadItem = BFurniture.Import(dlg.FileName); // Name changes!
      if (loadItem is not null)
         FX.Out(EOut.SendToOutput, 4922, loadItem.Name); // "Import complete"
      return loadItem;
   }

   static object? RenderBCellItemTooltip(object storage) { // For selector underneath objects (does not use fat markdown)
      BCellItem ci = (BCellItem)storage;
      string text = EGTag.Name.XL() + "|" + ci.Name;
      text += $"\n{EGTag.Size2.XL()}|{ci.Size.X.ToS(0)} x {ci.Size.Y.ToS(0)}";
      StackPanel sp = (StackPanel)Markdown.Render(text);
      // With a DPIScale of 1.25, scale is 1.875 and the bitmap is 300 x 225. Stretch.Uniform then
      // fits it into the 160 x 120 box.
      double scale = BA.DPIScale * 1.5; // We'll render larger and let W/H scale it down
      Image im = new() {
         Width = 160,
         Height = 120,
         Margin = Geo.Thk(4),
         Stretch = Stretch.Uniform,
         Source = ci.RenderThumbnail((int)(160 * scale), (int)(120 * scale), new Viewpoint(-60, 45), Color32.Transparent, null).Bitmap!
      };
      sp.Add(im);
      return sp;
   } // RenderBCellItemTooltip

   void SaveConfig() { // This is a way to get the default environment state for a cell to the cellConfig.json, that is then available to calc fixtures
      // Confirmation is asked only when a config file already exists for this machine.
      if (BA.ExistsRead($"mc:{mCell.Tech.BMachine.Id}/cellconfig.curl")) { // Confirmation dialog
         string confirm = 4257.xl() + "\n" + 64.xl();
        if (MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultYes, 4256.xl(), confirm, GlobHost.It) == MsgBox.EResult.No)
            return;
      }
      mCell.SaveConfig();
   }
   void UseForPickup() {
      mCell.Pickup.Shelf = mComp;
      // Re-copy Args so later arm edits start from the component's current values rather than the
      // constructor snapshot.
      mArgs = [.. mComp.Args];
      mCell.CodeDirty();
      Refresh();
      BA.Post(() => BHub.Selection = mCell.Pickup);
   }
   void UseForDeposit() {
      foreach (BCDeposit dep in mCell.Deposits) // One could only need one pallet, we use them all, realistically since they're all the same pallet
         dep.Shelf = mComp; // This will automatically also update the Pattern given a different size
      mCell.CodeDirty();
      Refresh();
      BA.Post(() => BHub.Selection = mCell.Deposits.FirstOrDefault());
   }
   double XPosition { get => Center.X; set => Center = Geo.P3(value, Center.Y, Center.Z); }
   double YPosition { get => Center.Y; set => Center = Geo.P3(Center.X, value, Center.Z); }
}
