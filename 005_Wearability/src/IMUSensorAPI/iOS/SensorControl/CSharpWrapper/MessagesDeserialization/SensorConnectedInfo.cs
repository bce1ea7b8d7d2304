/*
 * Holds the id of a sensor reported as connected; the property only reads and writes a private
 * field, with no checks.
 */
using System;

namespace Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper.MessagesDeserialization
{
    public class SensorConnectedInfo
    {
        private string sensorId;

        public SensorConnectedInfo()
        {
        }

        public String SensorId
        {
            get
            {
                return sensorId;
            }
            set
            {
                sensorId = value;
            }
        }
    }
}
