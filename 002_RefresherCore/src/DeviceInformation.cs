/*
 * The name under which this program introduces itself to the maker's server.
 */
using Marktplaats;

namespace RefresherCore
{
    public static class DeviceInformation
    {
        public static string Device => Constants.Device;
    }
}
