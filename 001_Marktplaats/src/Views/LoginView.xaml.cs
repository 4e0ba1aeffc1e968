/*
 * Code-behind for the login control; construction only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Marktplaats.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
