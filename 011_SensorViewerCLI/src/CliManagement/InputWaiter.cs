/*
 * Blocks the calling thread until the user presses Enter, with an optional time limit.
 */
using System;
using System.Threading.Tasks;

namespace SensorViewer.CLI.CliManagement
{
	public class InputWaiter
	{
		public void ReadLine(TimeSpan timeout)
		{
			Console.WriteLine("Press enter to exit or wait {0} to finish.", timeout);
			// Returns at whichever comes first, Enter or the timeout.
			Task.Factory.StartNew(() => Console.ReadLine())
				.Wait(timeout);
		}

		public void ReadLine()
		{
			Console.WriteLine("Press enter to exit");
			Console.ReadLine();
		}
	}
}
