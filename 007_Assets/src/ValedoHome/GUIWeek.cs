/*
 * A tappable week tile in the personal plan's week strip, which reports taps to the
 * PersonalPlanOverview passed to Setup, so Setup must run before any press. A Normal tile shows
 * its one-based week number, or a checkmark once that week is completed, and selects its week when
 * tapped. Any other kind asks the overview to add a week instead. Activate and EnableEditMode
 * recolor the body and selection sprites from the remembered active flag and whether the plan has
 * started. EnableEditMode also swaps colliders and shows the delete button, but only for weeks
 * after the current week.
 */
using UnityEngine;

namespace ValedoHome
{
    // This class represents the GUI for a week
    public class GUIWeek : MonoBehaviour
    {
    	/// <summary>
    	/// Setup's three-argument overload overwrites this default. A non-Normal tile skips
    	/// Activate and Select, and a tap on it adds a week.
    	/// </summary>
    	[SerializeField]
    	private GUIWeekType weekType = GUIWeekType.Normal;
    	
        [SerializeField]
        private UISprite week;

    	[SerializeField]
        private UISprite weekBody;
    	
    	[SerializeField]
        private UISprite weekSelected;

    	[SerializeField]
        private UILabel weekLabel;

    	[SerializeField]
    	private UICenterOnChild uiCenterOnChild;
    	
    	[SerializeField]
    	private UISprite checkmarkSprite;
    	
        [SerializeField]
        private GameObject activeWeekContainer;

        [SerializeField]
        private GameObject deleteButton;

        [SerializeField]
        private Collider normalCollider;

        [SerializeField]
        private Collider editModeCollider;

        [SerializeField]
        private Color normalColor;
        
        [SerializeField]
        private Color activeColor;
        
        [SerializeField]
        private Color editModeColor;
        
        /// <summary>
        /// Zero-based index: index 0 is labelled "1". It is compared against PersonalPlanManager's
        /// current week ID.
        /// </summary>
        private int weekIndex;
        private PersonalPlanOverview weeksOverview;
        /// <summary>
        /// World position at press-down, compared at release to tell a tap from a drag of the
        /// scrolling strip.
        /// </summary>
        private Vector3 pressedPosition;
		
		/// <summary>
		/// Kept so that leaving edit mode can restore the right colors through Activate.
		/// </summary>
		private bool isTheActiveWeek = false;
		
		public GUIWeekType WeekType
		{
			get { return weekType; }
		}
		
        /// <summary>
        /// Receives true on press-down and false on release. A release counts as a tap only if the
        /// tile moved less than 0.025 units since press-down, so a drag of 0.03 is ignored.
        /// </summary>
        public void OnPress(bool pressed)
        {
			if (!pressed)
			{
				// Ignore presses if previous position is to far away
				if (Vector3.Distance(pressedPosition, transform.position) < 0.025f)
				{
				    if (weekType == GUIWeekType.Normal)
				    {
				        weeksOverview.SelectWeek(weekIndex, true);
				    }
				    else
				    {
				        weeksOverview.AddWeek();
				    }
				}
			}
			else
			{
				pressedPosition = transform.position;
			}
        }

        /// <summary>
        /// A week gets the active color only when it is active and the plan has started. An active
        /// week in an unstarted plan looks like any other.
        /// </summary>
        public void Activate(bool active)
        {
			if (weekType != GUIWeekType.Normal)
			{
				return;
			}
			
			if (active && PersonalPlanManager.Instance.HasPlanStarted())
            {
				weekBody.color = activeColor;
				weekSelected.color = activeColor;
            }
            else
            {
				weekBody.color = normalColor;
				weekSelected.color = normalColor;
            }
            
            // The flag is stored even when the plan hasn't started, so the colors follow as soon
            // as it has.
            isTheActiveWeek = active;
            
            if (isTheActiveWeek && PersonalPlanManager.Instance.HasPlanStarted())
            {
            	activeWeekContainer.SetActive(true);
            }
            else
            {
            	activeWeekContainer.SetActive(false);
            }
        }

        public void Select(bool selected)
        {
			if (weekType != GUIWeekType.Normal)
			{
				return;
			}
			
            weekSelected.gameObject.SetActive(selected);
        }
        
        /// <summary>
        /// With edit mode on, an active week of a started plan keeps its active color and every
        /// other week turns the edit color. With edit mode off, Activate restores the right color.
        /// </summary>
        public void EnableEditMode(bool enabled)
        {
			if (enabled)
			{
				if (isTheActiveWeek && PersonalPlanManager.Instance.HasPlanStarted())
				{
					// Active week has plan started, don't change color
					weekBody.color = activeColor;
					weekSelected.color = activeColor;
				}
				else
				{
					weekBody.color = editModeColor;
					weekSelected.color = editModeColor;
				}
			}
			else
			{
				// The week has an active color, normal color or edit mode color, set it back to normal
				Activate(isTheActiveWeek);
			}

            // Weeks up to and including the current week ID keep the normal collider and no delete
            // button. Later weeks switch; for example, with current week 2, week 3 gets the edit
            // collider and delete button.
            if (weekIndex <= PersonalPlanManager.Instance.GetCurrentWeekID())
            {
                normalCollider.enabled = true;
                editModeCollider.enabled = false;
                deleteButton.SetActive(false);

            }
            else
            {
                normalCollider.enabled = !enabled;
                editModeCollider.enabled = enabled;
                deleteButton.SetActive(enabled);
            }
        }
        
		/// <summary>
		/// The type is set before delegating, because the other overload branches on weekType.
		/// </summary>
		public void Setup(int weekIndex, PersonalPlanOverview overview, GUIWeekType type)
		{
			this.weekType = type;
			
			Setup(weekIndex, overview);
		}
		
		public void Setup(int weekIndex, PersonalPlanOverview overview)
		{
			this.weeksOverview = overview;
			this.weekIndex = weekIndex;
			
            if (weekType == GUIWeekType.Normal)
            {
                if (PersonalPlanManager.Instance.IsWeekCompleted(weekIndex))
                {
                    weekLabel.gameObject.SetActive(false);
                    checkmarkSprite.gameObject.SetActive(true);
                }
                else
                {
                    weekLabel.gameObject.SetActive(true);
                    checkmarkSprite.gameObject.SetActive(false);
                    weekLabel.text = (weekIndex + 1).ToString();
                }
            }

		    // Every Setup leaves the tile inactive and selected, so the caller has to reapply the
		    // active and selected state afterwards.
		    Activate(false);
            Select(true);
		}

        /// <summary>
        /// Delete the week.
        /// </summary>
        public void DeleteButton()
        {
            // Only asks the overview to confirm; the week's index goes along so the popup can
            // delete this week.
            weeksOverview.ShowDeleteWeekPopup(weekIndex);
        }

        /// <summary>
        /// Focus this object for center on child ui script.
        /// </summary>
		public void Focus()
		{
			// The centering component is optional, so a tile without one simply doesn't recenter.
			if(uiCenterOnChild != null)
			{
				uiCenterOnChild.Recenter();
			}
		}

        /// <summary>
        /// Clones this tile and keeps its name without Unity's "(Clone)" suffix. It puts the copy
        /// under the parent with unit scale at the local origin; the copy still needs Setup.
        /// </summary>
        public GUIWeek NewGUIWeek(Transform parent)
        {
            GUIWeek newWeek = Instantiate(this) as GUIWeek;
            newWeek.name = name;
            newWeek.transform.parent = parent;
            newWeek.transform.localScale = Vector3.one;
            newWeek.transform.localPosition = Vector3.zero;
            return newWeek;
        }
    }
}
