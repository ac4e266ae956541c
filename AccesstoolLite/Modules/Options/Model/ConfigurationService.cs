/*
 * Holds the device-update settings in memory, starting with automatic updates on and a five-second
 * interval.
 */
namespace AccesstoolLite.Modules.Options.Model
{
    public class ConfigurationService
    {
        private const bool AUTOMATIC_DEVICES_UPDATE_ENABLED_DEFAULT_VALUE = true;
        private const int DEVICES_UPDATE_SECONDS_DEFAULT_VALUE = 5;

        public bool AutomaticDevicesUpdateEnabled { get; set; }

        /// <summary>
        /// Nothing here limits the value, so zero or a negative number is accepted.
        /// </summary>
        public int DevicesUpdateSeconds { get; set; }
        
        public ConfigurationService()
        {
            this.AutomaticDevicesUpdateEnabled = AUTOMATIC_DEVICES_UPDATE_ENABLED_DEFAULT_VALUE;
            this.DevicesUpdateSeconds = DEVICES_UPDATE_SECONDS_DEFAULT_VALUE;
        }
    }
}
