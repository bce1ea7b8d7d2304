using System.Linq;
using Belletro.Common.KinematicMath;

namespace Belletro.IMUSensorAPI.SensorControl.Controller.Sensor
{
    /// <summary>
    /// The mapping (W, X, Y, Z) -&gt; (W, -Z, Y, X) keeps W and the norm. The rotation angle is
    /// unchanged and a unit quaternion stays unit; only the axis is reassigned.
    /// </summary>
    public class FourPointKneelingOrientationProcessor : IPoseOrientationProcessor
    {
        /// <summary>
        /// Rotates the sensor's output from a "standing" sensor location to a "four point kneeling" sensor location.
        /// </summary>
        public Quaternion ProcessOrientation(Quaternion input)
        {
            // Swap and negate some components to undo the 90 degree turn of the sensors
            return new Quaternion(input.W, -input.Z, input.Y, input.X);
        }
    }
}
