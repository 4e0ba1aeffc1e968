/*
 * A timer of the host that raises Tick each time its interval has passed, until it is stopped.
 */
using System;

namespace RefresherCore.Interfaces
{
    public interface ITimerService
    {
        event EventHandler Tick;
        void StartTimer();
        void StopTimer();
        ITimerService WithTimeSpan(TimeSpan timeSpan);
    }
}
