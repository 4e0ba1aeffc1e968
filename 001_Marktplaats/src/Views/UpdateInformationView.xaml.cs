/*
 * Code-behind for the update information window, which hosts one dialog window in its XAML.
 */
using System.Windows;

namespace Marktplaats.Views
{
    /// <summary>
    /// Interaction logic for UpdateInformationView.xaml
    /// </summary>
    public partial class UpdateInformationView : Window
    {
        public UpdateInformationView()
        {
            InitializeComponent();
        }
    }
}
