/*
 * Connects one report item to the WPF elements that draw it on the ReportView canvas. Modified
 * renders the item through a fresh WPFPageDevice whose sink adds elements to UIElems.
 * OnUIElemsChanged then mirrors each insert or remove onto the canvas and wires the mouse
 * handlers. Selection adds an overlay in which Overlay[0] is an outline rectangle and any further
 * entries are sizing handles. A subreport also gets a view model per child, kept in step with
 * later inserts and removes, and Detach undoes every subscription the constructor makes.
 */
namespace Flux
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Shapes;
	using System.Linq;
	using Internal;

	//................................................................
	// RItemVM is a view model for a report item (RItem).

	class RItemVM: IModifySink
	{
		public readonly RItem Item;
		  readonly ReportView mOwner;
		public readonly AList<FrameworkElement> UIElems = new();
		public readonly List<FrameworkElement> Overlay = new();
		  bool mSelected;

		/// <summary>
		/// Indexed by (int) of a handle's EDir9.
		/// </summary>
		static private Cursor[] mCursors =
		[
			Cursors.SizeNWSE, Cursors.SizeNS,   Cursors.SizeNESW, Cursors.SizeWE,   Cursors.Arrow,
			Cursors.SizeWE,   Cursors.SizeNESW, Cursors.SizeNS,   Cursors.SizeNWSE
		];

// Construction

		public RItemVM(ReportView owner, RItem item)
		{
			mOwner = owner;
			Item   = item;

			// Subscribed before Modified runs so the first rendered elements reach the canvas.
			UIElems.Changed += OnUIElemsChanged;

			Hub.Watch(this, item);
			item.PWatch(OnItemPropChanged);
			Modified(item);
			if (item is RISubreport sub)
			{
				sub.Items.Changed += OnSubReportChanged;
				foreach (RItem child in sub.Items)
					mOwner.Data.Add(new RItemVM(mOwner, child));
			}
		}

		public void Detach()
		{
			Selected = false;
			RemoveSizingHandles();
			UIElems.Clear();

			UIElems.Changed -= OnUIElemsChanged;

			Hub.Unwatch(this);
			Item.PUnwatch(OnItemPropChanged);

			if (Item is RISubreport sub)
				sub.Items.Changed -= OnSubReportChanged;
		}

		bool Selected
		{
			get => mSelected;
			set
			{
				if (mSelected == value)
					return;

				mSelected = value;

				if (mSelected)
				{
					var b = Item.Bound;
					var outline =
						new Rectangle
						{
							Fill   = mOwner.SelBrush,
							Width  = b.Width,
							Height = b.Height
						};
					Canvas.SetLeft(outline  , b.XMin);
					Canvas.SetTop (outline  , b.YMin);
					outline.MouseDown += OnElemMouseDown;
					// The outline sits at z 998, below the handles at 999, so the handles stay
					// clickable over it.
					Panel.SetZIndex(outline, 998);
					mOwner.Children.Add(outline);
					Overlay.Add(outline);
				}
				else
				{
					RemoveSizingHandles();
					foreach (var elem in Overlay)
					{
						elem.MouseDown -= OnElemMouseDown;
						mOwner.Children.Remove(elem);
					}
					Overlay.Clear();
				}
			}
		}

		public void Modified(object obj)
		{
			mOwner.Sizing = null;
			UIElems.Clear();
			var pdevice = new WPFPageDevice(AddUIElementCallback);
			var sz = Item.Owner.Settings.PageSize;
			var m  = Item.Owner.Settings.RepMargin;
			// The usable area is the page less its margins: a 210x297 page with 10 on each side
			// gives Bound2(10, 10, 200, 287).
			pdevice.UsableRect = new Bound2(m.Left, m.Top, sz.X-m.Right, sz.Y-m.Bottom);
			pdevice.StartItem(Item);
			Item.YActual = Item.Render(pdevice, mOwner.Report.View);
			pdevice.EndItem();
			UpdateOverlaySize();
		}

// private ...............................................................

		private void UpdateOverlaySize()
		{
			if (Overlay.Count == 0)
				return;
			
			var b = Item.Bound;
			// For a table with a selected column, the outline spans only that cell's x-range but
			// keeps the item's full height.
			if (Item is not RITable t || t.SelectedIndex == -1)
				mOwner.Position(Overlay[0], b);
			else
			{
				var cell = t.GetCellRect(0, t.SelectedIndex);
				cell.YMin = b.YMin;
				cell.YMax = b.YMax;
				mOwner.Position(Overlay[0], cell);
			}
		}

		internal void AddSizingHandles()
		{
			if (!Selected)
				return;

			RemoveSizingHandles();
			var b = Item.Bound;
			const double  kSize = 6;
			// Dividing by the view scale keeps handles the same size on screen at any zoom; at
			// Scale 2 each handle is 3 units wide.
			double	  sz = kSize / mOwner.Scale;

			for (var dir	= EDir9.NW; dir <= EDir9.SE; ++dir)
			{
				if (dir == EDir9.Center)
					continue;

				var p	= b.GetCorner(dir);
				var v	= dir.Vertical();
				// Edge handles take the bound's top or bottom y, so north and south handles sit on
				// its edge.
				if (v != EDir9.Center)
					p = p.WithY(v == EDir9.North ? b.YMin : b.YMax);

				var tag = new Rectangle { Width = sz, Height = sz, Fill = mOwner.HandleBrush, Tag = dir };
				var handle = tag;
				Canvas.SetLeft   (handle, p.X - sz/2);
				Canvas.SetTop	(handle, p.Y - sz/2);
				handle.MouseDown += OnElemResize;

				Panel.SetZIndex  (handle, 999);
				mOwner.Children.Add(handle);
				Overlay.Add(handle);
				handle.Cursor = mCursors[(int) dir];	// needs to run after mOwner.Add()
			}
		}

		internal void RemoveSizingHandles()
		{
			// Keeps Overlay[0], the selection outline, and removes only the handles after it.
			while (Overlay.Count > 1)
			{
				var elem = Overlay.Pop(1);
				elem.MouseDown -= OnElemResize;
				mOwner.Children.Remove(elem);
			}
		}

		void AddUIElementCallback(object obj, FrameworkElement elem)
		{
			var item = (RItem) obj;
			// Elements without a Canvas.Left default to the origin; the cast throws if the sink's
			// item is not an RItem.
			if (double.IsNaN(Canvas.GetLeft(elem)))
			{
				Canvas.SetLeft(elem, 0);
				Canvas.SetTop (elem, 0);
			}
			elem.Tag = item;
			UIElems.Add(elem);
		}

// Received Events .......................................................

		void OnElemMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Without Shift, pressing on a selected item starts dragging all selected view models
			// together.
			if (Selected && !UI.ShiftPressed)
			{
				mOwner.Sizing = this;
				new RItemDragger(mOwner, mOwner.Data.Where(a => a.Selected));
			}
			e.Handled = true;
		
		}

		void OnElemMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (!UI.ShiftPressed)
				mOwner.Data.ForEach(a => a.Item.IsSelected = false);

			Item.IsSelected = !Item.IsSelected;
			if (Item.IsSelected)
			{
				mOwner.Sizing = this;
				var mod = default(EModifiers);
				if (UI.ShiftPressed) mod |= EModifiers.ShiftPressed;
				// Ctrl replaces the modifiers rather than adding to them, so Shift+Ctrl passes
				// only CtrlPressed.
				if (UI.CtrlPressed ) mod  = EModifiers.CtrlPressed;
				BHub.SetSelection(Item, mod);
			}
			else
				mOwner.Sizing = null;

			e.Handled = true;
		}

		void OnElemResize(object sender, MouseButtonEventArgs e)
		{
			if (sender is Rectangle elem)
			{
				new RItemResizer(mOwner, this, (EDir9) elem.Tag);
				e.Handled = true;
			}
		}

		private void OnItemPropChanged(object obj, EProp prop)
		{
			// Selected/unselected?
			if (prop == EProp.Selected)
			{
				Selected = Item.IsSelected;
				// Only the hub's current selection gets sizing handles; other selected items show
				// just the outline.
				if (BHub.Selection == Item)
					AddSizingHandles();
			}
			else if (prop == EProp.Bound)
				UpdateOverlaySize();
		}

		private void OnSubReportChanged(object sender, AListEventArgs e)
		{
			var item = ((RISubreport) Item).Items[e.Index];

			switch (e.Action)
			{
			case AListAction.Insert:
				mOwner.Data.Add(new RItemVM(mOwner, item));
				break;
			case AListAction.Remove:
				var v	= mOwner.Data.FirstOrDefault(a => a.Item == item);	// can be null
				if (v != null)
				{
					v.Detach();
					mOwner.Data.Remove(v);
				}
				break;
			}
		}

		void OnUIElemsChanged(object sender, AListEventArgs e)
		{
			var elem = UIElems[e.Index];

			switch (e.Action)
			{
			case AListAction.Insert:
				mOwner.Children.Add(elem);
				elem.MouseUp	+= OnElemMouseUp;
				elem.MouseDown	+= OnElemMouseDown;
				break;
			case AListAction.Remove:
				mOwner.Children.Remove(elem);
				elem.MouseUp	-= OnElemMouseUp;
				elem.MouseDown	-= OnElemMouseDown;
				break;
			}
		}
	}
}
