using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// One jump indicator of the jumping game display: an avatar sprite animated through its frames while the
	/// jump approaches, and a bar as long as the squat is held. Shows the result sprite once the jump started.
	/// </summary>
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/JumpingAvatarSpriteAnimator")]
	public class JumpingAvatarSpriteAnimator : MonoBehaviour
	{
		/// <summary>
		/// The sprite's name is swapped every frame while waiting for the jump, and once by
		/// ShowJump after it.
		/// </summary>
		public UISprite m_avatarSprite;
		public UISprite m_lengthBar;
		public string[] m_frameNames = new string[0];
		public float m_framesPerSecond = 10.0f;
		[AutoSizeArrayByEnum(typeof(GameplayManager.JumpType))]
		public string[] m_jumpTypeSpriteNames = new string[4];

		private float m_length;
		private float m_frameTime;
		private bool m_jumped;

		/// <summary>
		/// Length of the indicator in display units; the display moves it by GetUnitsPerSecond.
		/// </summary>
		public float GetLength()
		{
			return m_length;
		}

		public void SetLength(float length)
		{
			m_length = length;
			if (m_lengthBar != null)
			{
				// The bar width is an integer, so the length is rounded for display while m_length
				// keeps the exact value.
				m_lengthBar.width = Mathf.RoundToInt(length);
			}
		}

		public void ShowJump(GameplayManager.JumpType jumpType)
		{
			m_jumped = true;
			// A jump type past the end of the array, or one with an empty name, keeps the current
			// frame. m_jumped is still set, so the frame loop stops either way.
			if (m_avatarSprite != null && (int)jumpType < m_jumpTypeSpriteNames.Length && !string.IsNullOrEmpty(m_jumpTypeSpriteNames[(int)jumpType]))
			{
				m_avatarSprite.spriteName = m_jumpTypeSpriteNames[(int)jumpType];
			}
		}

		void Update()
		{
			if (m_jumped || m_avatarSprite == null || m_frameNames.Length == 0)
			{
				return;
			}
			m_frameTime += Time.deltaTime;
			// For example, at 10 frames per second, 0.35 s in gives frame 3. The modulo loops back
			// to the first frame.
			m_avatarSprite.spriteName = m_frameNames[(int)(m_frameTime * m_framesPerSecond) % m_frameNames.Length];
		}
	}
}
