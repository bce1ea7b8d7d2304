using UnityEngine;

namespace ValedoHome
{
	/*
	 * For the exercise list. Different from the other
	 * GUIExercise object in that it will add an exercise
	 * to the list on OnPress
	 */
	public class GUIExerciseButton : GUIExercise
	{
		private bool m_IsTrial;		// To determine if it's the demonstation or not
		private PersonalPlanOverview m_WeeksOverview;
		
		/// <summary>
		/// Both early returns run before the press/release split, so in trial mode or for a past
		/// week no press position is stored and nothing is added.
		/// </summary>
		public override void OnPress(bool pressed)
		{	
			// User can't press it if it's the trial mode
			if( m_IsTrial == true )
				return;

			// Don't allow selection if previous week.
			if( m_WeeksOverview.SelectedWeek < PersonalPlanManager.Instance.GetCurrentWeekID() )
			{
				return;
			}

			if(!pressed)
			{
				// Once release (press end) then add it to the calendar list
				if(Vector3.Distance(this.pressedPosition, this.transform.position) < 0.025f)
				{
					// Adds only if the button moved less than 0.025 units between press and
					// release; a bigger move counts as a drag, not a tap.
					this.weeksOverview.AddExercise(this.group);
				}
			}
			else
			{
				// Press start stores the position that the release check measures against.
				this.pressedPosition = this.transform.position;
			}
		}

		public void Setup(ExerciseManager.ExerciseGroup group, int index, PersonalPlanOverview weeksOverview, bool trial)
		{
			this.m_WeeksOverview = weeksOverview;
			
			// Setup title
			title.text = ExerciseManager.Instance.GetExerciseName(group);

			// Setup icon color
			icon.color = ExerciseManager.Instance.GetExerciseColor(group);
			
			// For our trials, the icon colour needs to be different
			if( trial == true )
			{
				m_IsTrial = trial;

				icon.color = greyedOutColor;
			}

			string strIcon = ExerciseManager.Instance.GetExerciseIcon( group );

			exerciseSkippedIcon.spriteName = strIcon;

			

			// Local y is the index itself; for example, index 3 sits at y = 3 in the parent's
			// units.
			this.transform.localPosition = new Vector3(0, index, 0);
			
			// Store group
			this.group = group;
			
			// Calendar reference
			this.weeksOverview = weeksOverview;

			// Not selected initially
			this.IsSelected = false;
			
			// Initialize the subtitle
			InitializeSubtitle(group);
		}

		
		/// <summary>
		/// Add new GUIExerciseButton to user - basically instantiate this new object
		/// </summary>
		/// <returns> GUIExercise object.</returns>
		/// <param name="parent"> Parent transform of this GUIExercise object.</param>
		public GUIExerciseButton NewGUIExerciseButton(Transform parent)
		{
			// The name is copied so the clone drops Unity's "(Clone)" suffix. Reparenting keeps
			// the world transform, so scale and position are reset afterwards to sit at the
			// parent's origin at unit scale.
			GUIExerciseButton obj = Instantiate(this) as GUIExerciseButton;
			obj.name 							 = this.name;
			obj.transform.parent 				 = parent;
			obj.transform.localScale 			 = Vector3.one;
			obj.transform.localPosition			 = Vector3.zero;
			return obj;
		}
	}
}
