/*
 * Declares calibration and neutral-pose reset for a caller-supplied sensor list, with a
 * precalibration time in seconds.
 */
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using System.Collections.Generic;

namespace Belletro.IMUSensorAPI.ValedoHome.Facade
{
    public interface IForwardFlexionCalibratorAdapter
    {
        void CalibrateSensors(List<ISensor> sensorList, int numOfSecondsForPrecalibration);
        void ResetNeutralPose(List<ISensor> sensorList);
    }
}
