/*
 * Code-behind for the donate control, whose XAML holds a single text box.
 */
using System.Windows.Controls;

namespace Marktplaats.Views
{
    /// <summary>
    /// Interaction logic for DonateView.xaml
    /// </summary>
    public partial class DonateView : UserControl
    {
        public DonateView()
        {
            InitializeComponent();
        }
    }
}
