/*
 * An answer of the maker's server: its status, and the user as the server keeps them (credits,
 * credit date and amount, donation and weekend right).
 */
using RefresherCore.Classes;

namespace RefresherCore
{
    public class UserHolder : Status
    {
        public User user { get; set; }
    }
}
