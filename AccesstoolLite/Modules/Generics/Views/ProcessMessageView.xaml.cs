/*
 * Shows a process status message whose colours and progress bar follow the ProcessType of a
 * ProcessMessageViewModel. When the control's DataContext becomes such a view model, the control
 * subscribes to its PropertyChanged event. Each later "ProcessType" notification then calls
 * SetStyle, which reads the current DataContext and applies brushes from the control's own
 * resources. Styling is not applied at the moment the DataContext is assigned, only on a
 * ProcessType notification.
 */
namespace AccesstoolLite.Modules.Generics.Views {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using AccesstoolLite.Modules.Generics.Model;
    using AccesstoolLite.Modules.Generics.ViewModels;

    /// <summary>
    /// Interaction logic for ProcessMessageView.xaml
    /// </summary>
    public partial class ProcessMessageView : UserControl {

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessMessageView"/> class.
        /// </summary>
        public ProcessMessageView() {
            InitializeComponent();
        }

        /// <summary>
        /// Runs for every dependency property change on the control, so the property name is
        /// filtered before subscribing.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);

            // The check is on e.NewValue, but the cast uses this.DataContext; after a DataContext
            // change both refer to the same object.
            if (e.Property.Name.Equals("DataContext")
                && e.NewValue is ProcessMessageViewModel) {
                ((ProcessMessageViewModel)this.DataContext).PropertyChanged += this.OnViewModelPropertyChanged;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Restyles on the "ProcessType" notification, the property SetStyle reads.
            if (e.PropertyName == "ProcessType") {
                this.SetStyle();
            }
        }

        /// <summary>
        /// Sets the style.
        /// </summary>
        private void SetStyle() {
            // This cast assumes the DataContext is still a ProcessMessageViewModel, which holds
            // because the handler is only attached to such a view model.
            var dataContext = (ProcessMessageViewModel)this.DataContext;

            // The progress bar shows only for ProcessWorkingProgress and ProcessWorkingActivity;
            // for example, ProcessWorkingSimple collapses it.
            progressBar.Visibility = (dataContext.ProcessType == ProcessType.ProcessWorkingProgress
                || dataContext.ProcessType == ProcessType.ProcessWorkingActivity) ? Visibility.Visible : Visibility.Collapsed;
            // Activity runs the bar indeterminate because it has no measured progress, while
            // Progress keeps it determinate.
            progressBar.IsIndeterminate = dataContext.ProcessType == ProcessType.ProcessWorkingActivity;

            // There is no default case, so a ProcessType with no case below keeps whatever message
            // and border brushes were applied before.
            switch (dataContext.ProcessType) {
                case ProcessType.ProcessInfo:

                    message.VerticalAlignment = VerticalAlignment.Center;
                    // The resource is cast to SolidColorBrush, so a resource under this key that
                    // is another brush type throws InvalidCastException.
                    message.Foreground = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageForegroundInfoBrush"];
                    mainBorder.BorderBrush = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageBorderInfoBrush"];
                    mainBorder.Background = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageBackgroundInfoBrush"];

                    return;

                case ProcessType.ProcessOk:

                    message.VerticalAlignment = VerticalAlignment.Center;
                    message.Foreground = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageForegroundOkBrush"];
                    mainBorder.BorderBrush = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageBorderOkBrush"];
                    mainBorder.Background = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageBackgroundOkBrush"];

                    return;

                case ProcessType.ProcessError:

                    message.VerticalAlignment = VerticalAlignment.Center;
                    message.Foreground = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageForegroundErrorBrush"];
                    mainBorder.BorderBrush = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageBorderErrorBrush"];
                    mainBorder.Background = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageBackgroundErrorBrush"];

                    return;

                case ProcessType.ProcessWarning:

                    message.VerticalAlignment = VerticalAlignment.Center;
                    message.Foreground = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageForegroundWarningBrush"];
                    mainBorder.BorderBrush = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageBorderWarningBrush"];
                    mainBorder.Background = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageBackgroundWarningBrush"];

                    return;

                case ProcessType.ProcessWorkingSimple:
                case ProcessType.ProcessWorkingActivity:
                case ProcessType.ProcessWorkingProgress:

                    // All three working states share one look. They align the text to the top, and
                    // the null border and background brushes leave the border unpainted.
                    message.VerticalAlignment = VerticalAlignment.Top;
                    message.Foreground = (System.Windows.Media.SolidColorBrush)this.Resources["ProcessMessageForegroundProcessWorkingBrush"];
                    mainBorder.BorderBrush = null;
                    mainBorder.Background = null;

                    return;
            }
        }
    }
}
