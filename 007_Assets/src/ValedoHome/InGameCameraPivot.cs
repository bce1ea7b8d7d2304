/*
 * Turns this pivot, which holds the camera as a child, to face the centre of the current village
 * group's houses. The camera is widened and tilted as the tallest house found grows.
 */
using System;
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/NewGameCommon/InGameCameraPivot")]
	public class InGameCameraPivot : MonoBehaviour 
	{
		protected virtual void Start()
		{
			InGameHouse[] houses = HelperFunctions.FindAllComponentsOfType<InGameHouse>(true);
			Camera cameraComponent = GetComponentInChildren<Camera>();
			
			Vector3 vectorToCamera = Vector3.zero;
			vectorToCamera = transform.position - cameraComponent.transform.position;
			float cameraAngle = Mathf.Atan2(vectorToCamera.z, vectorToCamera.x);
				
			SaveProfile activeSaveProfile = SaveGameManager.Instance.ActiveSaveProfile;
			
			float currentHeight = 1.0f;        
			
			for (int i = 0, count = houses.Length; i < count; ++i)
			{ 
				int thisHeight = activeSaveProfile.m_exercises.GetHouseHeight(houses[i].m_exerciseGroup);
				
				currentHeight = Mathf.Max(currentHeight, thisHeight);
			}
			
			// Height 1 gives 0 and height 5 gives 1, with Lerp clamping beyond; height 3 gives
			// 0.5, a 31 degree field of view and pitch 356.
			float upperToMid = ((currentHeight-1)/4.0f); 
			 
			
			cameraComponent.fieldOfView = Mathf.Lerp(26.0f, 36.0f, upperToMid);
			Vector3 newAngle = cameraComponent.transform.localEulerAngles;
			newAngle.x = Mathf.Lerp(358.0f, 354.0f, upperToMid);
			cameraComponent.transform.localEulerAngles = newAngle;
			
			//Find the centre of the exercise groups on the relevant village group
			
			Transform[] groupHouseTransforms = new Transform[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];

			for (int i = 0, count = houses.Length; i < count; ++i)
			{ 
				// The enum's int value is the index, so it must be below the enum's member count;
				// a later house of the same group replaces an earlier one.
				groupHouseTransforms[(int)houses[i].m_exerciseGroup] = houses[i].transform;
			} 
			
			int noofExerciseGroups = ExerciseManager.Instance.GetNoofExerciseGroupsInCurrentVillageGroup();
			
			Vector3 averagePosition = new Vector3(0,0,0);
			int averageCount = 0;
			
			for (int i = 0; i < noofExerciseGroups; ++i)
			{
				ExerciseManager.ExerciseGroup exerciseGroup = ExerciseManager.Instance.GetExerciseGroupFromIndexInCurrentVillageGroup(i);
				
				Transform houseTransform = groupHouseTransforms[(int)exerciseGroup];
				
				if (houseTransform != null)
				{
					averagePosition+=houseTransform.position;
					averageCount++;
				}
			}
			
			// With one house the sum already is its position; with none the centre stays at the
			// origin.
			if (averageCount > 1)
			{
				averagePosition/=(float)averageCount;
			}
			
			Vector3 vectorToPivot = averagePosition-transform.position;
				
			float pivotAngle = Mathf.Atan2(vectorToPivot.z, vectorToPivot.x);
			
			// Yaw is the camera's XZ angle minus the centre's, in degrees, e.g. 90 and 30 give 60,
			// and the pivot keeps its x and z rotation.
			float yawToLook  = (cameraAngle - pivotAngle) * Mathf.Rad2Deg;
			
			
			transform.rotation = Quaternion.Euler(new Vector3(transform.eulerAngles.x, yawToLook, transform.eulerAngles.z));
			
			
		}
	}
}
