/*
 * Contracts for detecting an up or down gesture on one sensor and reporting its direction to a
 * delegate, with explicit start and stop.
 */
namespace Belletro.IMUSensorAPI.GestureRecognition
{
    using SensorControl.Controller.Sensor;

    public enum GestureDirection
    {
        Up,
        Down,
    };

    public interface IGestureRecognizerDelegate
    {
        void OnGestureDetected(GestureDirection direction);
    }

    public interface IGestureRecognizer
    {
        bool IsDetecting();

        void StartGestureDetection();

        void StopGestureDetection();
        
        ISensor Sensor { get; set; }
    }
}
