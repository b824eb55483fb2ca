using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Flux.Internal
{
	/// <summary>The older navigator of the folds: a row of boxes, one per fold in the order they are made. Clicking a
	/// box shows its fold; dragging it moves its side (FoldDragReorder).</summary>
	internal class FoldNavigator : StackPanel
	{
		public const double BoxWidth = 28;

		public FoldNavigator(FoldTech tech)
		{
			Tech = tech;
			Orientation = Orientation.Horizontal;
			Focusable = true;
			Loaded += (_, _) => Tech.PWatch(OnTechChanged);
			Unloaded += (_, _) => Tech.PUnwatch(OnTechChanged);
			Fill();
		}

		public FoldTech Tech { get; }

		void OnTechChanged(object obj, EProp prop)
		{
			if (prop is EProp.SimRebuild or EProp.Stage) Fill();
		}

		/// <summary>Makes the boxes again, the fold shown highlighted</summary>
		void Fill()
		{
			Children.Clear();
			var boxes = new List<Border>();
			foreach (var op in Tech.Ops)
			{
				var b = new Border
				{
					Width = BoxWidth, Height = 22, Margin = new Thickness(1), BorderThickness = new Thickness(1),
					BorderBrush = Brushes.Gray, Background = Tech.SimStage == op ? Brushes.LightSkyBlue : op.IsSkipped ? Brushes.LightGray : Brushes.White,
					Child = new TextBlock { Text = op.NavTag, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center },
					ToolTip = op.Tooltip,
				};
				int n = boxes.Count;
				b.MouseLeftButtonDown += (_, e) =>
				{
					Tech.SimFrame = new FSimFrame(Tech.Ops[n]);
					_ = new FoldDragReorder(this, boxes, n, BoxWidth + 2);
					e.Handled = true;
				};
				boxes.Add(b);
				Children.Add(b);
			}
		}
	}
}
