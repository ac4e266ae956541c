/*
 * Five device states; with no explicit values, Connected is zero through Unregistered four.
 */
namespace AccesstoolLite.Modules.Devices.Models
{
    public enum DeviceStatus
    {
        Connected,
        OperationRunning,
        ConfigurationPending,
        Offline,
        Unregistered
    }
}
