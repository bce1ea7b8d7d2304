using UnityEngine;
using ValedoHome.Actions;

namespace ValedoHome
{
	/// <summary>
	/// The timeline of the jumping game: the coming jumps' indicators scroll towards the jump line at a fixed
	/// speed, so that each reaches it when its jump is due.
	/// </summary>
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/JumpingGameDisplay")]
	public class JumpingGameDisplay : MonoBehaviour
	{
		public GameObject m_displayRoot;
		public JumpingAvatarSpriteAnimator m_indicatorPrefab;
		public Transform m_indicatorParent;
		public float m_unitsPerSecond = 100.0f;
		public float m_jumpIndicatorLength = 20.0f;		// length of an indicator for a short squat
		[AutoSizeArrayByEnum(typeof(GameplayManager.JumpType))]
		public GameObject[] m_jumpStartedActionLists = new GameObject[4];

		public void Activate()
		{
			if (m_displayRoot != null)
			{
				m_displayRoot.SetActive(true);
			}
		}

		public float GetUnitsPerSecond()
		{
			return m_unitsPerSecond;
		}

		/// <summary>
		/// Long squats get a length of hold time × speed, so the bar takes the whole hold to cross
		/// the line. For example, 2 s at 100 units/s is 200 units. Short squats get the fixed
		/// m_jumpIndicatorLength.
		/// </summary>
		public JumpingAvatarSpriteAnimator CreateIndicator(bool longSquats, float squatWaitSeconds)
		{
			if (m_indicatorPrefab == null)
			{
				DebugHelpers.LogWarningContext("JumpingGameDisplay on \"{0}\" has no indicator prefab", this, gameObject.GetNameWithPath());
				return null;
			}
			// Without an indicator parent, the indicator goes under this object's transform.
			JumpingAvatarSpriteAnimator indicator = (JumpingAvatarSpriteAnimator)Instantiate(m_indicatorPrefab, m_indicatorParent != null ? m_indicatorParent : transform);
			indicator.SetLength(longSquats ? squatWaitSeconds * m_unitsPerSecond : m_jumpIndicatorLength);
			// The indicator starts hidden; SetTimeElapsed shows and places it once it falls inside
			// the window.
			indicator.gameObject.SetActive(false);
			return indicator;
		}

		public void JumpStarted(GameplayManager.JumpPointTiming timing, GameplayManager.JumpType type, float accuracy)
		{
			if (timing.m_indicator != null)
			{
				timing.m_indicator.ShowJump(type);
			}
			// An action list runs only for a jump type within the array that has a list assigned.
			if ((int)type < m_jumpStartedActionLists.Length && m_jumpStartedActionLists[(int)type] != null)
			{
				ActionListManager.Execute(m_jumpStartedActionLists[(int)type], false, false);
			}
			DebugHelpers.Log("Jump started: {0}, accuracy {1}", type, accuracy);
		}

		/// <summary>
		/// Places the indicators of the next count jumps after currentJumpIndex at their distance from the jump line; hides the others.
		/// </summary>
		public void SetTimeElapsed(float time, GameplayManager.JumpPointTiming[] timings, int currentJumpIndex, int count, bool longSquats)
		{
			for (int i = 0; i < timings.Length; ++i)
			{
				JumpingAvatarSpriteAnimator indicator = timings[i].m_indicator;
				if (indicator == null)
				{
					continue;
				}
				// This is the distance to the jump line. For example, a jump due at 5.0 s, at time
				// 4.5 s and 100 units/s, sits 50 units ahead; it goes negative once passed.
				float x = (timings[i].m_timeOffset - time) * m_unitsPerSecond;
				// an indicator stays until its whole length has crossed the line; a long squat's also while it is held
				bool visible = i > currentJumpIndex - (longSquats ? 1 : 0) && i <= currentJumpIndex + count && x + indicator.GetLength() >= 0.0f;
				indicator.gameObject.SetActive(visible);
				if (visible)
				{
					indicator.transform.localPosition = new Vector3(x, 0.0f, 0.0f);
				}
			}
		}
	}
}
