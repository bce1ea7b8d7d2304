/*
 * Fills a choice list with game lengths that depend on the current exercise group: 5 to 25 moves
 * for SpecialMatch, 1 to 5 minutes for SpecialTadasana, and 2 to 6 minutes otherwise. PopulateMenu
 * runs on enable, selects the entry nearest the value held by ExerciseManager and writes the
 * snapped value back, while OnLengthChanged turns each later selection index back into minutes or
 * a movement count. SetValue and Choice convert between displayed entries and plain numbers, and
 * the label key and sprite are switched to match the group.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ValedoHome
{
	[RequireComponent(typeof(NGUIChoice))]
	[AddComponentMenu("ValedoHome/UI/Frontend/Exercises/GameLengthPopulator")]	
	public class GameLengthPopulator : MonoBehaviour 
	{
		/// <summary>
		/// Each range yields five entries; the index-to-value formulas in PopulateMenu and
		/// OnLengthChanged rely on the min and step values here.
		/// </summary>
		private const int LENGTH_MIN = 2;
        private const int LENGTH_MAX = 6;
        private const int LENGTH_STEP = 1;
        private const int MOVEMENTS_MIN = 5;
        private const int MOVEMENTS_MAX = 25;
        private const int MOVEMENTS_STEP = 5;
        private const int STANCES_MIN = 1;
        private const int STANCES_MAX = 5;
		public UILocalize m_uiLocalize;
        public GameObject m_uiSprite;
		[SerializeField]
		private GameObject ActionListUpdateGameLength = null;
		
		private NGUIChoice m_lengthChoice = null;
		
		public NGUIChoice LengthChoice
		{
			get { return m_lengthChoice; }
		}
		
		[LocalizationKeyAttribute]
		private string minutesKey = "MIN";
		[LocalizationKeyAttribute]
		private string movesKey = "MOVES";
		
		protected virtual void OnEnable()
		{
			m_lengthChoice = GetComponent<NGUIChoice>();
			
			PopulateMenu();
			
			if (m_lengthChoice != null)
			{
				EventDelegate.Add(m_lengthChoice.m_onChange, new EventDelegate.Callback(OnLengthChanged));
			}
		}
		
		protected virtual void OnDisable()
		{
			if (m_lengthChoice != null)
			{
				EventDelegate.Remove(m_lengthChoice.m_onChange, new EventDelegate.Callback(OnLengthChanged));
			}
		}
		
		private void PopulateMenu()
		{
			if (m_lengthChoice == null) return;
			
			List<string> newChoices = new List<string>();
			
			if (ExerciseManager.Instance.CurrentExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch)
			{
	        	for (int movementCount = MOVEMENTS_MIN; movementCount <= MOVEMENTS_MAX; movementCount += MOVEMENTS_STEP)
		        {
		            newChoices.Add(movementCount.ToString() + " " + Localization.Localize(movesKey));
				}
			
				m_lengthChoice.choices = newChoices;
				// Maps the stored count to an index: 17 moves gives (17 - 5) / 5 = 2, the "15
				// MOVES" entry; values outside the range clamp to the first or last entry.
				m_lengthChoice.value = Mathf.Clamp((ExerciseManager.Instance.CurrentExerciseMovementCount - MOVEMENTS_MIN) / MOVEMENTS_STEP, 0, newChoices.Count - 1);
		        		        
		        //Update the Text
		        m_uiLocalize.key = "GAME_SELECT_NUMBEROFMOVES";
                m_uiSprite.SetActive(false);
		    }
		    else if (ExerciseManager.Instance.CurrentExerciseGroup == ExerciseManager.ExerciseGroup.SpecialTadasana)
			{
				for (int minutesCount = STANCES_MIN; minutesCount <= STANCES_MAX; minutesCount ++)
                {
                    newChoices.Add(minutesCount.ToString() + " " + Localization.Localize(minutesKey));
                }
            
                m_lengthChoice.choices = newChoices;
                m_lengthChoice.value = Mathf.Clamp((ExerciseManager.Instance.CurrentExerciseLengthMinutes - STANCES_MIN) / 1, 0, newChoices.Count - 1);

				m_uiLocalize.key = "MINUTES";
                m_uiSprite.SetActive(true);
			}
			else
			{
		        //Setup our list of game lengths correctly
		        for (int minutesCount = LENGTH_MIN; minutesCount <= LENGTH_MAX; minutesCount += LENGTH_STEP)
		        {
		            newChoices.Add(minutesCount.ToString() + " " + Localization.Localize(minutesKey));
		        }
		        
		        //save lengths list and put appropriate value into minutes options
				m_lengthChoice.choices = newChoices;
				// For example, 8 minutes gives (8 - 2) / 1 = 6, which is clamped to index 4, the
				// "6 MIN" entry.
				m_lengthChoice.value = Mathf.Clamp((ExerciseManager.Instance.CurrentExerciseLengthMinutes - LENGTH_MIN) / LENGTH_STEP, 0, newChoices.Count - 1);
		        
		        //Update the Text
		        m_uiLocalize.key = "MINUTES";
                m_uiSprite.SetActive(true);
		    }
            // Writes the snapped selection back so ExerciseManager holds a value that exists in
            // the list, e.g. 15 instead of 17 moves.
            OnLengthChanged();
			    
	        // Refreshes the heading after its key was switched above.
	        m_uiLocalize.Localize();
		}
		
		//Public version, Sets the element, will also check if its been changed from the default or not, and update the visual settings as appropriate
		public void SetValue(int value)
		{			
			int myValue;

			if (ExerciseManager.Instance.CurrentExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch)
            {
                // Looks the entry up by its exact text, so the number and localised unit must
                // match how PopulateMenu built it; the SpecialTadasana group shares the minutes
                // unit.
                myValue = m_lengthChoice.choices.IndexOf(value.ToString() + " " + Localization.Localize(movesKey));
            }
            else
            {
                myValue = m_lengthChoice.choices.IndexOf(value.ToString() + " " + Localization.Localize(minutesKey));
            }
			
			//Work out if it has been changed - if it has then run the event
			if (m_lengthChoice.value != myValue)
			{
            	//Trigger the check for the test version
				ActionListManager.Execute(ActionListUpdateGameLength, false, true);
			}
			
			//set the value
			m_lengthChoice.value = myValue;
		}
		
		public string Choice()
		{
			if (m_lengthChoice == null) return string.Empty;
			
			// Returns only the number before the first space, e.g. "15" from "15 MOVES".
			return m_lengthChoice.choices[m_lengthChoice.value].Split(new char[] { ' ' })[0];
		}
		
		//Occurs when game length data is changed - sets the current values for minutes/movement counts where needed
		private void OnLengthChanged()
		{
		    if (ExerciseManager.Instance.CurrentExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch)
		    {
				// Inverse of the mapping in PopulateMenu: index 2 gives 5 + 2 * 5 = 15 moves.
				ExerciseManager.Instance.CurrentExerciseMovementCount = MOVEMENTS_MIN + (m_lengthChoice.value * MOVEMENTS_STEP);
		    }
		    else if (ExerciseManager.Instance.CurrentExerciseGroup == ExerciseManager.ExerciseGroup.SpecialTadasana)
		    {
				ExerciseManager.Instance.CurrentExerciseLengthMinutes = STANCES_MIN + (m_lengthChoice.value * 1);
		    }
		    else
		    {
				// Index 3 here gives 2 + 3 = 5 minutes.
				ExerciseManager.Instance.CurrentExerciseLengthMinutes = LENGTH_MIN + (m_lengthChoice.value * LENGTH_STEP);
		    }
		}
	}
}
