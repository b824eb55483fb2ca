using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Flux
{
	/// <summary>Tells a short click from a long one on an element: releasing the mouse before the hold time is a short
	/// click; holding it that long (or, with moveIsLong, moving it past the drag distance while pressed) is a long click,
	/// typically the start of a drag.</summary>
	public class LongClick
	{
		public LongClick(FrameworkElement elem, Action<FrameworkElement> onLong, Action<FrameworkElement> onShort, bool moveIsLong = false)
		{
			mElem		= elem;
			mOnLong		= onLong;
			mOnShort	= onShort;
			mMoveIsLong	= moveIsLong;
			mTimer		= new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(HoldMilliseconds) };
			mTimer.Tick	+= (s, e) => Fire(true);
			elem.MouseLeftButtonDown += (s, e) => { mDown = e.GetPosition(elem); mPressed = true; mTimer.Start(); };
			elem.MouseLeftButtonUp	 += (s, e) => { if (mPressed) Fire(false); };
			elem.MouseMove			 += (s, e) => {
				if (mPressed && mMoveIsLong && e.LeftButton == MouseButtonState.Pressed)
				{	var d = e.GetPosition(elem) - mDown;
					if (Math.Abs(d.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(d.Y) > SystemParameters.MinimumVerticalDragDistance)
						Fire(true);
				}
			};
			elem.MouseLeave			 += (s, e) => { if (mPressed && !mMoveIsLong) { mTimer.Stop(); mPressed = false; } };
		}

		/// <summary>How long a press lasts to be a long click (ms)</summary>
		public const int HoldMilliseconds = 400;

		void Fire(bool isLong)
		{
			mTimer.Stop();
			mPressed = false;
			(isLong ? mOnLong : mOnShort)?.Invoke(mElem);
		}

		readonly FrameworkElement	mElem;
		readonly Action<FrameworkElement> mOnLong, mOnShort;
		readonly bool				mMoveIsLong;
		readonly DispatcherTimer	mTimer;
		Point						mDown;
		bool						mPressed;
	}
}
