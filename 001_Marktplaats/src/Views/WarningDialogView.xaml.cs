/*
 * Code-behind for the warning window, which hosts one dialog window in its XAML.
 */
using System.Windows;

namespace Marktplaats.Views
{
    /// <summary>
    /// Interaction logic for WarningDialogView.xaml
    /// </summary>
    public partial class WarningDialogView : Window
    {
        public WarningDialogView()
        {
            InitializeComponent();
        }
    }
}
