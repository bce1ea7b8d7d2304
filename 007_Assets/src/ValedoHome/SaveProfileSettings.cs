/*
 * Per-profile settings: inversion flags, volumes, tutorial and reminder state, and a replay
 * challenge index per exercise group and difficulty tier. The cheat flag goes through a property
 * that broadcasts OnProfileCheatsChanged only when its value actually changes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
	[SerializeAll]
	public class SaveProfileSettings
	{
		public bool m_invertPelvisX = false;

		public bool m_invertPelvisY = false;

		public float m_musicVol = 0.5f;
		
		public float m_sfxVol = 0.5f;

		public int m_nextVillageTutorialIndex = 0;

		public System.DateTime m_lastViewedAchievements = System.DateTime.MinValue;
		
		private bool m_cheatUnlockAll = false;

		public string m_associatedFacebookID = string.Empty;		// If 'blank', it's unassociated.

		public System.DateTime m_lastRemindedOfGoals = System.DateTime.MinValue;

		public bool m_shownStory = false;

		/// <summary>
		/// Keyed by ExerciseGroup cast to int; each array holds one slot per difficulty tier index.
		/// </summary>
		public System.Collections.Generic.Dictionary<int,int[]> m_currentReplayChallengesDictionary = new Dictionary<int,int[]>();

        public bool m_hasViewedReportAfterTraining = false;

        public bool m_hasEmailedReportAfterTraining = false;

		public int CurrentReplayChallenge( ExerciseManager.ExerciseGroup exerciseGroup, int difficultyTier )
		{
			// -1 marks a group with no replay challenge recorded yet; this read never adds the
			// group.
			if ( !m_currentReplayChallengesDictionary.ContainsKey((int)exerciseGroup) )
			{
                return -1;	
			}

			return m_currentReplayChallengesDictionary[(int)exerciseGroup][difficultyTier];
		}
		
		public void SetCurrentReplayChallenge( ExerciseManager.ExerciseGroup exerciseGroup,int difficultyTier ,int value )
		{
			if ( !m_currentReplayChallengesDictionary.ContainsKey((int)exerciseGroup) )
			{
				// The array size is fixed on the group's first set, from the tier count
				// ExerciseManager reports at that moment.
				m_currentReplayChallengesDictionary.Add((int)exerciseGroup, new int[ExerciseManager.Instance.CurrentExerciseDifficultyTierCount + 1]); //+1 to difficulty tier count because ultimately we're working with Challenge [x - 1]
			}	
			
			m_currentReplayChallengesDictionary[(int)exerciseGroup][difficultyTier] = value;
		}

		public bool CheatUnlockAll { 
			set 
			{
				// Setting the same value again changes nothing and sends no message.
				if(m_cheatUnlockAll != value)
				{
					m_cheatUnlockAll = value;
					Global.BroadcastMessage("OnProfileCheatsChanged");
				}
			} 
			get
			{
				return m_cheatUnlockAll;
			}
		}
	}

}
