/*
 * Checks three parts of the diagnostic tool: trace and SMHI messages come back unchanged after
 * Serialize then Deserialize, the main view model names a virtual sensor's type from its LUID, and
 * trace component view models keep filter bits and parent checks in step.
 */
using System.Linq;
using ISHDiagnosticTool.App.ViewModels;
using ISHDiagnosticTool.Common.Enums;
using ISHDiagnosticTool.Transport;
using ISHDiagnosticTool.Transport.SMHI;
using ISHDiagnosticTool.Transport.SMHI.Enums;
using ISHDiagnosticTool.Transport.SMHI.Model;
using ISHDiagnosticTool.Transport.Trace;
using ISHDiagnosticTool.Transport.Trace.Enum;
using ISHDiagnosticTool.Transport.Trace.Model;
using PelteRex.CommonResources.PNRHelpers;
using Windows7.Sensors;
using Xunit;

namespace SensorSuite.Tests.ISHDiagnosticTool
{
    public class ISHDiagnosticToolTests
    {
        [Fact]
        public void MessagesRoundTrip()
        {
            var request = new TraceMessage<TraceSetConfigRequest>();
            request.Header.Command = TraceConfigCommand.Set;
            var config = request.Body.Body.TraceConfig;
            config.TraceInterface = TraceInterface.Host | TraceInterface.I2C;
            config.LowestPriority = TracePriority.Notice;
            config.I2cAddress = 0x2A;
            config.BufferSize = 300;
            // 0x400 is bit 10 of the fourth mask word; comparing the serialized TraceConfig below
            // covers this field and every other one without listing them.
            config.ComponentsFilterMask[3] = 0x400;
            request.Body.Body.Flag = TraceConfigFlag.NotSaveToFlash;

            var copy = new TraceMessage<TraceSetConfigRequest>();
            copy.Deserialize(request.Serialize());

            Assert.Equal(TraceConfigCommand.Set, copy.Header.Command);
            Assert.Equal(request.Body.Body.TraceConfig.Serialize(), copy.Body.Body.TraceConfig.Serialize());
            Assert.Equal(TraceConfigFlag.NotSaveToFlash, copy.Body.Body.Flag);

            var statistics = new SmhiMessage<SmhiGetStatisticsResponse>();
            // The LUID is parsed from a "LUID:"-prefixed string, and the assert below expects
            // ToString to give it back without the prefix.
            statistics.Body.Body.PhysicalSensors.Add(new SmhiPhysicalSensorReport { Luid = new LUID("LUID:0073000100020001") });
            var read = new SmhiMessage<SmhiGetStatisticsResponse>();
            read.Deserialize(statistics.Serialize());

            Assert.Equal("0073000100020001", read.Body.Body.PhysicalSensors.Single().Luid.ToString());
            // A list left empty before serializing must still be empty after reading back.
            Assert.Empty(read.Body.Body.VirtualSensors);
        }

        [Fact]
        public void VirtualSensorsShowTheTypeOfTheirLuid()
        {
            var model = new MainViewModel();

            // This LUID is the one carried by the Device Orientation entry in SensorManager's
            // list.
            Assert.Equal("DeviceOrientation", model.VirtualSensors.Single(s => s.Luid == "008A000100010000").SensorType);
        }

        [Fact]
        public void ComponentChecksSetTheirFilterBits()
        {
            var masks = new uint[2];
            // All three view models share masks and Index 1, so they all write masks[1]; the
            // parent's 0xFFFF covers both child bits, 0x400 (1 << 10) and 0x1.
            var parent = new TraceConfigComponentViewModel { Component = masks, Index = 1, Mask = 0xFFFF };
            var first = new TraceConfigComponentViewModel { Component = masks, Index = 1, Mask = 1u << 0xA, Parent = parent };
            var second = new TraceConfigComponentViewModel { Component = masks, Index = 1, Mask = 1u, Parent = parent };
            parent.Items.Add(first);
            parent.Items.Add(second);

            first.IsChecked = true;
            Assert.Equal(0x400u, masks[1]);
            // The parent shows as checked only once every child is checked.
            Assert.False(parent.IsChecked);

            second.IsChecked = true;
            Assert.True(parent.IsChecked);

            // Unchecking the parent clears its whole mask from masks[1] and unchecks its children.
            parent.IsChecked = false;
            Assert.Equal(0u, masks[1]);
            Assert.False(first.IsChecked);
        }
    }
}
