/*
 * Declares starting, stopping and querying a gesture recognizer's monitoring.
 */
namespace Belletro.IMUSensorAPI.ValedoHome.Facade
{
    public interface IGestureRecognizerAdapter
    {
        void StartMonitoring();
        void StopMonitoring();
        bool IsMonitoring();
    }
}
