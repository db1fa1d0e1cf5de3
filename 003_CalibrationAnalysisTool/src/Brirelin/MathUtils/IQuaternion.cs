/*
 * Contract for types exposing a settable unit quaternion.
 */
namespace Brirelin.MathUtils
{
    public interface IQuaternion
    {
        Quaternion UnitQuaternion { get; set; }
    }
}
