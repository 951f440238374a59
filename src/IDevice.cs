/*
 * Platform hook that returns a string identifying the current device.
 */
namespace belvaLio
{
    public interface IDevice
    {
        string GetIdentifier();
    }
}
