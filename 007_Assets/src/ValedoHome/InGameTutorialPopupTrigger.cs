/*
 * Decides popup visibility from the trigger's depth in front of the main camera, and only at
 * difficulty 0 or 1 outside cutscenes.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/InGame/Tutorial/InGameTutorialPopupTrigger")]
	public class InGameTutorialPopupTrigger : InGameTutorialPopupTriggerBase
	{
		[SerializeField]
		float m_showPopupDistance = 100f;
		[SerializeField]
		float m_hidePopupDistance = 5f;
		[SerializeField]
		[LocalizationKeyAttribute]
		string m_key = string.Empty;

		public override string GetLocalisationKey()
		{
			return m_key;
		}

		public override bool ShouldBeActive()
		{
			if (GameplayManager.Instance == null || GameplayManager.Instance.CurrentDifficulty > 1)
				return false;

			if (Player.Instance != null && Player.Instance.IsInCutscene)
				return false;

			// always use the camera for this trigger
			Vector3 tgtPos = Camera.main.WorldToScreenPoint(transform.position);

			if (!m_active)
			{
				if (tgtPos.z < m_showPopupDistance && Mathf.Abs(tgtPos.x) < Screen.width)
					return true;

				return false;
			}
			else
			{
				// Hysteresis: once shown, the popup stays up until the trigger is closer than
				// m_hidePopupDistance or beyond 110% of m_showPopupDistance, so with defaults it
				// appears under 100 units and hides under 5 or over 110.
				if (tgtPos.z < m_hidePopupDistance || tgtPos.z > m_showPopupDistance * 1.1f)
					return false;

				return true;
			}
		}
	}
}
