/*
 * Event data for moving to a step: a numeric instruction id and the instruction's text lines, a
 * list that starts empty.
 */
using System;
using System.Collections.Generic;

namespace CalibrationToolGUI
{
	public class MoveNextEventArgs : EventArgs
	{
		public int instructionId { get; set; }
		public List<String> instruction { get; set; }

		public MoveNextEventArgs()
		{
			instruction = new List<string>();
		}
	}
}
