using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using System.Collections.Generic;
namespace Belletro.IMUSensorAPI.MovementMonitoring
{
    /// <summary>
    /// The violation rate is measured in violation per second
    /// ViolationDegree.None: less than 1 violation per 10 seconds
    /// ViolationDegree.Mild: between 1 violation per second and 1 violation per 10 second
    /// ViolationDegree.Medium: between 1 violation per 3 seconds and 1 violation per second
    /// ViolationDegree.Severe: more than 1 violation per 3 seconds
    /// </summary>
    public enum ViolationDegree
    { 
        /// <summary>
        /// Declared in ascending severity, so the underlying values 0 to 3 follow that order;
        /// reordering the members changes any comparison or cast that uses them.
        /// </summary>
        None, Mild, Medium, Severe
    }
    /// <summary>
    /// Isolation rules arrive keyed by string arrays. A Dictionary compares array keys by
    /// reference, so a lookup needs the same array instance, not an equal copy.
    /// </summary>
    public interface IMovementMonitorDelegate
    {
        /// <summary>
        /// Called when smoothness violations are detected
        /// </summary>
        /// <param name="violatingRulesSensors">
        /// Dictionary containing the violated rules as keys  and violated sensors.
        /// </param>
        void OnSmoothnessViolation(Dictionary<string, SmoothnessViolation> violatingRulesSensors);
        /// <summary
        /// >Called when isolation violations are detected
        /// <param name="violatingRulesSensors">
        /// Dictionary containing the violated rules as keys (each rule is a string array) and violated sensors.
        /// </param>
        /// </summary>
        void OnIsolationViolation(Dictionary<string[], IsolationViolation> violatingRulesSensors);
    }

    public interface IMovementMonitor
    {
        /// <summary>
        /// An isolation rule spans several sensors, while a smoothness rule maps to exactly one.
        /// </summary>
        Dictionary<IsolationRule, ISensor[]> IsolationRuleSet { get; set; }
        Dictionary<SmoothnessRule, ISensor> SmoothnessRuleSet { get; set; }
        bool IsMonitoring();
        float SessionTime();
        float SessionLevel();
        void SetLevel(int level);
        void StartMonitoring(); //For the duration of the exercise
        void StopMonitoring();
        int CurrentIsolationViolationsMild { get; }
        int CurrentSmoothnessViolationsMild { get; }
        int CurrentIsolationViolationsMedium { get; }
        int CurrentSmoothnessViolationsMedium { get; }
        int CurrentIsolationViolationsSevere { get; }
        int CurrentSmoothnessViolationsSevere { get; }
        void StartSession();    //For the whole Game app, a session is counted from when a family hosts a game to when the same family closes the game
        void StopSession();

    }
}
