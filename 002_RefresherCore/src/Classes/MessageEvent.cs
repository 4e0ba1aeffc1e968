/*
 * Read-only event arguments carrying a result flag; the one-argument constructor leaves
 * ShowAlertWithAccept false, and neither property can change after construction.
 */
using System;

namespace RefresherCore.Classes
{
    public class MessageEvent : EventArgs
    {
        public bool Result { get; }
        public bool ShowAlertWithAccept { get; }

        public MessageEvent(bool result)
        {
            Result = result;
        }
        public MessageEvent(bool result, bool showAlertWithAccept)
        {
            Result = result;
            ShowAlertWithAccept = showAlertWithAccept;
        }
    }
}
