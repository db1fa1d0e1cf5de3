/*
 * Declares an IUnknown-based COM interface over a key/value collection that can report its count,
 * return the key and value at an index, and set a value by key.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    [ComImport, Guid("6848F6F2-3155-4F86-B6F5-263EEEAB3143"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier()]
    public interface IPortableDeviceValues
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetCount([In] ref uint pcelt);
        /// <summary>
        /// Both structs are marshaled in and back out, so the caller's copies receive the pair.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetAt([In] uint index, [In, Out] ref _tagpropertykey pKey, [In, Out] ref tag_inner_PROPVARIANT pValue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetValue([In] ref _tagpropertykey key, [In] ref tag_inner_PROPVARIANT pValue);
    }
}
