/*
 * Event data reporting whether a run succeeded, with a list of summary lines that starts empty.
 */
using System;
using System.Collections.Generic;

namespace CalibrationToolGUI
{
	public class DoneEventArgs : EventArgs
	{
		public bool success { get; set; }
		public List<string> summary { get; set; }

		public DoneEventArgs()
		{
			summary = new List<string>();
		}
	}
}
