using System;
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    /// <summary>
    /// The value union of tag_inner_PROPVARIANT. It is only copied as raw bytes, so it just spans the native
    /// union: a value or count at 0 and a pointer at 8.
    /// </summary>
    [StructLayout(LayoutKind.Explicit), TypeIdentifier("1f001332-1a57-4934-be31-affc99f4ee0a", "PortableDeviceApiLib.__MIDL___MIDL_itf_PortableDeviceApi_0001_0000_0001")]
    public struct __MIDL___MIDL_itf_PortableDeviceApi_0001_0000_0001
    {
        [FieldOffset(0)] public long hVal;
        [FieldOffset(8)] public IntPtr pointer;
    }
}
