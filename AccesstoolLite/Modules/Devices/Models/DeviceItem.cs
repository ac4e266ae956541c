using System;
using System.ComponentModel;
using AccesstoolLite.Database.Model;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using System.Windows.Media.Imaging;

namespace AccesstoolLite.Modules.Devices.Models
{
    /// <summary>
    /// Class DeviceItem.
    /// </summary>
    public class DeviceItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The _device
        /// </summary>
        Device _device;

        /// <summary>
        /// The _status
        /// </summary>
        DeviceStatus _status;

        /// <summary>
        /// The _is updating status
        /// </summary>
        bool _isUpdatingStatus;

        /// <summary>
        /// The _last connection date
        /// </summary>
        string _lastConnectionDate;

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>The device.</value>
        public Device Device
        {
            get { return _device; }
            set
            {
                if (value == _device) return;
                _device = value;
                RaisePropertyChanged("Device");
            }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public DeviceStatus Status
        {
            get { return _status; }
            set
            {
                if (value == _status) return;
                _status = value;
                RaisePropertyChanged("Status");
                // StatusImage is computed from Status and has no setter of its own, so it must be
                // announced here too or a bound status light keeps the old colour.
                RaisePropertyChanged("StatusImage");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is updating status.
        /// </summary>
        /// <value><c>true</c> if this instance is updating status; otherwise, <c>false</c>.</value>
        public bool IsUpdatingStatus
        {
            get { return _isUpdatingStatus; }
            set
            {
                if (_isUpdatingStatus == value) return;
                _isUpdatingStatus = value;
                RaisePropertyChanged("IsUpdatingStatus");
            }
        }

        /// <summary>
        /// Gets the status image.
        /// </summary>
        /// <value>The status image.</value>
        public BitmapImage StatusImage
        {
            get
            {
                // A status not listed below falls through to null, so no light is shown for it.
                switch (Status)
                {
                    case DeviceStatus.Connected:
                        // Every read builds a new BitmapImage, so each Status change gives the
                        // screen a fresh image object.
                        return new BitmapImage(new Uri("/Resources/StatusCircle_Green.png", UriKind.Relative));
                    case DeviceStatus.OperationRunning:
                        return new BitmapImage(new Uri("/Resources/StatusCircle_Blue.png", UriKind.Relative));
                    case DeviceStatus.ConfigurationPending:
                        return new BitmapImage(new Uri("/Resources/StatusCircle_Yellow.png", UriKind.Relative));
                    case DeviceStatus.Offline:
                        return new BitmapImage(new Uri("/Resources/StatusCircle_Gray.png", UriKind.Relative));
                }
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the numero serie.
        /// </summary>
        /// <value>The numero serie.</value>
        public string NumeroSerie
        {
            // Reads and writes pass straight through to the Device entity, so a null device makes
            // this throw.
            get { return _device.NumeroSerie; }
            set
            {
                if (value == _device.NumeroSerie) return;
                // This changes the Device object itself, so anyone else holding that same entity
                // sees the new value.
                _device.NumeroSerie = value;
                RaisePropertyChanged("NumeroSerie");
            }
        }

        /// <summary>
        /// Gets or sets the descripcion.
        /// </summary>
        /// <value>The descripcion.</value>
        public string Descripcion
        {
            get { return _device.Descripcion; }
            set
            {
                if (value == _device.Descripcion) return;
                _device.Descripcion = value;
                RaisePropertyChanged("Descripcion");
            }
        }

        /// <summary>
        /// Gets or sets the last connection date.
        /// </summary>
        /// <value>The last connection date.</value>
        public string LastConnectionDate
        {
            get { return _lastConnectionDate; }
            set
            {
                // The static string.Equals accepts null on either side, so going from null to null
                // raises no event.
                if (string.Equals(_lastConnectionDate, value)) return;
                _lastConnectionDate = value;
                RaisePropertyChanged("LastConnectionDate");
            }
        }




        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceItem"/> class.
        /// </summary>
        /// <param name="device">The _device.</param>
        /// <param name="status">The status.</param>
        /// <param name="lastConnectionDate">The last connection date.</param>
        public DeviceItem(Device device, DeviceStatus status, string lastConnectionDate)
        {
            // Fields are set directly, so building an item raises no PropertyChanged. The device
            // is not checked for null here.
            _device = device;
            _status = status;
            _isUpdatingStatus = false;
            _lastConnectionDate = lastConnectionDate;
        }


        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    
        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber that leaves between the null check and
            // the call cannot lead to calling null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            // This shows the serial number, so it can return null, and it throws when the device
            // is null.
            return NumeroSerie;
        }


    }
}
