/*
 * Holds a settable, process-wide context for interface work; until assigned it is a plain base
 * SynchronizationContext, not a UI one.
 */
namespace SensorViewer.Common
{
    public static class GlobalSynchronizationContext
    {
        public static System.Threading.SynchronizationContext InterfaceSynchronizationContext { get; set; }

        static GlobalSynchronizationContext()
        {
            InterfaceSynchronizationContext = new System.Threading.SynchronizationContext();
        }
    }
}
