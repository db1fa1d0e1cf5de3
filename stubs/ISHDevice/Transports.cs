// Stand-in for the HECI transports to the sensor hub (no HECI driver here): each passes its
// requests to the simulated firmware and hands back its answer.
using System.Collections.Generic;
using ISHDiagnosticTool.Common.Enums;

namespace ISHDiagnosticTool.Transport
{
    public abstract class HeciTransport<T> where T : HeciTransport<T>, new()
    {
        private static readonly Dictionary<HeciType, T> Instances = new Dictionary<HeciType, T>();

        private byte[] reply;

        public static T GetInstance(HeciType type)
        {
            lock (Instances)
            {
                if (!Instances.ContainsKey(type))
                {
                    Instances[type] = new T();
                }

                return Instances[type];
            }
        }

        public bool Connect()
        {
            return true;
        }

        public bool Write(byte[] buffer)
        {
            this.reply = this.Answer(buffer);
            return this.reply != null;
        }

        public virtual byte[] Read()
        {
            var answer = this.reply;
            this.reply = null;
            return answer;
        }

        protected abstract byte[] Answer(byte[] request);
    }
}

namespace ISHDiagnosticTool.Transport.SMHI
{
    public class SmhiTransport : HeciTransport<SmhiTransport>
    {
        protected override byte[] Answer(byte[] request)
        {
            return SimulatedFirmware.AnswerSmhi(request);
        }
    }
}

namespace ISHDiagnosticTool.Transport.Trace
{
    public class TraceConfigTransport : HeciTransport<TraceConfigTransport>
    {
        protected override byte[] Answer(byte[] request)
        {
            return SimulatedFirmware.AnswerTraceConfig(request);
        }
    }

    public class TraceCollectTransport : HeciTransport<TraceCollectTransport>
    {
        public override byte[] Read()
        {
            return SimulatedFirmware.NextTraceLog();
        }

        protected override byte[] Answer(byte[] request)
        {
            return null;
        }
    }
}
