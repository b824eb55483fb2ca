/*
 * Edits the camera images of a recognition source, created only in the robot view of a cell
 * without a jaw gripper. Index selects one image, simulates to it and draws its camera position.
 * X/YPosition move the image focus point, while the HR properties move its HR point and are shown
 * as deltas from the focus. Every edit writes Images back and reads Recogs so recognitions follow
 * the change. A robot hider exists between attach and detach.
 */
using System.Collections.Generic;
using System.Linq;

namespace Flux;

[Glob(Draw = true)]
class BMCameraGlob : Glob
{
	readonly IImageRecogSrc mSrc;
	BRobotHider mHider;
	/// <summary>
	/// Stored unclamped; reads and writes clamp it, because Images can shrink after removals.
	/// </summary>
	int mIndex;

	public static Glob Make(BCameraProxy a)
	{
		var pe = PartEditor.Current;
		if ( pe != null && pe.Skin == EPartView.Robot )
		{
			var cell = pe.Part.BendTech.Cell;
			if ( cell?.UsingJawGripper == false )
				return new BMCameraGlob(cell.Pickup);
		}
		return null;
	}

	/// <summary>
	/// Always true, so GetUI adds an image when there is none and Remove stays disabled at one
	/// image.
	/// </summary>
	readonly bool mNeedCamera = true;

	// Overhead:
	BMCameraGlob(IImageRecogSrc src) : base(src) => _ = (mSrc = src).Recogs;

	protected override void OnAttach()
	{
		// The hider made here is disposed in OnDetach.
		if ( PartEditor.Current?.Part.BendTech is { } tech )
			mHider = new BRobotHider(tech, false);
	}

	protected override void OnDetach() => mHider?.Dispose();

	public override void GetUI(List<GElement> set)
	{
		if ( mNeedCamera && mSrc.Images.Length == 0 )
			mSrc.AddImage();
		Header(EGTag.Camera);
		Choices(EGTag.Index, "Index", "Indices", false, NoImages);
		const int safetylimit = 4;
		int index0 = mNeedCamera ? 1 : 0;
		NumberPair(EGTag.PositionXY, "XPosition", -2000, 2000, 10, 4431, ",", EGTag.YPosition, "YPosition", -2000, 2000, 10, 4431, 2, NoImages);
		var b = Button(EGTag.Add, AddImage);
		// Adding stops at four images.
		if ( mSrc.Images.Length >= safetylimit )
			b.Disable(5048);
		b = Button(EGTag.Remove, RemoveImage);
		if ( mSrc.Images.Length <= index0 )
			b.Disable(5049);
		if ( mSrc is BCPickup )
			CheckBox(EGTag.UseLightBox, "UseLightBox");
		var size = mSrc.ImagingSize;
		using ( new Expander(this, EGTag.HeightSense, false) )
		{
			Number(EGTag.HRXPosition, "HRXDelta", -size.Width/2, +size.Width/2, 10, 0, 0, NoImages);
			Number(EGTag.HRYPosition, "HRYDelta", -size.Height/2, +size.Height/2, 10, 0, 0, NoImages);
		}
		if ( mSrc.Images.Length > 1 )
		{
			Navigate(GNavigate.EDir.Prev, EGTag.Prev, () => GotoImage(-1));
			Navigate(GNavigate.EDir.Next, EGTag.Next, () => GotoImage(+1));
		}
		// The Down link goes to the light box view when the pickup uses the light table, otherwise
		// to the pickup itself; other sources get no link.
		object down = mSrc is BCPickup pickup ? (pickup.UseLightTable ? new BCPartOnLBProxy(pickup.Cell) : (object)pickup) : null;
		if ( down != null )
			Navigate(GNavigate.EDir.Down, EGTag.EditPickup2, down);
		// Rebuilding the panel always returns to the first image and simulates it.
		Index = 0;
	}

	public override void OnDraw()
	{
		if ( !NoImages )
			mSrc.DrawCameraPos(Index);
	}

	int Index
	{
		get => IntExtensions.Clamp(mIndex, 0, mSrc.Images.Length - 1);
		set
		{
			mIndex = IntExtensions.Clamp(value, 0, mSrc.Images.Length - 1);
			mSrc.SimulateToImage(mIndex);
			Glob.DataToScreen(EGTag.All);
			Redraw();
		}
	}

	string[] Indices => IntExtensions.Generate(mSrc.Images.Length, a => (a + 1).ToString()).ToArray();

	/// <summary>
	/// Wraps around: with 3 images, index 0 and dir −1 gives (0+3−1)%3 = 2, and index 2 with +1
	/// gives (2+3+1)%3 = 0.
	/// </summary>
	void GotoImage(int dir) => Index = (Index + mSrc.Images.Length + dir) % mSrc.Images.Length;

	void AddImage()
	{
		mSrc.AddImage();
		_ = mSrc.Recogs;
		Glob.Refresh();
		// The newly added image becomes the selected one.
		Index = mSrc.Images.Length - 1;
	}

	void RemoveImage() {
		var list = mSrc.Images.ToList();
		list.RemoveAt(Index);
		mSrc.Images = list.ToArray();
		Glob.Refresh();
		Index = 0;
	}

	bool UseLightBox
	{
		get => ((BCPickup)mSrc).UseLightTable;
		// Besides storing the flag, marks the cell's code dirty.
		set
		{
			((BCPickup)mSrc).UseLightTable = value;
			((BCPickup)mSrc).Cell.CodeDirty();
			Redraw();
		}
	}

	double XPosition
	{
		get => GetPartToCamera(false).X;
		// Passes the change rather than the target. If X is now 12 and 20 is entered, the shift is
		// 8.
		set => SetPartToCamera(Vector3.XAxis, value - XPosition, false);
	}

	double YPosition
	{
		get => GetPartToCamera(false).Y;
		set => SetPartToCamera(Vector3.YAxis, value - YPosition, false);
	}

	bool NoImages => mSrc.Images.Length == 0;

	/// <summary>
	/// Returns the offset of the focus or HR point from the part origin, both mapped by the imaging
	/// transform, or zero when there are no images.
	/// </summary>
	Vector3 GetPartToCamera(bool hrImage)
	{
		if ( NoImages )
			return Vector3.Zero;
		var m = mSrc.ImagingPartXfm;
		var data = mSrc.Images[Index];
		var pt0 = Point3.Zero * m;
		var pt1 = (hrImage ? data.HRPoint : data.Focus) * m;
		return pt1 - pt0;
	}

	void SetPartToCamera(Vector3 direction, double shift, bool hrImage)
	{
		// The shift is applied along whichever axis maps closest to the requested world direction,
		// so it moves the point in image coordinates. Editing the HR point also sets HRLocked.
		var m = Matrix3.Translation(GetGripperAdjustDir(direction)*shift);
		var data = mSrc.Images[Index];
		var pt = (Point2)((hrImage ? data.HRPoint : data.Focus) * m);
		if ( hrImage )
		{
			data.HRPoint = pt;
			data.HRLocked = true;
		}
		else
			data.Focus = pt;
		// Writes the array back through the Images setter so the edited entry is taken up before
		// Recogs is read.
		mSrc.Images = mSrc.Images;
		_ = mSrc.Recogs; // recalc recogs
		Redraw();
		// Moving the focus changes the HR deltas shown, since they are measured from X/YPosition.
		Glob.DataToScreen(EGTag.HRXPosition, EGTag.HRYPosition);
	}

	// Picks the axis direction whose image under the imaging transform is most nearly aligned with worldShift.
	Vector3 GetGripperAdjustDir(Vector3 worldShift)
	{
		var best = Vector3.XAxis;
		// −2 is below any cosine, so the first candidate always sets the best. On a tie the
		// earlier of X, Y, −X, −Y stays.
		double b = -2;
		foreach ( var v in new [] { Vector3.XAxis, Vector3.YAxis, -Vector3.XAxis, -Vector3.YAxis } )
		{
			var p0 = Point3.Zero * mSrc.ImagingPartXfm;
			var p1 = (Point3.Zero + v) * mSrc.ImagingPartXfm;
			double a = (p1 - p0).CosineTo(worldShift);
			if ( a > b )
			{
				b = a;
				best = v;
			}
		}
		return best;
	}

	double HRXDelta
	{
		// Delta from the focus: with XPosition 100, setting 5 puts the HR point at 105.
		get => HRXPosition - XPosition;
		set => HRXPosition = XPosition + value;
	}

	double HRYDelta
	{
		get => HRYPosition - YPosition;
		set => HRYPosition = YPosition + value;
	}

	double HRXPosition
	{
		get => GetPartToCamera(true).X;
		set => SetPartToCamera(Vector3.XAxis, value - HRXPosition, true);
	}

	double HRYPosition
	{
		get => GetPartToCamera(true).Y;
		set => SetPartToCamera(Vector3.YAxis, value - HRYPosition, true);
	}
}
