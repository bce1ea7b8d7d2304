/*
 * Wraps a squat recognizer around the pelvis sensor from the shared context. Starting turns on
 * velocity broadcasting for the pelvis, binds it to the recognizer and starts detection. Stopping
 * halts detection first and then turns broadcasting off.
 */
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.ValedoHome.Facade.SensorContext;

namespace Belletro.IMUSensorAPI.ValedoHome.Facade
{
    using GestureRecognition;

    public class GestureRecognizerAdapter : IGestureRecognizerAdapter
    {
        private readonly IGestureRecognizer squatRecognizer;
        
        private readonly ISensorContext sensorcontext;

        public GestureRecognizerAdapter(IGestureRecognizerDelegate d, ISensorContext sensorcontext, ILogger logger)
        {
           
            this.sensorcontext = sensorcontext;
            squatRecognizer = new SquatRecognizer(d, logger);
            

        }

        public bool IsMonitoring()
        {
            return squatRecognizer.IsDetecting();
        }

        public void StartMonitoring()
        {
            sensorcontext.PelvisSensor.BroadcastVelocity = true;

            // The sensor is read from the context on each start, so a pelvis chosen by a later
            // calibration is picked up.
            squatRecognizer.Sensor = sensorcontext.PelvisSensor;
            squatRecognizer.StartGestureDetection();
        }

        public void StopMonitoring()
        {
            squatRecognizer.StopGestureDetection();
            sensorcontext.PelvisSensor.BroadcastVelocity = false;
        }
    }
}
