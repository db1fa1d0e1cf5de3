/*
 * Forwards mouse-wheel input from a DataGrid to its logical parent. On each PreviewMouseWheel it
 * raises a fresh MouseWheel event with the same delta on the parent, if the parent is a UIElement,
 * so an enclosing container can scroll as well.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace WpfResources.Behaviors
{
	public class NotSwallowingScrollDataGrid : Behavior<DataGrid>
	{
		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.PreviewMouseWheel += MouseWheel;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			AssociatedObject.PreviewMouseWheel -= MouseWheel;
		}

		private void MouseWheel(object sender, MouseWheelEventArgs e)
		{
			var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
			{
				RoutedEvent = Mouse.MouseWheelEvent
			};

			var parent = AssociatedObject.Parent as UIElement;
			if (parent != null)
			{
				parent.RaiseEvent(eventArg);
			}
		}
	}
}
