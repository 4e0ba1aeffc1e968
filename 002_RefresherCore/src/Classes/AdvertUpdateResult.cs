/*
 * Outcome of one advert refresh: UpdateResult starts as NothingDone, Warnings starts as an empty
 * list, and PostErrorMessage can be set only inside this assembly.
 */
using System.Collections.Generic;

namespace RefresherCore.Classes
{
    public class AdvertUpdateResult
    {
        public bool WaitingForAdvertOnlineStatus { get; set; }
        public UpdateResult UpdateResult { get; set; }
        public List<string> Warnings { get; set; } = new List<string>();
        public string Message { get; set; }

        public AdvertUpdateResult()
        {
            UpdateResult = UpdateResult.NothingDone;
        }

        public string PostErrorMessage { get; internal set; }
    }
}
