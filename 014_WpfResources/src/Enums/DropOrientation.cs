/*
 * Axis along which a drop bar is placed: left/right or top/bottom.
 */
namespace WpfResources.Enums
{
    public enum DropOrientation
    {
        Horizontal = 0,
        Vertical = 1
    }
}
