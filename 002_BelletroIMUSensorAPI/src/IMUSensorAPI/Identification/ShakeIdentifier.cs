using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.Infrastructure.Timers;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;

namespace Belletro.IMUSensorAPI.Identification
{
    /// <summary>
    /// Identification Algorithm that detects who is being shaken out of a list of sensors.
    /// This should be used with IMU3 and not IMU2, because the shake is based on velocity.
    /// If no shaken sensor is found in time, the identification timer times out.
    /// </summary>
    public class ShakeIdentifier : AbstractBaseIdentifier
    {
        #region Constants
        /// <summary>
        /// A sensor counts as shaken once the norm of its velocity exceeds this value.
        /// </summary>
        private const float minVelocityThreshold = 1f;
        /// <summary>
        /// The fastest sensor must lead the second fastest by at least this much to be accepted.
        /// </summary>
        private const float diffVelocityThreshold = 0.3f;
        #endregion

        #region Locals
        /// <summary>
        /// Indirectly time the identification operation.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Indicates when the identification should stop.
        /// </summary>
        private bool stopIdentification;

        /// <summary>
        /// List of sensors taking part in the identification process.
        /// </summary>
        private List<ISensor> sensorList;

        private readonly IIdentifierDelegate identifierDelegate;

        private bool identificationInProgress;

        #endregion

        #region Interface implementation
        #region IIdentifier

        public ShakeIdentifier(IIdentifierDelegate identifierDelegate, ILogger logger)
            : base(identifierDelegate, logger)
        {
            this.identifierDelegate = identifierDelegate;
        }

        public override void IdentifySensor(List<ISensor> sensorList)
        {
            if (!sensorList.Any())
            {
                identifierDelegate.OnIMUSensorIdentificationFailed("Empty list provided");
                return;
            }

            // Rejects a call while one is running. The flag is cleared when a result is reported
            // or the timer fires.
            if (identificationInProgress)
            {
                identifierDelegate.OnIMUSensorIdentificationFailed("Identification in progress...");
                return;
            }

            identificationInProgress = true;
            this.sensorList = sensorList;

            // Enable broadcasting velocity.
            foreach (var sensor in sensorList)
            {
                if (!sensor.BroadcastVelocity)
                {
                    sensor.BroadcastVelocity = true;
                }
            }

            // A new 4000 ms timer is created and TimerOnElapsed subscribed on every call that gets
            // past the checks above.
            timer = new TimerAdapter { Interval = 4000 };
            timer.Elapsed += TimerOnElapsed;
            timer.Enabled = true;
            timer.Start();

            stopIdentification = false;
            while (!stopIdentification)
            {
                float[] velocity = new float[sensorList.Count];
                for (int i = 0; i < sensorList.Count; i++)
                {
                    velocity[i] = sensorList[i].VelocitySet.Velocity.Norm();
                }

                float[] sortedVelocity = new float[velocity.Count()];
                Array.Copy(velocity, 0, sortedVelocity, 0, velocity.Count());
                int[] elements = new int[velocity.Count()];
                for (int i = 0; i < velocity.Count(); i++) elements[i] = i;
                // Sorts the velocities ascending and moves the indices along with them, so
                // elements[lastElementID] is the fastest sensor. Example: {0.2, 1.5, 0.9} sorts to
                // {0.2, 0.9, 1.5} with elements {0, 2, 1}, so sensor 1 wins with a lead of 0.6.
                Array.Sort(sortedVelocity, elements);
                int lastElementID = sortedVelocity.Count() - 1;

                // The sensor is identified when its velocity crosses the initial threshold (minVelocityThreshold).
                // If multiple sensors have a velocity over the threshold, that is ignored, because the sensors might be touching.
                // We only want a clear identification of the single shaken sensor.
                if (sortedVelocity[lastElementID] > minVelocityThreshold)
                {
                    // A second sensor over the threshold fails the identification, even if the
                    // first is well ahead.
                    if (sortedVelocity.Count() > 1 && sortedVelocity[lastElementID - 1] > minVelocityThreshold)
                    {
                        identifierDelegate.OnIMUSensorIdentificationFailed("Multiple sensors were shaken... " + sensorList[elements[lastElementID]].Identifier + " " + sensorList[elements[lastElementID - 1]].Identifier);
                    }
                    else if (sortedVelocity.Count() > 1 && sortedVelocity[lastElementID] - sortedVelocity[lastElementID - 1] >= diffVelocityThreshold || sortedVelocity.Count() == 1)
                    {
                        ISensor sensor = sensorList[elements[lastElementID]];
                        // Velocity broadcast is turned off only for the identified sensor. The
                        // others keep the setting given above.
                        sensor.BroadcastVelocity = false;
                        identifierDelegate.OnIMUSensorIdentification(sensor);
                    }
                    else
                    {
                        identifierDelegate.OnIMUSensorIdentificationFailed("Shaken sensor could not be distinguished... " + sensorList[elements[lastElementID]].Identifier + " " + sensorList[elements[lastElementID - 1]].Identifier);
                    }
                    // Every outcome above ends the loop, including both failure messages.
                    stopIdentification = true;
                    timer.Stop();
                    identificationInProgress = false;
                }
                // Polls the velocities every 50 ms until a result is reported or the timer sets
                // the stop flag.
                Thread.Sleep(50);
            }
        }

        #endregion
        #endregion

        #region Local methods

        /// <summary>
        /// Executed as soon as the timer expires.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // Runs on the timer's thread. Setting the stop flag lets the polling loop exit on its
            // next check, and the run is reported as a timeout failure.
            timer.Enabled = false;
            stopIdentification = true;
            identifierDelegate.OnIMUSensorIdentificationFailed("Identification timeout");
            identificationInProgress = false;
        }

        #endregion
    }
}
