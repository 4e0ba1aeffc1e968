/*
 * Thrown when the machine has no network, before anything is asked of the site.
 */
using System;

namespace RefresherCore
{
    public class OfflineException : Exception
    {
        public OfflineException() : base("Geen internetverbinding, controleer je verbinding en probeer het opnieuw.")
        {
        }
    }
}
