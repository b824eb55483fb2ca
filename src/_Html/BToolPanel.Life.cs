using System.Windows.Controls;
using System.Windows.Threading;

namespace Flux
{
	public partial class BToolPanel
	{
		/// <summary>An empty picker: its items wrap in a panel that scrolls vertically, repainted shortly after the items
		/// or the scaling change</summary>
		public BToolPanel()
		{
			mItems		= [];
			mScaling	= sScale;
			mPanel		= new WrapPanel { Orientation = Orientation.Horizontal };
			Content		= mPanel;
			HorizontalScrollBarVisibility	= ScrollBarVisibility.Disabled;
			VerticalScrollBarVisibility		= ScrollBarVisibility.Auto;
			mTimer		= new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(50) };
			mTimer.Tick	+= Repaint;
		}
	}
}
