/*
 * Writes login details into Settings.UserName and Settings.Password; RemoveCredentials clears them
 * by saving empty strings through the same method.
 */
using RefresherCore.Helpers;

namespace RefresherCore.Classes
{
    public static class SettingUtils
    {

        public static void SaveCredentials(string username, string password)
        {
            Settings.UserName = username;
            Settings.Password = password;
        }

        public static void RemoveCredentials()
        {
            SaveCredentials(string.Empty, string.Empty);
        }
    }
}
