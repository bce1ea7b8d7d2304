using UnityEngine;
using System;
using System.Collections.Generic;

namespace ValedoHome
{
	[RequireComponent(typeof(NGUIChoice))]
	[AddComponentMenu("ValedoHome/UI/Frontend/Exercises/GameDifficultyPopulator")]	
	public class GameDifficultyPopulator : MonoBehaviour 
	{
		private NGUIChoice m_difficultyChoice = null;
		
		public NGUIChoice DifficultyChoice
		{
			get { return m_difficultyChoice; }
		}
		
		[LocalizationKeyAttribute]
		private string levelTextKey = "LEVEL";
		
		protected virtual void OnEnable()
		{
			// This must run before PopulateMenu, which returns early while the choice is null.
			m_difficultyChoice = GetComponent<NGUIChoice>();
			
			//For a difficulty-based choice, we want to default it to the last-chosen unlocked level for the chosen exercise
			PopulateMenu(true);
			
			//Add event handler to detect changes to the difficulty choice
			if (m_difficultyChoice != null)
			{
				EventDelegate.Add(m_difficultyChoice.m_onChange, new EventDelegate.Callback(OnDifficultyChanged));
			}
			
			if (ExerciseManager.Instance != null)
			{
				//Add event handler to detect changes to the exercise mode selected on the previous screen
				ExerciseManager.Instance.OnExerciseModeChanged += new ExerciseManager.ExerciseModeChanged(OnExerciseModeChanged);
			}
			
			if (SaveGameManager.Instance != null)
			{
				//Event to detect when the user hits the 'Start' button on this game session
	            SaveGameManager.Instance.OnStartGameSession += new SaveGameManager.StartGameSession(OnStartNewSessionGame);
			}
		}
		
		protected virtual void OnDisable()
		{
			if (m_difficultyChoice != null)
			{
				EventDelegate.Remove(m_difficultyChoice.m_onChange, new EventDelegate.Callback(OnDifficultyChanged));
			}
			
			if (ExerciseManager.Instance != null)
			{
				// A new delegate with the same target and method compares equal, so this removes
				// the handler added in OnEnable.
				ExerciseManager.Instance.OnExerciseModeChanged -= new ExerciseManager.ExerciseModeChanged(OnExerciseModeChanged);
			}
			
			if (SaveGameManager.Instance != null)
			{
				//Remove event to detect when the user hits the 'Start' button on this game session
	            SaveGameManager.Instance.OnStartGameSession -= new SaveGameManager.StartGameSession(OnStartNewSessionGame);
			}
		}
		
		private void OnExerciseModeChanged(ExerciseManager.ExerciseMode exerciseMode)
		{
			// Passing false rebuilds the labels but keeps the current index instead of jumping to
			// the challenge tier.
			PopulateMenu(false);
		}
		
		//For any events that we want to update the menu but don't want to set to highest achieved levels
		private void OnProfileCheatsChanged()
		{
			PopulateMenu(true);
		}
		
		//Called when the menu opens
		private void PopulateMenu()
		{
			PopulateMenu(true);
		}
		
		private void PopulateMenu(bool useChallengeCompletion)
		{
			if (m_difficultyChoice == null || ExerciseManager.Instance == null)
			{
				return;
			}
	
	        ExerciseManager.ExerciseMode exerciseMode = ExerciseManager.Instance.CurrentExerciseMode;
	        ExerciseManager.ExerciseGroup exerciseGroup = ExerciseManager.Instance.CurrentExerciseGroup;
	
	        //Set Up Difficulty Levels
	        int noOfLevels = 5;
	        // Starting at 1, 0 was never intended to mean anything 
	        int levelMin = 1;	
	        int levelMax = noOfLevels;
	
	        //Insert list entries for each level required up to the max value found
	        List<string> newLevels = new List<string>(); 
	        // This builds five entries, "LEVEL 1" to "LEVEL 5" as localised, so index i - 1 holds
	        // level i.
	        for (int i = levelMin; i <= levelMax; i++)
	        {
	            newLevels.Add(Localization.Localize(levelTextKey) + " " + i.ToString());
	        }
	
	        m_difficultyChoice.choices = newLevels;
		
			// CalculateChallengeTier is 1-based; tier 3 selects index 2, which shows level 3.
			if (useChallengeCompletion)
			{
        		//Set list to our challenge completion
				m_difficultyChoice.value = SaveGameManager.Instance.ActiveSaveProfile.m_exercises.CalculateChallengeTier(exerciseGroup) -1;	//-1 because the return value is base 1
			}
		}
		
		//Tied to the event when the difficulty menu is changed
		private void OnDifficultyChanged()
		{
            Debug.Log("Difficulty Changed to: " + (m_difficultyChoice.value + 1));
	        //Convert the index to our value
	      	
	      	//Sometimes the roadmap change triggers the setting of the initial difficulty level at certain times. This aims to fix that. 08/09/14
			int levelLocation = int.Parse(m_difficultyChoice.text.Substring(m_difficultyChoice.text.Length-1));

	        // The level is read from the last character of the shown text, so levels must stay
	        // single-digit; here they run 1 to 5.
	        SaveGameManager.Instance.ActiveSaveProfile.m_exercises.SetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode, levelLocation);	         
		}
		
		/// <summary>
		/// This runs when the session starts, so the shown level is saved even if no change event
		/// fired. It writes both the current and the preferred difficulty, keyed by mode rather
		/// than group.
		/// </summary>
		private void OnStartNewSessionGame()
		{
			
	      	//Sometimes the roadmap change triggers the setting of the initial difficulty level at certain times. This aims to fix that. 08/09/14
			int levelLocation = int.Parse(m_difficultyChoice.text.Substring(m_difficultyChoice.text.Length-1));
			Debug.Log("Starting difficulty level: " + levelLocation);
		
	        //Update the save game with any changes
	        SaveGameManager.Instance.ActiveSaveProfile.m_exercises.SetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode, levelLocation);
			//Store it as the activity level preferred for this specific game mode
	        SaveGameManager.Instance.ActiveSaveProfile.m_exercises.SetExercisePreferredDifficulty(ExerciseManager.Instance.CurrentExerciseMode, levelLocation);
		}
	}
}
