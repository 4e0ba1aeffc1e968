/*
 * Abstract base for platform timers; CreateTimer asks the current MainViewModel for a timer on
 * every read and caches nothing, and WithTimeSpan returns a timer so calls can be chained.
 */
using System;
using RefresherCore.Interfaces;

namespace RefresherCore.Classes
{
    public abstract class TimerService: ITimerService
    {
        public static ITimerService CreateTimer => MainViewModel.CurrentMainViewModel.CreateTimer();

        public abstract event EventHandler Tick;

        public abstract void StartTimer();

        public abstract void StopTimer();

        public abstract ITimerService WithTimeSpan(TimeSpan timeSpan);
    }
}
