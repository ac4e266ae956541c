using System.Windows.Controls;
using AccesstoolLite.Modules.Information.ViewModels;

namespace AccesstoolLite.Modules.Information.Views
{
    /// <summary>
    /// Interaction logic for UpdateDownloadView.xaml: the download of an update, with its progress.
    /// </summary>
    public partial class UpdateDownloadView : UserControl
    {
        public UpdateDownloadView(UpdateDownloadViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
