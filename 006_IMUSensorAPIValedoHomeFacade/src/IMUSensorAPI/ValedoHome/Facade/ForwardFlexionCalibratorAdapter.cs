/*
 * Runs the base calibration on a list of at least two sensors. It then records the resulting
 * master sensor as trunk and the other sensor as pelvis in the shared sensor context. The trunk
 * may rotate axially and the pelvis may not. Success or failure is reported through the identifier
 * delegate, which receives the trunk sensor when a master sensor was found.
 */
using Belletro.IMUSensorAPI.Calibration;
using Belletro.IMUSensorAPI.Identification;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using System;
using System.Collections.Generic;
using Belletro.IMUSensorAPI.ValedoHome.Facade.SensorContext;

namespace Belletro.IMUSensorAPI.ValedoHome.Facade
{
    public class ForwardFlexionCalibratorAdapter : ForwardFlexionCalibrator, IForwardFlexionCalibratorAdapter
    {
       
        private readonly ISensorContext scontext;

        private readonly IIdentifierDelegate IdentifierDelegate;
        public ForwardFlexionCalibratorAdapter(ICalibratorDelegate cdel, IIdentifierDelegate idel, 
            ISensorContext sc, ILogger logger)
            : base(cdel, logger)
        {
    
            IdentifierDelegate = idel;
            scontext = sc;

        }

        public override void CalibrateSensors(List<ISensor> sensorList, int numOfSecondsForPrecalibration)
        {
            // Fewer than two sensors throws before any calibration starts; for example, a list of
            // one reports 1 in the exception message.
            if (sensorList.Count < 2)
            {
                throw new TooFewSensorToCalibrateException(sensorList.Count);
            }
            // The null middle argument goes to the base overload, and MasterSensor is read only
            // after this call returns.
            base.CalibrateSensors(sensorList, null, numOfSecondsForPrecalibration);
             
            if (MasterSensor != null)
            {
                Logger.Info("(in ForwardFlexionCalibratorAdapter:CalibrateSensors) MasterSensor.id=" 
                    + MasterSensor.Identifier);
                // here we set the master sensor to trunk sensor

                scontext.TrunkSensorId = MasterSensor.Identifier;
                scontext.TrunkSensor.AllowAxialRotation = true;

                // Every sensor other than the master is written as pelvis in turn, so with three
                // sensors the last non-master one in list order stays as pelvis.
                foreach (var sensor in sensorList)
                {
                    
                    if (MasterSensor.Identifier != sensor.Identifier)
                    { 
                        scontext.PelvisSensorId = sensor.Identifier;
                        // the pelvis is only allowed to move in flexion and sidewards movements
                        scontext.PelvisSensor.AllowAxialRotation = false;
                    }
                }

                

                // Reached only on the success path, after both the trunk and pelvis ids have been
                // set.
                IdentifierDelegate.OnIMUSensorIdentification(scontext.TrunkSensor);
            }
            else
            {
                IdentifierDelegate.OnIMUSensorIdentificationFailed("Calibration failed");
            }
        }

        /// <summary>
        /// Null when calibration has not produced a master sensor; the setter does nothing.
        /// </summary>
        internal string MasterSensorId
        {
            get
            {
                if (MasterSensor != null)
                {
                    return MasterSensor.Identifier;
                }
                else
                { return null; }

            } private set { } }
        
    }
    public class TooFewSensorToCalibrateException : Exception
    {
        public TooFewSensorToCalibrateException(int numOfSensors) : base("ForwardFlexionCaslibratorAdapter needs 2 sensors to calibrate. You passed " 
            + numOfSensors + " to calibrate. ")
        {
            
        }
    }

}
