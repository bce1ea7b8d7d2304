using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Combines the NGUIScrollList and UIPopupList together.
    /// 
    /// Has rolling text display (like the NGUIScrollList) +
    /// the click and scroll behaviour of the UIPopupList.
    /// 
    /// The NGUIScrollList is used for 2 main reasons:
    /// 1) UIPopupList does not wrap around the list of items
    /// 2) The item updates have been wrapped in layer clipping (set in m_scrollList variable)
    /// </summary>
    [AddComponentMenu("ValedoHome/UI/Generic/NGUIScrollListPopup")]
    public class NGUIScrollListPopup : MonoBehaviour
    {
        /// <summary>
        /// Reference to the actual scroll list
        /// </summary>
        public NGUIScrollList m_scrollList;
        /// <summary>
        /// Reference to the display label, this name is called for backwards compatibility
        /// </summary>
        public UILabel m_displayLabel;
        /// <summary>
        /// List of actions to perform when the list is shown
        /// </summary>
        public GameObject m_displayActions;
        /// <summary>
        /// List of actions to perform when the list is hidden
        /// </summary>
        public GameObject m_hideActions;
        /// <summary>
        /// Same as UIPopupList onChange, called for when the selected index is changed
        /// </summary>
        public List<EventDelegate> m_onChange = new List<EventDelegate>();

        [SerializeField]
        [Tooltip("Normalised value of scroll position")]
        private float m_initialScrollFraction;
        /// <summary>
        /// Allows the user to obtain the instance that triggered the callback.
        /// This is copied verbatim from UIPopupList.
        /// </summary>
        static public NGUIScrollListPopup current;

        /// <summary>
        /// Whether the list of items is currently being shown
        /// </summary>
        private bool m_displaying;
        /// <summary>
        /// The handle to the display and hide actions that are currently executing
        /// </summary>
        private ulong m_executingActions;

        /// <summary>
        /// Whether the list is currently open
        /// </summary>
        public bool isOpen { get { return m_displaying; } }
        /// <summary>
        /// Get or set the currently selected item by its index
        /// </summary>
        public int selectedIndex 
        {
            get
            {
                return m_scrollList != null ? m_scrollList.selectedIndex : -1;
            }
            set
            {
                if (m_scrollList != null)
                {
                    // The index is read back after the set, so listeners fire only when the stored
                    // index actually changes. Setting the current index again raises no event.
                    int originalIndex = m_scrollList.selectedIndex;
                    m_scrollList.selectedIndex = value;
                    int newIndex = m_scrollList.selectedIndex;
                    if (originalIndex != newIndex)
                    {
                        UpdateDisplay();

                        // current is non-null only while the callbacks run, so a handler can tell
                        // which popup raised the change.
                        current = this;
                        EventDelegate.Execute(m_onChange);
                        current = null;
                    }
                }
            }
        }
        /// <summary>
        /// Get or set the list of items
        /// </summary>
        public List<string> items 
        {
            get
            {
                // With no scroll list, a new empty list is returned each time, so adding to it
                // changes nothing.
                return m_scrollList != null ? m_scrollList.items : new List<string>();
            }
            set
            {
                if (m_scrollList != null)
                {
                    // Unlike selectedIndex, assigning items always fires onChange, even when the
                    // list is the same.
                    m_scrollList.items = value;

                    UpdateDisplay();

                    current = this;
                    EventDelegate.Execute(m_onChange);
                    current = null;
                }
            }
        }
        /// <summary>
        /// Get or set the value that represents the scroll position. The value is normalized [0,1].
        /// </summary>
        public float scrollFraction 
        {
            get
            {
                // If no scroll list is set or the list is not shown, return the cached initial scroll fraction
                if (m_scrollList == null || !m_displaying)
                {
                    // While hidden, the cached value is reported, because it is only pushed to the
                    // list when the list is shown.
                    return m_initialScrollFraction;
                }
                else
                {
                    return m_scrollList.scrollFraction;
                }
            }
            set 
            {
                // The value is kept within 0 to 1, so 1.4 becomes 1 and -0.2 becomes 0. It is
                // cached even with no scroll list, so it still applies once one exists.
                float clampedValue = Mathf.Clamp01(value);
                if (m_scrollList != null)
                {
                    m_scrollList.scrollFraction = clampedValue;
                }
                // Cache the value in the initial scroll fraction
                // so when the list is shown we can set the initial scroll position
                m_initialScrollFraction = clampedValue;
            }
        }
        /// <summary>
        /// Get or set whether the items are localised. Set this to false if we are
        /// to set the items in code.
        /// </summary>
        public bool localised
        {
            get
            {
                return m_scrollList != null ? m_scrollList.localised : false;
            }
            set
            {
                if (m_scrollList != null)
                {
                    m_scrollList.localised = value;

                    UpdateDisplay();
                }
            }
        }
        /// <summary>
        /// Get the text in the display label
        /// </summary>
        public string text 
        {
            get
            {
                return m_scrollList != null ? m_scrollList.text : string.Empty;
            }
        }
        
        protected virtual void OnEnable()
        {
            // Any running show or hide actions are cancelled and the hide actions are run, so an
            // enabled popup starts in the hidden state.
            ActionListManager.Cancel(m_executingActions);
            m_executingActions = 0;
            ActionListManager.Execute(m_hideActions, true, true);

            UpdateDisplay();

            if (m_scrollList != null)
            {
                // The handler is added here and removed in OnDisable, so each enable leaves
                // exactly one subscription.
                EventDelegate.Add(m_scrollList.m_onChange, OnScrollListChanged);
            }
        }
        protected virtual void OnDisable()
        {
            if (m_scrollList != null)
            {
                EventDelegate.Remove(m_scrollList.m_onChange, OnScrollListChanged);
            }
        }

        /// <summary>
        /// Updates the text in the display label
        /// </summary>
        private void UpdateDisplay()
        {
            if (m_displayLabel == null)
            {
                return;
            }
            string text = m_scrollList != null ? m_scrollList.text : string.Empty;
            // The label is only written when its text differs from the list's text.
            if (m_displayLabel.text != text)
            {
                m_displayLabel.text = text;
            }
        }

        /// <summary>
        /// Open the scroll list
        /// </summary>
        private void ShowScrollList()
        {
            m_displaying = true;
            // As a generic event handler this receives clicks anywhere while open, which lets
            // OnClick close the list on an outside click. Hiding removes the handler again.
            UICamera.AddGenericEventHandler(this);

            if (m_scrollList != null)
            {
                // The last cached position is restored, so reopening shows the list where it was
                // left.
                m_scrollList.scrollFraction = m_initialScrollFraction;
            }

            // The previous handle is cancelled first, so show and hide actions never run at the
            // same time. The new handle is kept for the next cancel.
            ActionListManager.Cancel(m_executingActions);
            m_executingActions = ActionListManager.Execute(m_displayActions, false, true);
        }
        /// <summary>
        /// Close the scroll list
        /// </summary>
        private void HideScrollList()
        {
            m_displaying = false;
            UICamera.RemoveGenericEventHandler(this);

            if (m_scrollList != null)
            {
                // Cache the scroll fraction value so if we display again we can set it back
                m_initialScrollFraction = m_scrollList.scrollFraction;
            }

            ActionListManager.Cancel(m_executingActions);
            m_executingActions = ActionListManager.Execute(m_hideActions, false, true);
        }
        private void OnClick()
        {
            if (UICamera.isGenericEvent)
            {
                // If the event is a generic event, check if its not on the list
                // if its not on the list close the list
                bool shouldClose = false;
                // A click inside this popup, the list or its scroll bar sets the flag, which
                // leaves the list open. Any other click, including one with no object, hides it.
                if (UICamera.genericEventObject != null)
                {
                    Transform trans = UICamera.genericEventObject.transform;
                    if (trans.IsChildOf(transform))
                    {
                        shouldClose = true;
                    }
                    else if (trans.IsChildOf(m_scrollList.transform))
                    {
                        shouldClose = true;
                    }
                    else if (m_scrollList.m_scrollBar != null && trans.IsChildOf(m_scrollList.m_scrollBar.transform))
                    {
                        shouldClose = true;
                    }
                }

                if (!shouldClose)
                {
                    HideScrollList();
                }
            }
            else // This is not a generic event we open or close the list
            {
                // A direct click on the popup toggles the list.
                if (m_displaying)
                {
                    HideScrollList();
                }
                else
                {
                    ShowScrollList();
                }
            }
        }
        /// <summary>
        /// Called when something is selected from the list
        /// </summary>
        private void OnScrollListChanged()
        {
            UpdateDisplay();

            // Choosing an item notifies listeners first and then closes the list.
            current = this;
            EventDelegate.Execute(m_onChange);
            current = null;

            if (m_displaying)
            {
                HideScrollList();
            }
        }
    }
}
