/*
 * Declares a single hook that transforms one orientation quaternion into another.
 */
using Belletro.Common.KinematicMath;

namespace Belletro.IMUSensorAPI.SensorControl.Controller.Sensor
{
    public interface IPoseOrientationProcessor
    {
        Quaternion ProcessOrientation(Quaternion input);
    }
}
