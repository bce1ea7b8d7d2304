/*
 * Exposes a System.Timers.Timer through ITimer, implementing each member explicitly and forwarding
 * it to the inherited member of the same name; Dispose comes from the base class.
 */
using System.Timers;
using System.Xml.Serialization;

namespace Belletro.IMUSensorAPI.Infrastructure.Timers
{
    /// <summary>
    /// TimerAdapter
    /// </summary>
    public class TimerAdapter : Timer, ITimer
    {
        #region ITimer Members

        ///------------------------------------------------------------
        /// <summary>
        /// TimerAdapter.ITimer.Start
        /// </summary>
        ///------------------------------------------------------------
        void ITimer.Start()
        {
            // Inside an explicit implementation, this.Start() cannot bind to ITimer.Start, so it
            // calls the base Timer.Start rather than recursing; the same holds for Stop, Interval
            // and Elapsed below.
            this.Start();
        }

        ///------------------------------------------------------------
        /// <summary>
        /// TimerAdapter.ITimer.Stop
        /// </summary>
        ///------------------------------------------------------------
        void ITimer.Stop()
        {
            this.Stop();
        }

        ///------------------------------------------------------------
        /// <summary>
        /// TimerAdapter.ITimer.Interval
        /// </summary>
        ///------------------------------------------------------------
        double ITimer.Interval
        {
            get
            {
                return this.Interval;
            }
            set
            {
                // The base Interval is in milliseconds and rejects zero or negative values with an
                // exception.
                this.Interval = value;
            }
        }

        ///------------------------------------------------------------
        /// <summary>
        /// TimerAdapter.ITimer.Elapsed
        /// </summary>
        ///------------------------------------------------------------
        event ElapsedEventHandler ITimer.Elapsed
        {
            add
            {
                // Handlers attach to the base timer's event, so subscribing through ITimer and
                // subscribing directly behave alike.
                this.Elapsed += value;
            }
            remove
            {
                this.Elapsed -= value;
            }
        }
        #endregion

    }
}
