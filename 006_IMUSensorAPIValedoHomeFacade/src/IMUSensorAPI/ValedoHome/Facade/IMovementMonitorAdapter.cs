/*
 * Declares the movement monitor that the game states drive. Sessions are opened and closed around
 * starting and stopping monitoring, and exercise characteristics are set by movement names, mode
 * and difficulty. Three out flags report which scores are available, and the getters supply score
 * input for smoothness, isolation and, from a user path and an ideal path, accuracy.
 */
namespace Belletro.IMUSensorAPI.ValedoHome.Facade
{
    using Belletro.IMUSensorAPI.MovementMonitoring;
    using Belletro.IMUSensorAPI.RoM;
    using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
    using Belletro.Common.KinematicMath;
    using Belletro.IMUSensorAPI.MPI;

    public interface IMovementMonitorAdapter
    {
        bool IsMonitoring();
        void SetExerciseCharacteristics(string movementName, string submovementName, string movementMode, int difficulty);
        void GetAvailableMpi(out bool accuracyScore, out bool smoothnessScore, out bool isolationScore);

        // Control Monitoring
        void StartMonitoring();
        void StopMonitoring();
        void StartSession();
        void StopSession();

        // MPI & Score Calculations
        ScoreInputData GetSmoothnessScoreInputData();
        ScoreInputData GetIsolationScoreInputData();
        AccuracyScoreInputData GetAccuracyScoreInputData(Point[] userPath, Point[] idealPath);
    }
}
