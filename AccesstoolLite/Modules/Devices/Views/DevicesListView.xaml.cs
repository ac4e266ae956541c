/*
 * Code-behind that loads the device list view from its XAML and binds it to the
 * DevicesListViewModel passed to the constructor.
 */
using AccesstoolLite.Modules.Devices.ViewModels;
using System.Windows.Controls;

namespace AccesstoolLite.Modules.Devices.Views
{
    /// <summary>
    /// Interaction logic for DevicesListView.xaml
    /// </summary>
    public partial class DevicesListView : UserControl
    {
        public DevicesListView(DevicesListViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
        }
    }
}
