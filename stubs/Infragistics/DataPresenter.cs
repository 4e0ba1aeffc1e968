/*
 * Stand-in for the Infragistics data grid (Infragistics.Windows.DataPresenter), which no registry
 * serves: plain WPF controls with only the members the app uses, under the XAML namespace the
 * views declare. XamDataGrid is a DataGrid whose rows are DataRecordPresenters and whose row
 * headers are RecordPrefixAreas; DataSource is its items, Records wrap its rows with their
 * selection, SelectedDataItems holds the selected items and ActiveDataItem the current one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Interactions")]

namespace Infragistics.Windows.DataPresenter
{
    public class XamDataGrid : DataGrid
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(nameof(DataSource), typeof(IEnumerable), typeof(XamDataGrid),
            new PropertyMetadata(null, (grid, e) => ((XamDataGrid)grid).ItemsSource = (IEnumerable)e.NewValue));

        public static readonly DependencyProperty SelectedDataItemsProperty = DependencyProperty.Register(nameof(SelectedDataItems), typeof(ICollection<object>), typeof(XamDataGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ActiveDataItemProperty = DependencyProperty.Register(nameof(ActiveDataItem), typeof(object), typeof(XamDataGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public XamDataGrid()
        {
            AutoGenerateColumns = false;
            IsReadOnly = true;
            SelectionMode = DataGridSelectionMode.Extended;
            SelectionChanged += (sender, e) =>
            {
                SelectedDataItems = new Collection<object>(SelectedItems.Cast<object>().ToList());
                ActiveDataItem = SelectedItem;
            };
        }

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public ICollection<object> SelectedDataItems
        {
            get => (ICollection<object>)GetValue(SelectedDataItemsProperty);
            set => SetValue(SelectedDataItemsProperty, value);
        }

        public object ActiveDataItem
        {
            get => GetValue(ActiveDataItemProperty);
            set => SetValue(ActiveDataItemProperty, value);
        }

        public List<Record> Records => Items.Cast<object>().Select(item => new Record(this, item)).ToList();

        public FieldLayout FieldLayout => new FieldLayout(this);

        protected override DependencyObject GetContainerForItemOverride() => new DataRecordPresenter();
    }

    /// <summary>
    /// One row of the grid: its item and whether it is selected.
    /// </summary>
    public class Record
    {
        private readonly XamDataGrid _grid;

        public Record(XamDataGrid grid, object dataItem)
        {
            _grid = grid;
            DataItem = dataItem;
        }

        public object DataItem { get; }

        public bool IsSelected
        {
            get => _grid.SelectedItems.Contains(DataItem);
            set
            {
                if (value && !IsSelected)
                    _grid.SelectedItems.Add(DataItem);
                else if (!value)
                    _grid.SelectedItems.Remove(DataItem);
            }
        }
    }

    public class DataRecordPresenter : DataGridRow
    {
        public DataRecordPresenter()
        {
            HeaderTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(RecordPrefixArea)) };
        }

        public XamDataGrid DataPresenter => ItemsControl.ItemsControlFromItemContainer(this) as XamDataGrid;

        public Record Record => new Record(DataPresenter, Item);
    }

    /// <summary>
    /// The area in front of a row; its DataContext is the grid's field layout.
    /// </summary>
    public class RecordPrefixArea : Border
    {
        public RecordPrefixArea()
        {
            MinWidth = 12;
            Loaded += (sender, e) =>
            {
                DependencyObject element = this;
                while (element != null && !(element is XamDataGrid))
                    element = System.Windows.Media.VisualTreeHelper.GetParent(element);
                DataContext = (element as XamDataGrid)?.FieldLayout;
            };
        }
    }

    public class FieldLayout
    {
        public FieldLayout(XamDataGrid dataPresenter)
        {
            DataPresenter = dataPresenter;
        }

        public XamDataGrid DataPresenter { get; }
    }
}

namespace Infragistics.Windows.DataPresenter.Events
{
    public class SummaryResultChangedEventArgs : RoutedEventArgs
    {
    }
}

namespace Infragistics.Controls.Interactions
{
    /// <summary>
    /// A dialog shown inside its window: a header above its content.
    /// </summary>
    public class XamDialogWindow : HeaderedContentControl
    {
    }
}
