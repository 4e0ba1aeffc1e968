/*
 * The login screen of the core, on PC.
 */
namespace Marktplaats.ViewModels
{
    public class LoginViewModel : RefresherCore.LoginViewModel
    {
    }
}
