/*
 * Connection state of a device, connected or disconnected.
 */
namespace ProfinetIOCModule
{
    public enum ProfinetIOCDeviceStatus
    {
        CONNECTED,
        DISCONNECTED
    }
}
