/*
 * Declares the property key struct, a format GUID plus a property id, with sequential layout and
 * 4-byte packing for interop.
 */
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    [StructLayout(LayoutKind.Sequential, Pack = 4), TypeIdentifier("1f001332-1a57-4934-be31-affc99f4ee0a", "PortableDeviceApiLib._tagpropertykey")]
    public struct _tagpropertykey
    {
        public System.Guid fmtid;
        public uint pid;
    }
}
