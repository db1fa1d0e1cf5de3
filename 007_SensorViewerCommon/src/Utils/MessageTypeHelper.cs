/*
 * Maps a message type to the fixed WPF color used to show it: dark red for errors, purple for
 * warnings, green for success and grey for normal messages.
 */
using System.Windows.Media;
using SensorViewer.Common.Enums;

namespace SensorViewer.Common.Utils
{
    public static class MessageTypeHelper
    {
        /// <summary>
        /// Color.FromRgb sets alpha to 255, so all four colors are fully opaque, and every caller
        /// gets the same values.
        /// </summary>
        public static readonly Color ErrorColor = Color.FromRgb(200, 0, 0);
        public static readonly Color WarningColor = Color.FromRgb(150, 0, 200);
        public static readonly Color DefaultColor = Color.FromRgb(85, 85, 85);
        public static readonly Color SuccessColor = Color.FromRgb(0, 150, 0);

        public static Color GetMessageColor(MessageType messageType)
        {
            switch (messageType)
            {
                case MessageType.Normal:
                    return DefaultColor;
                case MessageType.Warning:
                    return WarningColor;
                case MessageType.Error:
                    return ErrorColor;
                case MessageType.Success:
                    return SuccessColor;
                // Any unlisted value, including a cast undefined number, gets the same grey as
                // Normal.
                default:
                    return DefaultColor;
            }
        }
    }
}
