/*
 * Sizes the last GridView column of a ListView to fill the width the other columns leave, minus a
 * 25-unit margin. It recomputes on resize, mouse move and left button up, so column drags by the
 * user are followed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace WpfResources.Behaviors
{
	public class StretchGridColumnBehavior : Behavior<ListView>
	{
		const int RIGHT_MARGIN = 25;

		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.SizeChanged += SizeChanged;
			AssociatedObject.PreviewMouseLeftButtonUp += MouseEvent;
			AssociatedObject.PreviewMouseMove += MouseEvent;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			AssociatedObject.SizeChanged -= SizeChanged;
			AssociatedObject.PreviewMouseLeftButtonUp -= MouseEvent;
			AssociatedObject.PreviewMouseMove -= MouseEvent;
		}

		private void MouseEvent(object sender, MouseEventArgs e)
		{
			Update();
		}

		private void SizeChanged(object sender, SizeChangedEventArgs e)
		{
			Update();
		}

		private void Update()
		{
			var grid = AssociatedObject.View as GridView;

			if (grid == null)
				return;

			var columns = grid.Columns;

			if (columns.Count == 0)
				return;

			// For example, ActualWidth 500 with other columns of 100 and 150 gives 500 - 25 - 250
			// = 225. A negative result is clamped to 0, and with a single column the sum is 0.
			var sum = columns.Take(columns.Count - 1).Sum(c => c.ActualWidth);

			var width = AssociatedObject.ActualWidth - RIGHT_MARGIN - sum;

			columns.Last().Width = Math.Max(width, 0);

		}

	}
}
