/*
 * Holds a disconnect message, the sensor id and the error text, both as settable strings.
 */
using System;

namespace Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper
{
    public class SensorDisconnectedInfo
    {
        public SensorDisconnectedInfo()
        {
        }

        public String SensorId { get; set; }
        
        public String ErrorMsg { get; set; }
    }
}
