using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
	/// <summary>
	/// NGUIChoice is required on the same object because OnEnable fetches it with GetComponent, and
	/// every method reads or writes its choices and value.
	/// </summary>
	[RequireComponent(typeof(NGUIChoice))]
	[AddComponentMenu("ValedoHome/UI/Frontend/Exercises/GameModePopulator")]	
	public class GameModePopulator : MonoBehaviour 
	{
		[SerializeField]
		private GameObject ActionListUpdateGameMode = null;
		
		private NGUIChoice m_modeChoice = null;
		
		//Difficulty lookup table - this is because some exercise modes are blank, so the list to choose from must be filtered
		private Dictionary<int, int> choiceMap;
		
		public NGUIChoice ModeChoice
		{
			get { return m_modeChoice; }
		}
		
		/// <summary>
		/// Subscribing here and removing in OnDisable keeps a disabled populator from reacting to
		/// menu changes.
		/// </summary>
		protected virtual void OnEnable()
		{
			m_modeChoice = GetComponent<NGUIChoice>();
			
			//Event triggered when the mode choice is changed, from the manager
			if (m_modeChoice != null)
			{
				EventDelegate.Add(m_modeChoice.m_onChange, new EventDelegate.Callback(OnModeChanged));
			}
		}
		
		protected virtual void OnDisable()
		{
			if (m_modeChoice != null)
			{
				EventDelegate.Remove(m_modeChoice.m_onChange, new EventDelegate.Callback(OnModeChanged));
			}
		}
		
		//Called when the difficulty menu changes (ie. different exercises have different difficulty range)
		public void PopulateMenu(int difficulty)
		{
			if (m_modeChoice == null) return;

			//If we are in trial mode, replace both exercise mode options with the same exercise mode.
			//This will stop them from triggering the activation code.
			if (SaveGameManager.Instance.ActiveSaveProfileIsTrialUser)
			{
				// Only the first mode of the group is offered. choiceMap is not rebuilt here, so
				// while it is still null OnModeChanged leaves the current exercise mode alone.
				ExerciseManager.ExerciseMode mode = ExerciseManager.Instance.GetExerciseFromIndexInCurrentExerciseGroup(0);
				
				string title = ExerciseManager.Instance.ExerciseModeData(mode).m_title;	

				m_modeChoice.choices = new List<string> { title };
				m_modeChoice.value = 0;

				m_modeChoice.localised = true;
			}
			else
			{
	            //Create a reference list of exercise mode titles from our available exercise list
	            //Only add exercises for relevant difficulty to list, and map the menu selection to the right exercise
	            List<string> newChoices = new List<string>();
	            
	            //For translating - the titles in first level screens do not always match up to the index of the second screen menus
	            choiceMap = new Dictionary<int, int>();
	            
	            int exerciseModeCount = ExerciseManager.Instance.GetNoofExerciseModesInCurrentExerciseGroup();
	
	            // Example: four modes with minimum difficulties 1, 1, 3, 2 at difficulty 2 give
	            // three menu entries for modes 0, 1 and 3, and choiceMap {0->0, 1->1, 2->3}.
	            for (int i = 0; i < exerciseModeCount; i++)
	            {
	                ExerciseManager.ExerciseMode mode = ExerciseManager.Instance.GetExerciseFromIndexInCurrentExerciseGroup(i);
	
	                string title = ExerciseManager.Instance.ExerciseModeData(mode).m_title;
	                
	                //if mode difficulty is Okay, add it to the mode choices list
	                if (difficulty >= ExerciseManager.Instance.ExerciseModeData(mode).m_minimumDifficulty)
	                {
			            newChoices.Add(title);
			            
			            //Set corresponding key value pair, this is called when changing mode.
						choiceMap.Add(newChoices.Count - 1, i);
	                }
	
	            }
	
	            m_modeChoice.choices = newChoices;
	            
	            int currentGroupIndex = ExerciseManager.Instance.GetIndexOfCurrentExerciseModeInGroup();
	            int selectedIndex = currentGroupIndex;
	            // Maps the group index of the current mode back to its menu position. If that mode
	            // was filtered out, the raw group index is kept and clamped below.
	            foreach (KeyValuePair<int, int> entry in choiceMap)
	            {
	                if (entry.Value == currentGroupIndex)
	                {
	                    selectedIndex = entry.Key;
	                }
	            }
	            m_modeChoice.value = selectedIndex;
	            
	            //Keep the value within the available choices
	            if (m_modeChoice.value > newChoices.Count - 1)
	            {
	                m_modeChoice.value = newChoices.Count - 1;
	            }
				m_modeChoice.localised = true;
			}            
		}
		
		//Public version, Sets the element, will also check if its been changed from the default or not, and update the visual settings as appropriate
		public void SetValue(int value)
		{			
			//Work out if it has been changed - if it has then run the event
			if (value != m_modeChoice.value)
			{
            	//Trigger the check for the test version
				ActionListManager.Execute(ActionListUpdateGameMode, false, true);
			}
			
			//set the value
			m_modeChoice.value = value;
		}
		
		//Gets the current value
		public int GetValue()
		{
			return m_modeChoice.value;
		}
		
		public string Choice()
		{
			if (m_modeChoice == null) return string.Empty;
			
			return m_modeChoice.choices[m_modeChoice.value];
		}
		
		//Lookup table to make sure the game session has the right game mode selected
		private void OnModeChanged()
		{
			if (choiceMap != null)
			{
				// m_modeChoice.value must be a menu position produced by the last non-trial
				// PopulateMenu, because any other key makes the dictionary lookup throw.
				int mode = choiceMap[m_modeChoice.value];
				
				ExerciseManager.Instance.CurrentExerciseMode = ExerciseManager.Instance.GetExerciseFromIndexInCurrentExerciseGroup(mode);
			}
		}
		
		public int GetAlternativeModeIndex()
		{
			// Compares against the title strings exactly as stored in choices. Any other title
			// gives 0.
			if (Choice() == "EXERCISEMODENAME_STA2")
			{
				return (int)ExerciseManager.ExerciseMode.TwistTorsoStable2;
			}
			else if (Choice() == "EXERCISEMODENAME_PRE2")
			{
				return (int)ExerciseManager.ExerciseMode.TwistTorsoPrecision2;
			}

			return 0;
		}
	}
}
