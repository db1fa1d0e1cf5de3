/*
 * Drives one CLI run from parsed arguments. In standard mode it lets MainCliDataModel load the
 * configuration, then blocks until Enter or the timeout. In config-creation mode it builds a model
 * for the given API and blocks on an AutoResetEvent until the initialization handler has saved the
 * config file. Dispose releases whatever model Run created.
 */
using System;
using System.Threading;
using SensorViewer.CLI.DataModels;

namespace SensorViewer.CLI.CliManagement
{
	public class CliManager :IDisposable
	{
		private readonly InputWaiter _reader;

		private MainCliDataModel _mainCliDataModel;

		private string _outputFilePath;
		/// <summary>
		/// Signalled by the completion handler once the file is saved; Run waits on it only in
		/// config-creation mode.
		/// </summary>
		private AutoResetEvent _waitHandle;


		public CliManager()
		{
			_reader = new InputWaiter();
		}

		public void Run(ParsedArgs args)
		{
			switch (args.ArgsType)
            {
                case ArgsType.Standard:
                    _mainCliDataModel = new MainCliDataModel(args.InputConfigFilePath);
                    // The constructor has already loaded the config synchronously, so this call
                    // only blocks until Enter or the timeout.
                    WaitForInputOrTimeout(args.Timeout);
                    break;
                case ArgsType.ConfigCreation:
					_outputFilePath = args.OutputConfigFilePath;
                    _waitHandle = new AutoResetEvent(false);
                    _mainCliDataModel = new MainCliDataModel(args.InputConfigFilePath, args.ApiType);
                    _mainCliDataModel.InitializationCompleted += MainCliDataModelOnInitializationCompleted;
                    // Loading may have ended, or failed, before the handler was attached.
                    if (!_mainCliDataModel.IsInitializationInProgress)
                        MainCliDataModelOnInitializationCompleted(this, EventArgs.Empty);
                    // Returns only after the handler has saved the file and called Set; if the
                    // handler never runs, this wait does not end.
                    _waitHandle.WaitOne();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(args.ArgsType.ToString());
            }   
		}

		private void MainCliDataModelOnInitializationCompleted(object sender, EventArgs eventArgs)
		{
			// Unsubscribes first, and takes the path once, so that the file is saved only once.
			_mainCliDataModel.InitializationCompleted -= MainCliDataModelOnInitializationCompleted;
			string outputFilePath = Interlocked.Exchange(ref _outputFilePath, null);
			if (outputFilePath == null)
				return;
			_mainCliDataModel.SettingsDataModel.ConfigDataModel.SaveToFile(outputFilePath);
			_waitHandle.Set();
		}

		/// <summary>
		/// A timeout of zero or less, such as the -1 default set by ParsedArgs, waits for Enter
		/// with no limit.
		/// </summary>
		private void WaitForInputOrTimeout(long timeoutSec)
		{
			if (timeoutSec > 0)
			{
				TimeSpan timeout = TimeSpan.FromSeconds(timeoutSec);
				_reader.ReadLine(timeout);
			}
			else
			{
				_reader.ReadLine();
			}
		}

		public void Dispose()
		{
			if (_mainCliDataModel != null)
			{
				_mainCliDataModel.Dispose();
			}
		}
	}
}
