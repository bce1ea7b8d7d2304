using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Supports generic dialog boxes with a title and message and any number of buttons
    /// that perform their action on close
    /// </summary>
    [AddComponentMenu("ValedoHome/UI/Generic/UIGenericDialog")]
    public class UIGenericDialog : MonoBehaviour
    {
        #region Data
        /// <summary>
        /// Used to specify the details of a button on the dialog
        /// </summary>
        [System.Serializable]
        public class ButtonInfo
        {
            /// <summary>
            /// The message on the button, so it normally can say close, ok or yes
            /// </summary>
            [LocalizationKey]
            public string m_message;

            /// <summary>
            /// This action will be called when the button on the dialog is pressed and the ExecuteButtonActions method is called
            /// </summary>
            public System.Action m_action;
            /// <summary>
            /// This action list will be performed when the button on the dialog is pressed and the ExecuteButtonActions method is called
            /// </summary>
            public GameObject m_actionList;

            /// <summary>
            /// The atlas that contains the sprite to use for the button
            /// </summary>
            public UIAtlas m_spriteAtlas;
            /// <summary>
            /// The sprite to use for the button
            /// </summary>
            public string m_sprite;

            /// <summary>
            /// Indicates whether the message value is localised or not
            /// </summary>
            public bool m_messageIsLocalised = true;
        }
        /// <summary>
        /// Used to specify the title or message on the generic dialog box
        /// </summary>
        [System.Serializable]
        public class DialogInfo
        {
            /// <summary>
            /// The title that appears at the top of the dialog, this can be a localised key if m_titleIsLocalised is set
            /// otherwise it will be the direct title that appears
            /// </summary>
            [LocalizationKey]
            public string m_title;
            /// <summary>
            /// The message that appears in the main body of the dialog, this can be a localised key if m_messageIsLocalised
            /// is set otherwise it will be the direct message that appears
            /// </summary>
            [LocalizationKey]
            public string m_message;

            /// <summary>
            /// The atlas used for the icon
            /// </summary>
            public UIAtlas m_spriteAtlas;
            /// <summary>
            /// The name of the sprite to use for the icon
            /// </summary>
            public string m_sprite;

            /// <summary>
            /// Gets or sets whether the title is a localised key or just text
            /// </summary>
            public bool m_titleIsLocalised = true;
            /// <summary>
            /// Gets or sets whether the message is a localised key or just text
            /// </summary>
            public bool m_messageIsLocalised = true;
        }
        #endregion
        /// <summary>
        /// A list of dialogs in the scene
        /// </summary>
        private static List<UIGenericDialog> ms_dialogs = new List<UIGenericDialog>();
        /// <summary>
        /// Shows a new dialog on screen, the dialog is chosen based on the number of buttons that requested otherwise
        /// it is just user changable settings
        /// </summary>
        /// <param name="dialogInfo">Details about the dialog to show</param>
        /// <param name="buttonInfo">An array of button details, one for each button that should be shown</param>
        public static void OpenNewDialog(DialogInfo dialogInfo, ButtonInfo[] buttonInfo)
        {
            // The first registered dialog whose button count equals buttonInfo.Length is used.
            // Dialogs register in Awake order, so a later dialog with the same count is never
            // chosen. buttonInfo must not be null.
            foreach (UIGenericDialog dialog in ms_dialogs)
            {
                if (dialog.m_buttonDetails.Length == buttonInfo.Length)
                {
                    dialog.Open(dialogInfo, buttonInfo);
                    return;
                }
            }

            // Couldnt find a matching dialog
            DebugHelpers.LogWarning("No dialog found with {0} buttons", buttonInfo.Length);
        }
        /// <summary>
        /// Opens this dialog if it has the correct details show it, this only happens from the static function above
        /// where there are enough details on the button
        /// </summary>
        /// <param name="dialogInfo">Details about the dialog to show</param>
        /// <param name="buttonInfo">An array of button details, one for each button that should be shown</param>
        private void Open(DialogInfo dialogInfo, ButtonInfo[] buttonInfo)
        {
            // If both title and message are not set and localised disable the key offset
            // otherwise set that key

            // Finish or clear none localised just set that text value
            m_buttonPressed = null;

            // Clearing the pressed button above means ExecuteButtonActions does nothing until a
            // button of this opening is pressed.
            if (m_title != null)
            {
                // A localised, non-empty title goes through UILocalize. Otherwise UILocalize is
                // disabled before the plain text is written, so it cannot replace that text. An
                // empty title with the localised flag takes this plain path.
                if (dialogInfo.m_titleIsLocalised && !string.IsNullOrEmpty(dialogInfo.m_title))
                {
                    m_title.key = dialogInfo.m_title;
                    m_title.enabled = true;
                }
                else
                {
                    m_title.enabled = false;
                    // The UILocalize object must also carry a UILabel.
                    m_title.GetComponent<UILabel>().text = dialogInfo.m_title;
                }
            }

            if (m_message != null)
            {
                if (dialogInfo.m_messageIsLocalised && !string.IsNullOrEmpty(dialogInfo.m_message))
                {
                    m_message.key = dialogInfo.m_message;
                    m_message.enabled = true;
                }
                else
                {
                    m_message.enabled = false;
                    m_message.GetComponent<UILabel>().text = dialogInfo.m_message;
                }
            }
            if (m_icon != null)
            {
                // The defaults cached in Awake are used when no icon is given, so an icon from an
                // earlier opening does not carry over.
                UIAtlas iconAtlas = dialogInfo.m_spriteAtlas != null ? dialogInfo.m_spriteAtlas : m_defaultIconAtlas;
                string iconSprite = string.IsNullOrEmpty(dialogInfo.m_sprite) ? m_defaultIcon : dialogInfo.m_sprite;
                m_icon.atlas = iconAtlas;
                m_icon.spriteName = iconSprite;

                UISpriteData atlasSprite = m_icon.GetAtlasSprite();
                // The width is scaled to keep the padded sprite's aspect at the current height.
                // For example, 60 wide with 2+2 padding is 64, and 30 high with 1+1 is 32, a ratio
                // of 2. A height of 40 then gives a width of 80.
                float width = atlasSprite.width + atlasSprite.paddingLeft + atlasSprite.paddingRight;
                float height = atlasSprite.height + atlasSprite.paddingTop + atlasSprite.paddingBottom;
                m_icon.width = Mathf.RoundToInt(m_icon.height * (width/height));
            }

            // buttonInfo is indexed with this dialog's button count. This relies on OpenNewDialog
            // having matched the two lengths.
            for (int buttonIndex = 0; buttonIndex < m_buttonDetails.Length; ++buttonIndex)
            {
                // ButtonDetails is a struct, so it is passed by ref to write into the array
                // element itself. Passed by value, the changes would be lost.
                InitButton(ref m_buttonDetails[buttonIndex], buttonInfo[buttonIndex]);
            }
            // The open actions start before m_open is set.
            ActionListManager.Execute(m_openActionList, false, true);
            m_open = true;
        }

        private void InitButton(ref ButtonDetails buttonDetails, ButtonInfo buttonInfo)
        {
            buttonDetails.m_actionList = buttonInfo.m_actionList;
            buttonDetails.m_action = buttonInfo.m_action;
            // Finish or clear none localised just set that text value
            if (buttonDetails.m_buttonText != null)
            {
                // These are the same localised and plain-text rules as the title. A button label
                // is needed on the UILocalize object.
                if (buttonInfo.m_messageIsLocalised && !string.IsNullOrEmpty(buttonInfo.m_message))
                {
                    buttonDetails.m_buttonText.key = buttonInfo.m_message;
                    buttonDetails.m_buttonText.enabled = true;
                }
                else
                {
                    buttonDetails.m_buttonText.enabled = false;
                    buttonDetails.m_buttonText.GetComponent<UILabel>().text = buttonInfo.m_message;
                }
            }
            if (buttonDetails.m_buttonSprite != null)
            {
                // This falls back to the button's sprite cached in Awake when no sprite or atlas
                // is given.
                UIAtlas buttonAtlas = buttonInfo.m_spriteAtlas != null ? buttonInfo.m_spriteAtlas : buttonDetails.m_defaultSpriteAtlas;
                string buttonSprite = string.IsNullOrEmpty(buttonInfo.m_sprite) ? buttonDetails.m_defaultSprite : buttonInfo.m_sprite;
                buttonDetails.m_buttonSprite.atlas = buttonAtlas;
                buttonDetails.m_buttonSprite.spriteName = buttonSprite;

                UISpriteData atlasSprite = buttonDetails.m_buttonSprite.GetAtlasSprite();
                float width = atlasSprite.width + atlasSprite.paddingLeft + atlasSprite.paddingRight;
                float height = atlasSprite.height + atlasSprite.paddingTop + atlasSprite.paddingBottom;
                buttonDetails.m_buttonSprite.width = Mathf.RoundToInt(buttonDetails.m_buttonSprite.height * (width/height));
            }
        }

        /// <summary>
        /// Called by all UIButtomMessage components in the dialog
        /// </summary>
        /// <param name="button">The specific button that was pressed</param>
        public void ButtonPressed(GameObject button)
        {
            // Only the pressed button is recorded here. Its actions run later, when
            // ExecuteButtonActions is called.
            m_open = false;
            ActionListManager.Execute(m_closeActionList, false, true);
            m_buttonPressed = button;
        }
        /// <summary>
        /// Performs the buttons actions, this is done seperately so that all actions for a dialog box can
        /// actually be performed for any overrides of the referenced actions
        /// </summary>
        public void ExecuteButtonActions()
        {
            foreach (ButtonDetails buttonDetail in m_buttonDetails)
            {
                // Only the first button matching the pressed object runs, with its delegate before
                // its action list. A null press matches no button.
                if (m_buttonPressed == buttonDetail.m_button)
                {
                    if (buttonDetail.m_action != null)
                    {
                        buttonDetail.m_action();
                    }

                    ActionListManager.Execute(buttonDetail.m_actionList, false, true);

                    break;
                }
            }
        }
        /// <summary>
        /// Called when the application needs to go to the title screen, this stops any dialog being shown
        /// and needing user input
        /// </summary>
        protected void OnKickToTitleScreen()
        {
            // Kick out any dialogs that need user input
            if (m_open)
            {
                // Passing null closes the dialog without recording a button, so no button's
                // actions run afterwards.
                ButtonPressed(null);
            }
        }
        /// <summary>
        /// A dialog can only be opened through OpenNewDialog after its Awake has registered it.
        /// </summary>
        protected virtual void Awake()
        {
            // Add self to list of dialogs
            ms_dialogs.Add(this);

            // Inactive children are included, so hidden buttons still count. Hierarchy order gives
            // each button the index it takes from buttonInfo.
            OnEventPerformActions[] buttons = gameObject.GetComponentsInChildren<OnEventPerformActions>(true);

            // Set up the default sprite names for all the components
            if (m_icon != null)
            {
                m_defaultIconAtlas = m_icon.atlas;
                m_defaultIcon = m_icon.spriteName;
            }
            else
            {
                m_defaultIconAtlas = null;
                m_defaultIcon = null;
            }

            // The number of buttons found here decides which OpenNewDialog calls can use this
            // dialog.
            m_buttonDetails = new ButtonDetails[buttons.Length];
            for (int index = 0; index < m_buttonDetails.Length; ++index)
            {
                m_buttonDetails[index].m_button = buttons[index].gameObject;
                m_buttonDetails[index].m_buttonText = m_buttonDetails[index].m_button.GetComponentInChildren<UILocalize>(true);

                // Need to makre sure we DONT ge the background, just the actul sprite
                // to ensure that is king'd we check that it has a UIAnchor attahced we dont
                // need this component for the background
                UISprite[] sprites = m_buttonDetails[index].m_button.GetComponentsInChildren<UISprite>(true);
                // Defaults are reset first. If no child sprite has a UIAnchor, m_buttonSprite
                // stays null and InitButton leaves the sprite alone.
                m_buttonDetails[index].m_defaultSpriteAtlas = null;
                m_buttonDetails[index].m_defaultSprite = null;
                foreach (UISprite sprite in sprites)
                {
                    if (sprite.gameObject.GetComponent<UIAnchor>() != null)
                    {
                        m_buttonDetails[index].m_buttonSprite = sprite;
                        m_buttonDetails[index].m_defaultSpriteAtlas = sprite.atlas;
                        m_buttonDetails[index].m_defaultSprite = sprite.spriteName;
                        break;
                    }
                }
            }
        }

        #region Data
        /// <summary>
        /// The UILocalize used for the title in the dialog
        /// </summary>
        [SerializeField]
        private UILocalize m_title;
        /// <summary>
        /// The UILocalize used for the message in the dialog 
        /// </summary>
        [SerializeField]
        private UILocalize m_message;
        /// <summary>
        /// The UISprite used for the icon in the dialog
        /// </summary>
        [SerializeField]
        private UISprite m_icon;

        /// <summary>
        /// The actions to perform when the dialog opens
        /// </summary>
        [SerializeField]
        private GameObject m_openActionList;
        /// <summary>
        /// The actions to perform when the dialog closes
        /// </summary>
        [SerializeField]
        private GameObject m_closeActionList;

        /// <summary>
        /// Cached details for each button on the dialog
        /// </summary>
        private ButtonDetails[] m_buttonDetails;
        /// <summary>
        /// The button we pressed
        /// </summary>
        private GameObject m_buttonPressed;
        /// <summary>
        /// The default atlas used by the icon, cached so the layout can be reset when a new dialog is opened
        /// </summary>
        private UIAtlas m_defaultIconAtlas;
        /// <summary>
        /// The default sprite used by the icon, cached so the layout can be reset when a new dialog is opened
        /// </summary>
        private string m_defaultIcon;

        /// <summary>
        /// Whether the dialog is open and active or closed
        /// </summary>
        private bool m_open;
        #endregion

        /// <summary>
        /// Stores all details needed about a button
        /// </summary>
        private struct ButtonDetails
        {
            /// <summary>
            /// The button container
            /// </summary>
            public GameObject m_button;
            /// <summary>
            /// Theb uttons UILocalize component
            /// </summary>
            public UILocalize m_buttonText;

            /// <summary>
            /// The UISprite used as the background of the button
            /// </summary>
            public UISprite m_buttonSprite;
            /// <summary>
            /// The default atlas for the button, this is the cached layout
            /// </summary>
            public UIAtlas m_defaultSpriteAtlas;
            /// <summary>
            /// The default sprite for the button, this is the cached layout
            /// </summary>
            public string m_defaultSprite;

            /// <summary>
            /// The optional action list to call when the button is pressed
            /// </summary>
            public GameObject m_actionList;
            /// <summary>
            /// The optional action to call when the button is pressed
            /// </summary>
            public System.Action m_action;
        }
    }
}
