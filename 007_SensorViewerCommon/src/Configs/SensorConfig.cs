/*
 * Serializable snapshot of one sensor that can be passed wherever a Config is expected: several
 * identifiers (UniqueId, Luid, DeviceId, PUID, Name), its selection, polling and streaming
 * switches, and nested property, disabled-axis and plot settings, with the minimum report interval
 * kept as text.
 */
using System;
using System.Collections.Generic;
using PelteRex.CommonResources.PNRHelpers;

namespace SensorViewer.Common.Configs
{
    /// <summary>
    /// Represents the saved state of one sensor
    /// </summary>
    [Serializable]
    public class SensorConfig : Config
    {
        public bool IsPolling { get; set; }
        public bool IsSelected { get; set; }
        public bool IsStreaming { get; set; }
        public uint UniqueId { get; set; }
        public string Name { get; set; }
        public List<PropertyConfig> Properties { get; set; }
        public List<string> DisabledAxes { get; set; }
        public LUID Luid { get; set; }
        public string DeviceId { get; set; }
        public Guid PUID { get; set; }
        public string MinReportInterval { get; set; }
        public PlotConfig Plot { get; set; }
    }
}
