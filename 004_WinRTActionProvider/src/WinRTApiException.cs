using System;

namespace WinRTActionProvider
{
    /// <summary>
    /// Possible WinRT API errors that could happen
    /// </summary>    
    [Serializable]
    public class WinRTApiException : Exception
    {
        /// <summary>
        /// Set once in the constructor so callers can branch on the failure kind without parsing
        /// the message.
        /// </summary>
        private readonly WinRTFailureReason _winRTFailureReason;

        /// <summary>
        /// Construct WinRTApiException
        /// </summary>
        /// <param name="winRTFailureReason">Why the operation failed</param>
        /// <param name="message">Special reason</param>
        public WinRTApiException(WinRTFailureReason winRTFailureReason, string message)
            : base(message)
        {
            _winRTFailureReason = winRTFailureReason;
        }

        /// <summary>
        /// Construct WinRTApiException
        /// </summary>
        /// <param name="winRTFailureReason">Why the operation failed</param>
        /// <param name="message">Message about failure reasons</param>
        /// <param name="inner">inner exception</param>
        public WinRTApiException(WinRTFailureReason winRTFailureReason, string message, Exception inner)
            : base(message, inner)
        {
            _winRTFailureReason = winRTFailureReason;
        }

        /// <summary>
        /// Failure reasons
        /// </summary>
        public WinRTFailureReason FailureReason
        {
            get { return _winRTFailureReason; }
        }
    }
}
