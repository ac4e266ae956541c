/*
 * Keeps one selected device item and raises PropertyChanged with the name "SelectedDeviceItem"
 * whenever a different item is assigned, so every holder of this instance sees the same selection.
 */
using System.ComponentModel;
using AccesstoolLite.Modules.Devices.Models;

namespace AccesstoolLite.Modules.Devices.Services
{
    /// <summary>
    /// The device selected in the list, shared by the three device view models.
    /// </summary>
    public class DeviceDataService : INotifyPropertyChanged
    {
        private DeviceItem _selectedDeviceItem;

        public DeviceItem SelectedDeviceItem
        {
            get { return _selectedDeviceItem; }
            set
            {
                // Assigning the same reference again returns early, so no notification is raised.
                if (_selectedDeviceItem == value) return;
                _selectedDeviceItem = value;
                // Copying the handler first means a listener that unsubscribes between the null
                // check and the call cannot cause a null invocation.
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("SelectedDeviceItem"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
