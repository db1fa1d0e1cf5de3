/*
 * Auto-scrolls a ScrollViewer while something is dragged over it. On each PreviewDragOver, a
 * pointer within 50 units of an edge moves the offset 4 units toward that edge, on axes whose
 * scrollbar is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace WpfResources.Behaviors
{
	public class ScrollOnDragBehavior : Behavior<ScrollViewer>
	{
		private const int EDGE_SIZE = 50;
		private const int SCROLL_STEP = 4;

		protected override void OnAttached()
		{
			AssociatedObject.PreviewDragOver += DragOver;
			base.OnAttached();
		}

		protected override void OnDetaching()
		{
			AssociatedObject.PreviewDragOver -= DragOver;
			base.OnDetaching();
		}

		private void DragOver(object sender, DragEventArgs e)
		{
			if (AssociatedObject.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
			{
				var posX = e.GetPosition(AssociatedObject).X;

				// For example, with ActualWidth 400, X 30 scrolls left and X 360 (at least 350)
				// scrolls right. The distance scrolled per second depends on how often DragOver
				// fires.
				if (posX <= EDGE_SIZE)
					AssociatedObject.ScrollToHorizontalOffset(AssociatedObject.HorizontalOffset - SCROLL_STEP);
				else if (posX >= AssociatedObject.ActualWidth - EDGE_SIZE)
					AssociatedObject.ScrollToHorizontalOffset(AssociatedObject.HorizontalOffset + SCROLL_STEP);
			}

			if (AssociatedObject.ComputedVerticalScrollBarVisibility == Visibility.Visible)
			{
				var posY = e.GetPosition(AssociatedObject).Y;

				if (posY <= EDGE_SIZE)
					AssociatedObject.ScrollToVerticalOffset(AssociatedObject.VerticalOffset - SCROLL_STEP);
				else if (posY >= AssociatedObject.ActualHeight - EDGE_SIZE)
					AssociatedObject.ScrollToVerticalOffset(AssociatedObject.VerticalOffset + SCROLL_STEP);
			}
		}
	}
}
