/*
 * A disposable timer that can be started and stopped, with a settable interval and a
 * System.Timers-style Elapsed event.
 */
using System;
using System.Timers;

namespace Belletro.IMUSensorAPI.Infrastructure.Timers
{
    /// <summary>
    /// ITimer
    /// </summary>
    public interface ITimer : IDisposable
    {
        void Start();

        void Stop();

        double Interval
        {
            get;
            set;
        }

        event ElapsedEventHandler Elapsed;
    }
}
