/*
 * Fills the exercise menu's challenge panel. It picks a Challenge for the current exercise group
 * and the selected difficulty, then shows it as new or replay, as locked, or as not assigned. The
 * challenge is passed to ExerciseManager only when the chosen mode and length meet its
 * requirements. OnEnable subscribes to the difficulty popup, the length popup and exercise-mode
 * changes, and OnDisable removes the same handlers. Each of these events reruns PopulateChallenge.
 * OnChallengeAcceptButton moves the mode and length pickers so that they fit the current
 * challenge.
 */
using UnityEngine;
using System.Collections.Generic;
using Localization = ValedoHome.Localization;

namespace ValedoHome
{
	public class ExerciseChallengePopulator : MonoBehaviour {
			
		[SerializeField]
		private GameObject ActionListPopulateChallenge;
				
		[SerializeField]	
		private GameObject challengeAvailableRoot;
		[SerializeField]
		private UILabel	   challengeTitleLabel;
		[SerializeField]
		private UILabel	   challengeDescriptionLabel;
		[SerializeField]
		private UISprite   challengeCompletedIcon;
		[SerializeField]
		private UISprite   challengeNewIcon;
		[SerializeField]
		private GameObject challengeAcceptButton;
		[SerializeField]
		private UISprite   challengeDeselectedBackground;
		[SerializeField]
		private UISprite   challengeSelectedBackground;
		[SerializeField]
		private ChallengePopulatorColouredWidget[] colouredWidgets;
		
		[SerializeField]
		private GameObject challengeUnavailableRoot;
		[SerializeField]
		private UILabel	   challengeNotAssigned;
		[SerializeField]
		private UILabel	   challengeLocked;
		/// <summary>
		/// Not serialized. SetChallengeLocked formats this key with the raw zero-based difficulty
		/// popup index.
		/// </summary>
		[LocalizationKey]
		private string	   challengeLockedDescriptionKey = "CHALLENGE_LOCKED_DESCRIPTION";
		[SerializeField]
		private UILabel	   challengeLockedDescriptionLabel;
		
		[SerializeField]
		private GameDifficultyPopulator gameDifficultyPopulator;
		[SerializeField]
		private GameModePopulator gameModePopulator;
		[SerializeField]
		private GameLengthPopulator gameLengthPopulator;
		
		[SerializeField]
		private GameObject startGameSessionButton;

		/// <summary>
		/// These three entries are reloaded from ExerciseManager at the start of every
		/// PopulateChallenge.
		/// </summary>
		private ExerciseManager.ExerciseModeTableEntry m_exerciseModeData;
		private ExerciseManager.ExerciseModeTableEntry m_alternativeExerciseData;
		private ExerciseManager.ExerciseGroupTableEntry m_exerciseGroupData;		
		Challenge m_currentChallenge;
		/// <summary>
		/// Holds the last challenge that was shown, so the populate action list replays only when
		/// the challenge identifier changes.
		/// </summary>
		Challenge m_previousSelectedChallenge;
		
		/// <summary>
		/// When ExerciseManager.Instance is null, the popup handlers are still added but the
		/// initial mode menu and challenge population are skipped. The popup value plus one gives
		/// the difficulty number used across this class; for example, the first entry (0) is
		/// difficulty 1.
		/// </summary>
		void OnEnable()
		{
			if (gameDifficultyPopulator.DifficultyChoice != null)
				EventDelegate.Add(gameDifficultyPopulator.DifficultyChoice.m_onChange, OnDifficultyChanged);
			if (gameLengthPopulator.LengthChoice != null)
				EventDelegate.Add(gameLengthPopulator.LengthChoice.m_onChange, OnMinutesChanged);
			
			if ( ExerciseManager.Instance != null )
				ExerciseManager.Instance.OnExerciseModeChanged += OnExerciseModeChanged;
			else
				return;
			
			gameModePopulator.PopulateMenu(gameDifficultyPopulator.DifficultyChoice.value+1);
			PopulateChallenge();
			
		}
		
		/// <summary>
		/// For a Precision challenge, PRE2 is kept and any other mode becomes PRE1. Stabilization
		/// works the same way with STA2 and STA1. A challenge that needs neither mode switches the
		/// picker to PRE1. The length becomes the larger of the required time and the current
		/// length; for example, required 10 and current 5 gives 10.
		/// </summary>
		public void OnChallengeAcceptButton()
		{
			
			Debug.Log(gameModePopulator.Choice());
			if(m_currentChallenge.RequiredExerciseMode == Challenge.ChallengeExerciseMode.Precision && gameModePopulator.Choice() != "EXERCISEMODENAME_PRE2")
			{
				Debug.Log("PRECISION 1");
				gameModePopulator.SetValue(gameModePopulator.ModeChoice.choices.IndexOf("EXERCISEMODENAME_PRE1"));
			}
			else if(m_currentChallenge.RequiredExerciseMode == Challenge.ChallengeExerciseMode.Stabilization && gameModePopulator.Choice() != "EXERCISEMODENAME_STA2")
			{
				gameModePopulator.SetValue(gameModePopulator.ModeChoice.choices.IndexOf("EXERCISEMODENAME_STA1"));
			}
			else if(m_currentChallenge.RequiredExerciseMode != Challenge.ChallengeExerciseMode.Stabilization && m_currentChallenge.RequiredExerciseMode != Challenge.ChallengeExerciseMode.Precision)
			{
				gameModePopulator.SetValue(gameModePopulator.ModeChoice.choices.IndexOf("EXERCISEMODENAME_PRE1"));
			}
			
			
			
			gameLengthPopulator.SetValue(Mathf.Max(m_currentChallenge.RequiredExerciseTime,ExerciseManager.Instance.CurrentExerciseLengthMinutes));
				
				
		}
		
		/// <summary>
		/// Picks the challenge in this order. First comes the current mode's progression challenge,
		/// if it is still in the remaining list and the difficulty reaches its minimum. Next is the
		/// alternative mode's challenge. Then comes the entry at the mode picker's alternative
		/// index, or the first remaining entry. If no progression challenges remain, a replay
		/// challenge for the group is used. The result is then classified against the saved tiers
		/// and the panel is drawn.
		/// </summary>
		private void PopulateChallenge()
		{			
			m_exerciseGroupData = ExerciseManager.Instance.CurrentExerciseGroupData();
			m_exerciseModeData = ExerciseManager.Instance.CurrentExerciseModeData();
			m_alternativeExerciseData = ExerciseManager.Instance.AlternativeExerciseModeData();		 
			
			SaveProfile saveProfile 		= SaveGameManager.Instance.ActiveSaveProfile;
			int currentHighestDifficultyTier 	= SaveGameManager.Instance.ActiveSaveProfile.m_exercises.CalculateDifficultyTier(ExerciseManager.Instance.CurrentExerciseGroup);
			
			int currentHighestChallengeTier 	= SaveGameManager.Instance.ActiveSaveProfile.m_exercises.CalculateChallengeTier(ExerciseManager.Instance.CurrentExerciseGroup);
			int currentSelectedDifficulty 	= gameDifficultyPopulator.DifficultyChoice.value+1;
		
	
			bool isReplayChallenge = false;
			
			// Progression challenges for this group at the selected difficulty that are not yet
			// done; an empty list leads to the replay branch.
			List<ExerciseManager.ExerciseModeTableEntry> challengesLeft = ExerciseManager.Instance.GetProgressionChallengesLeft(ExerciseManager.Instance.CurrentExerciseGroup,currentSelectedDifficulty);
			
			
			if (challengesLeft.Contains(m_exerciseModeData))
			{
				if(currentSelectedDifficulty >= m_exerciseModeData.m_minimumDifficulty)
					m_currentChallenge = challengesLeft[challengesLeft.IndexOf(m_exerciseModeData)].GetNewProgressionChallenge(currentSelectedDifficulty);
			}
			else if(challengesLeft.Contains(m_alternativeExerciseData))
			{
				m_currentChallenge = challengesLeft[challengesLeft.IndexOf(m_alternativeExerciseData)].GetNewProgressionChallenge(currentSelectedDifficulty);
			}
			else if(challengesLeft.Count > 0)
			{
				int alternativeIndex = gameModePopulator.GetAlternativeModeIndex();
				//We have a select-able dice mode that is using a unique modeData (eg. 2 dice PRE that is alt. to 1dice PRE)
				if(alternativeIndex > (challengesLeft.Count - 1))
				{
					//Fall back to the first remaining challenge
					m_currentChallenge = challengesLeft[0].GetNewProgressionChallenge(currentSelectedDifficulty);
				}
				else
				{
					m_currentChallenge = challengesLeft[alternativeIndex].GetNewProgressionChallenge(currentSelectedDifficulty);
					
					// The entry at the alternative index may yield no challenge at this
					// difficulty, so entry 0 is tried instead.
					if(m_currentChallenge == null)
					{
						m_currentChallenge = challengesLeft[0].GetNewProgressionChallenge(currentSelectedDifficulty);
					}
					
				}
			}
			else
			{
				m_currentChallenge = m_exerciseGroupData.GetNewReplayChallenge(ExerciseManager.Instance.CurrentExerciseGroup, currentSelectedDifficulty);				
				isReplayChallenge = true;
			}
			
			
			if(m_currentChallenge != null)
			{
				// Once a challenge exists, the replay flag is recomputed from the tiers. For
				// example, with highest difficulty tier 3: selected 2 is always a replay; selected
				// 3 is a replay only if the challenge tier is above 3; selected 4 is locked.
				isReplayChallenge = currentHighestChallengeTier > currentSelectedDifficulty;
			
				if(currentSelectedDifficulty < currentHighestDifficultyTier)
				{
					isReplayChallenge = true;					
					m_currentChallenge.IsReplayChallenge = isReplayChallenge;
					SetChallengeNew(isReplayChallenge);
				}
				else if( currentSelectedDifficulty == currentHighestDifficultyTier)
				{
					m_currentChallenge.IsReplayChallenge = isReplayChallenge;
					SetChallengeNew(isReplayChallenge);
				}
				else
				{
					SetChallengeLocked();
				}
			
			
				// The action list runs on the first population and whenever the identifier differs
				// from the last shown challenge. The no-challenge branch below runs it every time.
				if(m_previousSelectedChallenge == null || (m_previousSelectedChallenge.Identifier != m_currentChallenge.Identifier))
					ActionListManager.Execute(ActionListPopulateChallenge,false,true);
				
				
				m_previousSelectedChallenge = m_currentChallenge;
				
			}
			else
			{
				
				
				
				SetChallengeNotAssigned(isReplayChallenge);
				ActionListManager.Execute(ActionListPopulateChallenge,false,true);
				
			}
									
			
		}
		
		/// <summary>
		/// Both checks must pass: the chosen length in minutes must be at least the required time,
		/// and the mode must suit the challenge.
		/// </summary>
		private bool MeetingCurrentChallengeRequirements()
		{
			bool meetsRequirements = true;
			// The length popup's choice is parsed as an integer; a non-numeric string makes
			// int.Parse throw a FormatException.
			if (m_currentChallenge.RequiredExerciseTime > int.Parse( gameLengthPopulator.Choice() ))
			{
				meetsRequirements = false;
			}
			
			
			if(!IsModeCorrect())
			{
				meetsRequirements = false;
			}	
			
			return meetsRequirements;
			
		}
		
		
		/// <summary>
		/// Shows the challenge panel and builds the description text from several parts. It then
		/// either registers the challenge with ExerciseManager or clears it there, depending on
		/// whether the current picker settings meet the requirements.
		/// </summary>
		private void SetChallengeNew(bool isReplayChallenge)
		{			
			
			challengeAvailableRoot.SetActive(true);
			challengeUnavailableRoot.SetActive(false);
		
			challengeTitleLabel.gameObject.SetActive(true);
			challengeDescriptionLabel.gameObject.SetActive(true);
			challengeCompletedIcon.gameObject.SetActive(false);
			challengeNewIcon.gameObject.SetActive(true);
			
			string conditionVariable = m_currentChallenge.GetConditionVariable();
			// Sensor-quality conditions get a mode-specific description. Any other condition is a
			// single threshold, formatted with no decimals; for example, 12.6 becomes "13".
			if (conditionVariable == "m_sensorAccuracy"
			 || conditionVariable == "m_sensorSmoothness"
			 || conditionVariable == "m_sensorIsolation"
			 || conditionVariable == "m_sensorMPI")
			{
				challengeDescriptionLabel.text = ValedoUnityExtensions.GetMPIChallengeDescription(ExerciseManager.Instance.CurrentExerciseMode);
			}
			else
			{
				//Single threshold
				challengeDescriptionLabel.text = Localization.Localize(m_currentChallenge.Description, new object[] { m_currentChallenge.GetConditionValue().ToString("0")});				
			}
			
			
			if(m_currentChallenge.RequiredFootStand != Challenge.ChallengeFootStandType.Normal)
			{
				// The foot stand enum name is upper-cased to build the key, so a stand named Left
				// would read CHALLENGE_FOOTSTAND_LEFT.
				challengeDescriptionLabel.text += " " + Localization.Localize("CHALLENGE_FOOTSTAND_"+m_currentChallenge.RequiredFootStand.ToString().ToUpper());
			
			}
				
				
			if(isReplayChallenge)
			{
				challengeDescriptionLabel.text += " "+Localization.Localize("REPLAY_CHALLENGE_NOTE");
			}
				
			
			
			
			// If the requirements are met, the challenge becomes ExerciseManager's current
			// challenge and the panel shows as selected. If not, the accept button appears and
			// ExerciseManager's challenge is set to null.
			if(MeetingCurrentChallengeRequirements())
			{
				challengeAcceptButton.SetActive(false);
				ExerciseManager.Instance.SetCurrentExerciseChallenge(m_currentChallenge);

				challengeDeselectedBackground.gameObject.SetActive(false);
				challengeSelectedBackground.gameObject.SetActive(true);
				UpdateColoredWidgets(true);

			}
			else
			{
				challengeAcceptButton.SetActive(true);
				
				challengeCompletedIcon.gameObject.SetActive(false);
				challengeNewIcon.gameObject.SetActive(false);
				challengeDeselectedBackground.gameObject.SetActive(true);
				challengeSelectedBackground.gameObject.SetActive(false);
				UpdateColoredWidgets(false);
				
				// SpecialMatchGame1 states its minimum in moves, and other modes state it in time.
				// The note is added only when a non-zero requirement exists.
				string labelReference = ExerciseManager.Instance.CurrentExerciseMode != ExerciseManager.ExerciseMode.SpecialMatchGame1 ? "CHALLENGE_TIME_MINIMUM" : "CHALLENGE_MOVES_MINIMUM" ;
				if(m_currentChallenge.RequiredExerciseTime != 0)
					challengeDescriptionLabel.text += " "+ string.Format(Localization.Localize(labelReference),m_currentChallenge.RequiredExerciseTime.ToString());
				
				ExerciseManager.Instance.SetCurrentExerciseChallenge(null);
				
				
			}
			
			// The free mode replaces the text and visuals after the requirement branch has already
			// run, so it changes only what is shown.
			if(ExerciseManager.Instance.CurrentExerciseMode == ExerciseManager.ExerciseMode.SpecialMiniSquatFree)
			{
				challengeDescriptionLabel.text = Localization.Localize("FREE_MODE_HAS_NO_CHALLENGES");
				challengeAcceptButton.SetActive(false);
				challengeTitleLabel.gameObject.SetActive(false);
				challengeCompletedIcon.gameObject.SetActive(false);
				challengeNewIcon.gameObject.SetActive(false);
				challengeDeselectedBackground.gameObject.SetActive(true);
				challengeSelectedBackground.gameObject.SetActive(false);
				UpdateColoredWidgets(false);
			}		

			
			// Only the new or replay path shows the start button; the locked and not-assigned
			// paths hide it.
			startGameSessionButton.SetActive(true);
			
		}

		/// <summary>
		/// Passes the same active state to every coloured widget, which recolours each one
		/// (immediately when its change time is zero or less).
		/// </summary>
		private void UpdateColoredWidgets(bool active)
		{
			for (int i = 0; i < colouredWidgets.Length; i++) {
				colouredWidgets[i].SetChallengeActive(active);
			}
		}
		
		private void SetChallengeLocked()
		{
			
			Debug.Log("SetChallengeLocked");
			challengeAvailableRoot.SetActive(false);
			challengeUnavailableRoot.SetActive(true);
					
			challengeNotAssigned.gameObject.SetActive(false);
			challengeLocked.gameObject.SetActive(true);
			// Uses the popup's raw zero-based index, not the plus-one difficulty used elsewhere.
			challengeLockedDescriptionLabel.text = Localization.Localize(challengeLockedDescriptionKey, new object[] { gameDifficultyPopulator.DifficultyChoice.value });	
			
			startGameSessionButton.SetActive(false);
			
		}
		
		private void SetChallengeNotAssigned(bool isReplayChallenge)
		{
			Debug.Log("SetChallengeNotAssigned");
			challengeAvailableRoot.SetActive(false);
			challengeUnavailableRoot.SetActive(true);
					
			challengeNotAssigned.gameObject.SetActive(true);
			challengeLocked.gameObject.SetActive(false);
						
			startGameSessionButton.SetActive(false);
			
		}

		/// <summary>
		/// Removes the same three handlers that OnEnable added.
		/// </summary>
		void OnDisable()
		{
			if (gameDifficultyPopulator.DifficultyChoice != null)
				EventDelegate.Remove(gameDifficultyPopulator.DifficultyChoice.m_onChange, OnDifficultyChanged);
			if (gameLengthPopulator.LengthChoice != null)
				EventDelegate.Remove(gameLengthPopulator.LengthChoice.m_onChange, OnMinutesChanged);
			
			if ( ExerciseManager.Instance != null )
				ExerciseManager.Instance.OnExerciseModeChanged -= OnExerciseModeChanged;
		}
		
		public void OnExerciseModeChanged(ExerciseManager.ExerciseMode exerciseMode)
		{
			PopulateChallenge();	
		}

		/// <summary>
		/// Rebuilds the challenge first and then the mode menu, which is the reverse of the order
		/// in OnEnable.
		/// </summary>
		private void OnDifficultyChanged()
		{
			PopulateChallenge();
			gameModePopulator.PopulateMenu(gameDifficultyPopulator.DifficultyChoice.value+1);
			
		}
		
		private void OnMinutesChanged()
		{
			PopulateChallenge();
		}

		/// <summary>
		/// A Precision challenge accepts PRE1 or PRE2, and a Stabilization challenge accepts STA1
		/// or STA2; a challenge requiring any other mode always passes this check.
		/// </summary>
		private bool IsModeCorrect()
		{
			bool isCorrect = true;
			
			if(m_currentChallenge.RequiredExerciseMode == Challenge.ChallengeExerciseMode.Precision && gameModePopulator.Choice() != "EXERCISEMODENAME_PRE1" && gameModePopulator.Choice() != "EXERCISEMODENAME_PRE2")
			{
				isCorrect = false;
			}
			
			if(m_currentChallenge.RequiredExerciseMode == Challenge.ChallengeExerciseMode.Stabilization && gameModePopulator.Choice() != "EXERCISEMODENAME_STA1" && gameModePopulator.Choice() != "EXERCISEMODENAME_STA2")
			{
				isCorrect = false;
			}
			
			return isCorrect;
		}
	}

	
}
