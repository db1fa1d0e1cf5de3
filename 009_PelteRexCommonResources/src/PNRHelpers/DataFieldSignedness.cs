/*
 * Marks a data field as signed (0) or unsigned (1).
 */
namespace PelteRex.CommonResources.PNRHelpers
{
    public enum DataFieldSignedness
    {
        Signed = 0,
        Unsigned = 1
    }
}
