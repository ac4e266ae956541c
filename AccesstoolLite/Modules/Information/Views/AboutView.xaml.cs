/*
 * Code-behind that loads the About panel's XAML and uses the AboutViewModel passed to the
 * constructor as its DataContext.
 */
using System.Windows.Controls;
using AccesstoolLite.Modules.Information.ViewModels;

namespace AccesstoolLite.Modules.Information.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView
    {
        public AboutView(AboutViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
