/*
 * The PC's timer: a DispatcherTimer, so that Tick comes on the window's thread.
 */
using System;
using System.Windows.Threading;
using RefresherCore.Interfaces;

namespace Marktplaats
{
    /// <summary>
    /// Hands every call to one private DispatcherTimer. Tick handlers are attached to that timer
    /// directly. WithTimeSpan sets its Interval and returns this same instance, so a caller can
    /// chain the interval and then call StartTimer.
    /// </summary>
    public class TimerService : RefresherCore.Classes.TimerService
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public override event EventHandler Tick
        {
            add { _timer.Tick += value; }
            remove { _timer.Tick -= value; }
        }

        public override void StartTimer()
        {
            _timer.Start();
        }

        public override void StopTimer()
        {
            _timer.Stop();
        }

        public override ITimerService WithTimeSpan(TimeSpan timeSpan)
        {
            _timer.Interval = timeSpan;
            return this;
        }
    }
}
