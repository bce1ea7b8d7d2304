/*
 * Writes the active profile's goal counters (set, cancelled, succeeded, failed) into the attached
 * UILabel as a debug line, at Start and again each time the component is re-enabled after Start.
 */
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Display GoalHistory - NoOfSet, NoOfCancelled, NoOfSuccessful, and NoOfFailed
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Frontend/Misc/GoalHistoryDebug")]
	[RequireComponent(typeof(UILabel))]
	public class GoalHistoryDebug : MonoBehaviour
	{
		/// <summary>
		/// Stops OnEnable from refreshing before Start has fetched the label.
		/// </summary>
		bool m_started = false;
		UILabel m_uiLabel = null;

		protected virtual void OnEnable()
		{
			if( m_started == true )
			{
				Initialise();
			}
		}

		protected virtual void Start()
		{
			m_uiLabel = GetComponent<UILabel>();
			
			m_started = true;

			Initialise();
		}

		private void Initialise()
		{
			if( m_uiLabel == null )
			{
				return;
			}
			
			GoalHistory goalHistory = SaveGameManager.Instance.ActiveSaveProfile.m_goalHistory;
			
			m_uiLabel.text = string.Format( "Goals: Set[{0}], Cancelled[{1}], Succeeded[{2}], Failed[{3}]", 
			                         goalHistory.m_noofSet, goalHistory.m_noofCancelled, goalHistory.m_noofSuccessful, goalHistory.m_noofFailed );
			
		}
	}
}
