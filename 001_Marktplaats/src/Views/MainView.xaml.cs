/*
 * Hosts dialog windows inside the main window: once loaded, it watches the view model's dialog
 * list, places the most recently added visible dialog into the root grid once, and takes removed
 * dialogs out of it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Marktplaats.ViewModels;

namespace Marktplaats.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
            this.Loaded += MainView_Loaded;
        }

        /// <summary>
        /// Waits for Loaded before reading DataContext as MainViewModel and subscribing to its
        /// list.
        /// </summary>
        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as MainViewModel).TheList.CollectionChanged += TheList_CollectionChanged;

        }



        /// <summary>
        /// Removed dialogs leave the root grid. Then only the last item is examined, and placed
        /// when it is visible and not hosted yet; the check runs on every change, removals included.
        /// </summary>
        private void TheList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (UIElement old in e.OldItems)
                    windowContainer.Children.Remove(old);

            if (sender is ObservableCollection<Infragistics.Controls.Interactions.XamDialogWindow> x)
            {
                if (x.Count > 0)
                {
                    Infragistics.Controls.Interactions.XamDialogWindow? win = x.Last();
                    if (win.Visibility == Visibility.Visible && !windowContainer.Children.Contains(win))
                    {
                        windowContainer.Children.Add(win);
                    }
                }
            }
        }
    }
}
