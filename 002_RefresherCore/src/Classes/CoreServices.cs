/*
 * Static holders shared across the app: DialogService stays null until something assigns it, and
 * TimerServices maps string keys to timers.
 */
using RefresherCore.Interfaces;
using System.Collections.Generic;

namespace RefresherCore.Classes
{
    public static class CoreServices
    {
        public static IDialogService DialogService;

        public static Dictionary<string, ITimerService> TimerServices = new Dictionary<string, ITimerService>();
    }
}
