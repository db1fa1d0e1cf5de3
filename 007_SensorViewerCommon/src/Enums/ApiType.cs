/*
 * Sensor API generations, each tagged with a short Description label except None.
 */
using System.ComponentModel;

namespace SensorViewer.Common.Enums
{
    public enum ApiType
    {
        None,
        [Description("Win7")]
        Windows7,
        [Description("Win8")]
        Windows8,
        [Description("Win10")]
        Windows10
    }
}
