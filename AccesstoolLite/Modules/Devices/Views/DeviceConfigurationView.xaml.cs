/*
 * Keeps three PasswordBox controls and the view model's password properties in step in both
 * directions. The change handlers push box text to the view model, and a PropertyChanged listener
 * pushes view-model changes back into the boxes. A flag is raised around each push from the UI so
 * the resulting PropertyChanged is not written back into the box that raised it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AccesstoolLite.Modules.Devices.ViewModels;

namespace AccesstoolLite.Modules.Devices.Views
{
    /// <summary>
    /// Interaction logic for DeviceConfigurationView.xaml
    /// </summary>
    public partial class DeviceConfigurationView
    {
        /// <summary>
        /// This is true only while a change handler is writing a box's text into the view model,
        /// and OnViewModelPropertyChanged checks it to skip the echo.
        /// </summary>
        private bool _isAnyPasswordChangingByUI;

        public DeviceConfigurationView(DeviceConfigurationViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            _isAnyPasswordChangingByUI = false;
        }

        private void OnCurrentPasswordChanged(object sender, RoutedEventArgs e)
        {
            // The flag is set before the assignment because the setter can raise PropertyChanged
            // right away, and without it the listener would rewrite the box the user is typing in.
            _isAnyPasswordChangingByUI = true;
            var viewModel = DataContext as DeviceConfigurationViewModel;
            if (viewModel != null)
                viewModel.CurrentPassword = pwbCurrentPassword.Password;
            _isAnyPasswordChangingByUI = false;
        }

        private void OnNewPasswordChanged(object sender, RoutedEventArgs e)
        {
            _isAnyPasswordChangingByUI = true;
            var viewModel = DataContext as DeviceConfigurationViewModel;
            if (viewModel != null)
                viewModel.NewPassword = pwbNewPassword.Password;
            _isAnyPasswordChangingByUI = false;
        }

        private void OnNewPasswordRepeatChanged(object sender, RoutedEventArgs e)
        {
            _isAnyPasswordChangingByUI = true;
            var viewModel = DataContext as DeviceConfigurationViewModel;
            if (viewModel != null)
                viewModel.NewPasswordRepeat = pwbNewPasswordRepeat.Password;
            _isAnyPasswordChangingByUI = false;
        }

        /// <summary>
        /// Subscribes to the view model found in the new DataContext. Nothing is unsubscribed here.
        /// </summary>
        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = DataContext as DeviceConfigurationViewModel;
            if (viewModel != null)
                viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isAnyPasswordChangingByUI)
                return;

            var viewModel = DataContext as DeviceConfigurationViewModel;

            // Each property name maps to exactly one box, and every other property name is
            // ignored.
            if (viewModel != null && e.PropertyName.Equals("CurrentPassword"))
                pwbCurrentPassword.Password = viewModel.CurrentPassword;
            if (viewModel != null && e.PropertyName.Equals("NewPassword"))
                pwbNewPassword.Password = viewModel.NewPassword;
            if (viewModel != null && e.PropertyName.Equals("NewPasswordRepeat"))
                pwbNewPasswordRepeat.Password = viewModel.NewPasswordRepeat;
        }
    }
}
