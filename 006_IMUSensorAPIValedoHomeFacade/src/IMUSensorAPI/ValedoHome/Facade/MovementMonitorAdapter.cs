/*
 * Loads movement rules and score settings for an exercise from an XML parser and resolves each
 * rule's sensor placeholder to the trunk or pelvis sensor of the shared context. The resolved
 * rules are handed to a movement monitor. SetExerciseCharacteristics must run before
 * StartMonitoring, otherwise rule resolution throws NoRulesLoadedException. Rules are resolved
 * again at every start, so they use the sensors current at that moment. The score getters combine
 * mapped MPI settings with the monitor's violation counters, means, session time and level.
 */
using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.MovementMonitoring;
using Belletro.IMUSensorAPI.MPI;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using System.Collections.Generic;
using Belletro.IMUSensorAPI.ValedoHome.Facade.SensorContext;
using Belletro.IMUSensorAPI.ValedoHome.Facade.MovementMonitoringXML;
using Belletro.IMUSensorAPI.ValedoHome.Facade.MPICalculatorAdapter;
namespace Belletro.IMUSensorAPI.ValedoHome.Facade { 
	public class MovementMonitorAdapter : IMovementMonitorAdapter 
	{
		private readonly ISensorContext sensorcontext;
        private readonly AdapterXmlToAPIClassMapper mapper;
		private readonly MovementMonitor mmonitor;
        private readonly ILogger logger;

        /// <summary>
        /// Parsed rules still holding a Trunk, Pelvis or Relative placeholder; null until
        /// SetExerciseCharacteristics has run.
        /// </summary>
        private Dictionary<IsolationRule, PossibleRuleSensorValues> IsolationRuleSet_tmp = null;
        private Dictionary<SmoothnessRule, PossibleRuleSensorValues> SmoothnessRuleSet_tmp = null;
		/// <summary>
		/// Rules with placeholders replaced by actual sensors, rebuilt on each
		/// SetMovementMonitoringRules call.
		/// </summary>
		private Dictionary<IsolationRule, ISensor[]> IsolationRuleSet = null;
        private Dictionary<SmoothnessRule, ISensor> SmoothnessRuleSet = null;
		private readonly MovementMonitoringXmlParser mmParser;

        /// <summary>
        /// Null means no score is available, and every score getter then returns null.
        /// </summary>
        public MPI MPISettings { get; set; }

		public MovementMonitorAdapter(IMovementMonitorDelegate d, ISensorContext sensorcontext, ILogger logger)
		{
            this.logger = logger;
			this.sensorcontext = sensorcontext;

			mmonitor = new MovementMonitor(d, logger);
			mmParser = new MovementMonitoringXmlParser(logger);
            this.mapper = new AdapterXmlToAPIClassMapper();
		}

		public void SetExerciseCharacteristics(string movementName, string submovementName, string movementMode, int difficulty)
		{
            logger.Info("(MovementMonitorAdapter::SetExerciseCharacteristics) just in");
    
            logger.Info("(SetExerciseCharacteristics) movementName=" + movementName + " submovementName=" + submovementName
                + " movementMode=" + movementMode + " difficulty=" + difficulty);

            // The parser's IsolationRuleSet, SmoothnessRuleSet and MPISettings are read only after
            // this call has filled them.
            mmParser.CreateRuleSet(movementName, submovementName, movementMode, difficulty);
            logger.Info("(MovementMonitorAdapter::SetExerciseCharacteristics) created ryleset");
            
			IsolationRuleSet_tmp = mmParser.IsolationRuleSet;
			SmoothnessRuleSet_tmp = mmParser.SmoothnessRuleSet;
            MPISettings = mmParser.MPISettings;

			// Resolves the rules against the sensors the context holds now; StartMonitoring
			// repeats this, so a later calibration is still honoured.
			SetMovementMonitoringRules();

            logger.Info("(MovementMonitorAdapter::SetExerciseCharacteristics) just after SetMovementMonitoringRules");

		}

		/// <summary>
		/// Each flag is true only when its section exists in MPISettings, and all three stay false
		/// when no settings are loaded.
		/// </summary>
		public void GetAvailableMpi(out bool accuracyScore, out bool smoothnessScore, out bool isolationScore)
		{
			accuracyScore = false;
			smoothnessScore = false;
			isolationScore = false;
			if (MPISettings == null)
				return;

			if (MPISettings.Accuracy != null)
				accuracyScore = true;
			if (MPISettings.Smoothness != null)
				smoothnessScore = true;
			if (MPISettings.Isolation != null)
				isolationScore = true;
		}

		/// <summary>
		/// Precondition: MPISettings and its Smoothness section are non-null, which
		/// GetSmoothnessScoreInputData checks before calling.
		/// </summary>
		internal ISensor GetSensorForSmoothness()
		{
			// Any scoring sensor value not recognised as trunk falls back to the pelvis sensor.
			if(mapper.IsScoringSensorTrunk(this.MPISettings.Smoothness.scoringSensor)) 
				return sensorcontext.TrunkSensor;
		
			return sensorcontext.PelvisSensor;
		}

		internal ISensor GetSensorForIsolation()
		{
            if (mapper.IsScoringSensorTrunk(this.MPISettings.Isolation.scoringSensor))
                return sensorcontext.TrunkSensor;

            return sensorcontext.PelvisSensor;
		}

        public ScoreInputData GetSmoothnessScoreInputData()
        {
            if (MPISettings == null || MPISettings.Smoothness == null || this.mmonitor.MeanSmoothness == null)
                return null;

            ScoreInputData scoreData = mapper.MapMPISmoothness(this.MPISettings.Smoothness); 
            scoreData.ViolationCounterSevere = mmonitor.CurrentSmoothnessViolationsSevere;
            scoreData.ViolationCounterMedium = mmonitor.CurrentSmoothnessViolationsMedium;
            scoreData.ViolationCounterMild = mmonitor.CurrentSmoothnessViolationsMild;

            ISensor sensor = this.GetSensorForSmoothness();
       
            float mean = 0;
            // When the sensor has no entry, TryGetValue sets mean to 0, so the score gets a mean
            // of 0.
            mmonitor.MeanSmoothness.TryGetValue(sensor, out mean);
            scoreData.Mean = mean;
			
            scoreData.PlayingTime = mmonitor.SessionTime();
            scoreData.Level = mmonitor.SessionLevel(); 
                     
            return scoreData;
        }

        public ScoreInputData GetIsolationScoreInputData()
        {
            if (MPISettings == null || MPISettings.Isolation == null || mmonitor.MeanIsolation == null)
                return null;

            ScoreInputData scoreData = mapper.MapMPIIsolation(MPISettings.Isolation); 
            scoreData.ViolationCounterSevere = mmonitor.CurrentIsolationViolationsSevere;
            scoreData.ViolationCounterMedium = mmonitor.CurrentIsolationViolationsMedium;
            scoreData.ViolationCounterMild = mmonitor.CurrentIsolationViolationsMild;

            ISensor sensor = GetSensorForIsolation();

            float mean = 0;
            // The key is a new one-element sensor array; when no entry matches, mean is left at 0.
            mmonitor.MeanIsolation.TryGetValue(new ISensor[] { sensor }, out mean);
            scoreData.Mean = mean;

            scoreData.PlayingTime = mmonitor.SessionTime();
            scoreData.Level = mmonitor.SessionLevel();

            return scoreData;
        }

        /// <summary>
        /// Unlike the other scores, this needs no monitor means or counters, only the paths passed
        /// in by the caller.
        /// </summary>
        public AccuracyScoreInputData GetAccuracyScoreInputData(Point[] userPath, Point[] idealPath)
        {
            if (MPISettings == null || MPISettings.Accuracy == null)
                return null;

            AccuracyScoreInputData scoreData = mapper.MapMPIAccuracy(MPISettings.Accuracy); 
            scoreData.UserPath = userPath;
            scoreData.IdealPath = idealPath;
            scoreData.PlayingTime = mmonitor.SessionTime();
            scoreData.Level = mmonitor.SessionLevel();

            return scoreData; 
        }

		public bool IsMonitoring()
		{
			return mmonitor.IsMonitoring();
		}

		public void StartMonitoring()
		{
			logger.Info("(MovementMonitorAdapter::StartMonitoring) just before calling SetMovementMonitoringRules()");
			// Throws NoRulesLoadedException if SetExerciseCharacteristics has not been called yet.
			SetMovementMonitoringRules();
			logger.Info("(MovementMonitorAdapter::StartMonitoring) mmonitor= " + mmonitor);
			mmonitor.StartMonitoring();
		}

		public void StopMonitoring()
		{
			mmonitor.StopMonitoring();
		}

		public void StartSession()
		{
			mmonitor.StartSession();
		}

		public void StopSession()
		{
			mmonitor.StopSession();
		}

		private void SetMovementMonitoringRules()
		{
			// Both parsed sets must exist, even if one of them is empty.
			if (IsolationRuleSet_tmp == null || SmoothnessRuleSet_tmp == null)
				throw new MovementMonitor.NoRulesLoadedException();

			// New dictionaries on each call keep Add from failing on keys left over from an
			// earlier resolution.
			IsolationRuleSet = new Dictionary<IsolationRule, ISensor[]>();
			SmoothnessRuleSet = new Dictionary<SmoothnessRule, ISensor>();

			foreach (IsolationRule ir in IsolationRuleSet_tmp.Keys)
			{
				switch (IsolationRuleSet_tmp[ir])
				{
					case PossibleRuleSensorValues.Trunk:
						IsolationRuleSet.Add(ir, new ISensor[] { sensorcontext.TrunkSensor });
						break;
					case PossibleRuleSensorValues.Pelvis:
						IsolationRuleSet.Add(ir, new ISensor[] { sensorcontext.PelvisSensor });
						break;
					case PossibleRuleSensorValues.Relative:
						// A relative isolation rule watches both sensors, trunk first and then
						// pelvis.
						IsolationRuleSet.Add(ir, new ISensor[] { sensorcontext.TrunkSensor, sensorcontext.PelvisSensor });
						break;

				}
			}
			foreach (SmoothnessRule sr in SmoothnessRuleSet_tmp.Keys)
			{
				switch (SmoothnessRuleSet_tmp[sr])
				{
					case PossibleRuleSensorValues.Trunk:
						SmoothnessRuleSet.Add(sr, sensorcontext.TrunkSensor);
						break;
					case PossibleRuleSensorValues.Pelvis:
						SmoothnessRuleSet.Add(sr, sensorcontext.PelvisSensor);
						break;
					// A smoothness rule maps to a single sensor, so relative smoothness rules are
					// left out of the resolved set; values not listed here are skipped as well.
					case PossibleRuleSensorValues.Relative:
						break;

				}
			}

			// The monitor receives fresh dictionary instances on every resolution.
			mmonitor.IsolationRuleSet = IsolationRuleSet;
			mmonitor.SmoothnessRuleSet = SmoothnessRuleSet;

		}
	}
}
