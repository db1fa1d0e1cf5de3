/*
 * Answers, by reflection on the assembly that defines Accelerometer, whether a named Windows
 * Runtime type has a given public method or property, so callers can test for API members before
 * they use them.
 */
namespace Win10ActionProvider
{
    using System;
    using System.Reflection;
    using global::Windows.Devices.Sensors;

    /// <summary>Tells which members the Windows Runtime sensor API in use offers.</summary>
    public static class WinRTApiInformation
    {
        /// <summary>Whether sensor readings carry the vendor's custom Properties.</summary>
        public static bool SupportCustomProperties()
        {
            // True when AccelerometerReading exposes a public property named Properties.
            return IsPropertyPresent("Windows.Devices.Sensors.AccelerometerReading", "Properties");
        }

        public static bool IsMethodPresent(string typeName, string methodName)
        {
            Type type = typeof(Accelerometer).Assembly.GetType(typeName);
            // An unknown type name gives false, just as a missing method does; any overload
            // counts.
            return type != null && type.GetMember(methodName, MemberTypes.Method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).Length > 0;
        }

        public static bool IsPropertyPresent(string typeName, string propertyName)
        {
            Type type = typeof(Accelerometer).Assembly.GetType(typeName);
            return type != null && type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) != null;
        }
    }
}
