/*
 * Puts a DataGrid into edit mode on selection instead of waiting for a second click. A mouse-down
 * first clears the selection; the click's new selection then raises SelectedCellsChanged, and that
 * handler calls BeginEdit. Pressing Enter on a selection that includes a cell in display column 1
 * also starts editing that cell.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace WpfResources.Behaviors
{
	public class StartEditCellOnOneClick : Behavior<DataGrid>
	{
		protected override void OnAttached()
		{
			base.OnAttached();


			AssociatedObject.SelectedCellsChanged += SelectedCellsChanged;
			AssociatedObject.PreviewMouseLeftButtonDown += AssociatedObjectOnPreviewMouseLeftButtonDown;
			AssociatedObject.PreviewKeyDown += AssociatedObjectOnPreviewKeyDown;
			AssociatedObject.BeginningEdit += AssociatedObjectOnBeginningEdit;
		}

		private void AssociatedObjectOnBeginningEdit(object sender, DataGridBeginningEditEventArgs dataGridBeginningEditEventArgs)
		{
			DataGridUtils.IsFirstNumericUpDownFocused = false;
		}

		private void AssociatedObjectOnPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
		{
			if (keyEventArgs.Key != Key.Return && keyEventArgs.Key != Key.Return)
				return;

			if (AssociatedObject.SelectedCells.Count == 0)
				return;

			if (AssociatedObject.SelectedCells.All(cell => cell.Column.DisplayIndex != 1))
				return;

			if (DataGridUtils.IsEditing(AssociatedObject))
				return;
			// Makes the display-column-1 cell current so that BeginEdit targets it. The key is
			// then marked handled so the grid does not process it as well.
			AssociatedObject.CurrentCell = AssociatedObject.SelectedCells.FirstOrDefault(cell => cell.Column.DisplayIndex == 1);

			AssociatedObject.BeginEdit();
			keyEventArgs.Handled = true;
		}

		private void AssociatedObjectOnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
		{
			// This runs before the grid handles the click, so the click's own selection counts as
			// a change even on a cell that was already selected. Multi-select modes clear
			// SelectedItems; single mode sets SelectedItem to null.
			if (AssociatedObject.SelectionUnit != DataGridSelectionUnit.FullRow)
			{
				AssociatedObject.SelectedCells.Clear();
			}
			if (AssociatedObject.SelectionMode != DataGridSelectionMode.Single)
			{
				AssociatedObject.SelectedItems.Clear();
				return;
			}
			AssociatedObject.SelectedItem = null;
		}

		private void SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			// Skips the empty selection left by the mouse-down clear, and any change that has no
			// current item.
			if (AssociatedObject.SelectedCells.Count == 0 || AssociatedObject.CurrentItem == null)
				return;

			AssociatedObject.BeginEdit();
		}


		protected override void OnDetaching()
		{
			base.OnDetaching();


			AssociatedObject.SelectedCellsChanged -= SelectedCellsChanged;
			AssociatedObject.PreviewMouseLeftButtonDown -= AssociatedObjectOnPreviewMouseLeftButtonDown;
			AssociatedObject.PreviewKeyDown -= AssociatedObjectOnPreviewKeyDown;
			AssociatedObject.BeginningEdit -= AssociatedObjectOnBeginningEdit;
		}
	}
}
