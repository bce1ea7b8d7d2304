/*
 * Holds a low-signal message, the sensor id and its RSSI, with both kept as strings.
 */
using System;

namespace Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper.MessagesDeserialization
{
    public class RssiLowInfo
    {
        public RssiLowInfo()
        {
        }

        public String SensorId { get; set; }

        public String Rssi { get; set; }
    }
}
