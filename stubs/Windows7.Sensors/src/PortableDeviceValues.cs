// Stand-in for the COM IPortableDeviceValues collection the Windows 7 sensor API hands out (e.g. a sensor's change
// sensitivity, one value per data field). Like a COM object it answers any interface view declared with the
// IPortableDeviceValues IID, and serves GetCount, GetAt and SetValue with keys and variants in their native layout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Windows7.Sensors.Internal;

namespace Windows7.Sensors
{
    internal sealed class PortableDeviceValues : RealProxy, IRemotingTypeInfo
    {
        private static readonly Guid IID_IPortableDeviceValues = new Guid("6848F6F2-3155-4F86-B6F5-263EEEAB3143");

        internal PortableDeviceValues(IEnumerable<KeyValuePair<PropertyKey, object>> values) : base(typeof(MarshalByRefObject))
        {
            Values = values.ToList();
        }

        internal List<KeyValuePair<PropertyKey, object>> Values { get; private set; }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.GUID == IID_IPortableDeviceValues;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            switch (call.MethodName)
            {
                case "GetCount":
                    args[0] = (uint)Values.Count;
                    break;
                case "GetAt":
                    KeyValuePair<PropertyKey, object> entry = Values[(int)(uint)args[0]];
                    args[1] = Reinterpret(entry.Key, args[1].GetType());
                    args[2] = Reinterpret(PROPVARIANT.FromObject(entry.Value), args[2].GetType());
                    break;
                case "SetValue":
                    var key = (PropertyKey)Reinterpret(args[0], typeof(PropertyKey));
                    var value = new KeyValuePair<PropertyKey, object>(key, ((PROPVARIANT)Reinterpret(args[1], typeof(PROPVARIANT))).Value);
                    int index = Values.FindIndex(v => v.Key == key);
                    if (index >= 0) Values[index] = value;
                    else Values.Add(value);
                    break;
            }
            return new ReturnMessage(null, args, args.Length, call.LogicalCallContext, call);
        }

        /// <summary>
        /// Copies a struct byte for byte into another struct type of the same native layout.
        /// </summary>
        private static object Reinterpret(object source, Type targetType)
        {
            IntPtr buffer = Marshal.AllocHGlobal(Math.Max(Marshal.SizeOf(source), Marshal.SizeOf(targetType)));
            try
            {
                Marshal.StructureToPtr(source, buffer, false);
                return Marshal.PtrToStructure(buffer, targetType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
