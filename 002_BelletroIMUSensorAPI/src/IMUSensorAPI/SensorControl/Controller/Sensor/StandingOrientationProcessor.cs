/*
 * Passes the sensor quaternion through unchanged, so this pose processor applies no axis remapping
 * to orientations.
 */
using Belletro.Common.KinematicMath;

namespace Belletro.IMUSensorAPI.SensorControl.Controller.Sensor
{
    public class StandingOrientationProcessor : IPoseOrientationProcessor
    {
        /// <summary>
        /// Returns unprocessed sensor output.
        /// </summary>
        public Quaternion ProcessOrientation(Quaternion input)
        {
            return input;
        }
    }
}
