// Stand-in for the Windows 7 sensor API interop library's PROPVARIANT (Windows7.Sensors.Internal): the native
// variant layout (type at 0, value at 8, 24 bytes on 64-bit), so callers can copy it byte for byte into their
// own PROPVARIANT views. Strings and GUIDs live in CoTaskMem, objects behind a GCHandle; Clear frees them.
using System;
using System.Runtime.InteropServices;

namespace Windows7.Sensors.Internal
{
    [StructLayout(LayoutKind.Explicit)]
    public struct PROPVARIANT
    {
        [FieldOffset(0)] private ushort _varType;
        [FieldOffset(8)] private int _int;
        [FieldOffset(8)] private uint _uint;
        [FieldOffset(8)] private short _short;
        [FieldOffset(8)] private ushort _ushort;
        [FieldOffset(8)] private float _float;
        [FieldOffset(8)] private double _double;
        [FieldOffset(8)] private IntPtr _pointer;
        [FieldOffset(16)] private IntPtr _reserved;

        public VarEnum VarType
        {
            get { return (VarEnum)_varType; }
        }

        public object Value
        {
            get
            {
                switch (VarType)
                {
                    case VarEnum.VT_EMPTY: return null;
                    case VarEnum.VT_I4: return _int;
                    case VarEnum.VT_UI4: return _uint;
                    case VarEnum.VT_R4: return _float;
                    case VarEnum.VT_R8: return _double;
                    case VarEnum.VT_BOOL: return _short != 0;
                    case VarEnum.VT_UI2: return _ushort;
                    case VarEnum.VT_LPWSTR: return Marshal.PtrToStringUni(_pointer);
                    case VarEnum.VT_UNKNOWN: return GCHandle.FromIntPtr(_pointer).Target;
                    default: throw new NotSupportedException("Variant type " + VarType + " is not read by this library.");
                }
            }
        }

        public void Clear()
        {
            if (VarType == VarEnum.VT_LPWSTR || VarType == VarEnum.VT_CLSID)
            {
                Marshal.FreeCoTaskMem(_pointer);
            }
            else if (VarType == VarEnum.VT_UNKNOWN)
            {
                GCHandle.FromIntPtr(_pointer).Free();
            }
            this = new PROPVARIANT();
        }

        public void SetValue(int value) { Set(VarEnum.VT_I4); _int = value; }
        public void SetValue(uint value) { Set(VarEnum.VT_UI4); _uint = value; }
        public void SetValue(float value) { Set(VarEnum.VT_R4); _float = value; }
        public void SetValue(double value) { Set(VarEnum.VT_R8); _double = value; }

        private void Set(VarEnum varType)
        {
            Clear();
            _varType = (ushort)varType;
        }

        internal static PROPVARIANT FromObject(object value)
        {
            var prop = new PROPVARIANT();
            if (value is int) prop.SetValue((int)value);
            else if (value is uint) prop.SetValue((uint)value);
            else if (value is float) prop.SetValue((float)value);
            else if (value is double) prop.SetValue((double)value);
            else if (value is string) { prop.Set(VarEnum.VT_LPWSTR); prop._pointer = Marshal.StringToCoTaskMemUni((string)value); }
            else if (value is Guid)
            {
                prop.Set(VarEnum.VT_CLSID);
                prop._pointer = Marshal.AllocCoTaskMem(16);
                Marshal.Copy(((Guid)value).ToByteArray(), 0, prop._pointer, 16);
            }
            else if (value != null) { prop.Set(VarEnum.VT_UNKNOWN); prop._pointer = GCHandle.ToIntPtr(GCHandle.Alloc(value)); }
            return prop;
        }

        internal static PROPVARIANT FromError(int hresult)
        {
            var prop = new PROPVARIANT();
            prop.Set(VarEnum.VT_ERROR);
            prop._int = hresult;
            return prop;
        }
    }
}
