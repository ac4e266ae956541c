using System.Windows.Controls;

namespace AccesstoolLite.Modules.Devices.Views
{
    /// <summary>
    /// Interaction logic for DevicesModuleView.xaml: the devices tab, holding the regions of the
    /// device list, its events and its configuration.
    /// </summary>
    public partial class DevicesModuleView : UserControl
    {
        public DevicesModuleView()
        {
            InitializeComponent();
        }
    }
}
