using System.Collections.Generic;
using System;

using UnityEngine;

using Validation;

namespace ValedoHome
{
	/// <summary>
	/// A game overworld character used to give hints to the user
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Frontend/Misc/Villager")]
	public class Villager : MonoBehaviour
	{
		/// <summary>
		/// Label whose text SetMessage replaces each time a message is shown.
		/// </summary>
		public UILabel m_BubbleText;			// Text to pass into the dialog box so we can change the text
		public GameObject m_ActivateBubble;		// To activate the speech bubble

		public ExerciseManager.VillageExerciseGroup m_VillageGroup;		// Each villager belongs to a village, or district
		
		private bool m_IsTalking = false;		// Check for if the villager should be talking or not

		// Set up the lists
		static List<string> m_GlobalMessages;	// Stores generic IDs such as "Level Up"
		List<string> m_DistrictMessages;		// Stores messages that are specific to each district
		List<string> m_Messages;				// Stores all available messages from the localisation file

		// The current message in the list
		int m_CurrentMessage = 0;


		/// <summary>
		/// Get all of the messages from their relevant places and add them to the lists
		/// </summary>
		void Start()
		{
			// Make sure the villager isn't talking
			m_IsTalking = false;

			// Set the current index to '0'
			m_CurrentMessage = 0;
			
			// Get the messages from the message history in SaveGameData
			if(m_GlobalMessages == null)
			{
				// The global list is static, so it is loaded only by the first villager to start
				// and then shared. A message shown by one villager is removed for every villager.
				m_GlobalMessages = SaveGameManager.Instance.ActiveSaveProfile.m_messageHistory.GetGlobalMessages();
			}
			
			// Initialise the district list
			// Override with 'district opened' messages
			m_DistrictMessages = SaveGameManager.Instance.ActiveSaveProfile.m_messageHistory.GetDistrictMessages(m_VillageGroup);

			// Create a String that we can format based off of the District name
			string builtString = "TIP_" + m_VillageGroup.ToString().ToUpper(); 

			// If this is the first tutorial, override the message entirely
			if( SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_nextVillageTutorialIndex == 0 )
			{
				// On the first tutorial the district queue holds only the welcome message,
				// whatever the save history had.
				m_DistrictMessages.Clear();
				AddDistrictMessage( builtString + "_WELCOME" );
			}

			// Grab all of the tips for the specific village
			m_Messages = new List<string>();
			// Village tips come first and the general tips are appended after them. The shuffle
			// then mixes both groups together.
			Localization.GetKeyList(builtString, ref m_Messages );
			Localization.GetKeyList("TIP_ANY", ref m_Messages );

			// Loop through and swap the tips to obtain a random order
			m_Messages.Shuffle();

			// Get a random number between 0 and 1000
			int nRand = UnityEngine.Random.Range( 0, 1000 );

			// With a probability of about 20%, override and show a random tip
			if( nRand <= 200 )
			{
				// Override all other messages
				if( m_DistrictMessages.Count > 0 && !m_DistrictMessages[0].EndsWith( "_WELCOME" ) )
				{
					// A welcome message is kept, so the random tip is queued after it rather than
					// replacing it. Range(0, 1000) is exclusive at the top, so 201 of 1000 values
					// take this branch (20.1%).
					m_DistrictMessages.Clear();
				}

				// Add it to the district messages
				AddDistrictMessage( m_Messages[m_Messages.Count-1] );
			}
		}

		/// <summary>
		/// Called when onClick event raised. (Ready for NGUI)
		/// </summary>
		protected void OnClick()
		{
			// Do the whole toggle action with the on click event
			m_IsTalking = !m_IsTalking;
			// Opening the bubble shows the next message. Closing it shows nothing and consumes
			// nothing.
			if(m_IsTalking)
			{
				// Display the first message
				SetMessage();
			}

		}
		
		/// <summary>
		/// Call this to open the speech bubble and display the next message
		/// </summary>
		protected void OnOpen()
		{	
			m_IsTalking = true;

			// Display the first message
			SetMessage();

			// Only OnOpen logs this event. A toggle through OnClick is never logged.
			AnalyticsManager.Instance.LogVillagerOpenedEvent( m_VillageGroup.ToString() );
		}
		
		protected void OnClose()
		{
			m_IsTalking = false;
		}

		#region Helper Functions
		
		/// <summary>
		/// Public function to update the Global Message list data
		/// </summary>
		/// <param name="locID">Loc I.</param>
		public static void AddGlobalMessage( string locID )
		{
			m_GlobalMessages.Add( locID );
		}
		
		/// <summary>
		/// Remove Global message
		/// </summary>
		public static void RemoveGlobalMessage( int id )
		{
			// The argument is ignored and the head is always removed, which matches SetMessage
			// reading index 0.
			m_GlobalMessages.RemoveAt(0);
		}
		
		/// <summary>
		/// Add message to district list
		/// </summary>
		/// <param name="locID">Loc I.</param>
		public void AddDistrictMessage( string locID )
		{
			m_DistrictMessages.Add( locID );
		}
		
		/// <summary>
		/// Remove district message
		/// //Can only do from first though...
		/// </summary>
		public void RemoveDistrictMessage( int id )
		{
			// As with the global queue, the id is ignored and the head is removed.
			m_DistrictMessages.RemoveAt(0);
		}
		
		/// <summary>
		/// Sets the speech bubble message based on what's in the messageboard
		/// </summary>
		private void SetMessage()
		{
			// Get the first message and load it into the dialog box
			// Effectively a queue
			if(m_GlobalMessages.Count > 0)
			{
				// Priority order is global, then district, then tips. The two queues are consumed
				// as they are shown, while the tips cycle and are never used up.
				m_BubbleText.text = Localization.Localize(m_GlobalMessages[0]);
				RemoveGlobalMessage(0);
				return;
			}
			// Do the same thing for the district messages if there are any
			else if(m_DistrictMessages.Count > 0)
			{
				m_BubbleText.text = Localization.Localize(m_DistrictMessages[0]);
				RemoveDistrictMessage(0);
				return;
			}

			// Otherwise display the current message and increment the count
			// If the count is exceeded, set back to 0
			if ( m_Messages.Count > 0 )
			{
				m_BubbleText.text = Localization.Localize( m_Messages[m_CurrentMessage] );
				m_CurrentMessage++;
				// Wraps around, so with 3 tips the order is 0, 1, 2, 0 and so on.
				if( m_CurrentMessage >= m_Messages.Count )
					m_CurrentMessage = 0;
			}
			else
				m_BubbleText.text = "That's all the news lad!";

		}

		private void ShowMessage()
		{
			ActionListManager.Execute(m_ActivateBubble, true);
		}

		/// <summary>
		/// Gets if the villager is talking or not
		/// </summary>
		/// <returns><c>true</c>, if talking was ised, <c>false</c> otherwise.</returns>
		public bool IsTalking()
		{
			return m_IsTalking;
		}

		/// <summary>
		/// Determines whether this instance has message.
		/// </summary>
		/// <returns><c>true</c> if this instance has message; otherwise, <c>false</c>.</returns>
		public bool HasMessage()
		{
			// This can be called before Start, while the lists are still null.
			if(m_GlobalMessages == null)
				return false;

			if(m_GlobalMessages.Count > 0)	// Has a popup message
				return true;

			// Check the District as well
			if(m_DistrictMessages == null)
				return false;

			return m_DistrictMessages.Count > 0;	// Has a popup district message that haven't been read
		}

		/// <summary>
		/// Determines whether this instance is on the correct map.
		/// </summary>
		/// <returns><c>true</c> if this instance is on the correct map; otherwise, <c>false</c>.</returns>
		public bool IsDistrictActive()
		{
			// A villager outside the current village is never active, even with the cheat on.
			if( ExerciseManager.Instance.CurrentVillageGroup != m_VillageGroup )
			{
				return false;
			}

			if (SaveGameManager.Instance.ActiveSaveProfile.m_settings.CheatUnlockAll)
			{
				return true;
			}

			// Special case for the Flexion as this village is always open
			if (ExerciseManager.Instance.CurrentVillageGroup == ExerciseManager.VillageExerciseGroup.Flexion )
			{
				// Any other district needs a recorded unlock time. DateTime.MinValue means it was
				// never unlocked.
				return true;
			}

			// Otherwise, check to see if the district has been unlocked
			return SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetDistrictUnlockTime(m_VillageGroup) != DateTime.MinValue;
		}
		#endregion

	}
}
