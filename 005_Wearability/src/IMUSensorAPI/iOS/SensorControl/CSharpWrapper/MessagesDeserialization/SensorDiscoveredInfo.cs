/*
 * Holds one discovered sensor, its id and its integer RSSI; arrays of these are passed to
 * OnSensorsDiscovered.
 */
using System;

namespace Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper.MessagesDeserialization
{
    public class SensorDiscoveredInfo
    {
        public SensorDiscoveredInfo()
        {
        }

        public String SensorId { get; set; }

        public int Rssi { get; set; }
    }
}
