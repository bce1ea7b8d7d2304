/*
 * Fills the attached label with a sensor API version string when the component is enabled. The
 * text depends on apiComponentTypeLabel, but the five options other than iOSLibrary all show the
 * same SensorManager.Version. iOSLibrary shows "N/A", and the label is emptied when no
 * SensorManager instance exists.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Sensors/SensorAPIVersionNumber")]
	
	[RequireComponent(typeof(UILabel))]
	
	public class SensorAPIVersionNumber : MonoBehaviour
	{
		public enum SensorAPIComponentType
		{
			KinematicMath,
			IMUSensorAPI,
			Infrastructure,
			SensorControl,
			Facade,
			iOSLibrary
		}
		
		public SensorAPIVersionNumber.SensorAPIComponentType apiComponentTypeLabel;
		
		/// <summary>
		/// Runs on each enable, so the text is refreshed whenever the object is shown again but is
		/// not kept updated while it stays visible.
		/// </summary>
		protected virtual void OnEnable ()
		{
			UILabel currentLabel = base.GetComponent<UILabel>();
			if (currentLabel != null)
			{
				if (SensorManager.Instance != null)
				{
					switch (this.apiComponentTypeLabel)
					{
				
					case SensorAPIComponentType.KinematicMath:
						currentLabel.text = SensorManager.Instance.Version;
						break;
					
					case SensorAPIComponentType.IMUSensorAPI:
						currentLabel.text = SensorManager.Instance.Version;
						break;
					
					case SensorAPIComponentType.Infrastructure:
						currentLabel.text = SensorManager.Instance.Version;
						break;
					
					case SensorAPIComponentType.SensorControl:
						currentLabel.text = SensorManager.Instance.Version;
						break;
					
					case SensorAPIComponentType.Facade:
						currentLabel.text = SensorManager.Instance.Version;
						break;
					
					case SensorAPIComponentType.iOSLibrary:
						currentLabel.text = "N/A";
						break;
					}
				}
				else
				{
					currentLabel.text = string.Empty;
				}
			}
		}
	}
}
