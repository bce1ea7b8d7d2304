using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
	[SerializeAll]
	public class SaveSessionGame
	{
		public string m_gameName;
		public string m_exerciseGroupName;

		public enum EndReason
		{
			Quit,
			Complete
		};
		public EndReason m_endReason;

		public uint m_score;

		public System.DateTime m_whenPlayed;

		public System.DateTime m_whenCompleted;

		public float m_playTimeSeconds;

		public float m_timeOnLineSeconds;

		public float m_timeOffLineSeconds;

		public float m_maximumTimeOnLineSeconds;
		public float m_maximumTimeOffLineSeconds;

		public float m_sensorMPI;

		public float m_continiousTimeOnLineSeconds;

		public int m_noofPickups;

		public int m_noofHoopPickupsDropped;

		public int m_fuelHoopsHit;

		public int m_noofPickupsDropped;

		public int m_maxConsecutiveFuelHoops;

		public int m_maxConsecutiveGreatJumps;

		public int m_noofJumps;

		public int m_noofGreatJumps;

		public int m_noofGoodJumps;

		public float m_jumpPercentage;

		public float m_greatJumpPercentage;

		public int m_gameScore;

		public int m_startingDifficulty = 1;

		public int m_endingDifficulty = 1;

		public int m_minDifficulty = 1;

		public int m_maxDifficulty = 1;

		public int m_maximumScoreMultiplier;

		public float m_highestTower;

		public float m_selectedLengthSeconds;

		public string m_gameType;

		public int m_selectedMovementCount;

		public bool m_completedChallenge;

		public int m_difficultyTierCount;

		public Challenge m_challenge;

		public float m_hoopPercentage;

		public float m_gemPercentage;

		public uint m_highscore;

		public float m_bestTimeOnLine;

		public float m_bestContTimeOnLine;

		public int m_fuelHoopsBest;

		public float m_timeOnLinePercentage;

		public float m_continiousLinePercentage;

		public float m_highscorePercentage = -1.0f;

		public float m_hoopBestPercentage;

		public float m_sensorAccuracy = -1.0f;

		public float m_sensorSmoothness = -1.0f;

		public float m_sensorIsolation = -1.0f;

		public int m_noofObstaclesHit  = -1;
		
		public int m_maxCombo = 1;

		private Dictionary<int, bool[]> m_completedChallengesDictionary = new Dictionary<int, bool[]>();

		private Dictionary<int, int[]> m_completedReplayChallengesDictionary = new Dictionary<int, int[]>();

		public bool DifficultyTierCompleted(ExerciseManager.ExerciseMode exerciseMode,int difficultyTier){
			
			if (!m_completedChallengesDictionary.ContainsKey((int)exerciseMode))
			{
					return false;
			}
			else 
			{
				return m_completedChallengesDictionary[(int)exerciseMode][difficultyTier];
				
			}
		}
		
		public void SetDifficultyTierCompleted(ExerciseManager.ExerciseMode exerciseMode,int difficultyTier){
			
			UnityEngine.Debug.LogWarning("ExerciseMode: " + exerciseMode);
			UnityEngine.Debug.LogWarning("Difficulty Tier: " + difficultyTier);
			
			UnityEngine.Debug.LogWarning("Difficulty Tier Count: " + m_difficultyTierCount ); 
			
			if (!m_completedChallengesDictionary.ContainsKey((int)exerciseMode))
			{
				//Create the array
				//give it the number of elements of the difficulty tier count , cast it to bool and check if its true or not. (Upon listing  a lot of true it means that its there.)
				m_completedChallengesDictionary.Add((int)exerciseMode,new bool[m_difficultyTierCount]);
				
				UnityEngine.Debug.LogWarning("Difficulty bool length: " + m_completedChallengesDictionary[(int)exerciseMode].Length);
			}
			
			//Set the difficulty tier challenge as completed within the dictionary.
			m_completedChallengesDictionary[(int)exerciseMode][difficultyTier] = true;
		}
		
		// Difficulty tier replay challenges complete.
		public int ReplayChallengeLastPlayed(ExerciseManager.ExerciseGroup exerciseGroup,int difficultyTier){
			
			if ( !m_completedReplayChallengesDictionary.ContainsKey((int)exerciseGroup) )
			{
                return -1;	
			}
			else{
				return m_completedReplayChallengesDictionary[(int)exerciseGroup][difficultyTier];		
			}
			
		}
		
		public void SetLastReplayChallenge( ExerciseManager.ExerciseGroup exerciseGroup,int difficultyTier ,int value )
		{
			
			UnityEngine.Debug.LogWarning("Exercise Group: " + exerciseGroup);
			UnityEngine.Debug.LogWarning("Exercise Difficulty: " + difficultyTier);
			
			if ( !m_completedReplayChallengesDictionary.ContainsKey((int)exerciseGroup) )
			{
				//Create the array with one element per difficulty tier.
				m_completedReplayChallengesDictionary.Add((int)exerciseGroup,new int[m_difficultyTierCount]);
			}	

            m_completedReplayChallengesDictionary[(int)exerciseGroup][difficultyTier] = value;
		}

		public bool IsValid()
		{
			// Check that the game and exercise group names are valid
			ExerciseManager.ExerciseMode exerciseMode;
			if( !ExerciseManager.Instance.GetExerciseModeFromName( m_gameName, out exerciseMode ) )
			{
#if UNITY_EDITOR
				Debug.LogError("Invalid game name: " + m_gameName);
#endif
				return false;	// Invalid game name
			}

			ExerciseManager.ExerciseGroup exerciseGroup;
			if( !ExerciseManager.Instance.GetExerciseGroupFromName( m_exerciseGroupName, out exerciseGroup ) )
			{
#if UNITY_EDITOR
				Debug.LogError("Invalid exercise group name: " + m_exerciseGroupName);
#endif
				return false;	// Invalid exercise group name
			}

			ExerciseManager.GameType gameType;
			if( !ExerciseManager.Instance.GetGameTypeFromName( m_gameType, out gameType ) )
			{
#if UNITY_EDITOR
				Debug.LogError("Invalid game type name: " + m_gameType);
#endif
				return false;	// Invalid game type name
			}
			
			return true;
		}

		public bool IsCountedAsCompleted()
		{
			return IsCountedAsCompleted(false);
		}

		public bool IsCountedAsCompleted(bool forDifficulty)
		{ 
			if(!IsValid())
			{
				return false;
			}
			if(m_endReason == EndReason.Quit)
				{
					return false;
				}
				if(IsOldSavegame())
				{
					return true;
				}
				
				 // hacky, but we can use the lack of a challenge to detect a non-challenged caught up player for Challenges Level 1.
				return !forDifficulty || (m_challenge != null) == m_completedChallenge;
		}

		public bool IsOldSavegame()
		{
			return (m_highscorePercentage == -1.0f);
		}

        public bool HasCompletedChallenge(int difficultyTier,ExerciseManager.ExerciseMode mode)
		{
            int difficultyLevel =  difficultyTier;
			
			if (m_completedChallengesDictionary.ContainsKey((int)mode))
			{
				if (difficultyLevel < 0 || difficultyLevel >= m_completedChallengesDictionary[(int)mode].Length)
	            {
	                UnityEngine.Debug.Log("Tier: " + difficultyLevel);
	                UnityEngine.Debug.Log("completed challenge dictionary length: " + m_completedChallengesDictionary[(int)mode].Length);
	
	                UnityEngine.Debug.LogWarning("WARNING! Getting challenge with out of range difficulty tier, returning NULL");
	
	                return false;
	            }
			}
			else
			{
				return false;
			}

			return IsCountedAsCompleted() && DifficultyTierCompleted(mode,difficultyLevel);
		}
	}

	[SerializeAll]
	public class SaveSession
	{
		public bool m_stretchPopupShown;
		public bool m_stretchInitialUpdate;

		public List<SaveSessionGame> m_sessionGames = new List<SaveSessionGame>();
	}
}
