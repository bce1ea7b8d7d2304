/*
 * Describes one condition a player must meet: a numeric field of the current saved game session,
 * read by reflection, is compared against a target value with a configurable logic operator.
 * GetConditionValue produces the target as a fixed value, as a difficulty-scaled value, or as a
 * percentage of the best past result in the active save profile. Evaluate and Progress both first
 * obtain the current session game through CheckSaveSessionGame. The highscore target is cached in
 * m_highscoreValue and rebuilt only while it is zero, which the parameterless GetConditionValue
 * forces.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// The Challenge class stores information about a condition that must be met
	/// by the player.
	/// </summary>
	[Serializable]
	public class Challenge
	{
		/// <summary>
		/// GetConditionValue looks for the required mode's name inside the current exercise mode's
		/// name, searching Stabilization as "Stable", while None matches any mode.
		/// </summary>
		public enum ChallengeExerciseMode
		{
			None,
			Precision,
			Stabilization,
			Moves
		}

		public enum ChallengeFootStandType
		{
			Normal,
			Together,
			InlineDominantFoot,
			InlineNonDominantFoot,
			NonDominantFoot,
			DominantFoot,
			TipToes,
			Kneeling,
			Sitting
		}

		public enum ChallengeValueType
		{
			Scalable = 0,
			Fixed = 1,
			Highscore = 3
		}

		public bool IsJustCompleted
		{
			get;
			set;
		}
		
		public bool IsReplayChallenge
		{
			get
			{
				return isReplayChallenge;
			}
			set
			{
				isReplayChallenge = value;
			}
		}

		public int Identifier
		{
			get { return m_identifier; }
		}

		public string Description
		{
			get
			{
				return m_description;
			}
		}


		[SerializeField]
		private int m_identifier;
		
		[SerializeField]
		private string m_name;

		[LocalizationKey]
		[SerializeField]
		private string m_description = string.Empty;

		[SerializeField]
		[ConditionVariable]
		private string m_conditionVariable;

		[SerializeField]
		[ConditionVariable]
		private string m_highscoreVariable;

		[SerializeField]
		private ChallengeValueType m_conditionValueType;

		[SerializeField]
		private LogicOperators.LogicOperatorType m_conditionOperator = LogicOperators.LogicOperatorType.Equal;

		[SerializeField]
		private float m_fixedValue;

		[SerializeField]
		private float m_highscoreValue;

		[SerializeField]
		private float m_scalableValueMin = 10f;

		[SerializeField]
		private float m_scalableValueMax = 100f;

		[SerializeField]
		private float m_scalableValueSteps = 5f;

		[SerializeField]
		private int m_requiredExerciseTime;

		[SerializeField]
		private ChallengeExerciseMode m_requiredExerciseMode;

		[SerializeField]
		private ChallengeFootStandType m_requiredFootStand;
		
		private bool isReplayChallenge;

		/// <summary>
		/// FieldInfo for the field named by m_conditionVariable, looked up on first use and then
		/// reused by Progress and the cached path of GetVariableFromSession.
		/// </summary>
		private FieldInfo m_cachedConditionFieldInfo;

		private const string DefaultNameFormat = "Unnamed Challenge {0}";
		
		public void Initialize(int identifier)
		{
			m_identifier = identifier;
		}

		public int RequiredExerciseTime
		{
			get
			{
				return m_requiredExerciseTime;
			}
		}

		public ChallengeExerciseMode RequiredExerciseMode
		{
			get
			{
				return m_requiredExerciseMode;
			}
		}
		
		public ChallengeFootStandType RequiredFootStand
		{
			get
			{
				return m_requiredFootStand;
			}
		}

		private string GetDefaultName()
		{
			return string.Format(DefaultNameFormat,m_identifier);
		}

		public string GetName()
		{
			return (string.IsNullOrEmpty(m_name)) ? GetDefaultName() : m_name;
		}

		public string GetConditionVariable()
		{
			return m_conditionVariable;
		}

		public float GetConditionValue( float difficulty )
		{
			if (m_conditionValueType == ChallengeValueType.Fixed)
			{
				return m_fixedValue;
			}
			
			if ( m_conditionValueType == ChallengeValueType.Highscore )
			{
				// A non-zero stored value is reused without rescanning; a computed result of zero
				// is stored too, so the scan repeats on every call until some past session yields
				// a non-zero target.
				if( m_highscoreValue != 0 )
				{
					return m_highscoreValue;
				}
				float highscore = 0f;
				uint exerciseModeHighscore= 0;
				float sessionValue = 0f;

				foreach (SaveSession s in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
				{
					foreach (SaveSessionGame session in s.m_sessionGames)
					{
						ExerciseManager.ExerciseGroup group;
						ExerciseManager.Instance.GetExerciseGroupFromName (session.m_exerciseGroupName, out group);
						if (group == ExerciseManager.Instance.CurrentExerciseGroup)
						{
							ExerciseManager.ExerciseMode sessionMode;
							ExerciseManager.Instance.GetExerciseModeFromName (session.m_gameName, out sessionMode);
							ExerciseManager.ExerciseMode currentMode = ExerciseManager.Instance.CurrentExerciseMode;

							var modeString = RequiredExerciseMode.ToString ();
							if (RequiredExerciseMode == ChallengeExerciseMode.Stabilization)
							{
								modeString = "Stable";
							}


							string currentModeString = currentMode.ToString ();
							// A current mode whose name contains "Relax" or
							// "SpecialMiniSquatStable1" is compared as if it were a Precision
							// mode.
							if (currentMode.ToString ().IndexOf ("Relax") != -1 || currentMode.ToString().IndexOf("SpecialMiniSquatStable1")!= -1) {
								currentModeString = "Precision";
							}


							// When the current mode matches the required mode, only past games
							// played in exactly the current mode contribute a score, read uncached
							// from the field named by m_highscoreVariable.
							if (currentModeString.IndexOf (modeString) != -1 || RequiredExerciseMode == ChallengeExerciseMode.None)
							{
								Debug.LogWarning("is required mode.");
								if(sessionMode == currentMode)
								{
									sessionValue = GetVariableFromSession (m_highscoreVariable, session, false);
									Debug.LogWarning(" m_highscoreVariable: "+ m_highscoreVariable);
									Debug.LogWarning(" gameScore: "+ sessionValue);
									if (sessionValue > exerciseModeHighscore)
									{
										exerciseModeHighscore = (uint)sessionValue;
									}
								}
							}
							else 
							{
								string basicGame = string.Empty;
								// Otherwise scores come from the basic level of the required mode,
								// the group name plus the mode string plus "1", so group Foo with
								// Precision required looks for "FooPrecision1".
								if(currentMode.ToString ().IndexOf("SpecialMiniSquatLong1")!= -1){
									basicGame =  "SpecialMiniSquatStable1";
									}else{
									basicGame =  group.ToString () + modeString + "1";
									}
								ExerciseManager.ExerciseMode comparisonMode;
								ExerciseManager.Instance.GetExerciseModeFromName (basicGame, out comparisonMode);

								if (sessionMode == comparisonMode)
								{
									sessionValue = GetVariableFromSession (m_highscoreVariable, session, false);
									if (sessionValue > exerciseModeHighscore)
									{
										exerciseModeHighscore = (uint)sessionValue;
									}
								}
							}

							// highscore takes sessionValue whenever the challenge's own operator
							// holds between them; sessionValue keeps its last assigned value
							// across games that match neither branch.
							if( LogicOperators.Evaluate (sessionValue,m_conditionOperator,highscore) )
							{
								highscore = sessionValue;
							}
						}
					}
				}
				// m_fixedValue acts as a percentage here: a best score of 200 with m_fixedValue 80
				// gives a target of 160, which is also stored for later calls.
				return m_highscoreValue = highscore * m_fixedValue * 0.01f;
			}
			else
			{
				// Mathf.Lerp clamps difficulty to 0..1; with the defaults 10, 100 and step 5,
				// difficulty 0.5 gives 55, which is snapped to the step grid and clamped back into
				// 10..100.
				float value = Mathf.Lerp(m_scalableValueMin,m_scalableValueMax,difficulty);
				float snappedValue = Maths.SnapToGrid(value,m_scalableValueSteps);
				return Mathf.Clamp(snappedValue,m_scalableValueMin,m_scalableValueMax);
			}
		}

		/// <summary>
		/// Clearing the stored highscore target forces a fresh scan of the save profile, and
		/// difficulty 1 yields the maximum for scalable challenges.
		/// </summary>
		public float GetConditionValue()
		{
			m_highscoreValue = 0;
			return GetConditionValue(1f);
		}

		/// <summary>
		/// Fills saveSessionGame with SaveGameManager's current session game; logs and returns
		/// false when the condition variable is empty, the manager is missing, or there is no
		/// current session game.
		/// </summary>
		private bool CheckSaveSessionGame( ref SaveSessionGame saveSessionGame )
		{
			if (string.IsNullOrEmpty(m_conditionVariable))
			{
				Debug.LogError("Tried to evaluate challenge '" + GetName() + "' but it has no condition variable.");
				return false;
			}

			SaveGameManager saveGameManager = SaveGameManager.Instance;
			
			if (saveGameManager == null)
			{
				Debug.LogError("Tried to evaluate challenge '" + GetName() + "' but there was no save game manager.");
				return false;
			}

			saveSessionGame = saveGameManager.CurrentSessionGame;

			if (saveSessionGame == null)
			{
				Debug.LogError("Tried to evaluate challenge '" + GetName() + "' but there was no save session for gameplay.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Evaluate whether the challenge has been completed.
		/// </summary>
		public bool Evaluate( float difficulty )
		{
			SaveSessionGame saveSessionGame = null;
			if (!CheckSaveSessionGame(ref saveSessionGame)) return false;

			float value = GetVariableFromSession(m_conditionVariable,saveSessionGame);

			float conditionValue = GetConditionValue(difficulty);
			// A highscore target of zero or less, as when the profile has no matching past games,
			// is raised to 1 before the comparison.
			if (m_conditionValueType == ChallengeValueType.Highscore && conditionValue <= 0f)
			{
				conditionValue = 1f;
			}

			bool result = LogicOperators.Evaluate(value,m_conditionOperator,conditionValue);

			return result;
		}

		public float GetVariableFromSession(string variableName, SaveSessionGame game)
		{
			return GetVariableFromSession(variableName, game, true);
		}
		
		/// <summary>
		/// With cached true, variableName is ignored and the field named by m_conditionVariable is
		/// read; only the uncached path, used by the highscore scan, honours variableName.
		/// </summary>
		public float GetVariableFromSession(string variableName, SaveSessionGame game, bool cached)
		{
			FieldInfo fieldInfo = null;
			if (cached)
			{
				if (m_cachedConditionFieldInfo == null)
				{
					m_cachedConditionFieldInfo = typeof(SaveSessionGame).GetField(m_conditionVariable);
				}
				
				fieldInfo = m_cachedConditionFieldInfo;
			}
			else
			{
				fieldInfo = typeof(SaveSessionGame).GetField(variableName);
			}
			
			if (fieldInfo == null)
			{
				Debug.LogError("Tried to evaluate challenge '" + GetName() + "' but the field '" 
					+ m_conditionVariable + "' could not be found in the game save session. Please check that it is set to a valid value.");
				return -1;
			}

			var fieldValue = fieldInfo.GetValue(game);

			float value = 0;
			if(fieldValue.GetType() == typeof(float))
				value = (float)fieldValue;
			if(fieldValue.GetType() == typeof(int))
				value = (int)fieldValue;
			
			return value;
		}

		public float Progress( float difficulty )
		{
			SaveSessionGame saveSessionGame = null;
			if (!CheckSaveSessionGame(ref saveSessionGame)) return 0f;
			
			if (m_cachedConditionFieldInfo == null)
			{
				m_cachedConditionFieldInfo = typeof(SaveSessionGame).GetField(m_conditionVariable);
			}
			
			if (m_cachedConditionFieldInfo == null)
			{
				Debug.LogError("Tried to evaluate challenge '" + GetName() + "' but the field '" 
					+ m_conditionVariable + "' could not be found in the game save session. Please check that it is set to a valid value.");
				return 0f;
			}

			var fieldValue = m_cachedConditionFieldInfo.GetValue(saveSessionGame);

			float value = 0;
			if(fieldValue.GetType() == typeof(float)){
				value = (float)fieldValue;
			}
			if(fieldValue.GetType() == typeof(int)){
				value = (int)fieldValue;
			}
			float condition = GetConditionValue(difficulty);
			if (m_conditionValueType == ChallengeValueType.Highscore && condition <= 0f)
			{
				condition = 1f;
			}

			// Ratio of current value to target, clamped to 0..1: a value of 40 against a target of
			// 160 gives 0.25, and any value above the target gives 1.
			return Mathf.Clamp01(value / condition);
		}

		public override string ToString()
		{
			return GetName();
		}

		public static implicit operator Challenge( ChallengeReference value ) 
		{
			if (value == null) return null;
			
			return value.GetChallenge();
		}
	}
}
