using System.Linq;
using System.Windows.Controls;

namespace WpfResources
{
    public static class DataGridUtils
    {
        public static bool IsFirstNumericUpDownFocused { get; set; }

        /// <summary>
        /// True while a row of the grid is being edited.
        /// </summary>
        public static bool IsEditing(DataGrid dataGrid)
        {
            return dataGrid.Items.Cast<object>()
                .Select(item => dataGrid.ItemContainerGenerator.ContainerFromItem(item))
                .OfType<DataGridRow>()
                .Any(row => row.IsEditing);
        }
    }
}
