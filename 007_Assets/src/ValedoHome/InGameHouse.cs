/*
 * Sets up one village house from the active profile and plays the stack clip for its height. While
 * the group's unlock time is DateTime.MinValue and CheatUnlockAll is off, the stack is hidden and
 * the fence shown.
 */
using System;
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/NewGameCommon/InGameHouse")]
	public class InGameHouse : MonoBehaviour 
	{
		public ExerciseManager.ExerciseGroup m_exerciseGroup;
		public GameObject		m_lockedFence;
		public Animation		m_houseStack;
		
		protected virtual void Start()
		{
			SkinnedMeshRenderer skinnedMeshRenderer = ValedoUnityExtensions.GetComponentInChildren<SkinnedMeshRenderer>(m_houseStack, true);
			
			SaveProfile activeSaveProfile = SaveGameManager.Instance.ActiveSaveProfile;
			
			bool locked = activeSaveProfile.m_exercises.GetHouseUnlockTime(m_exerciseGroup).Equals(DateTime.MinValue);
			bool hideHouse = !activeSaveProfile.m_settings.CheatUnlockAll ? locked : false;
			
			skinnedMeshRenderer.enabled = !hideHouse;
			m_lockedFence.SetActive(hideHouse);
			
		
			int exerciseHeight = activeSaveProfile.m_exercises.GetHouseHeight(m_exerciseGroup);	
			
			// A height of 1 is replaced by the group's difficulty tier; height 3 plays clip
			// "level3".
			if (exerciseHeight == 1)
			{
				exerciseHeight = activeSaveProfile.m_exercises.CalculateDifficultyTier(m_exerciseGroup);
			}
			
			m_houseStack.Play(String.Format("level{0}", exerciseHeight));
			
		}
	}
}
