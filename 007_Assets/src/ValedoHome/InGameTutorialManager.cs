/*
 * Keeps one shared tutorial popup for the scene: triggers claim it through ActivatePopup and
 * release it through DeactivatePopup, and only one trigger can hold it at a time. Claiming sets
 * the localized text, runs the show action list and, while tutorials are visible, plays a
 * notification sound. The static Instance is set in Awake and cleared in OnDestroy only if it
 * still points here. OnDisplayInGameHUD moves the popup hider vertically between a game-type
 * offset and the hide offset, either snapping or tweening.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/InGame/Tutorial/InGameTutorialManager")]
	public class InGameTutorialManager : MonoBehaviour
	{
		public UILocalize m_popupText;
		public GameObject m_activatePopupActionList;
		public GameObject m_deactivatePopupActionList;
		public Transform m_popupHider;
		public float m_animateDuration = 0.5f;
		public iTween.EaseType m_animateEaseType = iTween.EaseType.easeOutBack;
		public float m_jumpingGameOffset = 0f;
		public float m_flyingGameOffset = 0f;
		public float m_hideOffset = 0f;

		private static InGameTutorialManager ms_instance;
		private InGameTutorialPopupTriggerBase m_currentPopupTrigger;
		private bool m_tutorialsVisible = true;

		protected virtual void Awake()
		{
			ms_instance = this;
		}

		protected virtual void OnDestroy()
		{
			if (ms_instance == this)
				ms_instance = null;
		}

		protected virtual void Start()
		{
			if (m_popupHider != null)
			{
				Vector3 pos = m_popupHider.localPosition;
				// Jumping games use m_jumpingGameOffset and every other game type uses
				// m_flyingGameOffset; only y changes, so x and z keep their scene values.
				pos.y = (ExerciseManager.Instance.CurrentExerciseModeData().m_gameType == ExerciseManager.GameType.Jumping) ? m_jumpingGameOffset : m_flyingGameOffset;
				m_popupHider.localPosition = pos;
			}
		}

		private void OnDisplayInGameHUD(bool display, bool immediate)
		{
			if (m_popupHider == null)
				return;

			// Recorded even when no popup is held, so that a later ActivatePopup or
			// DeactivatePopup knows whether to play its sound.
			m_tutorialsVisible = display;

			// Stop existing animations
			iTween.StopByType(m_popupHider.gameObject, "Move", false, false);

			if (display)
			{
				// With no popup held nothing is on screen, so the hider is snapped into place
				// instead of tweened.
				if (immediate || m_currentPopupTrigger == null)
				{
					Vector3 newPos = m_popupHider.localPosition;
					newPos.y = (ExerciseManager.Instance.CurrentExerciseModeData().m_gameType == ExerciseManager.GameType.Jumping) ? m_jumpingGameOffset : m_flyingGameOffset;
					m_popupHider.localPosition = newPos;
				}
				else
				{
					Vector3 newPos = m_popupHider.localPosition;
					newPos.y = (ExerciseManager.Instance.CurrentExerciseModeData().m_gameType == ExerciseManager.GameType.Jumping) ? m_jumpingGameOffset : m_flyingGameOffset;

					iTween.ArgumentData args = new iTween.ArgumentData(
						"position", newPos,
						"duration", m_animateDuration,
						"easetype", m_animateEaseType,
						"ignoretimescale", true,
						"islocal", true);
					iTween.MoveTo(m_popupHider.gameObject, args);
				}
			}
			else
			{
				if (immediate || m_currentPopupTrigger == null)
				{
					Vector3 newPos = m_popupHider.localPosition;
					newPos.y = m_hideOffset;
					m_popupHider.localPosition = newPos;
				}
				else
				{
					Vector3 newPos = m_popupHider.localPosition;
					newPos.y = m_hideOffset;

					// Same tween as the show case except for the hide offset and a 0.2 s delay;
					// ignoretimescale keeps it moving whatever the game's time scale is.
					iTween.ArgumentData args = new iTween.ArgumentData(
						"position", newPos,
						"duration", m_animateDuration,
						"easetype", m_animateEaseType,
						"ignoretimescale", true,
						"delay", 0.2f, // When hiding the HUD, wait a bit before moving the popup
						"islocal", true);
					iTween.MoveTo(m_popupHider.gameObject, args);
				}
			}
		}

		public static InGameTutorialManager Instance
		{
			get { return ms_instance; }
		}

		public bool ActivatePopup(InGameTutorialPopupTriggerBase trigger)
		{
			// First caller wins: while another trigger holds the popup this returns false and
			// changes nothing.
			if (m_currentPopupTrigger != null)
				return false;

			if (m_popupText != null)
			{
				m_popupText.key = trigger.GetLocalisationKey();
				m_popupText.Localize();
			}

			ActionListManager.Execute(m_activatePopupActionList, false, true);

			if (m_tutorialsVisible)
			{
				AudioController.Play("Change_Level_Notification");
			}

			m_currentPopupTrigger = trigger;

			return true;
		}

		public void DeactivatePopup(InGameTutorialPopupTriggerBase trigger)
		{
			// Only the holding trigger can release the popup; calls from any other trigger,
			// including one that ActivatePopup refused, are ignored.
			if (m_currentPopupTrigger != trigger)
				return;

			m_currentPopupTrigger = null;

			ActionListManager.Execute(m_deactivatePopupActionList, false, true);

			if (m_tutorialsVisible)
			{
				AudioController.Play("Change_Level_Notification");
			}
		}
	}
}
