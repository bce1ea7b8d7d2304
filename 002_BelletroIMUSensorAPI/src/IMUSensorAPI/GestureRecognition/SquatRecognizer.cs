/*
 * Runs a worker thread that samples the sensor's vertical velocity every 20 ms and smooths it with
 * a first-order low-pass filter. When the smoothed magnitude exceeds 0.5, it reports Up or Down to
 * the delegate and ignores further motion for 500 ms. The caller and the worker share the stop
 * flag and the sensor field.
 */
namespace Belletro.IMUSensorAPI.GestureRecognition
{
    using System;
    using System.Threading;

    using Infrastructure.Logging;

    using SensorControl.Controller.Sensor;

    public class SquatRecognizer : IGestureRecognizer
    {
        private ISensor sensor;

        private readonly IGestureRecognizerDelegate theDelegate;

        private readonly ILogger logger;

        private Thread gestureRecognizitionThread;

        /// <summary>
        /// True during the 500 ms window after a detection, when new detections are ignored.
        /// </summary>
        private bool timeOutSquatDetect;

        private DateTime lastSquatTime;

        private bool squatRecognizitionThreadStop;

        /// <summary>
        /// Filter state carried between iterations; it is not reset on restart, so a new run starts
        /// from the last filtered value.
        /// </summary>
        private float previousVerticalVelocity;

        /// <summary>
        /// Weight of the new sample: from 0 with samples of 1.0, the output is 0.4 and then 0.64,
        /// so detection fires on the second sample.
        /// </summary>
        private const float FilterConstant = 0.4f;

        private const float DetectionVelocity = 0.5f;

        private const int TimeoutBetweenSquats = 500;

        public SquatRecognizer(IGestureRecognizerDelegate theDelegate, ILogger logger)
        {
            this.theDelegate = theDelegate;
            this.logger = logger;
            this.gestureRecognizitionThread = new Thread(SquatDetector);
            this.squatRecognizitionThreadStop = true;
        }

        public ISensor Sensor
        {
            get
            {
                return this.sensor;
            }

            set
            {
                // The loop reads this field on every pass, so a new sensor takes effect on the
                // next iteration.
                if (!this.squatRecognizitionThreadStop)
                {
                    this.logger.Info("Sensor changed during squat detection");
                }

                this.sensor = value;
            }
        }


        public void StartGestureDetection()
        {
            // Returning here keeps a second worker thread from starting while one is running.
            if (!this.squatRecognizitionThreadStop)
            {
                return;
            }

            this.squatRecognizitionThreadStop = false;

            // A .NET Thread cannot be restarted once finished, so each start needs a new one; this
            // replaces the one made in the constructor.
            this.gestureRecognizitionThread = new Thread(SquatDetector);
            this.gestureRecognizitionThread.Start();
            // The sensor must be set before starting, or this line throws a
            // NullReferenceException.
            if (!this.sensor.BroadcastVelocity)
            {
                this.sensor.BroadcastVelocity = true;
            }

            this.logger.Info("Squat detection started");
        }

        public void StopGestureDetection()
        {
            // Only sets the flag without joining, so the worker exits after its current pass,
            // within about 20 ms.
            this.squatRecognizitionThreadStop = true;
            this.logger.Info("Squat detection stopped");
        }

        public bool IsDetecting()
        {
            return !this.squatRecognizitionThreadStop;
        }

        private void SquatDetector()
        {
            while (!this.squatRecognizitionThreadStop)
            {
                var velocityZ = 0.0f;
                // With no sensor, 0 is fed into the filter, so the smoothed value decays toward
                // zero.
                if (this.sensor != null)
                {
                    velocityZ = this.sensor.VelocitySet.Velocity.Z;
                }
                else
                {
                    this.logger.Info("No sensor available for squat detection");
                }

                var velocity = ((1.0f - FilterConstant) * this.previousVerticalVelocity) + (FilterConstant * velocityZ);
                this.previousVerticalVelocity = velocity;

                if (!this.timeOutSquatDetect)
                {
                    if (Math.Abs(velocity) > DetectionVelocity)
                    {
                        GestureDirection direction = velocity > 0 ? GestureDirection.Up : GestureDirection.Down;
                        this.theDelegate.OnGestureDetected(direction);
                        this.timeOutSquatDetect = true;
                        this.lastSquatTime = DateTime.Now;
                    }
                }
                else
                {
                    // Re-arms detection once more than 500 ms have passed; the sample in that
                    // iteration is not tested.
                    TimeSpan timeSinceLastDetected = DateTime.Now.Subtract(this.lastSquatTime);
                    if (timeSinceLastDetected.TotalMilliseconds > TimeoutBetweenSquats)
                    {
                        this.timeOutSquatDetect = false;
                    }
                }

                Thread.Sleep(20);
            }
        }
    }
}
