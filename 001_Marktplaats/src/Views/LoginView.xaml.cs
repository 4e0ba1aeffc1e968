/*
 * Code-behind for the login control. A password box cannot be bound, so it is filled from the
 * view model when that arrives and passes each change back to it.
 */
using System.Windows;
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
            DataContextChanged += (sender, e) => passwordBox.Password = (DataContext as RefresherCore.LoginViewModel)?.Password ?? string.Empty;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is RefresherCore.LoginViewModel viewModel)
                viewModel.Password = passwordBox.Password;
        }
    }
}
