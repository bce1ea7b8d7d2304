/*
 * Builds a popup list of sensor component versions. On enable it clones the label template once
 * for each entry in SensorManager's version dictionary, stacking the clones upward. On disable it
 * destroys every child, so the next enable rebuilds the list from scratch.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Sensors/SensorAPIVersionPopUpManager")]
	
	public class SensorAPIVersionPopUpManager : MonoBehaviour
	{
		[SerializeField]
		private GameObject apiVersionTextItem;
		
		private void OnEnable ()
		{
			Dictionary<string, string> versionNumberDictionary = SensorManager.Instance.VersionDictionary;
			
			// Rows start at y = -0.3 and climb by 0.08, so the third entry lands at -0.14. These
			// are world positions because transform.position is set after parenting.
			float heightIncrease = 0.08f;
			float currentPosition = -0.3f;
			foreach (string currentName in versionNumberDictionary.Keys)
			{
				GameObject tempInstance = (GameObject)UnityEngine.Object.Instantiate(this.apiVersionTextItem);
				
				tempInstance.transform.parent = base.transform;
				
				tempInstance.transform.position = new Vector3(-1f, currentPosition, 0f);
				currentPosition += heightIncrease;
				
				tempInstance.transform.localScale = Vector3.one;
				
				tempInstance.GetComponent<UILabel>().text = currentName + "   v." + versionNumberDictionary[currentName];
			}
		}
		
		private void OnDisable ()
		{
			foreach (Transform childObject in base.transform)
			{
				GameObject.Destroy(childObject.gameObject);
			}
		}
	}
}
