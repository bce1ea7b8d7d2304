/*
 * Tints a UI widget according to a challenge state that other code pushes in through
 * SetChallengeActive. When the state is active, the inherited SetColour picks the colour; when it
 * is inactive, the fixed nonAcceptedColor is applied. The overridden Initialise and OnEnable do
 * nothing, so enabling this component does not recolour it.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Frontend/Exercises/ChallengePopulatorColouredWidget")]
    [RequireComponent(typeof(UIWidget))]
    public class ChallengePopulatorColouredWidget : VillageGroupColouredWidget
    {
        bool challengeIsActive = false;

        [SerializeField]
        private Color nonAcceptedColor = Color.white;

        public void SetChallengeActive(bool active)
        {
            challengeIsActive = active;

            // A change time of zero or less makes the inherited colouring apply at once.
            bool instant = (m_changeTime <= 0.0f);

            UpdateColor(instant);
        }

        protected override void Initialise()
        {
            // Do nothing, over-ride default startup behaviour
        }

        protected override void OnEnable()
        {
            // Do nothing, over-ride default enable behaviour
        }

        protected virtual void OnDisable()
        {
        }

        private void UpdateColor(bool instant)
        {
            // The widget is fetched on first use if it is still null; RequireComponent keeps a
            // UIWidget on this object.
            if (m_uiWidget == null)
            {
                m_uiWidget = GetComponent<UIWidget>();
            }

            if (challengeIsActive)
                SetColour(instant);
            else
            {
                m_uiWidget.color = nonAcceptedColor;
            }
        }


    }
}
