/*
 * Draws tool tiles: each tile reads its profile polylines once from the profile.dxf entry of a zip
 * file, then rebuilds its whole content whenever Active, Selected or Scaling changes. Refresh
 * scales a copy of the profile, flips it vertically, shifts it by its bound and colours it by the
 * active and selected state. FToolList passes one scaling to all its tiles and forwards toggle and
 * reorder events from the drag panel to the owning inventory dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Media;
using System.Windows.Shapes;


namespace Flux
{
//----------------------------------------------------------------------

// shows a tile for a tool, either active -(de)selection is possible- or used

class FToolItem : UserControl
	{
	public FToolItem(string filename, double scaling, bool active, bool gripper)
		{
		mScaling = scaling;
		mActive = active;
		mGripper = gripper;
		// The file name without extension is both the label and the key for the size and gripper
		// rules in Refresh.
		mName = FX.GetFileNameWithoutExtension(filename);

		Stream stream = BA.OpenRead(filename);
		// Disposing the archive also closes the stream it was given.
		using(ZipArchive file = new ZipArchive(stream))
			mProfile = file.GetPlines("profile.dxf");
		Refresh();
		}

	public string Name { get { return mName; } }

	public bool Active
		{
		get { return mActive; }
		set
			{
			mActive = value;
			Refresh();
			}
		}
	
	public bool Selected
		{
		get { return mSelected; }
		set
			{
			// Skips the rebuild when the state is unchanged.
			if(mSelected != value)
				{
				mSelected = value;
				Refresh();
				}
			}
		}

	public double Scaling
		{
		set
			{
			mScaling = value;
			Refresh();
			}
		}
		
	void Refresh()
		{
		double scale = mScaling;

		// for some tool names, draw them smaller than they'd normally be

		if(mName.StartsWith("CF"))
			scale *= 0.5;

		if(mName.StartsWith("GRP"))
			scale *= 0.65;

		Matrix2 sfm = Matrix2.Scaling(scale);
		// Works on clones, so mProfile stays unscaled and every Refresh starts from the original
		// geometry.
		Pline[] a = mProfile.Select( b => b.Clone().Xform(sfm)).ToArray();
		Bound2 bnd = new Bound2(a);
		// Flips the scaled profile vertically and offsets it by the bound's left and top edges, so
		// it draws upright in the tile.
		Matrix2 xfm = Matrix2.VMirror * Matrix2.Translation(-bnd.XMin, bnd.YMax);
		a.ForEach( b => b.Xform(xfm));

		Border bd = new Border() 
			{
			Margin=Geo.Thk(6), 
			VerticalAlignment = VerticalAlignment.Bottom
			}
			.SetBorder(0);

		StackPanel sp = new StackPanel() { Orientation=Orientation.Vertical };
		System.Windows.Shapes.Path p = new System.Windows.Shapes.Path
			{
			StrokeThickness=0.750,
			Data = a.ToGeometry(FillRule.EvenOdd),
			Margin = Geo.Thk(0,2,0,2),
			Fill = (mActive ? BA.Clr(255,255,255) : BA.Clr(220,220,224)).ToBrush(),
			Stroke = (mActive ? BA.Clr(0,0,0) : BA.Clr(160,160,168)).ToBrush(),
			HorizontalAlignment = HorizontalAlignment.Center,
			};

		if(mSelected)
			p.Fill = mActive ? FBrush.UsedTool : FBrush.UnusedSelectedTool;
					
		string label = mName;
		if(mGripper)
			{
			// For grippers, the part of the name after its first four characters is parsed
			// case-insensitively as an EFGripper and shown translated; if parsing fails, the raw
			// name stays.
			if(Enum.TryParse<EFGripper>( label.Substring(4, label.Length-4), true, out EFGripper enu))
				label = enu.XL();
			}

		sp.Add(p);
		sp.Add(new TextBlock
			{
			Text = label,
			HorizontalAlignment = HorizontalAlignment.Center,
			TextAlignment = TextAlignment.Center,
			Margin = Geo.Thk(2),
			});
		bd.Child = sp;
		base.Content = bd;
		}

	// private data ----------------------------------------------

	string			mName;
	bool			mActive;
	bool			mSelected;
	double			mScaling;
	Pline[]			mProfile;
	bool			mGripper;
	}



/// a dragwrap panel with flux tools specialization

//----------------------------------------------------------------------
	
class FToolList : DragWrapPanel
	{
	FToolInventoryDlg mOwner;

	public FToolList(FToolInventoryDlg owner)
		{
		mOwner = owner;
		}

	public double Scaling
		{
		set
			{
			// Items can be null before the panel holds any tiles.
			if(Items != null)
				Items.OfType<FToolItem>().ForEach( a => a.Scaling = value);
			}
		}

	protected override void OnToggle(int n)
		{
		mOwner.OnToggle(n);
		}
	protected override void OnSequenceChanged()
		{
		mOwner.OnSequenceChanged();
		}
	}

}
