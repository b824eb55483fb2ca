/*
 * Shows a collapsible side panel where the user sets how many pieces of each length of one tool to
 * use. It stays hidden until Qty receives a non-null list, and each assignment rebuilds every
 * child control. Tool must be set before Qty, because the tool details are read only during that
 * rebuild. Spin box edits write back into the same list, refresh the total and tell the owning
 * dialog whether any quantity is above zero. The checkbox only forwards to the owner's
 * ToggleAvailability.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;

namespace Flux
{
// quantity selector

//----------------------------------------------------------------------

class FQtyPanel : DockPanel
	{
	FoldMachine mMC;
	/// <summary>
	/// Each pair is length then quantity; QtyChanged replaces entries in this list object, so the
	/// list the caller assigned sees the edited quantities.
	/// </summary>
	List<Tuple<int,int>> mQty;		// length and quantity available
	object mTool;
	CheckBox mAvailable;
	FToolInventoryDlg mOwner;
	TextBlock mTotal;

	public FQtyPanel(FToolInventoryDlg owner, FoldMachine fmc)
		{
		mOwner = owner;
		mMC = fmc;
		Margin = Geo.Thk(8,0,24,0);
		// Collapsed until Refresh runs with a non-null list.
		Visibility = Visibility.Collapsed;
		}

	public bool Available
		{
		// mAvailable exists only after the first Refresh with a list; the setter does nothing
		// before then.
		get { return (bool) mAvailable?.IsChecked; }
		set { if(mAvailable != null) mAvailable.IsChecked = value; }
		}

	public List<Tuple<int,int>> Qty
		{
		get { return mQty; }
		set
			{
			mQty = value;
			// Every assignment rebuilds the panel from scratch; assigning null just collapses it.
			Refresh();
			}
		}

	public object Tool 
		{ 
		// Write-only; it is read only by GetToolInfo during Refresh.
		set { mTool = value; }
		}
		
	/// <summary>
	/// Builds the label and value rows for the two known tool kinds; any other tool gives null, and
	/// Refresh then leaves out the whole details section.
	/// </summary>
	Dictionary<string,object> GetToolInfo()
		{
		if(mTool is ZBWBlade zbw)
			{
			Dictionary<string,object> list = new Dictionary<string, object>();
			list[2025.XL()] = zbw.GetID(mMC).ToString();
			list[EGTag.Height.XL()] = zbw.Height;
			list[EGTag.Radius.XL()] = zbw.Radius;
			// Tonnage is divided by 1000 before formatting, so 25000 becomes 25 and then gets the
			// kN/m unit.
			list[351.XL()] = (zbw.Tonnage / 1000f).ToS(0) + " kN/m";
			return list;
			}

		if(mTool is ENWTool panel)
			{
			Dictionary<string,object> list = new Dictionary<string, object>
				{
				[2025.XL()] = panel.GetID(mMC),
				[EGTag.Height.XL()] = panel.Height,
				[EGTag.Radius.XL()] = panel.Radius,
				[349.XL()] = panel.YFootprint,
				};
			// The heel row appears only for a positive heel height.
			if(panel.HeelHeight > 0)
				list[350.XL()] = panel.HeelHeight.ToS(1);
			list[351.XL()] = (panel.Tonnage / 1000f).ToS(0) + " kN/m";
			return list;
			}

		return null;
		}

	/// <summary>
	/// Makes one grid cell; the right and bottom flags draw only the inner lines between columns
	/// and under the header.
	/// </summary>
	Border Make(string text, bool right, bool bottom, TextAlignment align)
		{
		Border bd = new Border
			{
			BorderThickness = new Thickness(0,0, right ? 1 : 0, bottom ? 1 : 0),
			BorderBrush = BA.Clr(160,160,168).ToBrush(),
			};
		bd.Child = new TextBlock
			{
			Text = text,
			Margin = Geo.Thk(6,1,6,1),
			TextAlignment = align,
			};
		return bd;
		}

	/// <summary>
	/// Old children and their handlers are dropped and recreated, so nothing from a previous list
	/// survives.
	/// </summary>
	void Refresh()
		{
		if(mQty == null)
			{
			Visibility = Visibility.Collapsed;
			return;
			}

		// reset
		Children.Clear();

		// bar on the left
		Border bar = new Border() { Background = BA.Clr(160,160,168).ToBrush(), Width = 4, Margin = Geo.Thk(0,0,16,0) };
		this.Add(bar, Dock.Left);

		// checkbox
		this.Add(mAvailable = new CheckBox() { Content = 2022.XL(), Margin=Geo.Thk(0,0,0,6) }, Dock.Top);
		mAvailable.Checked += OnAvailableChanged;
		mAvailable.Unchecked += OnAvailableChanged;

		// length grid
		UniformGrid ug = new UniformGrid
			{
			Columns = 2,
			Rows = mQty.Count + 1,
			};

		// Header row, which is why the grid has one row more than the list.
		ug.Children.Add(Make(EGTag.Length.XL(), true, true, TextAlignment.Center));
		ug.Children.Add(Make(2023.XL(), false, true, TextAlignment.Center));

		for(int i = 0; i < mQty.Count; ++i)
			{
			ug.Children.Add(Make(mQty[i].Item1.ToString(), true, false, TextAlignment.Right));
			Flux.Controls.FSpinBox spin = new Flux.Controls.FSpinBox(mQty[i].Item2, 0, 99, 1,1, false,0)
				{
				Margin = Geo.Thk(1,1,0,1),
				Tag = i,
				};
			spin.ValueChanged += QtyChanged;
			ug.Children.Add(spin);
			}
		this.Add(ug, Dock.Top);

		// total
		mTotal = new TextBlock
			{
			Margin =Geo.Thk(0, 8, 0, 0),
			FontWeight = FontWeights.Bold,
			};
		this.Add(mTotal, Dock.Top);

		// Must run after mTotal is created above.
		UpdateTotal();

		// dims
		var dims = GetToolInfo();
		if(dims != null)
			{
			Border sep = new Border() { Background = BA.Clr(160,160,168).ToBrush(), Height = 4, Margin = Geo.Thk(-8,16,-8,16) };
			this.Add(sep, Dock.Top);
			StackPanel sp = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Orientation = Orientation.Horizontal };
			// Keys and values go into two text blocks, one line per entry, and line up because a
			// dictionary enumerates Keys and Values in the same order.
			sp.Add( new TextBlock { TextAlignment = TextAlignment.Right, Margin = Geo.Thk(0,0,4,0), Text = string.Join("\n", dims.Keys) }); 
			sp.Add( new TextBlock { Margin = Geo.Thk(4,0,0,0), FontWeight = FontWeights.Bold, Text = string.Join("\n", dims.Values) });
			this.Add(sp, Dock.Top);
			}

		// done
		this.Visibility = Visibility.Visible;
		}

	// event handlers

	void OnAvailableChanged(object sender, RoutedEventArgs e)
		{
		mOwner.ToggleAvailability();
		}	

	void QtyChanged(object sender, EventArgs e)
		{
		Flux.Controls.FSpinBox spin = (Flux.Controls.FSpinBox) sender;
		int k = (int) spin.Tag;
		// Tuples are immutable, so the entry is replaced; the value is rounded to the nearest
		// whole number, e.g. 2.6 becomes 3.
		mQty[k] = Tuple.Create( mQty[k].Item1, (int)(spin.Value + 0.5) );
		UpdateTotal();
		// Tells the owner whether at least one length still has a quantity above zero.
		mOwner.QtyChanged(mQty.Select(a=>a.Item2).Any(a=>a > 0));
		}

	void UpdateTotal()
		{
		// With one row no total is shown; otherwise it is the sum of length times quantity, e.g.
		// (1000,2) and (500,3) give 3500.
		if(mQty.Count == 1)
			mTotal.Text = "";
		else
			mTotal.Text = $"{2024.XL()} = {mQty.Sum(a=>a.Item1*a.Item2)}";
		}
	}
}
