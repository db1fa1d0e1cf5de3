/*
 * Builds and caches three read-only catalogues for the sensor API: property keys, sensor type
 * GUIDs and sensor category GUIDs. Each public getter takes one shared lock and calls its Update
 * method, which fills the backing field on first use and returns at once on later calls. Property
 * keys come from three sources in a fixed order: the custom keys declared here, entries read
 * through PropertyKeyXMLParser, and every public static SensorPropertyKey field of
 * SensorPropertyKeys found by reflection. Sensor types combine reflected fields of SensorTypes
 * with the eight GUIDs declared here, while categories come only from reflection over
 * SensorCategories.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Windows7.Sensors;

namespace Win7SensorApi
{
    /// <summary>
    /// Holds only static state, so every caller in the process shares the same cached collections.
    /// </summary>
    internal static class SensorValuesStorage
    {
        /// <summary>
        /// Null until SensorKeys is first read, then set once by UpdateAllKeys under _lock. If
        /// building throws, it stays null, so the next read tries again.
        /// </summary>
        private static ReadOnlyCollection<SensorPropertyKey> _readOnlyKeys;
        /// <summary>
        /// Null until SensorTypes is first read, then set once by UpdateSensorTypesGuids under
        /// _lock.
        /// </summary>
        private static ReadOnlyCollection<SensorGuid> _sensorTypeGuids;
        /// <summary>
        /// Null until SensorCategories is first read, then set once by UpdateSensorCategories under
        /// _lock.
        /// </summary>
        private static ReadOnlyCollection<SensorGuid> _sensorCategories;

        #region custom proprties

        /// <summary>
        /// Every custom key shares the format GUID SENSOR_DATA_TYPE_CUSTOM_GUID and differs only in
        /// its property id. The usage key is id 0x5. Value N uses id N + 6, so Value7 is 0xd (13)
        /// and Value28 is 0x22 (34).
        /// </summary>
        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_USAGE = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x5);
        /// <summary>
        /// Pairs the raw PropertyKey with its SensorGuid, its display name and its VT_UI4 variant
        /// type. Each custom value below follows this same pattern. These fields are not readonly,
        /// and UpdateAllKeys reads them when it first builds the key list.
        /// </summary>
        public static SensorPropertyKey SensorDataTypeCustomUsage = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_USAGE, "SENSOR_DATA_TYPE_CUSTOM_USAGE", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE7 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0xd);
        public static SensorPropertyKey SensorDataTypeCustomValue7 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE7, "SENSOR_DATA_TYPE_CUSTOM_VALUE7", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE8 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0xe);
        public static SensorPropertyKey SensorDataTypeCustomValue8 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE8, "SENSOR_DATA_TYPE_CUSTOM_VALUE8", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE9 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0xf);
        public static SensorPropertyKey SensorDataTypeCustomValue9 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE9, "SENSOR_DATA_TYPE_CUSTOM_VALUE9", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE10 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x10);
        public static SensorPropertyKey SensorDataTypeCustomValue10 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE10, "SENSOR_DATA_TYPE_CUSTOM_VALUE10", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE11 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x11);
        public static SensorPropertyKey SensorDataTypeCustomValue11 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE11, "SENSOR_DATA_TYPE_CUSTOM_VALUE11", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE12 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x12);
        public static SensorPropertyKey SensorDataTypeCustomValue12 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE12, "SENSOR_DATA_TYPE_CUSTOM_VALUE12", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE13 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x13);
        public static SensorPropertyKey SensorDataTypeCustomValue13 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE13, "SENSOR_DATA_TYPE_CUSTOM_VALUE13", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE14 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x14);
        public static SensorPropertyKey SensorDataTypeCustomValue14 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE14, "SENSOR_DATA_TYPE_CUSTOM_VALUE14", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE15 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x15);
        public static SensorPropertyKey SensorDataTypeCustomValue15 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE15, "SENSOR_DATA_TYPE_CUSTOM_VALUE15", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE16 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x16);
        public static SensorPropertyKey SensorDataTypeCustomValue16 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE16, "SENSOR_DATA_TYPE_CUSTOM_VALUE16", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE17 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x17);
        public static SensorPropertyKey SensorDataTypeCustomValue17 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE17, "SENSOR_DATA_TYPE_CUSTOM_VALUE17", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE18 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x18);
        public static SensorPropertyKey SensorDataTypeCustomValue18 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE18, "SENSOR_DATA_TYPE_CUSTOM_VALUE18", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE19 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x19);
        public static SensorPropertyKey SensorDataTypeCustomValue19 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE19, "SENSOR_DATA_TYPE_CUSTOM_VALUE19", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE20 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x1a);
        public static SensorPropertyKey SensorDataTypeCustomValue20 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE20, "SENSOR_DATA_TYPE_CUSTOM_VALUE20", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE21 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x1b);
        public static SensorPropertyKey SensorDataTypeCustomValue21 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE21, "SENSOR_DATA_TYPE_CUSTOM_VALUE21", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE22 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x1c);
        public static SensorPropertyKey SensorDataTypeCustomValue22 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE22, "SENSOR_DATA_TYPE_CUSTOM_VALUE22", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE23 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x1d);
        public static SensorPropertyKey SensorDataTypeCustomValue23 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE23, "SENSOR_DATA_TYPE_CUSTOM_VALUE23", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE24 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x1e);
        public static SensorPropertyKey SensorDataTypeCustomValue24 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE24, "SENSOR_DATA_TYPE_CUSTOM_VALUE24", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE25 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x1f);
        public static SensorPropertyKey SensorDataTypeCustomValue25 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE25, "SENSOR_DATA_TYPE_CUSTOM_VALUE25", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE26 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x20);
        public static SensorPropertyKey SensorDataTypeCustomValue26 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE26, "SENSOR_DATA_TYPE_CUSTOM_VALUE26", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE27 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x21);
        public static SensorPropertyKey SensorDataTypeCustomValue27 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE27, "SENSOR_DATA_TYPE_CUSTOM_VALUE27", VarEnum.VT_UI4);

        public static readonly PropertyKey SENSOR_DATA_TYPE_CUSTOM_VALUE28 = PropertyKey.Create(SensorGuids.SENSOR_DATA_TYPE_CUSTOM_GUID, 0x22);
        public static SensorPropertyKey SensorDataTypeCustomValue28 = new SensorPropertyKey(
            SensorGuids.SensorDataTypeCustomGuid, SENSOR_DATA_TYPE_CUSTOM_VALUE28, "SENSOR_DATA_TYPE_CUSTOM_VALUE28", VarEnum.VT_UI4);

        #endregion

        #region SensorTypeGuids

        /// <summary>
        /// These GUIDs are appended after the reflected SensorTypes entries, so they appear at the
        /// end of SensorTypes in the order they are added.
        /// </summary>
        public static readonly SensorGuid SENSOR_TYPE_AGGREGATED_SIMPLE_DEVICE_ORIENTATION = 
            new SensorGuid(
                new Guid("86A19291-0482-402C-BF4C-ADDAC52B1C39"),
                    "SENSOR_TYPE_AGGREGATED_SIMPLE_DEVICE_ORIENTATION");

        public static readonly SensorGuid SENSOR_TYPE_ACTIVITY =
            new SensorGuid(
                new Guid("9D9E0118-1807-4F2E-96E4-2CE57142E196"),
                    "SENSOR_TYPE_ACTIVITY");

        public static readonly SensorGuid SENSOR_TYPE_PEDOMETER =
            new SensorGuid(
                new Guid("B19F89AF-E3EB-444B-8DEA-202575A71599"),
                    "SENSOR_TYPE_PEDOMETER");

        public static readonly SensorGuid SENSOR_TYPE_GRAVITY =
            new SensorGuid(
                new Guid("03b52c73-bb76-463f-9524-38de76eb700b"),
                    "SENSOR_TYPE_GRAVITY");

        public static readonly SensorGuid SENSOR_TYPE_LINEAR_ACCELEROMETER =
            new SensorGuid(
                new Guid("038b0283-97b4-41c8-bc24-5ff1aa48fec7"),
                    "SENSOR_TYPE_LINEAR_ACCELEROMETER");

        public static readonly SensorGuid SENSOR_TYPE_RELATIVE_ORIENTATION =
            new SensorGuid(
                new Guid("40993b51-4706-44dc-98d5-c920c037ffab"),
                    "SENSOR_TYPE_RELATIVE_ORIENTATION");

        public static readonly SensorGuid SENSOR_TYPE_GEOMAGNETIC_ORIENTATION =
            new SensorGuid(
                new Guid("e77195f8-2d1f-4823-971b-1c4467556c9d"),
                    "SENSOR_TYPE_GEOMAGNETIC_ORIENTATION");

        /// <summary>
        /// The display name stored here is "SENSOR_TYPE_MAGNETOMETER_3D", not the field name, so
        /// anything that shows or matches by name sees that string.
        /// </summary>
        public static readonly SensorGuid SENSOR_TYPE_MAGNETOMETER =
            new SensorGuid(
                new Guid("55e5effb-15c7-40df-8698-a84b7c863c53"),
                    "SENSOR_TYPE_MAGNETOMETER_3D");

        #endregion

        /// <summary>
        /// Builds a key from one parsed XML entry. The same GUID becomes both the SensorGuid (with
        /// the sensor name) and the format id of the PropertyKey, and pid becomes the property id.
        /// For example, GUID g with pid 3 gives PropertyKey(g, 3) labelled with propertyKeyName.
        /// </summary>
        private static SensorPropertyKey CreateSensorPropertyKeyXML(
            Guid sensorGuid, string sensorName, int pid, string propertyKeyName, VarEnum varEnum)
        {
            return new SensorPropertyKey(
                new SensorGuid(sensorGuid, sensorName), 
                    PropertyKey.Create(sensorGuid, pid), 
                        propertyKeyName, varEnum);
        }

        /// <summary>
        /// One lock guards all three caches, so two threads that both read on first use cannot
        /// build the same list twice or see a half-built field.
        /// </summary>
        private static readonly object _lock = new object();

        #region Getters

        /// <summary>
        /// Returns the cached key catalogue and builds it on first access. Later reads return the
        /// same collection instance.
        /// </summary>
        public static ReadOnlyCollection<SensorPropertyKey> SensorKeys
        {
            get
            {
                // Holds the lock while UpdateAllKeys runs, so the XML parsing and the reflection
                // run at most once when they succeed.
                lock (_lock)
                {
                    UpdateAllKeys();
                    return _readOnlyKeys;
                }
            }
        }

        /// <summary>
        /// Returns the cached sensor type catalogue and builds it on first access.
        /// </summary>
        public static ReadOnlyCollection<SensorGuid> SensorTypes
        {
            get
            {
                lock (_lock)
                {
                    UpdateSensorTypesGuids();
                    return _sensorTypeGuids;
                }
            }
        }

        /// <summary>
        /// Returns the cached category catalogue and builds it on first access.
        /// </summary>
        public static ReadOnlyCollection<SensorGuid> SensorCategories
        {
            get
            {
                lock (_lock)
                {
                    UpdateSensorCategories();
                    return _sensorCategories;
                }
            }
        }

        #endregion

        #region Update ReadOnly lists

        /// <summary>
        /// Assembles the full key list once. The early return makes later calls free.
        /// </summary>
        private static void UpdateAllKeys()
        {
            if (_readOnlyKeys != null)
                return;

            // Custom values 7 to 28 come first and the usage key comes last, even though the usage
            // key is declared first. Callers that index the collection depend on this order.
            List<SensorPropertyKey> keysToUpdate = new List<SensorPropertyKey>()
            {
                SensorDataTypeCustomValue7,
                SensorDataTypeCustomValue8,
                SensorDataTypeCustomValue9,
                SensorDataTypeCustomValue10,
                SensorDataTypeCustomValue11,
                SensorDataTypeCustomValue12,
                SensorDataTypeCustomValue13,
                SensorDataTypeCustomValue14,
                SensorDataTypeCustomValue15,
                SensorDataTypeCustomValue16,
                SensorDataTypeCustomValue17,
                SensorDataTypeCustomValue18,
                SensorDataTypeCustomValue19,
                SensorDataTypeCustomValue20,
                SensorDataTypeCustomValue21,
                SensorDataTypeCustomValue22,
                SensorDataTypeCustomValue23,
                SensorDataTypeCustomValue24,
                SensorDataTypeCustomValue25,
                SensorDataTypeCustomValue26,
                SensorDataTypeCustomValue27,
                SensorDataTypeCustomValue28,
                SensorDataTypeCustomUsage
            };


            // Reads the key definitions that PropertyKeyXMLParser exposes. ToList takes a
            // snapshot, so the loop below works on a fixed set of items.
            var xmlKeyItems = PropertyKeyXMLParser.GuidAndPropertyDefinition.PropertyKeyList.SensorPropertyKeyItemList.ToList();



            if (xmlKeyItems != null)
            {
                // Each item's GuidDef must be a string that the Guid constructor can parse. A
                // malformed value throws here, which leaves _readOnlyKeys null.
                foreach (var item in xmlKeyItems)
                {
                    // Appended after the custom keys. Nothing removes duplicates, so a key defined
                    // both here and elsewhere appears more than once.
                    keysToUpdate.Add(CreateSensorPropertyKeyXML(
                        new Guid(item.GuidDef),
                            item.SensorName, item.PropertyKeyID, item.PropertyName, item.VarEnum));
                }
            }

            // Adds every public static field of SensorPropertyKeys whose declared type is exactly
            // SensorPropertyKey, after the XML entries.
            GetFieldsValue(typeof(SensorPropertyKeys), keysToUpdate);

            

            // Wraps the list so callers cannot add or remove entries. The list is local, so
            // nothing else keeps a reference that could change it later.
            _readOnlyKeys = new ReadOnlyCollection<SensorPropertyKey>(keysToUpdate);
        }

        /// <summary>
        /// Builds the type list once. Reflected SensorTypes fields come first, then the eight GUIDs
        /// declared above.
        /// </summary>
        private static void UpdateSensorTypesGuids()
        {
            if(_sensorTypeGuids != null)
                return;

            List<SensorGuid> sensorTypesToUpdate = new List<SensorGuid>();
            // Only fields declared exactly as SensorGuid are taken, so fields of any other type on
            // SensorTypes are ignored.
            GetFieldsValue(typeof(SensorTypes), sensorTypesToUpdate);

            sensorTypesToUpdate.Add(SENSOR_TYPE_AGGREGATED_SIMPLE_DEVICE_ORIENTATION);
            sensorTypesToUpdate.Add(SENSOR_TYPE_ACTIVITY);
            sensorTypesToUpdate.Add(SENSOR_TYPE_PEDOMETER);
            sensorTypesToUpdate.Add(SENSOR_TYPE_GRAVITY);
            sensorTypesToUpdate.Add(SENSOR_TYPE_LINEAR_ACCELEROMETER);
            sensorTypesToUpdate.Add(SENSOR_TYPE_RELATIVE_ORIENTATION);
            sensorTypesToUpdate.Add(SENSOR_TYPE_GEOMAGNETIC_ORIENTATION);
            sensorTypesToUpdate.Add(SENSOR_TYPE_MAGNETOMETER);

            _sensorTypeGuids = new ReadOnlyCollection<SensorGuid>(sensorTypesToUpdate);
        }

        /// <summary>
        /// Builds the category list once, purely from the public static SensorGuid fields of
        /// SensorCategories. If that class declares none, the collection is empty, not null.
        /// </summary>
        private static void UpdateSensorCategories()
        {
            if(_sensorCategories != null)
                return;

            List<SensorGuid> sensorTypesToUpdate = new List<SensorGuid>();
            GetFieldsValue(typeof(SensorCategories), sensorTypesToUpdate);

            _sensorCategories = new ReadOnlyCollection<SensorGuid>(sensorTypesToUpdate);
        }

        /// <summary>
        /// Collects the values of all public static fields on type whose declared type equals T and
        /// appends them to updateList. The order follows what reflection returns, which is not
        /// guaranteed to match declaration order.
        /// </summary>
        private static void GetFieldsValue<T>(Type type, List<T> updateList)
        {
            MemberInfo[] list = type.FindMembers
                (MemberTypes.Field, BindingFlags.Public | BindingFlags.Static,
                     (info, search) =>
                          {
                              var fieldInfo = info as FieldInfo;
                              // Uses an exact type comparison, so a field declared as a base type,
                              // a derived type or object is skipped even if its value is a T.
                              return (fieldInfo != null && fieldInfo.FieldType == typeof(T));
                          }, null);

            // Passing null to GetValue works because only static fields reach this point. The
            // final Cast<T> is safe because the filter already required FieldType to equal T.
            updateList.AddRange(list.Cast<FieldInfo>().Select(f => f.GetValue(null)).Cast<T>());
        }

        #endregion
    }
}
