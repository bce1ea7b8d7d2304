using UnityEngine;
using System.Linq;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Frontend/Achievements/RewardBadgeDisplay")]
    public class RewardBadgeDisplay : MonoBehaviour
    {
        /// <summary>
        /// Applied after MakePixelPerfect, so icons show at 65% of native size, e.g. a 100 px
        /// sprite appears 65 px wide.
        /// </summary>
        private const float RewardIconScale = 0.65f;

        //Quick reference to the reward we are displaying (or null)
        private RewardsManager.Reward m_reward;

        //reference to unity objects, to be linked in the inspector
        [SerializeField]
        private UISprite m_icon; //sprite of the reward. Shown black while locked and full colour once unlocked
        [SerializeField]
        private GameObject m_questionMark; //question mark shown over the icon while the reward is locked
        [SerializeField]
        private UILabel m_description; //Text label describing the reward

        #region Base
        protected virtual void Start()
        {
        }
        #endregion

        //called whenever we have to show a different reward
        public void SetReward(RewardsManager.Reward reward)
        {
            if (m_reward == null && reward != null)
            {
                EnableChildren(true);
            }

            if (m_reward != null && reward == null)
            {
                EnableChildren(false);
            }

            m_reward = reward;

            if(m_icon == null)
            {
                Debug.LogWarning("No icon set!");
            }

            // Without a question mark, setup stops here and the badge keeps its previous look.
            if(m_questionMark == null)
            {
                Debug.LogWarning("No questionmark set!");
                return;
            }

            //call a function to setup the display of the sprites according to the reward
            SetupBadge();
        }

        //handle setting up the display of the reward badge
        private void SetupBadge()
        {
            // A null reward hides the icon and question mark explicitly, on top of the children
            // hidden in SetReward.
            if (m_reward == null)
            {
                m_icon.gameObject.SetActive(false);
                m_questionMark.SetActive(false);
                return;
            }

            //setup the reward icon
            m_icon.atlas = m_reward.m_spriteAtlas;
            m_icon.spriteName = m_reward.m_spriteName;
            m_icon.MakePixelPerfect();
            m_icon.cachedTransform.localScale = Vector3.one * RewardIconScale;
            m_icon.gameObject.SetActive(true);
            // Every badge starts in the locked look, a black icon under a question mark, so a
            // reused badge never keeps an earlier unlocked state; the unlock check below overrides
            // it.
            m_icon.color = new Color(0, 0, 0, 1);
            m_questionMark.SetActive(true);

            //if the reward has been unlocked, hide the question mark and show the icon in full colour
            if (RewardsManager.Instance.IsUnlocked(m_reward.m_saveID))
            {
                m_icon.color = new Color(1, 1, 1, 1);
                m_questionMark.SetActive(false);
            }
        }

        //called whenever the reward badge is clicked
        private void OnClick()
        {
            if (m_reward == null)
            {
                return;
            }

            //handle playing the click sound, just a one-liner thanks to our code utility classes
            string sound = NGUIAudioEvent.GetSoundOfType(NGUIAudioEvent.AudioType.Select);
            if (!string.IsNullOrEmpty(sound))
            {
                AudioController.Play(sound, 1.0f, 0.0f, 0.0f);
            }

            //show the reward description
            if (RewardsManager.Instance.IsUnlocked(m_reward.m_saveID))
            {
                m_description.text = Localization.Localize(m_reward.m_description);
            }
            else
            {
                m_description.text = Localization.Localize("REWARD_HIDDEN");
            }
        }

        //called by whenever the save profile is changed (i.e. on profile change, and on achievements clear)
        private void OnAchievementsCleared()
        {
            SetupBadge();
        }

        //hide or show all direct children
        private void EnableChildren(bool value)
        {
            for (int i = 0; i < transform.childCount; ++i)
                transform.GetChild(i).gameObject.SetActive(value);
        }
    }
}
