/*
 * View models and settings sheets for a layout. LayoutShellVM switches between view models,
 * starting on an editing LayoutVM; it draws the sheet after its current content and sends
 * empty-area clicks and picks to the model that is current. The Sheaf classes bind to the layout's
 * config and expose layout properties for a settings UI. The presentation sheaf groups info, sheet
 * and cut sections, and shows part info when the layout has an owner.
 */
using System;
using System.Windows;

using Geo;




namespace Flux
{
	//====================================

	public class LayoutShellVM : SwitchVModel
	{
		public LayoutShellVM(Layout layout) : base(layout)
		{
			Lay = layout;
			var lvmEdit = new LayoutVM(layout, false, false) { SuppressSlatPinsView = false };
			mEditLayoutVM = lvmEdit;

			CurrentVModel = lvmEdit;
		}

		public readonly Layout		Lay;
		protected override VModel	DefaultVModel	=> mEditLayoutVM;
		
		//--------------

		public override void Draw()
		{
			base.Draw();
			LayoutVM.DrawTheSheet(Lay);
		}

		public void OnEmptyClick(Point2 pt)
		{
			if(CurrentVModel == mEditLayoutVM) {
				// A sheet corner is tried first; with Shift held it is added to the selection
				// instead of replacing it. If no corner is hit and picking is enabled, a sheared
				// part selects the whole layout; otherwise a placement selector starts, or a
				// part-tooling selector when a tooling edit mode is set.
				var corner = mEditLayoutVM.PickCorner(pt);
				if(corner != null) {
					if(UI.ShiftPressed)
						BHub.SetSelection(corner, EModifiers.Shift);
					else
						BHub.Selection = corner;
				}
				else if(!Lux.DisablePick) {

					if(Lay.ShearedPart)
						BHub.Selection = mEditLayoutVM.Lay;
					else if(Lay.EditToolingMode == null)
						new PlacementSelector(mEditLayoutVM);
					else
						new PartToolingSelector(Lay.EditToolingMode);
				}
			}
			else
				BHub.ClearSelection();
		}

		public VModel Pick(Point2 pt)
		{
			// Only the editing LayoutVM and a CutSeqVM can pick; any other current model returns
			// null.
			if(CurrentVModel == mEditLayoutVM)
				return mEditLayoutVM.Pick(pt);
			else if(CurrentVModel is CutSeqVM)
				return ((CutSeqVM) CurrentVModel).Pick(pt);
			else
				return null;
		}

		private readonly LayoutVM	mEditLayoutVM;
	}

	//==============================

	public class LayoutPresentationSettings : Sheaf
	{
		public LayoutPresentationSettings(Layout lay) : base(lay.Config)
		{
			mLay = lay;
		}

		[Nom(630)]
		public Sheaf Info	=> mLay.Owner is not null
									? new PartInfoSettings(mLay.Owner)
									: new LayoutInfoSettings(mLay);

		[Nom(6015)]
		public LayoutSheetSettings Sheet => new(mLay);

		[Nom(41)]
		public CutCAMSettings Cut => new(Site);

		private readonly Layout mLay;
	}

	//==============================

	public class LayoutInfoSettings : Sheaf
	{
		public LayoutInfoSettings(Layout lay) : base(lay.Config)
		{
			mLay = lay;
		}

		[Salient, GroupNom(820)]
		public string LayoutName
		{
			get => mLay.Name;
			set => mLay.Name = value;
		}

		[Salient, Info(9000), Range(0, 99999, 1)]
		public int LayoutCopies
		{
			get => mLay.Copies;
			set => mLay.Copies = value;
		}

		public string Author
		{
			get => mLay.Author;
			set => mLay.Author = value;
		}

		private readonly Layout mLay;
	}


	//==============================

	public class LayoutSheetSettings : Sheaf
	{
		public LayoutSheetSettings(Layout lay) : base(lay.Config)
		{
			mLay = lay;
		}

		[Skip]
		public Point2 ContentLB
		{
			get {
				// The lower-left corner of the exact content bounds. Setting it moves all content
				// by the difference: a corner at (10,20) set to (15,20) moves by (5,0), and an
				// equal point moves nothing.
				var cb = mLay.ContentBoundExact;
				return new Point2(cb.XMin, cb.YMin);
			}
			set {
			    var cb = ContentLB;
			    if(!value.EQ(cb))
			        mLay.MoveContent(value-cb);
			}
		}

		[GroupNom(6016), Salient, Length, Range(100.0, 3000.0, 50.0)]
		public Size2 SheetSize
		{
			get => mLay.SheetSize;
			set => mLay.SheetSize = value;
		}

		[Salient, Length, Range(0.0, 200.0, 1.0)]
		public Margin2 SheetMargin
		{
			get => mLay.SheetMargin;
			set => mLay.SheetMargin = value;
		}

		[Salient]
		public EGrain SheetGrain
		{
			get => mLay.SheetGrain;
			set => mLay.SheetGrain = value;
		}

		[Skip, Salient]
		public float[] ClampsPos
		{
			get => mLay.Clamps;
			set => mLay.Clamps = value;
		}

		private readonly Layout mLay;
	}
}
