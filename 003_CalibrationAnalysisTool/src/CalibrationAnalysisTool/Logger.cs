using System;
namespace CalibrationAnalysisTool
{
    /// <summary>
    /// Payload for Logger.AddLog. The single-argument constructor logs at Info.
    /// </summary>
    public class AddLogEventArguments
    { 
        public LogType LogType { get; set; }
        public string LogMessage { get; set; }

        public AddLogEventArguments(LogType logType, string logMessage)
        {
            LogType = logType;
            LogMessage = logMessage;
        }
        public AddLogEventArguments(string logMessage)
        {
            LogType = LogType.Info;
            LogMessage = logMessage;
        }
    }
    // create Logger for all GUI using logger. 
    public class Logger
    {
        /// <summary>
        /// Created on first access. All code shares this instance, so every handler subscribed to
        /// it receives every message.
        /// </summary>
        private static Logger instance;

        //  This is the event that I will subscribe to 
        public event EventHandler<AddLogEventArguments> AddLog;

        // This method is used to raise the event - this is used by log and changelog.
        public virtual void OnLogAdd(AddLogEventArguments e)
        {
            // The handler is copied before the null check so an unsubscribe between the check and
            // the call cannot leave a null to invoke.
            EventHandler<AddLogEventArguments> handler = AddLog;
            if (handler != null) handler(this, e);
        }
        private Logger()
        {
        }

        public static Logger Instance
        {
            get
            {
                // If the instance is null then create one
                if (instance == null)
                {
                    instance = new Logger();
                }
                return instance;
            }
        }
    }
}
