/*
 * Dialog request: a title, a text, a yes/no buttons flag and a callback that receives the answer.
 */
using System;

namespace RefresherCore.Classes
{
    public class UserDialog
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public Action<bool> OnConfirm { get; set; }
        public bool UseYesNo { get; set; }
    }
}
