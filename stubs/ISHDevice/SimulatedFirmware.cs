// Stand-in for the sensor hub firmware behind the HECI driver (no device here): it answers the
// SMHI and trace requests the transports carry, in the wire form of the message classes.
using System;
using ISHDiagnosticTool.Transport.SMHI.Enums;
using ISHDiagnosticTool.Transport.SMHI.Model;
using ISHDiagnosticTool.Transport.Trace.Enum;
using ISHDiagnosticTool.Transport.Trace.Model;
using PelteRex.CommonResources;
using PelteRex.CommonResources.PNRHelpers;
using Windows7.Sensors;

namespace ISHDiagnosticTool.Transport
{
    internal static class SimulatedFirmware
    {
        private static readonly object Sync = new object();

        private static TraceConfig traceConfig = new TraceConfig
        {
            TraceInterface = TraceInterface.Host,
            LowestPriority = TracePriority.Warning,
            TraceMode = TraceMode.Buffer,
            BufferSize = 256
        };

        private static uint traceCount;

        /// <summary>
        /// Statistics list every sensor of the (simulated) OS sensor API: physical ones where the LUID
        /// names a hardware sensor type, virtual ones otherwise.
        /// </summary>
        public static byte[] AnswerSmhi(byte[] request)
        {
            var header = new SmhiHeader();
            header.Deserialize(request);
            if (header.Command != SmhiCommand.GetStatistics)
            {
                return null;
            }

            var response = new SmhiMessage<SmhiGetStatisticsResponse>();
            response.Header.Command = header.Command;
            foreach (var sensor in SensorManager.GetAllSensors())
            {
                var luid = new LUID(sensor.SensorSerialNumber);
                if (luid.PhysicalSensorType != SensorType.Unknown)
                {
                    response.Body.Body.PhysicalSensors.Add(new SmhiPhysicalSensorReport { Luid = luid });
                }
                else
                {
                    response.Body.Body.VirtualSensors.Add(new SmhiVirtualSensorReport { Luid = luid });
                }
            }

            return response.Serialize();
        }

        public static byte[] AnswerTraceConfig(byte[] request)
        {
            var header = new TraceHeader();
            header.Deserialize(request);
            lock (Sync)
            {
                if (header.Command == TraceConfigCommand.Get)
                {
                    var reply = new TraceMessage<TraceConfig>();
                    reply.Body.Body = traceConfig;
                    return reply.Serialize();
                }

                var set = new TraceMessage<TraceSetConfigRequest>();
                set.Deserialize(request);
                traceConfig = set.Body.Body.TraceConfig;
                return header.Serialize();
            }
        }

        /// <summary>
        /// The next trace line, one a second, naming a component group that the filter lets through.
        /// </summary>
        public static byte[] NextTraceLog()
        {
            System.Threading.Thread.Sleep(1000);
            lock (Sync)
            {
                var message = new TraceMessage<TraceLogMessage>();
                var log = message.Body.Body;
                log.Timestamp = (uint)Environment.TickCount;
                log.Component = (byte)(traceCount++ % 3);
                log.Priority = traceConfig.LowestPriority;
                log.Text = "alive, uptime " + TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue);
                return message.Serialize();
            }
        }
    }
}
