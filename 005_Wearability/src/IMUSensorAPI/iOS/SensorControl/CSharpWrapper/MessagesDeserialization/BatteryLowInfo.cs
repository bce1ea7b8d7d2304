/*
 * Holds a low-battery message, the sensor id and its battery level, filled through settable
 * properties.
 */
using System;

namespace Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper.MessagesDeserialization
{
    public class BatteryLowInfo
    {
        public BatteryLowInfo()
        {
        }

        public String SensorId { get; set; }

        public int BatteryLevel { get; set; }
    }
}
