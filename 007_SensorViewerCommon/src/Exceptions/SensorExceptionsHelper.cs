using System;

namespace SensorViewer.Common.Exceptions
{
    /// <summary>
    /// Static helper for checking sensor exceptions
    /// </summary>
    public static class SensorExceptionsHelper
    {
        /// <summary>
        /// Value returned by sensors framework when there is no sensor
        /// </summary>
        private const int HRESULT_FOR_NOTCONNECTED_ERROR = unchecked((int)0x8007048F);

        /// <summary>
        /// Checks if exceptions is NOT_CONNECTED exception
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static bool CheckIfSensorNotConnectedError(Exception exception)
        {
            var tempException = exception;
            // Walks the whole InnerException chain, so a wrapped not-connected error is still
            // recognised; null input returns false.
            while (tempException != null)
            {
                // Compared against the fixed HRESULT constant; only an exact match counts.
                if (tempException.HResult.Equals(HRESULT_FOR_NOTCONNECTED_ERROR)) 
                {
                    return true;
                }
                tempException = tempException.InnerException;
            }
            return false;
        }
    }
}
