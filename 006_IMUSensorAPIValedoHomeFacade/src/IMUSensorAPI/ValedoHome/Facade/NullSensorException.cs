/*
 * Exception with a fixed message for monitoring started without a sensor, advising to calibrate
 * first.
 */
using System;

namespace Belletro.IMUSensorAPI.ValedoHome.Facade {
    class NullSensorException : Exception
    {
        public override string Message
        {
            get
            {
                return ("Sensor for monitoring is Null. Calibrate first and then call StartMonitoring");
            }
        }
    }
}
