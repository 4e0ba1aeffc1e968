/*
 * Empty type with no state or behaviour; its constructor does nothing.
 */
namespace RefresherCore.Classes
{
    public class TargetDevice
    {
        public TargetDevice()
        {
        }
    }
}
