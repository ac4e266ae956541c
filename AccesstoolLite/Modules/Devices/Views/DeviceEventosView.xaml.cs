using System;
using System.Windows.Controls;
using System.Windows.Media;
using AccesstoolLite.Database.Data;
using AccesstoolLite.Modules.Devices.ViewModels;

namespace AccesstoolLite.Modules.Devices.Views
{
    /// <summary>
    /// Interaction logic for DeviceEventosView.xaml
    /// </summary>
    public partial class DeviceEventosView : UserControl
    {
        /// <summary>
        /// Auto-scrolling depends on the DataGrid template: its first visual child must be a
        /// Decorator whose child is a ScrollViewer. If the template differs, scrolling stops
        /// without an error.
        /// </summary>
        public DeviceEventosView(DeviceEventosViewModel viewModel)
        {
            InitializeComponent();

            // ItemAdded must be raised on the UI thread, because the handler walks the visual
            // tree.
            this.DataContext = viewModel;

            // Subscrivir a evento de que se ha agregado un item al viewModel
            viewModel.ItemAdded += ViewModelItemAdded;
        }

        // El grid se Scrollea automáticamente a la última posición
        private void ViewModelItemAdded(object sender, EventArgs e)
        {
            // Si no hay items en la lista, no hay nada que hacer
            if (grdEventos.Items.Count <= 0)
                return;

            // Obtener el grid interno
            var border = VisualTreeHelper.GetChild(this.grdEventos, 0) as Decorator;

            // Si se encontró el grid interno...
            if (border == null)
                return;

            // Obtener el ScrollViewer del Grid interno
            var scrollViewer = border.Child as ScrollViewer;

            // Si el grid interno tiene un scrollviewer...
            if (scrollViewer != null)
                scrollViewer.ScrollToEnd();
        }

        // Hands the grid's selection to the view model, whose DeleteSelectedEventosCommand deletes
        // SelectedEventos; an event removed from Eventos leaves the selection here as well.
        private void OnEventosSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = (DeviceEventosViewModel)DataContext;

            foreach (EventoItem item in e.RemovedItems)
                viewModel.SelectedEventos.Remove(item);

            foreach (EventoItem item in e.AddedItems)
                viewModel.SelectedEventos.Add(item);

            viewModel.DeleteSelectedEventosCommand.RaiseCanExecuteChanged();
        }

    }
}
