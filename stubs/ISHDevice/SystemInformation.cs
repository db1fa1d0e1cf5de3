// Stand-in for the OS queries of the diagnostic tool (registry, driver store, native set-up): it
// answers from what this machine's runtime reports and names the simulated sensor hub.
using System;
using System.Collections.Generic;

namespace ISHDiagnosticTool.Common
{
    public static class SystemInformation
    {
        private static readonly string DriverVersion = typeof(SystemInformation).Assembly.GetName().Version.ToString();

        public static string GetSystemProductName()
        {
            return Environment.OSVersion.VersionString;
        }

        public static string GetSystemReleaseId()
        {
            return Environment.OSVersion.Version.ToString(2);
        }

        public static string GetSystemBuildNumber()
        {
            return Environment.OSVersion.Version.Build.ToString();
        }

        /// <summary>
        /// The simulated hub sits on the ISH bus, as a ROOT-enumerated device.
        /// </summary>
        public static string GetTeeDriverDeviceId()
        {
            return "ROOT\\ISH_SIMULATED\\0000";
        }

        public static KeyValuePair<string, string>? GetIshBusDriverVersion()
        {
            return new KeyValuePair<string, string>("ISH Bus Driver Version", DriverVersion);
        }

        public static KeyValuePair<string, string>? GetTeeDriverVersion()
        {
            return new KeyValuePair<string, string>("TEE Driver Version", DriverVersion);
        }

        public static KeyValuePair<string, string>? GetHidPciDriverVersion()
        {
            return null;
        }

        public static string GetISHStatus()
        {
            return "Running";
        }
    }

    public static class NativeWin32
    {
        /// <summary>
        /// No native library to load here.
        /// </summary>
        public static void InitLibrary()
        {
        }
    }
}
