// Stand-in for the Windows Runtime's Windows.Devices.Enumeration (device information and watcher) over a fixed
// set of simulated sensor devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        /// <summary>
        /// Properties is this same fixed set for every device, whatever was asked for, whereas the
        /// Windows Runtime fills only the requested properties plus its defaults.
        /// </summary>
        internal DeviceInformation(SimulatedDevice device)
        {
            Id = device.Id;
            Name = device.Name;
            Properties = new Dictionary<string, object>
            {
                { "{D4247382-969D-4F24-BB14-FB9671870BBF},2", new Guid(device.TypeGuid) },
                { "{D4247382-969D-4F24-BB14-FB9671870BBF},6", device.Name },
                { "{D4247382-969D-4F24-BB14-FB9671870BBF},7", "Simulated" },
                { "{D4247382-969D-4F24-BB14-FB9671870BBF},9", new Guid(device.InstanceGuid) },
                { "{D4247382-969D-4F24-BB14-FB9671870BBF},21", SimulatedDevice.MinimumInterval }
            };
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public IReadOnlyDictionary<string, object> Properties { get; private set; }

        /// <summary>
        /// The filter is kept as text, not parsed as AQS: Start only searches it for each device's
        /// interface GUID, so any other condition in it is ignored.
        /// </summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter)
        {
            return new DeviceWatcher(aqsFilter);
        }
    }

    /// <summary>Raises Added, on a pool thread, for each simulated device whose interface class the filter names, then EnumerationCompleted.</summary>
    public sealed class DeviceWatcher
    {
        private readonly string _filter;

        internal DeviceWatcher(string filter)
        {
            _filter = filter;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;

        /// <summary>
        /// Makes one pass over the fixed devices and ends, with no Updated, Removed or Stopped
        /// events, Status or Stop, unlike the Windows Runtime watcher, which reports changes until
        /// stopped.
        /// </summary>
        public void Start()
        {
            Task.Run(() =>
            {
                foreach (var device in SimulatedDevice.All.Where(d => _filter.IndexOf(d.InterfaceGuid, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    Added?.Invoke(this, new DeviceInformation(device));
                }
                EnumerationCompleted?.Invoke(this, null);
            });
        }
    }

    /// <summary>One simulated sensor device: its sensor type, instance and device interface class.</summary>
    internal sealed class SimulatedDevice
    {
        public const uint MinimumInterval = 16;
        private const string CustomType = "E83AF229-8640-4D18-A213-E22675EBB2C3";

        public static readonly SimulatedDevice[] All =
        {
            new SimulatedDevice("C2FB0F5F-E2D2-4C78-BCD0-352A9582819D", "Accelerometer", 1),
            new SimulatedDevice("038B0283-97B4-41C8-BC24-5FF1AA48FEC7", "Linear Accelerometer", 2),
            new SimulatedDevice("03B52C73-BB76-463F-9524-38DE76EB700B", "Gravity Vector", 3),
            new SimulatedDevice("09485F5A-759E-42C2-BD4B-A349B75C8643", "Gyrometer", 4),
            new SimulatedDevice("97F115C8-599A-4153-8894-D2D12899918A", "Ambient Light", 5),
            new SimulatedDevice("CDB5D8F7-3CFD-41C8-8542-CCE622CF5D6E", "Orientation", 6),
            new SimulatedDevice("40993B51-4706-44DC-98D5-C920C037FFAB", "Relative Orientation", 7),
            new SimulatedDevice("E77195F8-2D1F-4823-971B-1C4467556C9D", "Geomagnetic Orientation", 8),
            new SimulatedDevice("55E5EFFB-15C7-40DF-8698-A84B7C863C53", "Magnetometer", 9),
            new SimulatedDevice("0E903829-FF8A-4A93-97DF-3DCBDE402288", "Barometer", 10),
            new SimulatedDevice("9D9E0118-1807-4F2E-96E4-2CE57142E196", "Activity", 11),
            new SimulatedDevice("B19F89AF-E3EB-444B-8DEA-202575A71599", "Pedometer", 12),
            new SimulatedDevice("5220DAE9-3179-4430-9F90-06266D2A34DE", "Proximity", 13),
            new SimulatedDevice("86A19291-0482-402C-BF4C-ADDAC52B1C39", "Simple Device Orientation", 14),
            new SimulatedDevice("5C72BF67-BD7E-4257-990B-98A3BA3B400A", "Altimeter", 15),
            new SimulatedDevice(CustomType, "Heart Rate Custom Sensor", 16, "0000001B-766D-4333-8262-27E82DD158B1"),
            new SimulatedDevice(CustomType, "Human Presence Custom Sensor", 17, "00000016-766D-4333-8262-27E82DD158B1")
        };

        private SimulatedDevice(string typeGuid, string name, int number, string interfaceGuid = null)
        {
            TypeGuid = typeGuid;
            Name = name;
            InstanceGuid = interfaceGuid ?? string.Format("0AB{0:X5}-5E75-4D00-8000-0000000000{0:X2}", number);
            InterfaceGuid = interfaceGuid ?? typeGuid;
            Id = string.Format(@"\\?\HID#{{{0}}}#{{{1}}}\Sensor", TypeGuid, InstanceGuid);
        }

        public string TypeGuid { get; private set; }
        public string InstanceGuid { get; private set; }
        public string InterfaceGuid { get; private set; }
        public string Name { get; private set; }
        public string Id { get; private set; }

        /// <summary>The device of this sensor type, or null.</summary>
        public static SimulatedDevice OfType(string typeGuid)
        {
            return All.FirstOrDefault(d => d.TypeGuid == typeGuid);
        }

        /// <summary>The device with this id if it is of one of these sensor types, or null.</summary>
        public static SimulatedDevice FromId(string id, params string[] typeGuids)
        {
            return All.FirstOrDefault(d => d.Id == id && typeGuids.Contains(d.TypeGuid));
        }

        public static string Selector(string interfaceGuid)
        {
            return "System.Devices.InterfaceClassGuid:=\"{" + interfaceGuid + "}\" AND System.Devices.InterfaceEnabled:=System.StructuredQueryType.Boolean#True";
        }
    }
}
