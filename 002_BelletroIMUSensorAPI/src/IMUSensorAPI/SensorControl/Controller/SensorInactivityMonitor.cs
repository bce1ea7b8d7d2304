/*
 * Polls a sensor every 100 ms and reports it through the controller delegate when it has not moved
 * within a fixed window, five minutes by default. Each tick compares the global orientation, as
 * tilt/twist angles, with the reading stored on the previous tick. A change on any axis above the
 * threshold marks the current window active. When the window has elapsed, an inactive window
 * triggers OnSensorInactive, and a new window begins either way. The timer callback runs on a
 * thread-pool thread and updates the monitor's fields between ticks; Terminate stops further
 * ticks.
 */
using System;
using Belletro.Common.KinematicMath;
using System.Timers;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.IMUSensorAPI.Infrastructure.Logging;

namespace Belletro.IMUSensorAPI.SensorControl.Controller
{
    public class SensorInactivityMonitor
    {
        /// <summary>
        /// The time (in ms) to wait before sending the command to put the sensor into sleep mode.
        /// </summary>
        private const int DEFAULT_INACTIVITY_TIMEOUT = 300000; 

        /// <summary>
        /// The minimum difference (in rad) to register sensor movement; any difference below value is considered no movement.
        /// </summary>
        private const float DEFAULT_ANGLE_THRESHOLD = 0.1f;

        private int inactivityTimeout;
        private float angleThreshold;
        private ISensor sensor;
        private TiltTwist orientationPrevious;
        private IControllerDelegate contrDelegate;
        /// <summary>
        /// This stays true until movement is seen in the current window, and is reset to true
        /// whenever a window closes.
        /// </summary>
        private bool sensorIsInactive;
        /// <summary>
        /// Marks the start of the current window.
        /// </summary>
        private DateTime sessionBeggining;
        private System.Timers.Timer aTimer;
        private ILogger logger;

        public SensorInactivityMonitor(ISensor sensor, IControllerDelegate contrDelegate, ILogger logger)
            : this(sensor, contrDelegate, DEFAULT_INACTIVITY_TIMEOUT, DEFAULT_ANGLE_THRESHOLD, logger)
        {
            
        }

        /// <summary>
        /// The sensor's OrientationSet must be non-null here, because its orientation is read
        /// immediately as the first baseline.
        /// </summary>
        public SensorInactivityMonitor(ISensor sensor, IControllerDelegate contrDelegate, int inactivityTimeout, float angleThreshold, ILogger logger)
        {
            this.sensor = sensor;
            orientationPrevious = this.sensor.OrientationSet.OrientationGlobal.ToTiltTwist();
            this.contrDelegate = contrDelegate;
            this.inactivityTimeout = inactivityTimeout;
            this.angleThreshold = angleThreshold;
            this.logger = logger;
            sensorIsInactive = true;
            sessionBeggining = DateTime.Now;
            aTimer = new System.Timers.Timer();
            aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            aTimer.Interval = 100;
            aTimer.Enabled = true;

        }
        public void Terminate()
        {
            aTimer.Enabled = false;
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // While the sensor does not broadcast, nothing is compared and the window is not
            // restarted.
            if (sensor.BroadcastOrientation)
            {
                TiltTwist newTilt = sensor.OrientationSet.OrientationGlobal.ToTiltTwist();
                float latDif = Math.Abs(orientationPrevious.Lateral - newTilt.Lateral);
                float axDif = Math.Abs(orientationPrevious.Axial - newTilt.Axial);
                float sagDif = Math.Abs(orientationPrevious.Sagittal - newTilt.Sagittal);
                // Movement is measured between consecutive ticks, so turning 0.05 rad per 100 ms
                // never exceeds the default 0.1 rad threshold.
                if (latDif > angleThreshold || axDif > angleThreshold || sagDif > angleThreshold)
                {
                    sensorIsInactive = false;
                }
                // This is true once the window start plus the timeout is at or before now.
                if (sessionBeggining.AddMilliseconds(inactivityTimeout).CompareTo(DateTime.Now) <= 0)
                {
                    if (sensorIsInactive)
                    {
                        contrDelegate.OnSensorInactive(sensor);
                    }
                    sessionBeggining = DateTime.Now;
                    sensorIsInactive = true;
                }

                // A fresh reading becomes the baseline for the next tick.
                orientationPrevious = sensor.OrientationSet.OrientationGlobal.ToTiltTwist();
            }
        }
    }
}
