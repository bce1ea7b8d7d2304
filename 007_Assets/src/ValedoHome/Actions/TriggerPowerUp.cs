using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome.Actions
{
	/// <summary>
	/// Sits on a power-up's object, which the player runs as an action list once the power-up is picked: triggers it.
	/// </summary>
	[AddComponentMenu("ValedoHome/Actions/Gameplay/TriggerPowerUp")]
	public class TriggerPowerUp : BaseAction
	{
		#region BaseAction
		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			// The power-up must sit on the same GameObject as this action.
			PowerUpBase powerUp = GetComponent<PowerUpBase>();
			if (powerUp == null)
			{
				DebugHelpers.LogWarningContext("TriggerPowerUp action on \"{0}\" has no power-up", this, gameObject.GetNameWithPath());
				return 0.0f;
			}

			powerUp.TriggerPowerUp();
			// Ends at once, whatever the power-up does afterwards.
			return 0.0f;
		}
		#endregion BaseAction
	}
}
