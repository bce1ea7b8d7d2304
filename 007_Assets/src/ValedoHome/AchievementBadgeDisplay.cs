using UnityEngine;
using System.Linq;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Frontend/Achievements/AchievementBadgeDisplay")]
	public class AchievementBadgeDisplay : MonoBehaviour
	{   
        //Quick reference to the achievement we are displaying (or null)
        private AchievementManager.Achievement m_achievement;

        //reference to unity objects, to be linked in the inspector
        [SerializeField]
        private UISprite m_icon; //sprite of the achievement. There will be two states, "unearned" (faded by progress) and "earned" (full colour)
        [SerializeField]
        private UISprite m_background; //sprite of the background showing partial achievement progress as a fill amount
        [SerializeField]
        private UISprite m_border; //Sprite of the border of the achievement badge
        [SerializeField]
        private GameObject m_shine; //shine effect that shows when you earn the achievement
        [SerializeField]
        private UILabel m_description; //Text label describing the achievement

        #region Base
        protected virtual void Start()
        {
            //call a function to setup the display of the sprites according to the achievement
            SetupBadge();
        }
        #endregion

        //this is called by the parent "AchievementCategoryDisplay", whenever we have to show a different achivement
        public void SetAchievement(AchievementManager.Achievement achievement)
        {
            // Children are toggled only when switching between no achievement and some
            // achievement, so repeated calls with non-null values leave child visibility alone.
            if (m_achievement == null && achievement != null)
            {
                EnableChildren(true);
            }

            if (m_achievement != null && achievement == null)
            {
                EnableChildren(false);
            }

            m_achievement = achievement;
            //call a function to setup the display of the sprites according to the achievement
            SetupBadge();
        }

        //handle setting up the display of the achievement badge
        private void SetupBadge()
        {
            // With no achievement the sprites keep their last state; hiding is done by
            // EnableChildren(false) in SetAchievement instead.
            if (m_achievement == null )
            {
                return;
            }

            //hide the shine by default
            m_shine.SetActive(false);
            // The border is reset to full alpha every time because the zero-progress branch dims
            // it and the same badge can be reused for another achievement.
            m_border.color = new Color(1,1,1,1);

            //setup the achievement icon
            m_icon.atlas = m_achievement.m_spriteAtlas;
            m_icon.spriteName = m_achievement.m_spriteName;

            //if the achievement has been earned, show the shine and set the icon to be full colour
            if (m_achievement.IsUnlockedCached)
            {
                m_shine.SetActive(true);
                m_icon.color = new Color(1,1,1,1);
                m_background.fillAmount = 1.0f;
            }
            else //otherwise we fill the background by our progress
            {
                m_background.fillAmount = m_achievement.ProgressCached;
                // Icon alpha maps progress 0..1 onto 0.5..1, e.g. progress 0.4 gives 0.5 + 0.2 =
                // 0.7, so an unearned icon is never drawn below half opacity.
                m_icon.color = new Color(1, 1, 1, ((0.5f + (m_achievement.ProgressCached*0.5f))));

                // Exact comparison, so only achievements with no progress at all get the dimmed
                // border.
                if (m_achievement.ProgressCached == 0.0f)
                {
                    m_border.color = new Color(1, 1, 1, 0.5f);
               }

            }

        }

        //called whenever the achievement badge is clicked
        private void OnClick()
        {
            if (m_achievement == null)
            {
                return;
            }

            //handle playing the click sound, just a one-liner thanks to our code utility classes
            string sound = NGUIAudioEvent.GetSoundOfType(NGUIAudioEvent.AudioType.Select);
            if (!string.IsNullOrEmpty(sound))
            {
                AudioController.Play(sound, 1.0f, 0.0f, 0.0f);
            }

            //show the achievement description
            m_description.text = Localization.Localize(m_achievement.m_description );

            // In debug builds a click also unlocks the achievement, and the broadcast lets other
            // listeners refresh from the changed profile.
            if (Debug.isDebugBuild)
            {
                m_achievement.m_debugUnlock = true;
                m_achievement.IsUnlockedCached = true;
                AchievementManager.Instance.AllowTesting = true;
                Global.BroadcastMessage("OnProfileChanged", false);
            }
        }

        //called by whenever the save profile is changed (i.e. on profile change, and on achievements clear)
        private void OnAchievementsCleared()
        {
            SetupBadge();
        }

        //hide or show all direct children
		private void EnableChildren( bool value )
		{
			// Only direct children are toggled; this GameObject itself stays active, so it keeps
			// receiving messages such as OnClick.
			for( int i = 0; i < transform.childCount; ++i )
				transform.GetChild( i ).gameObject.SetActive( value );
		}
    }
}
