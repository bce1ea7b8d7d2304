using UnityEngine;

namespace ValedoHome
{
	public class GUIExercisePopupButton : MonoBehaviour
	{
		public GUIExercise exercise;
		
		/// <summary>
		/// The pressed position.
		/// </summary>
		private Vector3 pressedPosition;
		
		public void OnPress(bool pressed)
		{
			if(!pressed)
			{
				// Once released, show the information popup of the exercise
				if(Vector3.Distance(this.pressedPosition, this.transform.position) < 0.025f)
				{
					exercise.ShowExerciseInformationPopup();
				}
			}
			else
			{
				this.pressedPosition = this.transform.position;
			}
		}
	}
}
