/*
 * Drag and drop reordering: DragThumb starts a drag carrying its item as data of type T, and
 * OnDrop moves that item beside the item it lands on in the bound list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WpfResources.Enums;

namespace WpfResources.Controls
{
    /// <summary>
    /// Moves an item dropped from a DragThumb before or after the item it lands on, the half of
    /// the target deciding as in DroppableBorderBehavior.
    /// </summary>
    public class DraggableItemsControl<T> : ItemsControl where T : class
    {
        public DropOrientation DropOrientation { get; set; }

        public DraggableItemsControl()
        {
            AllowDrop = true;
            Drop += OnDrop;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            var dragged = e.Data.GetData(typeof(T)) as T;
            var container = ContainerFromElement((DependencyObject)e.OriginalSource) as FrameworkElement;
            var target = container == null ? null : ItemContainerGenerator.ItemFromContainer(container) as T;
            // A collection view is unwrapped to its source so that the move changes the list
            // itself.
            var items = ((ItemsSource as System.ComponentModel.ICollectionView)?.SourceCollection ?? ItemsSource) as IList<T>;
            if (dragged == null || target == null || items == null || ReferenceEquals(dragged, target))
                return;

            var position = e.GetPosition(container);
            bool after = DropOrientation == DropOrientation.Horizontal
                ? position.X >= container.ActualWidth / 2
                : position.Y >= container.ActualHeight / 2;
            // The target's index is read after removal: dropping a on the right half of c in
            // [a,b,c,d] gives [b,c,a,d].
            items.Remove(dragged);
            items.Insert(items.IndexOf(target) + (after ? 1 : 0), dragged);
            e.Handled = true;
        }
    }
}
