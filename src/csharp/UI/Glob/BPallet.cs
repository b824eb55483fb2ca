/*
 * Shows one in-use pallet component as an editable panel and lets the user swap which pallet it
 * holds. The constructor notes whether this component is the pickup shelf or a deposit shelf, and
 * which conveyors lie under it. Those three values decide which controls appear, which pallets the
 * chooser offers and what the Pallet setter rebuilds. Changing the pallet replaces the item or the
 * component, re-runs the pickup or deposit expert, reselects the shelf and marks generated code
 * dirty. The filter flag is static, so every pallet glob shares it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using static Flux.EGTag;

namespace Flux
{
   /// <summary>
   /// Globs over a BCPallet
   /// </summary>
   class BPalletGlob : BCellGlob
   {
      /// <summary>
      /// Glob all pallets with options for showing on compatible storage components
      /// </summary>
      static bool mFiltered = true;

      /// <summary>
      /// Make one or none of these if the stock pallet is in-use
      /// </summary>
      /// <param name="comp">The component to glob</param>
      [Used]
      public static BPalletGlob Make(BCComponent comp)
      {
         // Callers get null, and so no glob, when the item is not a pallet or the component is not
         // in use.
         if (comp.Item is IBPallet p && comp.IsInUse) return new BPalletGlob(comp, p);
         return null;
      }

      BPalletGlob(BCComponent comp, IBPallet pallet) : base(comp.Owner, comp)
      {
         Rank = -1;
         mComp = comp;
         mPallet = pallet;
         // mPickup is set only when the cell's pickup uses this very component as its shelf.
         // mDeposit takes the last deposit whose shelf is this component, so either, both or
         // neither may be non-null.
         mPickup = mCell.Pickup.Shelf == mComp ? mCell.Pickup : null;
         mDeposit = mCell.Deposits.LastOrDefault(a => a.Shelf == mComp);
         mConveyors = BPalletConveyor.GetConveyorsUnderneath(mComp);
      }

      /// <summary>
      /// Design with item and length of each axis in mm.
      /// </summary>
      /// <param name="set"></param>
      public override void GetTips(List<GElement> set)
      {
         GInfo.Multiple(set,
            EGTag.Name, mPallet.Name,
            EGTag.Size2, $"{mPallet.Floor.Width.ToS(0)} x {mPallet.Floor.Height.ToS(0)}",
            Height, mPallet.FloorHeight.ToS(0),
            FromConfig, (mComp.IsFromConfig ? L._130 : L._131).XL());
      }

      public override void GetUI(List<GElement> set)
      {
         // H E A D E R
         Header(L._5004);

         Choices(EGTag.Name, nameof(Pallet), nameof(Pallets), true, false);

         // The filter checkbox is shown only when no conveyors lie under the pallet.
         if (mConveyors.None()) CheckBox(EGTag.Filtered, "Filtered", L._5035);

         if (mPickup != null)
         {
            // When the shelf serves both pickup and deposit, the deposit simulation runs second
            // and leaves the view at the deposit stage.
            mTech.SimulateTo(mPickup, EBPhase.Begin, 0.0001);
            AddNavCurrentStage(Stage, set);
         }

         if (mDeposit != null)
         {
            mTech.SimulateTo(mDeposit, EBPhase.Moved_Shelf_into_Simulated_Position);
            AddNavCurrentStage(Stage, set);
         }
      }

      bool Filtered
      {
         get => mFiltered;
         set
         {
            // The flag is static, so the change carries over to every other pallet glob; Refresh
            // rebuilds the chooser list.
            mFiltered = value;
            Glob.Refresh();
         }
      }

      IBPallet Pallet
      {
         get => mPallet;
         set
         {
            var oldp = (IBPallet)mComp.Item;
            var oldi = mComp.Item;
            var newp = (BCellItem)value;

            // Only change the component when it is not from config
            if (!mComp.IsFromConfig)
            {
               // When either the old or the new item is immovable, the item on the component is
               // not replaced. A movable old component is removed from the cell, while an
               // immovable one just loses its pickup or deposit flags. For an immovable new
               // pallet, an existing component holding it takes over the flags; if none is found,
               // the selection is cleared.
               if (mComp.Item.IsImmovable || newp.IsImmovable)
               {
                  // remove pick/dep data and set new item
                  if (!oldi.IsImmovable)
                  {
                     mCell.Components.Remove(mComp);
                  }
                  else
                  {
                     if (mPickup != null) mComp.ForPickup = false;
                     if (mDeposit != null) mComp.ForDeposit = false;
                  }

                  if (newp.IsImmovable)
                  {
                     var b = FindIt(newp);
                     if (b != null)
                     {
                        mComp = b;
                        if (mPickup != null) mComp.ForPickup = true;
                        if (mDeposit != null) mComp.ForDeposit = true;
                     }
                     else
                     {
                        BHub.ClearSelection();
                     }
                  }
               }
               else
               {
                  // Both pallets are movable here, so the component is moved so that an anchor
                  // stays fixed: the X midpoint and the larger Y of the floor's two transformed
                  // corners. For example, if the old corners map to (0,0) and (1000,800), the
                  // anchor is (500,800). If the new corners map to (100,0) and (1100,1200), the
                  // anchor is (600,1200), so the origin is offset by (-100,-400).
                  var b1 = oldp.Floor;
                  var b2 = value.Floor;
                  var t220 = Geo.P3(b1.XMin, b1.YMin, 0) * mComp.Xfm;
                  var t221 = Geo.P3(b1.XMax, b1.YMax, 0) * mComp.Xfm;
                  var t222 = Geo.P3((t220.X + t221.X) / 2, Math.Max(t220.Y, t221.Y), 0);
                  t220 = Geo.P3(b2.XMin, b2.YMin, 0) * mComp.Xfm;
                  t221 = Geo.P3(b2.XMax, b2.YMax, 0) * mComp.Xfm;
                  var t223 = Geo.P3((t220.X + t221.X) / 2, Math.Max(t220.Y, t221.Y), 0);
                  var t230 = mComp.Xfm.ToCS() + (t222 - t223);
                  mComp.Item = newp;
                  mComp.Xfm = Matrix3.To(t230);
               }
            }

            // The expert's returned shelf becomes the pickup shelf. It is then shifted to avoid
            // collision before the blank is placed and the pickup images are added.
            if (mPickup != null)
            {
               var expert = new PickupExpert(mCell);
               var newS = (mPickup.Shelf = expert.AddPallet(false, value));
               newS.ShiftToAvoidCollision();
               expert.PlaceBlankOnPallet();
               expert.AddPickupImages();
            }

            if (mDeposit != null)
            {
               BCComponent newS;
               // An inclined deposit plan is reinitialized, and the simulation moves to the first
               // deposit, which replaces mDeposit. Otherwise a new pallet component is added and
               // every deposit is pointed at it.
               if (mCell.DPlan.IsInclined)
               {
                  newS = mCell.DepositExpert.Initialize(false, value);
                  newS.AvoidRobotStrokeError();
                  mTech.SimulateTo(mDeposit = mCell.Deposits[0], EBPhase.Moved_Shelf_into_Simulated_Position);
               }
               else
               {
                  newS = mCell.DepositExpert.AddPallet(value);
                  mCell.Deposits.ForEach(a => a.Shelf = newS);
                  newS.ShiftToAvoidCollision();
               }
            }

            mPallet = value;
            Glob.DataToScreen(EGTag.All);

            if (mDeposit != null) BHub.Selection = mDeposit.Shelf;
            // Assigned last, so the pickup shelf wins the selection when both apply.
            if (mPickup != null) BHub.Selection = mPickup.Shelf;

            Dirty();
         }
      }

      List<GChoiceItem> Pallets
      {
         get
         {
            IBPallet[] usable;
            var pickupExpert = new PickupExpert(mCell);
            var depositExpert = mCell.DepositExpert;
            System.Func<object, object> tt = RenderBCellItemTooltip;
            IBPallet[] allPallets;
            // When filtered, the shown list and the usable list are the same array. When
            // unfiltered, deposit fetches them with different arguments, and pickup uses
            // GetPallets(false) for both.
            if (mFiltered)
            {
               var big = mDeposit != null ? depositExpert.GetIPallets(true, false) : pickupExpert.GetPallets(true);
               allPallets = big;
               usable = big;
            }
            else
            {
               allPallets = mDeposit != null ? depositExpert.GetIPallets(false, true) : pickupExpert.GetPallets(false);
               usable = mDeposit != null ? depositExpert.GetIPallets(true, true) : pickupExpert.GetPallets(false);
            }

            IBPallet? p = null;
            if (mPickup != null) p = mPickup.Shelf.Item as IBPallet;
            if (mDeposit != null) p = mDeposit.Shelf.Item as IBPallet;

            // The pallet currently on the shelf is appended when missing, so the present choice
            // stays listed and enabled. Deposit's pallet overrides pickup's when both exist.
            if (p != null)
            {
               // Include missing item
               if (!allPallets.Contains(p)) allPallets = [.. allPallets, p];
               if (!usable.Contains(p)) usable = [.. usable, p];
            }

            var width = BPalletConveyor.GetLaneWidth(mConveyors);
            if (width > 0)
            {
               // A positive lane width replaces both lists with the pallets that fit that width,
               // so every offered pallet is enabled.
               usable = allPallets = BPalletConveyor.GetPossiblePallets(width).OfType<IBPallet>().ToArray();
            }

            // Each entry is enabled only if it appears in usable, and it uses
            // RenderBCellItemTooltip for its tooltip.
            return allPallets.Select(a => new GChoiceItem(a.Name, a, usable.Contains(a), tt)).ToList();
         }
      }

      void Dirty() => mCell.Tech.CodeDirty = true;

      /// <summary>
      /// Add item, length of each axis, distance from floor to ceiling as a markdown document and draw an image of the item at a defined camera
      /// expected won't be called by multiple threads at the same time
      /// </summary>
      public static object RenderBCellItemTooltip(object obj)
      {
         var item = (BCellItem)obj;
         var str = ($"{EGTag.Name.XL()}|{item.Name}");
         if (item is BStorage s)
         {
            str += ($"\n{EGTag.Size2.XL()}|{s.Floor.Width.ToS(0)} x {s.Floor.Height.ToS(0)}");
            str += ($"\n{Height.XL()}|{s.FloorHeight.ToS(0)}");
         }

         // The string holds "label|value" rows separated by newlines; storage items add a size row
         // and a floor-height row under the name.
         var doc = (StackPanel)Markdown.Render(str);
         // use dpi scaling according to the display to get sharp image
         var dpi = (int)(BA.DPIScale * 1.5);
         var img = new Image
         {
            Width = 160, Height = 120, Margin = Geo.Thk(4), Stretch = System.Windows.Media.Stretch.Uniform,
            Source = item.RenderThumbnail(160 * dpi, 120 * dpi, new Viewpoint(-60, 45)).Bitmap!
         };

         doc.Add(img);

         return doc;
      }

      /// <summary>
      /// Find non-pickup/non-deposit
      /// <para>Assuming normal pallet which is immovable and not under/above another pallet</para>
      /// <para>It was fromConfig but too much trouble to deal with another thing. Skirt shouldn't be immovable to avoid shedding problem</para></summary>
      BCComponent FindIt(BCellItem npal)
      {
         // Only components holding this exact item are kept. A deposit glob drops those used for
         // pickup and a pickup glob drops those used for deposit; the first one left, or null, is
         // returned.
         var z = mCell.Components.Where(a => a.Item == npal).ToList();
         if (mDeposit != null) z.RemoveIf(a => a.ForPickup);
         if (mPickup != null) z.RemoveIf(a => a.ForDeposit);
         return z.FirstOrDefault();
      }

      readonly IReadOnlyList<BCComponent> mConveyors;
      /// <summary>
      /// mComp and mDeposit are not readonly because the Pallet setter may replace them.
      /// </summary>
      BCComponent mComp;
      IBPallet mPallet;
      readonly BCPickup? mPickup;
      BCDeposit? mDeposit;
   }
}
