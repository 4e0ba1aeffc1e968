/*
 * Code-behind for the what's-new window, which hosts one dialog window in its XAML.
 */
using System.Windows;

namespace Marktplaats.Views
{
    /// <summary>
    /// Interaction logic for WhatsNew.xaml
    /// </summary>
    public partial class WhatsNewView : Window
    {
        public WhatsNewView()
        {
            InitializeComponent();
        }
    }
}
