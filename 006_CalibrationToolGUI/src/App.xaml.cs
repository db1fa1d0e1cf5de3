/*
 * Declares the App class and Busy, a disposable guard that shows the wait cursor for as long as it
 * is alive, meant for a using block.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SensorSuite.Tests")]

namespace CalibrationToolGUI
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App
	{
	}

	public class Busy : IDisposable
	{
		private Cursor _previousCursor;

		public Busy()
		{
			// Dispose puts back the saved override instead of clearing it, so nested Busy scopes
			// unwind to the right cursor.
			_previousCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.Wait;
		}

		public void Dispose()
		{
			Mouse.OverrideCursor = _previousCursor;
		}
	}
}
