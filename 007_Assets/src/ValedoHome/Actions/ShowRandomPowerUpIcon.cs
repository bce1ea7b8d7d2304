using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome.Actions
{
	/// <summary>
	/// Starts the player's power-up roulette: the sprite cycles through the power-up icons for the given time, then the
	/// player picks a power-up and runs it. Lasts as long as the roulette.
	/// </summary>
	[AddComponentMenu("ValedoHome/Actions/Gameplay/ShowRandomPowerUpIcon")]
	public class ShowRandomPowerUpIcon : BaseAction
	{
		//Fields
		public UISprite m_image;
		public float m_time = 2.0f;
		public int m_numOfImages = 10;

		#region BaseAction
		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			if (Player.Instance == null)
			{
				DebugHelpers.LogWarningContext("ShowRandomPowerUpIcon action on \"{0}\" has no player", this, gameObject.GetNameWithPath());
				return 0.0f;
			}

			// The player runs the roulette; this action only starts it.
			Player.Instance.ShowRandomPowerUpIcon(m_image, m_time, m_numOfImages);
			// The list waits for the roulette's length. In instant mode the manager ignores this
			// duration.
			return m_time;
		}
		#endregion BaseAction
	}
}
