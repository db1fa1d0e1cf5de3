/*
 * Closes DraggableItemsControl over ISensorViewModel, giving markup a non-generic type.
 */
using SensorViewer.Common.Interfaces;
using WpfResources.Controls;

namespace SensorViewer.App.Utils
{
    class DraggableSensorViewModelItemsControl : DraggableItemsControl<ISensorViewModel>
    {
        
    }
}
