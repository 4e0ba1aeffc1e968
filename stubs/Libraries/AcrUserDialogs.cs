/*
 * Stand-in for Acr.UserDialogs, which no registry serves. It holds only the members the core
 * calls: the confirm and toast configurations and UserDialogs.Instance. The core uses Instance on
 * its non-PC branches and on one dead path only; a library without a window of its own writes what
 * it is asked to show to the console, and answers a confirmation it cannot ask with "no".
 */
using System;

namespace Acr.UserDialogs
{
    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Annuleren";
        public Action<bool> OnConfirm { get; set; }

        public ConfirmConfig UseYesNo()
        {
            OkText = "Ja";
            CancelText = "Nee";
            return this;
        }

        public ConfirmConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }

        public ConfirmConfig SetAction(Action<bool> action)
        {
            OnConfirm = action;
            return this;
        }
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public interface IUserDialogs
    {
        void Confirm(ConfirmConfig config);
        void ShowError(string message, int timeoutMillis);
        void Toast(ToastConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();
    }

    internal class ConsoleUserDialogs : IUserDialogs
    {
        public void Confirm(ConfirmConfig config)
        {
            Console.Error.WriteLine($"{config.Title}: {config.Message}");
            config.OnConfirm?.Invoke(false);
        }

        public void ShowError(string message, int timeoutMillis)
        {
            Console.Error.WriteLine(message);
        }

        public void Toast(ToastConfig config)
        {
            Console.Error.WriteLine(config.Message);
        }
    }
}
