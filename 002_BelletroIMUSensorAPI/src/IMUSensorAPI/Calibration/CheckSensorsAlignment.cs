/*
 * Checks whether a set of sensors share roughly the same heading: each sensor's axial twist
 * relative to the first sensor is summed and compared with a fixed limit.
 */
namespace Belletro.IMUSensorAPI.Calibration
{
    using System;
    using System.Collections.Generic;

    using Common.KinematicMath;

    using SensorControl.Controller.Sensor;

    public class CheckSensorsAlignment
    {
        public static bool SensorAlignment(List<IXSensSensor> sensorList)
        {
            var sensorCount = sensorList.Count;
            var orientations = new Quaternion[sensorCount];
            var angleDifferences = 0.0f;

            int z = 0;
            foreach (IXSensSensor xsensSensor in sensorList)
            {
                orientations[z] = xsensSensor.OrientationSet.OrientationGlobal;
                ++z;
            }

            for (var i = 1; i < sensorCount; ++i)
            {
                // Relative rotation from sensor 0 to sensor i; for example, axial differences of 8
                // and -9 degrees add to 17, which is below 20, so the result is true.
                var quaternionBetweenSensors = (orientations[0].Inversed() * orientations[i]);
                var tiltTwistDifference = quaternionBetweenSensors.ToTiltTwist();

                angleDifferences += Math.Abs(tiltTwistDifference.Axial);
            }

            // The limit applies to the sum over all sensors, not to each one; with zero or one
            // sensor the sum stays 0 and the check passes.
            const float Threshold = 20f;
            return (angleDifferences < Threshold);
        }
    }
}
