/*
 * Main window code-behind: the injected view model becomes the DataContext, loading asks it to
 * check for updates, and closing calls the static ShellViewModel.CloseAllServices.
 */
using System.ComponentModel;
using System.Windows;
using AccesstoolLite.Modules.Shell.ViewModels;

namespace AccesstoolLite.Modules.Shell.Views
{
    /// <summary>
    /// Interaction logic for ShellView.xaml
    /// </summary>
    public partial class ShellView : Window
    {
        public ShellView(ShellViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Runs on every Closing event; this handler never cancels it.
            ShellViewModel.CloseAllServices();
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            ((ShellViewModel) DataContext).CheckForUpdatesOnStartup();
        }
    }
}
