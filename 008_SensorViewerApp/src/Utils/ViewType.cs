/*
 * A selectable view is described by name, icon character and template. ViewTypeList gives markup a
 * non-generic list type.
 */
using System.Collections.Generic;
using System.Windows;

namespace SensorViewer.App.Utils
{
    public class ViewType
    {
        public string ViewName { get; set; }
        public char Icon { get; set; }
        public DataTemplate ViewTemplate { get; set; }
    }

    class ViewTypeList : List<ViewType> { }
}
