/*
 * Adjusts a results screen for play-list mode. On enable it shows one set of objects and hides the
 * other, based on whether ExerciseManager has a play list. Its handlers move on to the next
 * play-list game, run the completion actions when no game remains, or clear the list and run the
 * abort actions.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Frontend/Results/ResultPlayListHandler")]
	public class ResultPlayListHandler : MonoBehaviour
	{
		public GameObject[] m_playListObjects = new GameObject[0];
		public GameObject[] m_normalObjects = new GameObject[0];

		public GameObject m_continueActions;
		public GameObject m_completeActions;
		public GameObject m_abortActions;

		protected virtual void OnEnable()
		{
			bool playListExists = ExerciseManager.Instance.PlayListExists();
			
			for(int ii = 0; ii < m_playListObjects.Length; ++ii)
			{
				GameObject target = m_playListObjects[ii];
				if(target == null)
				{
					continue;
				}
				// SetActive is only called when the state actually differs. Null entries are
				// skipped.
				if(target.activeSelf != playListExists)
				{
					target.SetActive(playListExists);
				}
			}
			
			for(int ii = 0; ii < m_normalObjects.Length; ++ii)
			{
				GameObject target = m_normalObjects[ii];
				if(target == null)
				{
					continue;
				}
				// This set gets the opposite state, so it is visible only when there is no play
				// list.
				if(target.activeSelf == playListExists)
				{
					target.SetActive(!playListExists);
				}
			}
		}

		public void ClearPlayList()
		{
			ExerciseManager.Instance.PlayListClear();
		}

		public void AbortPlayList()
		{
			// The list is cleared before the abort actions run, so those actions already see no
			// play list.
			ClearPlayList();
			ActionListManager.Execute(m_abortActions);
		}

		public void ContinuePlayList()
		{
			if(ExerciseManager.Instance.PlayListHasRemainingGames())
			{
				// The index is advanced before the current game is set from it, so the next game
				// is the one chosen.
				ExerciseManager.Instance.PlayListIncrementGame();
				ExerciseManager.Instance.PlayListSetCurrentGame();
				ActionListManager.Execute(m_continueActions);
			}
			else
			{
				ActionListManager.Execute(m_completeActions);
			}
		}
	}
}
