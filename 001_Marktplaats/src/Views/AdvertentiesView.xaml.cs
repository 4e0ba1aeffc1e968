/*
 * Code-behind that keeps the grid's record selection in step with the view model's all-checked
 * flag. A click on a record's prefix area selects or clears every record, a right-click toggles
 * one record, and a plain row click re-checks the flag after the grid settles. Ctrl+A selects all
 * records. The view model is read from the grid's DataContext on each access, and the grid
 * reference is cached at construction.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Marktplaats.ViewModels;

namespace Marktplaats.Views
{
    /// <summary>
    /// Interaction logic for AdvertentiesView.xaml
    /// </summary>
    public partial class AdvertentiesView : UserControl
    {
        private XamDataGrid? _xamDataGrid;
        public AdvertentiesView()
        {
            InitializeComponent();
            _xamDataGrid = dataGrid;
        }

        /// <summary>
        /// Evaluated on each access, so it follows DataContext changes; it is null when the
        /// DataContext is another type.
        /// </summary>
        private AdvertentiesViewModel? _advertsViewModel => dataGrid.DataContext as AdvertentiesViewModel;

        private void XamDataGrid_SummaryResultChanged(object sender, Infragistics.Windows.DataPresenter.Events.SummaryResultChangedEventArgs e)
        {
        }

        private void DataRecordPresenter_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataRecordPresenter dataRecordPresenter)
            {
                dataRecordPresenter.Record.IsSelected = !dataRecordPresenter.Record.IsSelected;
            }
            CheckIfAllMembersChecked();
        }

        private void CheckIfAllMembersChecked()
        {
            // True only when the grid has records and none is unselected; an empty grid gives
            // false, and 3 records with 2 selected also give false.
            _advertsViewModel.AllMembersChecked = _xamDataGrid.Records.Count > 0 && _xamDataGrid.Records.Where(x => !x.IsSelected).Count() == 0;
        }
        /// <summary>  
        /// all keydown event going to be attached in dataRecordPresenter because keydown not bubbling up in visual tree except the element is focusable like textBox.In my view dataRecordPresenter is not focusable.  
        /// </summary>  
        private void Keydown_Handler(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key.Equals(Key.A))
                {
                    var record = sender as DataRecordPresenter;
                    if (record == null)
                        return;

                    var grid = record.DataPresenter as XamDataGrid;
                    if (grid == null)
                        return;

                    foreach (var row in grid.Records)
                    {
                        row.IsSelected = true;
                    }
                }
            }
        }

        private void MouseDownRow(object sender, MouseButtonEventArgs e)
        {
            // Deferred at background priority so the grid finishes applying the click's selection
            // before the flag is recomputed.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                CheckIfAllMembersChecked();
            }), DispatcherPriority.Background);
        }
        private void MouseDownHeader(object sender, MouseButtonEventArgs e)
        {
            // Read before toggling: when every record is already selected, all are cleared;
            // otherwise all are selected.
            var allSelected = _advertsViewModel.AllMembersChecked;
            _xamDataGrid ??= ((sender as RecordPrefixArea).DataContext as FieldLayout).DataPresenter as XamDataGrid;
            foreach (var row in _xamDataGrid.Records)
            {
                row.IsSelected = !allSelected;
            }
        }
    }
}
