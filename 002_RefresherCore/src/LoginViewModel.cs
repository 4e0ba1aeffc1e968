/*
 * The login screen: the e-mail address and password of the user's marketplace account, a choice
 * to remember them on this machine, and the login itself, which cannot run while either field is
 * empty. The text tells how the login goes, or why it failed; a successful login closes the screen.
 */
using RefresherCore.Classes;
using RefresherCore.Commands;
using RefresherCore.Handlers;
using RefresherCore.Helpers;

namespace RefresherCore
{
    public abstract class LoginViewModel : WorkerViewModel
    {
        private string _email = Settings.UserName;
        private string _password = Settings.Password;
        private bool _rememberMe = !string.IsNullOrEmpty(Settings.UserName);
        private string _statusText;

        public LoginViewModel()
        {
            DisplayName = "Inloggen";
            LoginCommand = ((MainViewModel)MainViewModel.CurrentMainViewModel).GetCommand(LoginExecute,
                param => !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(Password));
        }

        public RelayCommand LoginCommand { get; private set; }

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        public bool RememberMe
        {
            get => _rememberMe;
            set
            {
                _rememberMe = value;
                OnPropertyChanged("RememberMe");
            }
        }

        public string StatusText
        {
            get => _statusText;
            set
            {
                _statusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        private async void LoginExecute(object obj)
        {
            StatusText = "Bezig met inloggen...";
            string error;
            try
            {
                error = await LoginHandler.Login(Email, Password);
            }
            catch (OfflineException ex)
            {
                error = ex.Message;
            }

            if (!string.IsNullOrEmpty(error))
            {
                StatusText = error;
                return;
            }

            if (RememberMe)
                SettingUtils.SaveCredentials(Email, Password);
            else
                SettingUtils.RemoveCredentials();

            StatusText = "Ingelogd";
            CloseCommand.Execute(null);
        }
    }
}
