/*
 * Checks live sensor motion against configurable smoothness and isolation thresholds and reports
 * any violations through a delegate. A background thread, started by StartMonitoring, samples all
 * rules about every 20 ms. For each rule it keeps a running mean of angular velocity or tilt-twist
 * norm, and it raises a per-rule "worst degree so far" slot. A 250 ms timer, enabled by
 * StartSession, turns non-empty slots into delegate callbacks, clears the slots for the next
 * window and updates the violation counters. The thread, the timer callback and the rule-set
 * setters all read and replace these arrays and flags directly. Call StartSession first, then
 * StartMonitoring; StopSession stops both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.Common.KinematicMath;

namespace Belletro.IMUSensorAPI.MovementMonitoring
{
    public class MovementMonitor : IMovementMonitor
    {
        private readonly IMovementMonitorDelegate theDelegate;
        private readonly ILogger logger;
        private Thread movementMonitoringThread;
        /// <summary>
        /// True whenever no sampling loop should run. The constructor and StopMonitoring set it,
        /// StartMonitoring clears it, and MonitorMovement polls it on every pass.
        /// </summary>
        private bool movementMonitoringThreadStop;
        /// <summary>
        /// Set only by StartSession and StopSession. StartMonitoring requires it to be true, and
        /// the rule-set setters use it to decide whether the running means must be rebuilt.
        /// </summary>
        private bool isSessionActive = false; //this is to store if sessions has started or not.

        /// <summary>
        /// Each rule maps to one sensor, or to two sensors whose relative orientation is checked.
        /// Every per-rule array below is indexed by the rule's position in a key list built from
        /// Keys.
        /// </summary>
        Dictionary<IsolationRule, ISensor[]> isolationRuleSet;
        Dictionary<SmoothnessRule, ISensor> smoothnessRuleSet;

        /// <summary>
        /// The worst degree seen since the last timer tick, one slot per smoothness rule. Within a
        /// tick a slot only escalates. TimerElapsed then replaces the whole array with a fresh
        /// default-valued one.
        /// </summary>
        private ViolationDegree[] maximumSmoothnessViolationSoFar;
        /// <summary>
        /// The same escalating slots for isolation rules, kept separately for the sagittal, lateral
        /// and axial components of the tilt-twist.
        /// </summary>
        private ViolationDegree[] maximumIsolationSagittalSoFar;
        private ViolationDegree[] maximumIsolationLateralSoFar;
        private ViolationDegree[] maximumIsolationAxialSoFar;

        /// <summary>
        /// A running mean of angular velocity norm per smoothness rule since sampleCounter was last
        /// reset. MeanSmoothness publishes the same values keyed by sensor.
        /// </summary>
        private float[] meanSmoothness;
        public Dictionary<ISensor, float> MeanSmoothness;
        /// <summary>
        /// A running mean of tilt-twist norm per isolation rule. MeanIsolation publishes it keyed
        /// by sensor array, using SensorArrayEqualityComparer so that rebuilt arrays with the same
        /// sensors hit the same entry.
        /// </summary>
        private float[] meanIsolation;
        public Dictionary<ISensor[], float> MeanIsolation;

        /// <summary>
        /// The reporting clock. Its 250 ms interval sets the window over which worst degrees are
        /// collected before the delegate is called.
        /// </summary>
        private readonly System.Timers.Timer timer;
        /// <summary>
        /// Runs only while monitoring is active, so SessionTime excludes pauses. StartSession
        /// resets it.
        /// </summary>
        private readonly Stopwatch sessionTime;

        /// <summary>
        /// currentLevel is the level set from outside through SetLevel. averageLevel is the mean of
        /// currentLevel over all samples, updated in the same loop as the other means.
        /// </summary>
        private int currentLevel;
        private float averageLevel;

        /// <summary>
        /// A slow low-pass filter of angular velocity per smoothness rule. It lets a sustained
        /// moderate speed count as severe.
        /// </summary>
        private float[] filteredSmoothness;

        public Dictionary<IsolationRule, ISensor[]> IsolationRuleSet
        {
            get
            {
                return isolationRuleSet;
            }
            set
            {
                // Every assignment reallocates the worst-degree slots to the new rule count, so
                // any slot not yet reported is dropped.
                maximumIsolationSagittalSoFar = new ViolationDegree[value.Count];
                maximumIsolationLateralSoFar = new ViolationDegree[value.Count];
                maximumIsolationAxialSoFar = new ViolationDegree[value.Count];

                isolationRuleSet = value;

                // Tells the sampling loop to rebuild its key lists from the new dictionary.
                newRuleSetLoaded = true;

                // Outside a session the means always restart. sampleCounter is shared with the
                // smoothness means and averageLevel, so those restart their weighting too.
                if (!isSessionActive)
                {
                    meanIsolation = new float[value.Count];
                    MeanIsolation = new Dictionary<ISensor[], float>(new SensorArrayEqualityComparer());
                    this.sampleCounter = 0;
                }
                else
                {
                    // During a session a rule set of the same size keeps the existing means. Only
                    // a change in count forces a restart, which is then logged.
                    if (value.Count == meanIsolation.Length) return;

                    meanIsolation = new float[value.Count];
                    MeanIsolation = new Dictionary<ISensor[], float>(new SensorArrayEqualityComparer());
                    this.sampleCounter = 0;

                    logger.Info("Isolation rule set / mode changed during exercise");
                }
            }
        }

        public Dictionary<SmoothnessRule, ISensor> SmoothnessRuleSet
        {
            get
            {
                return smoothnessRuleSet;
            }
            set
            {
                // Mirrors the isolation setter. It also clears filteredSmoothness whenever the
                // means restart.
                maximumSmoothnessViolationSoFar = new ViolationDegree[value.Count];

                smoothnessRuleSet = value;

                newRuleSetLoaded = true;

                if (!isSessionActive)
                {
                    meanSmoothness = new float[value.Count];
                    MeanSmoothness = new Dictionary<ISensor, float>();
                    this.sampleCounter = 0;
                    filteredSmoothness = new float[value.Count];
                }
                else
                {
                    // During a session an equal rule count keeps the means and the filter state. A
                    // different count reallocates them and restarts sampleCounter.
                    if (value.Count == meanSmoothness.Length) return;

                    meanSmoothness = new float[value.Count];
                    MeanSmoothness = new Dictionary<ISensor, float>();
                    meanSmoothness = new float[value.Count];
                    MeanSmoothness = new Dictionary<ISensor, float>();
                    this.sampleCounter = 0;
                    filteredSmoothness = new float[value.Count];

                    logger.Info("Smoothness rule set / mode changed during exercise");
                }
            }
        }

        public MovementMonitor(IMovementMonitorDelegate theDelegate, ILogger logger)
        {
            this.theDelegate = theDelegate;
            this.logger = logger;
            // Only a placeholder. StartMonitoring creates a fresh Thread each time, because a
            // Thread object cannot be started twice.
            this.movementMonitoringThread = new Thread(MonitorMovement);

            // Created disabled. Elapsed is raised on a thread-pool thread once StartSession
            // enables the timer.
            timer = new System.Timers.Timer(250);
            timer.Elapsed += TimerElapsed;

            sessionTime = new Stopwatch();

            // Empty rule sets make StartMonitoring throw NoRulesLoadedException until at least one
            // set is assigned.
            isolationRuleSet = new Dictionary<IsolationRule, ISensor[]>();
            smoothnessRuleSet = new Dictionary<SmoothnessRule, ISensor>();

            // The monitor starts in the stopped state, so IsMonitoring returns false.
            movementMonitoringThreadStop = true;
            // The level defaults to 1 so that averageLevel starts from a defined value before
            // SetLevel is called.
            currentLevel = 1;
            averageLevel = 1;
        }

        public bool IsMonitoring()
        {
            return !movementMonitoringThreadStop;
        }

        public float SessionTime()
        {
            // Accumulated monitoring time in minutes, for example 90 s gives 1.5.
            return (float)sessionTime.Elapsed.TotalMinutes;
        }

        /// <summary>
        /// Takes effect from the next sample, where it is folded into averageLevel.
        /// </summary>
        public void SetLevel(int level)
        {
            this.currentLevel = level;
        }

        public float SessionLevel()
        {
            return averageLevel;
        }

        /// <summary>
        /// Requires an active session and at least one rule. A second call while the loop is
        /// already running returns without doing anything.
        /// </summary>
        public void StartMonitoring()
        {
            if (!this.isSessionActive)
            {
                throw new SessionNotStartedException();
            }

            if (isolationRuleSet.Count == 0 && smoothnessRuleSet.Count == 0)
            {
                throw new NoRulesLoadedException();
            }

            if (!movementMonitoringThreadStop) return;

            movementMonitoringThreadStop = false;

            // A new thread is needed on every start, because a previous thread may already have
            // finished.
            movementMonitoringThread = new Thread(MonitorMovement);
            movementMonitoringThread.Start();

            // Stopwatch.Start resumes rather than resets, so time accumulates over several
            // start/stop cycles within one session.
            sessionTime.Start();
        }

        /// <summary>
        /// Only signals the loop and does not join it. The 50 ms pause gives the loop, which sleeps
        /// 20 ms per pass, time to see the flag before the caller continues.
        /// </summary>
        public void StopMonitoring()
        {
            movementMonitoringThreadStop = true;
            sessionTime.Stop();
            Thread.Sleep(50);
        }

        private int sampleCounter;

        private bool newRuleSetLoaded = false;

        /// <summary>
        /// The body of the sampling thread. Each pass updates the running means and escalates the
        /// worst-degree slots, which TimerElapsed reads and clears.
        /// </summary>
        private void MonitorMovement()
        {
            // This exception is thrown on the monitoring thread, not back to the caller of
            // StartMonitoring.
            if (isolationRuleSet.Count == 0 && smoothnessRuleSet.Count == 0)
            {
                throw new NoRulesLoadedException();
            }

            var isolationRuleKeyList = new List<IsolationRule>(IsolationRuleSet.Keys);
            var smoothnessRuleKeyList = new List<SmoothnessRule>(SmoothnessRuleSet.Keys);

            while (!movementMonitoringThreadStop)
            {
                // Set by either rule-set setter. It lets the loop pick up a dictionary that was
                // replaced while it was running.
                if (this.newRuleSetLoaded)
                {
                    isolationRuleKeyList = new List<IsolationRule>(IsolationRuleSet.Keys);
                    smoothnessRuleKeyList = new List<SmoothnessRule>(SmoothnessRuleSet.Keys);

                    this.newRuleSetLoaded = false;
                }

                sampleCounter++;

                // An incremental mean: mean_n = (1 - 1/n)·mean_(n-1) + (1/n)·x_n. For example,
                // levels 1, 1 and 3 give 1, then 1, then (2/3)·1 + (1/3)·3 ≈ 1.67. When n is 1 the
                // mean becomes the first sample.
                float oneByN = 1.0f / sampleCounter;
                averageLevel = (1f - oneByN) * averageLevel + oneByN * currentLevel;

                // Reading the property once keeps the keys and the lookups on the same dictionary,
                // even if a setter replaces it during this pass.
                var smoothnessRules = SmoothnessRuleSet;
                smoothnessRuleKeyList = new List<SmoothnessRule>(smoothnessRules.Keys);
                for (int j = 0; j < smoothnessRuleKeyList.Count; j++)
                {
                    SmoothnessRule theRule = smoothnessRuleKeyList[j];
                    float velocityNorm = smoothnessRules[theRule].AngularVelocitySet.Velocity.Norm();
                    // The running mean for this rule. On the following line the leaky integrator
                    // moves 1% toward the new value each sample, so a steady input takes roughly
                    // 100 samples to dominate.
                    meanSmoothness[j] = (1 - oneByN) * meanSmoothness[j] + oneByN * velocityNorm;

                    // leaky integrator
                    filteredSmoothness[j] = 0.99f * filteredSmoothness[j] + 0.01f * velocityNorm;

                    ISensor theSensor = smoothnessRules[theRule];
                    MeanSmoothness[theSensor] = meanSmoothness[j];

                    // A rule is checked only when all three thresholds are non-zero. Severe fires
                    // on an instantaneous spike or on a sustained level. For example, with a
                    // severe threshold of 100, a steady 60 pushes the filter past 50 without any
                    // sample exceeding 100.
                    if (theRule.AngularVelocityMildThreshold != 0 && theRule.AngularVelocityMediumThreshold != 0 && theRule.AngularVelocitySevereThreshold != 0)
                    {
                        if (velocityNorm > theRule.AngularVelocitySevereThreshold || filteredSmoothness[j] > 0.5f * theRule.AngularVelocitySevereThreshold)
                        {
                            maximumSmoothnessViolationSoFar[j] = ViolationDegree.Severe;
                            // Clearing the filter after a severe hit means a sustained speed has
                            // to build up again before it can be flagged once more.
                            filteredSmoothness[j] = 0;
                        }
                        else if (velocityNorm > theRule.AngularVelocityMediumThreshold && maximumSmoothnessViolationSoFar[j] != ViolationDegree.Severe)
                        {
                            maximumSmoothnessViolationSoFar[j] = ViolationDegree.Medium;
                        }
                        else if (velocityNorm > theRule.AngularVelocityMildThreshold && maximumSmoothnessViolationSoFar[j] != ViolationDegree.Severe && maximumSmoothnessViolationSoFar[j] != ViolationDegree.Medium)
                        {
                            maximumSmoothnessViolationSoFar[j] = ViolationDegree.Mild;
                        }
                    }
                }

                var isolationRules = IsolationRuleSet;
                isolationRuleKeyList = new List<IsolationRule>(isolationRules.Keys);
                for (int j = 0; j < isolationRuleKeyList.Count; j++)
                {
                    IsolationRule theRule = isolationRuleKeyList[j];
                    TiltTwist tt;
                    // With one sensor its body orientation is used. With two sensors the
                    // differential orientation of the first against the second is used. Any other
                    // array length throws InvalidRuleException on this thread.
                    if (isolationRules[theRule].Length == 1)
                    {
                        tt = new TiltTwist(isolationRules[theRule][0].OrientationSet.OrientationBody);
                    }
                    else if (isolationRules[theRule].Length == 2)
                    {
                        var diffOri = isolationRules[theRule][0].DifferentialOrientation(isolationRules[theRule][1]);
                        tt = diffOri.ToTiltTwist();
                    }
                    else
                    {
                        throw new InvalidRuleException();
                    }

                    float tiltTwistNorm = tt.Norm();
                    meanIsolation[j] = (1 - oneByN) * meanIsolation[j] + oneByN * tiltTwistNorm;
                    // The comparer makes any array with the same sensor identifiers update this
                    // one entry.
                    MeanIsolation[isolationRules[theRule]] = meanIsolation[j];

                    // Positive and negative sagittal deviations are checked independently, each
                    // only when its own severe threshold is non-zero. For example, with Neg
                    // thresholds 5/10/15, a Sagittal of -12 gives 12 > 10, which is Medium unless
                    // the slot is already Severe.
                    if (theRule.SagittalSevereThresholdPos != 0 && tt.Sagittal > 0)
                    {
                        if (tt.Sagittal > theRule.SagittalSevereThresholdPos)
                        {
                            this.maximumIsolationSagittalSoFar[j] = ViolationDegree.Severe;
                        }
                        else if (tt.Sagittal > theRule.SagittalMediumThresholdPos && maximumIsolationSagittalSoFar[j] != ViolationDegree.Severe)
                        {
                            maximumIsolationSagittalSoFar[j] = ViolationDegree.Medium;
                        }
                        else if (tt.Sagittal > theRule.SagittalMildThresholdPos && maximumIsolationSagittalSoFar[j] != ViolationDegree.Severe &&
                                 maximumIsolationSagittalSoFar[j] != ViolationDegree.Medium)
                        {
                            maximumIsolationSagittalSoFar[j] = ViolationDegree.Mild;
                        }
                    }

                    if (theRule.SagittalSevereThresholdNeg != 0 && tt.Sagittal < 0)
                    {
                        if (-tt.Sagittal > theRule.SagittalSevereThresholdNeg)
                        {
                            maximumIsolationSagittalSoFar[j] = ViolationDegree.Severe;
                        }
                        else if (-tt.Sagittal > theRule.SagittalMediumThresholdNeg && maximumIsolationSagittalSoFar[j] != ViolationDegree.Severe)
                        {
                            maximumIsolationSagittalSoFar[j] = ViolationDegree.Medium;
                        }
                        else if (-tt.Sagittal > theRule.SagittalMildThresholdNeg && maximumIsolationSagittalSoFar[j] != ViolationDegree.Severe &&
                                 maximumIsolationSagittalSoFar[j] != ViolationDegree.Medium)
                        {
                            maximumIsolationSagittalSoFar[j] = ViolationDegree.Mild;
                        }
                    }

                    // Unlike sagittal, lateral is enabled only by the positive severe threshold. A
                    // value of exactly 0 goes to the negative branch and is compared as 0 against
                    // the Neg thresholds.
                    if (theRule.LateralSevereThresholdPos != 0)
                    {
                        if (tt.Lateral > 0)
                        {
                            if (tt.Lateral > theRule.LateralSevereThresholdPos)
                            {
                                maximumIsolationLateralSoFar[j] = ViolationDegree.Severe;
                            }
                            else if (tt.Lateral > theRule.LateralMediumThresholdPos && maximumIsolationLateralSoFar[j] != ViolationDegree.Severe)
                            {
                                maximumIsolationLateralSoFar[j] = ViolationDegree.Medium;
                            }
                            else if (tt.Lateral > theRule.LateralMildThresholdPos && maximumIsolationLateralSoFar[j] != ViolationDegree.Severe && maximumIsolationLateralSoFar[j] != ViolationDegree.Medium)
                            {
                                maximumIsolationLateralSoFar[j] = ViolationDegree.Mild;
                            }
                        }
                        else
                        {
                            if (-tt.Lateral > theRule.LateralSevereThresholdNeg)
                            {
                                maximumIsolationLateralSoFar[j] = ViolationDegree.Severe;
                            }
                            else if (-tt.Lateral > theRule.LateralMediumThresholdNeg && maximumIsolationLateralSoFar[j] != ViolationDegree.Severe)
                            {
                                maximumIsolationLateralSoFar[j] = ViolationDegree.Medium;
                            }
                            else if (-tt.Lateral > theRule.LateralMildThresholdNeg && maximumIsolationLateralSoFar[j] != ViolationDegree.Severe && maximumIsolationLateralSoFar[j] != ViolationDegree.Medium)
                            {
                                maximumIsolationLateralSoFar[j] = ViolationDegree.Mild;
                            }
                        }
                    }

                    // Axial follows the same pattern as lateral: it is gated by the positive
                    // severe threshold, and values less than or equal to 0 are tested against the
                    // Neg thresholds.
                    if (theRule.AxialSevereThresholdPos != 0)
                    {
                        if (tt.Axial > 0)
                        {
                            if (tt.Axial > theRule.AxialSevereThresholdPos)
                            {
                                maximumIsolationAxialSoFar[j] = ViolationDegree.Severe;
                            }
                            else if (tt.Axial > theRule.AxialMediumThresholdPos && maximumIsolationAxialSoFar[j] != ViolationDegree.Severe)
                            {
                                maximumIsolationAxialSoFar[j] = ViolationDegree.Medium;
                            }
                            else if (tt.Axial > theRule.AxialMildThresholdPos && maximumIsolationAxialSoFar[j] != ViolationDegree.Severe && maximumIsolationAxialSoFar[j] != ViolationDegree.Medium)
                            {
                                maximumIsolationAxialSoFar[j] = ViolationDegree.Mild;
                            }
                        }
                        else
                        {
                            if (-tt.Axial > theRule.AxialSevereThresholdNeg)
                            {
                                maximumIsolationAxialSoFar[j] = ViolationDegree.Severe;
                            }
                            else if (-tt.Axial > theRule.AxialMediumThresholdNeg && maximumIsolationAxialSoFar[j] != ViolationDegree.Severe)
                            {
                                maximumIsolationAxialSoFar[j] = ViolationDegree.Medium;
                            }
                            else if (-tt.Axial > theRule.AxialMildThresholdNeg && maximumIsolationAxialSoFar[j] != ViolationDegree.Severe && maximumIsolationAxialSoFar[j] != ViolationDegree.Medium)
                            {
                                maximumIsolationAxialSoFar[j] = ViolationDegree.Mild;
                            }
                        }
                    }
                }
                // Sets the sampling period, so the effective rate is somewhat below 50 Hz once the
                // loop's own work is added.
                Thread.Sleep(20);
            }
        }

        #region Reporting and Count

        /// <summary>
        /// Totals per session. Each timer tick adds at most one count per violating rule, by its
        /// degree. ResetAllCounters clears them.
        /// </summary>
        internal int currentIsolationViolationsMild = 0, currentSmoothnessViolationsMild = 0;
        internal int currentIsolationViolationsMedium = 0, currentSmoothnessViolationsMedium = 0;
        internal int currentIsolationViolationsSevere = 0, currentSmoothnessViolationsSevere = 0;

        /// <summary>
        /// Set when a tick counted a Severe. The next tick's counting is then skipped entirely.
        /// </summary>
        bool ignoreNextSmoothnessViolationCounter = false;
        bool ignoreNextIsolationViolationCounter = false;

        public int CurrentIsolationViolationsMild
        {
            get { return this.currentIsolationViolationsMild; }
        }

        public int CurrentIsolationViolationsMedium
        {
            get { return this.currentIsolationViolationsMedium; }
        }

        public int CurrentIsolationViolationsSevere
        {
            get { return this.currentIsolationViolationsSevere; }
        }

        public int CurrentSmoothnessViolationsMild
        {
            get { return this.currentSmoothnessViolationsMild; }
        }

        public int CurrentSmoothnessViolationsMedium
        {
            get { return this.currentSmoothnessViolationsMedium; }
        }

        public int CurrentSmoothnessViolationsSevere
        {
            get { return this.currentSmoothnessViolationsSevere; }
        }

        /// <summary>
        /// Runs every 250 ms while the session is active, but does nothing unless the sampling loop
        /// is running.
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (movementMonitoringThreadStop)
            {
                 return;
            }

            var smoothnessViolatingSensors = new Dictionary<string, SmoothnessViolation>();
            // The string[] keys use reference equality, so each isolation rule that reports
            // becomes its own entry even when two rules share sensors.
            var isolationViolatingSensors = new Dictionary<string[], IsolationViolation>();

            var isolationRuleKeyList = new List<IsolationRule>(IsolationRuleSet.Keys);
            var smoothnessRuleKeyList = new List<SmoothnessRule>(SmoothnessRuleSet.Keys);

            // Index i matches the loop's index j, because both come from the Keys of the same
            // dictionary. Add throws if two reporting smoothness rules use sensors with the same
            // Identifier.
            for (int i = 0; i < smoothnessRuleSet.Count; i++)
            {
                if (maximumSmoothnessViolationSoFar[i] != ViolationDegree.None)
                {
                    SmoothnessRule theRule = smoothnessRuleKeyList[i];
                    string smoothnessSensorId = smoothnessRuleSet[theRule].Identifier;
                    var smoothnessViolation = new SmoothnessViolation
                    {
                        ViolationDegree = maximumSmoothnessViolationSoFar[i]
                    };
                    smoothnessViolatingSensors.Add(smoothnessSensorId, smoothnessViolation);
                }
            }

            for (int i = 0; i < isolationRuleSet.Count; i++)
            {
                if (maximumIsolationSagittalSoFar[i] != ViolationDegree.None || maximumIsolationLateralSoFar[i] != ViolationDegree.None || maximumIsolationAxialSoFar[i] != ViolationDegree.None)
                {
                    IsolationRule theRule = isolationRuleKeyList[i];

                    string[] isolationSensorIds;
                    if (isolationRuleSet[theRule].Length == 1)
                    {
                        isolationSensorIds = new string[] { isolationRuleSet[theRule][0].Identifier };
                    }
                    else if (isolationRuleSet[theRule].Length == 2)
                    {
                        isolationSensorIds = new string[] { isolationRuleSet[theRule][0].Identifier, isolationRuleSet[theRule][1].Identifier };
                    }
                    else
                    {
                        throw new InvalidRuleException();
                    }

                    var isolationViolation = new IsolationViolation
                    {
                        SagittalViolationDegree = maximumIsolationSagittalSoFar[i],
                        LateralViolationDegree = maximumIsolationLateralSoFar[i],
                        AxialViolationDegree = maximumIsolationAxialSoFar[i]
                    };

                    isolationViolatingSensors.Add(isolationSensorIds, isolationViolation);
                }
            }

            // The delegate is called only when at least one rule violated in this window.
            if (smoothnessViolatingSensors.Count > 0)
            {
                theDelegate.OnSmoothnessViolation(smoothnessViolatingSensors);
            }

            // The fresh arrays start the next 250 ms window, so each callback carries the worst
            // degree reached within one window.
            maximumSmoothnessViolationSoFar = new ViolationDegree[smoothnessRuleSet.Count];

            if (isolationViolatingSensors.Count > 0)
            {
                theDelegate.OnIsolationViolation(isolationViolatingSensors);
            }

            maximumIsolationSagittalSoFar = new ViolationDegree[isolationRuleSet.Count];
            maximumIsolationLateralSoFar = new ViolationDegree[isolationRuleSet.Count];
            maximumIsolationAxialSoFar = new ViolationDegree[isolationRuleSet.Count];

            // The counters use the dictionaries built above, so they see exactly what was reported
            // to the delegate.
            UpdateIsolationCounter(isolationViolatingSensors);
            UpdateSmoothnessCounter(smoothnessViolatingSensors);
        }

        /// <summary>
        /// Must run before StartMonitoring. It clears the counters and averages, starts the
        /// reporting timer and zeroes the session stopwatch.
        /// </summary>
        public void StartSession()
        {
            ResetAllCounters();

            timer.Enabled = true;

            isSessionActive = true;
            sessionTime.Reset();
        }

        /// <summary>
        /// Stops the sampling loop as well as reporting. StartSession is needed again before
        /// monitoring can resume.
        /// </summary>
        public void StopSession()
        {
            StopMonitoring();
            timer.Enabled = false;
            isSessionActive = false;
        }

        /// <summary>
        /// Restarts sampleCounter and averageLevel but leaves the mean arrays and the ignore flags
        /// as they are. With n back at 1, the next sample overwrites each mean anyway.
        /// </summary>
        private void ResetAllCounters()
        {
            // Reset Counters
            this.currentIsolationViolationsMild = 0;
            this.currentIsolationViolationsMedium = 0;
            this.currentIsolationViolationsSevere = 0;
            this.currentSmoothnessViolationsMild = 0;
            this.currentSmoothnessViolationsMedium = 0;
            this.currentSmoothnessViolationsSevere = 0;

            this.sampleCounter = 0;
            this.averageLevel = 1;
        }

        /// <summary>
        /// Adds one count per violating sensor. After a Severe the following tick is not counted,
        /// so a Severe lasting ticks 1, 2 and 3 is counted at ticks 1 and 3.
        /// </summary>
        private void UpdateSmoothnessCounter(Dictionary<String, SmoothnessViolation> smoothnessViolatingSensors)
        {
            if (ignoreNextSmoothnessViolationCounter) { ignoreNextSmoothnessViolationCounter = false; return; }

            foreach (var sv in smoothnessViolatingSensors.Values)
            {
                switch (sv.ViolationDegree)
                {
                    case ViolationDegree.Mild:
                        this.currentSmoothnessViolationsMild++;
                        break;
                    case ViolationDegree.Medium:
                        this.currentSmoothnessViolationsMedium++;
                        break;
                    case ViolationDegree.Severe:
                        this.currentSmoothnessViolationsSevere++;
                        ignoreNextSmoothnessViolationCounter = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Counts each reported isolation rule once, by the highest of its three axis degrees, with
        /// the same skip-after-Severe behaviour.
        /// </summary>
        private void UpdateIsolationCounter(Dictionary<String[], IsolationViolation> isolationViolatingSensors)
        {
            if (ignoreNextIsolationViolationCounter) { ignoreNextIsolationViolationCounter = false; return; }

            foreach (var iv in isolationViolatingSensors.Values)
            {
                switch (GetMaximumViolationDegree(iv))
                {
                    case ViolationDegree.Mild:
                        this.currentIsolationViolationsMild++;
                        break;
                    case ViolationDegree.Medium:
                        this.currentIsolationViolationsMedium++;
                        break;
                    case ViolationDegree.Severe:
                        this.currentIsolationViolationsSevere++;
                        ignoreNextIsolationViolationCounter = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Compares the degrees with &lt;, so the result is whichever of axial, lateral and
        /// sagittal has the greatest underlying enum value.
        /// </summary>
        private ViolationDegree GetMaximumViolationDegree(IsolationViolation isolationViolation)
        {
            ViolationDegree maximumViolationDegreeForIsolation = isolationViolation.AxialViolationDegree;
            if (maximumViolationDegreeForIsolation < isolationViolation.LateralViolationDegree) maximumViolationDegreeForIsolation = isolationViolation.LateralViolationDegree;
            if (maximumViolationDegreeForIsolation < isolationViolation.SagittalViolationDegree) maximumViolationDegreeForIsolation = isolationViolation.SagittalViolationDegree;
            return maximumViolationDegreeForIsolation;
        }
        #endregion

        #region Exceptions
        /// <summary>
        /// Public, because StartMonitoring throws it to callers when both rule sets are empty.
        /// </summary>
        public class NoRulesLoadedException : Exception
        {
            public override string Message
            {
                get { return "There are no violation rules loaded. You should first call SensorManagementValedoHomeFacade SetExerciseCharacteristics method."; }
            }
        }

        /// <summary>
        /// Thrown by both the sampling loop and TimerElapsed when a rule's sensor array does not
        /// have length 1 or 2.
        /// </summary>
        private class InvalidRuleException : Exception
        {
            public override string Message
            {
                get { return "Sensor array of movement monitoring rule must have size of 1 or 2"; }
            }
        }

        /// <summary>
        /// Thrown by StartMonitoring when StartSession has not been called.
        /// </summary>
        private class SessionNotStartedException : Exception
        {
            public override string Message
            {
                get { return "Start movement monitoring session before starting monitoring"; }
            }
        }
        #endregion

    }

    /// <summary>
    /// Integer thresholds for each axis and direction, compared against tilt-twist components. A
    /// zero severe threshold turns off the check it gates.
    /// </summary>
    public class IsolationRule
    {
        public int SagittalMildThresholdPos, SagittalMildThresholdNeg;
        public int LateralMildThresholdPos, LateralMildThresholdNeg;
        public int AxialMildThresholdPos, AxialMildThresholdNeg;

        public int SagittalMediumThresholdPos, SagittalMediumThresholdNeg;
        public int LateralMediumThresholdPos, LateralMediumThresholdNeg;
        public int AxialMediumThresholdPos, AxialMediumThresholdNeg;

        public int SagittalSevereThresholdPos, SagittalSevereThresholdNeg;
        public int LateralSevereThresholdPos, LateralSevereThresholdNeg;
        public int AxialSevereThresholdPos, AxialSevereThresholdNeg;
    }

    /// <summary>
    /// All three thresholds must be non-zero for the rule to be evaluated at all.
    /// </summary>
    public class SmoothnessRule
    {
        public int AngularVelocityMildThreshold;
        public int AngularVelocityMediumThreshold;
        public int AngularVelocitySevereThreshold;
    }

    /// <summary>
    /// The value handed to OnSmoothnessViolation, keyed by sensor identifier.
    /// </summary>
    public class SmoothnessViolation
    {
        public ViolationDegree ViolationDegree;
    }

    /// <summary>
    /// The value handed to OnIsolationViolation. Each axis keeps its own worst degree for the
    /// window.
    /// </summary>
    public class IsolationViolation
    {
        public ViolationDegree SagittalViolationDegree;
        public ViolationDegree LateralViolationDegree;
        public ViolationDegree AxialViolationDegree;
    }

    class NamespaceDoc
    {
        // dummy class for doxygen namespace documentation
    }
}
