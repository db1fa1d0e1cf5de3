using System.Windows;
using System.Windows.Controls.Primitives;

namespace WpfResources.Controls
{
    /// <summary>
    /// Drags the item of type T it shows (its DataContext) to a DraggableItemsControl.
    /// </summary>
    public class DragThumb<T> : Thumb where T : class
    {
        public DragThumb()
        {
            DragStarted += (sender, args) =>
            {
                var item = DataContext as T;
                if (item != null)
                    DragDrop.DoDragDrop(this, new DataObject(typeof(T), item), DragDropEffects.Move);
            };
        }
    }
}
