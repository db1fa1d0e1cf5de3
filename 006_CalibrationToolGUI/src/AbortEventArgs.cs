/*
 * Event data that carries a list of error messages, which starts empty.
 */
using System;
using System.Collections.Generic;

namespace CalibrationToolGUI
{
	public class AbortEventArgs : EventArgs
	{
		public List<string> error { get; set; }

		public AbortEventArgs()
		{
			error = new List<string>();
		}
	}
}
