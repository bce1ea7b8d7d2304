/*
 * Shows a vertically scrolling NGUI list of strings by cloning a template GameObject
 * (m_normalRoot) once per item and placing each clone from a shared scroll offset. An optional
 * second template (m_selectedRoot) is laid over the selected entry. Input comes through an
 * invisible full-panel sprite made in Start; its press handler hit-tests the pointer against
 * cached entry and collider bounds, forwards OnPress, OnClick and OnInput to the matched child,
 * and changes the selection. Dragging, velocity decay in Update, the optional UIScrollBar and
 * selection-following all move m_scrollOffset, which stays within 0..m_scrollHeight. Most display
 * work waits until CreateDisplayData sets m_created. Listeners run with the static current set to
 * this instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ValedoHome;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Generic/NGUIScrollList")]
    [RequireComponent(typeof(UIPanel))]
    public class NGUIScrollList : MonoBehaviour
    {
        /// <summary>
        /// Item strings in display order; when m_localised is set each one is passed to
        /// Localization.Localize as a key before it is shown.
        /// </summary>
        [SerializeField]
        List<string> m_items = new List<string>();

        /// <summary>
        /// Stored selection; -1 means none, and a stale out-of-range value is tolerated because
        /// readers go through IsSelectionValid.
        /// </summary>
        [SerializeField]
        int m_selectedItemIndex = 0;

        [SerializeField]
        bool m_localised = false;


        /// <summary>
        /// The setter compares old and new contents by joining each list into lines, so assigning
        /// an equal list rebuilds nothing and fires no event; null is treated as an empty list.
        /// </summary>
        public List<string> items
        {
            get { return m_items; }
            set
            {
                if (value == null) value = new List<string>();

                StringBuilder sb = new StringBuilder();
                foreach (string item in m_items) sb.AppendLine(item);

                string sourceString = sb.ToString();

                sb = new StringBuilder();
                foreach (string item in value) sb.AppendLine(item);

                string comparisonString = sb.ToString();
                if (sourceString != comparisonString)
                {
                    // The selection follows its text rather than its index: old ["A","B","C"] with
                    // index 1 ("B") replaced by ["B","C"] gives newText "C", so the index becomes
                    // IndexOf("B") = 0, or -1 if the text is gone.
                    string oldText = !IsSelectionValid() ? null : m_items[selectedIndex];

                    m_items = value;

                    string newText = !IsSelectionValid() ? null : m_items[selectedIndex];
                    if (newText != oldText)
                    {
                        // With no old selection but a valid index in the new list, the texts
                        // differ and the selection is cleared rather than kept.
                        if (oldText == null)
                        {
                            m_selectedItemIndex = -1;
                        }
                        else
                        {
                            m_selectedItemIndex = m_items.IndexOf(oldText);
                        }
                    }

                    // Before Start there is nothing to rebuild; Start's own CreateDisplayData will
                    // use the new list.
                    if (m_started)
                    {
                        CreateDisplayData();
                        UpdateScrollBarSize();
                        UpdateDisplay();
                    }

                    // m_onChange fires for any content change, even when the selection itself did
                    // not move.
                    current = this;
                    EventDelegate.Execute(m_onChange);
                    current = null;
                }
            }
        }

        public int selectedIndex
        {
            // Reports -1 for a stored index that is out of range for the current list.
            get { return !IsSelectionValid() ? -1 : m_selectedItemIndex; }
            set
            {
                // Compares against the raw stored value; an out-of-range value is stored as -1.
                // Unlike SetSelection, this ignores m_allowUserDeselection, plays no sounds and
                // fires m_onChange even when both old and new end up as -1.
                if (m_selectedItemIndex != value)
                {
                    m_selectedItemIndex = (value < 0 || value >= m_items.Count) ? -1 : value;

                    if (m_created)
                    {
                        // Scrolls just enough to bring the new selection into view, but only once
                        // clones exist.
                        DisplaySelectionInScroll(false);
                    }

                    UpdateDisplay();

                    current = this;
                    EventDelegate.Execute(m_onChange);
                    current = null;
                }
            }
        }

        public float scrollFraction
        {
            get
            {
                // Before creation the pending value is returned, which defaults to -1, meaning
                // "show the selection" rather than a position.
                if (!m_created)
                {
                    return m_initialScrollFraction;
                }

                // Content that fits the clip area has zero scroll height, so the fraction is
                // reported as 0 instead of dividing by zero.
                return (m_scrollHeight > 0.0f) ? (m_scrollOffset / m_scrollHeight) : 0;
            }
            set
            {
                if (m_created)
                {
                    // Once built, the fraction is clamped to 0..1 and scaled, e.g. 0.25 of a
                    // 200-unit scroll height gives offset 50.
                    SetScrollOffset(Mathf.Clamp01(value) * m_scrollHeight, true);
                }
                else
                {
                    // Before creation negatives are kept, down to -1, so CreateDisplayData can
                    // pick scrolling to the selection instead of a fixed fraction.
                    m_initialScrollFraction = Mathf.Clamp(value, -1.0f, 1.0f);
                }
            }
        }

        public bool localised
        {
            get { return m_localised; }
            set
            {
                if (m_localised != value)
                {
                    m_localised = value;
                    // Relabels every entry at once; positions are recomputed as well.
                    UpdateDisplay();
                }
            }
        }

        public string text
        {
            // Gives the shown (possibly localised) string of the selection, or an empty string
            // when nothing valid is selected.
            get { return IsSelectionValid() ? (!m_localised ? m_items[m_selectedItemIndex] : Localization.Localize(m_items[m_selectedItemIndex])) : string.Empty; }
        }

        public IEnumerable<GameObject> displayEntries
        {
            // Lazily walks the clone array live at enumeration time; it yields the clones, never
            // the templates.
            get
            {
                int noofEntries = m_displayEntries.Length;
                for (int entryIndex = 0; entryIndex < noofEntries; entryIndex++)
                {
                    yield return m_displayEntries[entryIndex].m_root;
                }
            }
        }


        /// <summary>
        /// Returns false when nothing was built, so CreateDisplayData knows whether there is a live
        /// scroll position worth keeping.
        /// </summary>
        private bool DestroyDisplayData()
        {
            if (!m_created)
            {
                return false;
            }

            int noofEntries = m_displayEntries.Length;
            for (int entryIndex = 0; entryIndex < noofEntries; entryIndex++)
            {
                m_displayEntries[entryIndex].m_label = null;
                m_displayEntries[entryIndex].m_rootTransform = null;
                // Each clone is destroyed immediately, so no stale entries linger for the rest of
                // the frame while new ones are built.
                NGUITools.DestroyImmediate(m_displayEntries[entryIndex].m_root);
                m_displayEntries[entryIndex].m_root = null;
                m_displayEntries[entryIndex] = null;
            }
            m_displayEntries = new DisplayEntry[0];
            m_normalColliders = new List<ColliderReference>();

            // Puts the selected template back where it started relative to the normal template,
            // and re-enables the colliders CreateDisplayData turned off on it.
            if (m_selectedRoot != null)
            {
                m_selectedRoot.transform.localPosition = m_normalRoot.transform.localPosition + m_selectedOffset;
                foreach (ColliderReference reference in m_selectedColliders)
                {
                    reference.m_sourceCollider.enabled = true;
                }
            }

            // m_onDeleted runs while m_created is still true; it is cleared afterwards.
            current = this;
            EventDelegate.Execute(m_onDeleted);
            current = null;

            m_created = false;

            return true;
        }

        private void CreateDisplayData()
        {
            // The fraction is read while the clones still exist; after destruction m_created is
            // false, so the setter stores it as the pending initial fraction. Offset 50 of height
            // 200 becomes 0.25, which on a 400-unit rebuild restores offset 100.
            float oldScroll = scrollFraction;

            if (DestroyDisplayData())
            {
                scrollFraction = oldScroll;
            }

            m_panel = GetComponent<UIPanel>();

            // Without a template m_created stays false, so every display, scroll and input method
            // early-outs.
            if (m_normalRoot == null)
            {
                // Early out
                return;
            }

            if (m_selectedRoot == m_normalRoot)
            {
                // If they're the same we don't want two
                m_selectedRoot = null;
            }

            // Entry height is the template's height in panel space plus the separation, e.g. 30 +
            // 4 = 34.
            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(transform, m_normalRoot.transform);

            m_entryHeight = bounds.size.y + m_verticalSeparation;

            Transform entryRootTransform = m_normalRoot.transform;
            // Entry bounds are stored relative to the template's own world position with z
            // flattened, so a press can be tested by subtracting any clone's world position from
            // the hit point.
            m_normalEntryBounds = NGUIMath.CalculateAbsoluteWidgetBounds(entryRootTransform);

            Vector3 max = m_normalEntryBounds.max - entryRootTransform.position;
            max.z = 0;
            m_normalEntryBounds.max = max;

            Vector3 min = m_normalEntryBounds.min - entryRootTransform.position;
            min.z = 0;
            m_normalEntryBounds.min = min;

            if (m_selectedRoot != null)
            {
                entryRootTransform = m_selectedRoot.transform;
                m_selectedEntryBounds = NGUIMath.CalculateAbsoluteWidgetBounds(entryRootTransform);

                max = m_selectedEntryBounds.max - entryRootTransform.position;
                max.z = 0;
                m_selectedEntryBounds.max = max;

                min = m_selectedEntryBounds.min - entryRootTransform.position;
                min.z = 0;
                m_selectedEntryBounds.min = min;
            }

            // The template's top edge in panel space minus half the clip height, e.g. top at 100
            // with clip height 200 gives 0; it trims the scroll height below.
            float halfEntry2d = bounds.max.y - m_panel.clipRange.w * 0.5f;

            {
                // Roughly how many entries fit, e.g. 200 / 34 = 5.88, rounded to 6 and capped at
                // the item count; it is only used for the scroll bar thumb size.
                int noofDisplayed = Mathf.RoundToInt(m_panel.clipRange.w / m_entryHeight);
                noofDisplayed = Mathf.Max(noofDisplayed, 0);

                m_noofDisplayedItems = Mathf.Min(noofDisplayed, m_items.Count);
                // Scrollable distance: all entries minus the trailing separation, the template's
                // top inset twice and the visible height. With 10 items, 34 per entry, separation
                // 4, inset 0 and clip 200 it is 340 - 4 - 0 - 200 = 136; with 4 items it goes
                // negative and clamps to 0, so nothing scrolls.
                m_scrollHeight = m_entryHeight * m_items.Count - m_verticalSeparation - 2 * halfEntry2d - m_panel.clipRange.w;
                m_scrollHeight = Mathf.Max(m_scrollHeight, 0);

                // Build a reference list for all colliders that can be interacted with in the normal root (not selected) object
                RecursiveCreateColliderGraph(m_normalColliders, m_normalRoot.transform, m_normalRoot.transform, new int[0]);

                int noofEntries = m_items.Count;

                // Add display data
                m_displayEntries = new DisplayEntry[noofEntries];
                for (int entryIndex = 0; entryIndex < noofEntries; entryIndex++)
                {
                    // Every clone's colliders are removed, so presses are resolved through the
                    // collider graph recorded from the template instead of by raycasts.
                    GameObject rootEntry = Instantiate(m_normalRoot) as GameObject;

                    {
                        foreach (Collider collider in rootEntry.GetComponentsInChildren<Collider>(true))
                        {
                            // Don't want selectable items to interact with raycasts surprisingly!
                            NGUITools.DestroyImmediate(collider);
                        }
                    }

                    // After re-parenting, scale and rotation are copied from the template; the
                    // position is set later by UpdateDisplay from the scroll offset.
                    rootEntry.transform.parent = transform;
                    rootEntry.transform.localScale = m_normalRoot.transform.localScale;
                    rootEntry.transform.localRotation = m_normalRoot.transform.localRotation;
                    rootEntry.SetActive(true);

                    DisplayEntry newEntry = new DisplayEntry();
                    newEntry.m_root = rootEntry;
                    newEntry.m_rootTransform = rootEntry.transform;
                    // With m_ignoreLabel set, no label is kept and UpdateDisplay leaves the
                    // clone's text alone.
                    newEntry.m_label = !m_ignoreLabel ? rootEntry.GetComponentInChildren<UILabel>(true) : null;

                    m_displayEntries[entryIndex] = newEntry;
                }

                if (m_selectedRoot != null)
                {
                    // Keeps the selected template's placement relative to the normal template, so
                    // UpdateDisplay can lay it over whichever clone is selected.
                    m_selectedOffset = m_selectedRoot.transform.localPosition - m_normalRoot.transform.localPosition;
                    m_selectedLabel = m_selectedRoot.GetComponentInChildren<UILabel>(true);

                    // Build a reference list for all colliders that can be interacted with in the selected root
                    RecursiveCreateColliderGraph(m_selectedColliders, m_selectedRoot.transform, m_selectedRoot.transform, new int[0]);

                    // Disable all the colliders, as we clone the elements we will reenable and the colliders are duplicated
                    Collider[] colliders = m_selectedRoot.GetComponentsInChildren<Collider>(true);
                    // The graph only records enabled colliders, so it has to be built before this
                    // loop; DestroyDisplayData turns them back on.
                    foreach (Collider collider in colliders)
                    {
                        collider.enabled = false;
                    }
                }

                // The template is hidden only after it has been measured and cloned.
                m_normalRoot.SetActive(false);

                // Must be set before scrolling, since SetScrollOffset does nothing while m_created
                // is false.
                m_created = true;
                // A pending fraction of 0 or more is applied as a position; a negative one scrolls
                // to the selection instead.
                if (m_initialScrollFraction >= 0.0f)
                {
                    SetScrollOffset(m_initialScrollFraction * m_scrollHeight, true);
                }
                else
                {
                    DisplaySelectionInScroll(true);
                }

                // Listeners see current set to this list only for the duration of the call.
                current = this;
                EventDelegate.Execute(m_onCreated);
                current = null;
            }
        }

        /// <summary>
        /// Depth-first walk that records each enabled BoxCollider with its bounds relative to the
        /// root's world position and the child-index path from the root. A path of [2,0] means
        /// root.GetChild(2).GetChild(0), which the press handler replays on a clone with the same
        /// hierarchy.
        /// </summary>
        private void RecursiveCreateColliderGraph(List<ColliderReference> colliderList, Transform rootTransform, Transform transform, int[] indexGraph)
        {
            BoxCollider collider = transform.GetComponent<BoxCollider>();
            if (collider != null && collider.enabled)
            {
                ColliderReference newReference = new ColliderReference();
                newReference.m_bounds = collider.bounds;

                // The local box is transformed corner by corner into world space; Min and Max
                // reorder the two corners in case the transform flips an axis.
                Vector3 max = transform.TransformPoint(collider.center + collider.size * 0.5f);
                Vector3 min = transform.TransformPoint(collider.center - collider.size * 0.5f);
                newReference.m_bounds.min = Vector3.Min(max, min);
                newReference.m_bounds.max = Vector3.Max(max, min);

                // As with the entry bounds, the box is made relative to the root and flattened in
                // z to match the press hit test.
                max = newReference.m_bounds.max - rootTransform.position;
                max.z = 0;
                newReference.m_bounds.max = max;

                min = newReference.m_bounds.min - rootTransform.position;
                min.z = 0;
                newReference.m_bounds.min = min;

                newReference.m_indexGraph = indexGraph;
                newReference.m_sourceCollider = collider;
                colliderList.Add(newReference);
            }

            int noofChildren = transform.childCount;
            for (int childIndex = 0; childIndex < noofChildren; childIndex++)
            {
                Transform child = transform.GetChild(childIndex);

                // Each child gets its own copy of the path, so sibling paths never share one
                // array.
                int oldSize = indexGraph.Length;
                int[] newIndexGraph = new int[oldSize + 1];
                Array.Copy(indexGraph, newIndexGraph, oldSize);
                newIndexGraph[oldSize] = childIndex;

                RecursiveCreateColliderGraph(colliderList, rootTransform, child, newIndexGraph);
            }
        }


        /// <summary>
        /// Scrolls the minimum needed to show the selected entry. With entry height 34, separation
        /// 4 and index 7, the top is at 238 and endOffset at 238 - 4 + 17 = 251; at offset 0 with
        /// clip height 200 that is past the bottom, so the offset becomes 51, clamped to the scroll
        /// height.
        /// </summary>
        private void DisplaySelectionInScroll(bool initial)
        {
            if (IsSelectionValid())
            {
                int index = selectedIndex;
                float endOffset = index * m_entryHeight - m_verticalSeparation + m_entryHeight * 0.5f;

                // Select item is above the top so scroll up
                if ((index * m_entryHeight) < m_scrollOffset)
                {
                    SetScrollOffset(index * m_entryHeight, true);
                }
                // Select item is below the bottom so scroll down
                else if ((endOffset - m_scrollOffset) > m_panel.clipRange.w)
                {
                    SetScrollOffset(endOffset - m_panel.clipRange.w, true);
                }
            }
            else if (initial)
            {
                // With no valid selection on first build, the list goes to the top without
                // touching the bar; callers then run UpdateScrollBarSize, which sets the bar
                // value.
                SetScrollOffset(0.0f, false);
            }
        }

        /// <summary>
        /// Start builds the input catcher before the entries: a sprite covering the clip area with
        /// a collider, fully transparent but still hit by raycasts, whose listener drives dragging,
        /// pressing, wheel scrolling, text input and focus.
        /// </summary>
        protected virtual void Start()
        {
            m_panel = GetComponent<UIPanel>();

            m_backgroundWidget = NGUITools.AddChild<UISprite>(gameObject);
            m_backgroundWidget.name = "DragCollider";
            m_backgroundWidget.width = Mathf.RoundToInt(m_panel.clipRange.z);
            m_backgroundWidget.height = Mathf.RoundToInt(m_panel.clipRange.w);
            // Depth starts at 1000 and drops to the lowest depth among active child widgets,
            // including the new sprite itself, so it sorts no higher than the entries.
            m_backgroundWidget.depth = 1000;
            {
                UIWidget[] children = transform.GetComponentsInChildren<UIWidget>();
                for (int childIndex = 0, noofChildren = children.Length; childIndex < noofChildren; childIndex++)
                {
                    m_backgroundWidget.depth = Mathf.Min(m_backgroundWidget.depth, children[childIndex].depth);
                }
            }
            NGUITools.AddWidgetCollider(m_backgroundWidget.gameObject);
            m_backgroundWidget.alpha = 0.0f;

            // Add a UIEventListener and add the drag/bg/scroll events
            // so we can add our own things to it later
            m_backgroundListener = UIEventListener.Get(m_backgroundWidget.gameObject);
            m_backgroundListener.onDrag = OnBackgroundDrag;
            m_backgroundListener.onPress = OnBackgroundPress;
            m_backgroundListener.onScroll = OnBackgroundScroll;
            m_backgroundListener.onInput = OnBackgroundInput;
            m_backgroundListener.onSelect = OnBackgroundSelect;

            CreateDisplayData();

            UpdateScrollBarSize();

            UpdateDisplay();

            // Set last, so that items assigned before Start do not trigger a rebuild.
            m_started = true;
        }

        protected virtual void OnApplicationQuit()
        {
            // On quit, OnDestroy skips its teardown, so no objects are destroyed and no
            // m_onDeleted listeners run during shutdown.
            m_shuttingDown = true;
        }

        protected virtual void OnDestroy()
        {
            // Outside shutdown the clones and the background sprite are destroyed with the list,
            // since they are not otherwise owned.
            if (m_shuttingDown)
            {
                return;
            }

            DestroyDisplayData();

            if (m_backgroundWidget != null)
            {
                NGUITools.DestroyImmediate(m_backgroundWidget.gameObject);
            }
            m_backgroundWidget = null;
            m_backgroundListener = null;
        }

        protected virtual void OnEnable()
        {
            // Check created, because it's the first OnEnable that calls this
            if(m_created) UpdateScrollBarSize();

            if (m_scrollBar != null)
            {
                bool showScrollBar = m_alwaysShowScrollBar || (m_items != null && m_items.Count > 0 && m_scrollBar.barSize < 1.0f);
                m_scrollBar.gameObject.SetActive(showScrollBar);

                // The subscription is paired with the removal in OnDisable, so a disabled list
                // never reacts to its bar.
                EventDelegate.Add(m_scrollBar.onChange, OnScrollBarChanged);
            }
        }

        protected virtual void OnDisable()
        {
            if (m_scrollBar != null)
            {
                EventDelegate.Remove(m_scrollBar.onChange, OnScrollBarChanged);
                m_scrollBar.gameObject.SetActive(false);
            }
        }

        protected virtual void OnLocalize(ValedoLanguage newLanguage)
        {
            // The comparison uses the language recorded by the last UpdateDisplay; UpdateDisplay
            // itself reads Localization.CurrentLanguage, not this argument.
            if (m_language != newLanguage)
            {
                UpdateDisplay();
            }
        }


        private bool IsSelectionValid()
        {
            // An empty or null list never has a selection, whatever index is stored.
            if (m_items == null || m_items.Count == 0)
            {
                return false;
            }

            return m_selectedItemIndex >= 0 && m_selectedItemIndex < m_items.Count;
        }

        private void UpdateScrollBarSize()
        {
            if (!m_created)
            {
                // Early out
                return;
            }

            if (m_scrollBar != null)
            {
                // Writes to the bar are bracketed by m_ignoreScrollEvents, so OnScrollBarChanged
                // does not feed them back into the offset.
                m_ignoreScrollEvents = true;

                if (m_items == null || m_items.Count == 0)
                {
                    // An empty list shows a full-length thumb at 0 and hides the bar unless it is
                    // always shown.
                    m_scrollBar.barSize = 1;
                    m_scrollBar.value = 0;
                    m_scrollBar.ForceUpdate();

                    if (!m_alwaysShowScrollBar)
                    {
                        m_scrollBar.gameObject.SetActive(false);
                    }
                }
                else
                {
                    int noofItems = m_items.Count;
                    // Thumb length is the visible fraction of items, clamped to the minimum: 6 of
                    // 10 gives 0.6, while 1 of 20 gives 0.05, raised to 0.15.
                    m_scrollBar.barSize = Mathf.Clamp(((1.0f * m_noofDisplayedItems) / noofItems), m_minScrollBarThumbSize, 1.0f);
                    m_scrollBar.value = (m_scrollHeight > 0.0f) ? (m_scrollOffset / m_scrollHeight) : 0;

                    if (!m_alwaysShowScrollBar)
                    {
                        // The bar is hidden when everything fits, i.e. the thumb fills the track.
                        m_scrollBar.gameObject.SetActive(m_scrollBar.barSize < 1.0f);
                    }

                    m_scrollBar.ForceUpdate();
                }

                m_ignoreScrollEvents = false;

                UpdateDisplay();

                // Update calls ForceUpdate once more on the next frame.
                m_updateScrollBar = true;
            }
        }

        private void SetScrollOffset(float offset, bool updateScrollBar)
        {
            if (!m_created)
            {
                // Early out
                return;
            }

            // All scroll paths go through this clamp, so the offset stays within
            // 0..m_scrollHeight.
            m_scrollOffset = Mathf.Clamp(offset, 0.0f, m_scrollHeight);

            // Callers pass false when the change came from the bar itself, so its value is not
            // rewritten.
            if (updateScrollBar && m_scrollBar != null)
            {
                m_ignoreScrollEvents = true;
                m_scrollBar.value = (m_scrollHeight > 0.0f) ? (m_scrollOffset / m_scrollHeight) : 0;
                m_scrollBar.ForceUpdate();
                m_ignoreScrollEvents = false;
            }

            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            // Recorded before the early-out, so OnLocalize still has a language to compare against
            // when nothing is built.
            m_language = Localization.CurrentLanguage;

            if (!m_created)
            {
                // Early out
                return;
            }

            // Relies on there being one clone per item, which CreateDisplayData sets up for the
            // current list.
            int noofItems = m_items.Count;

            Vector3 normalEntryPosition = m_normalRoot.transform.localPosition;

            for (int itemIndex = 0; itemIndex < noofItems; itemIndex++)
            {
                string entryText = !m_localised ? m_items[itemIndex] : Localization.Localize(m_items[itemIndex]);

                if (m_displayEntries[itemIndex].m_label != null)
                {
                    m_displayEntries[itemIndex].m_label.text = entryText;
                }

                Transform parentTransform = m_displayEntries[itemIndex].m_rootTransform;
                // Entry y is the template's y plus the offset minus index times entry height; a
                // template at y 80 with offset 50 places index 3 at 80 + 50 - 102 = 28, so a
                // larger offset moves entries up.
                Vector3 scroll = new Vector3(0, m_scrollOffset - itemIndex * m_entryHeight, 0);
                Vector3 parentPosition = normalEntryPosition + scroll;
                parentTransform.localPosition = parentPosition;

                if (m_selectedRoot != null)
                {
                    // The selected clone is hidden and replaced by the selected template placed at
                    // the clone's position plus the stored offset, showing the same text.
                    if (itemIndex == m_selectedItemIndex)
                    {
                        m_selectedRoot.transform.localPosition = parentTransform.localPosition + m_selectedOffset;
                        m_displayEntries[itemIndex].m_root.SetActive(false);
                        m_selectedLabel.text = entryText;
                    }
                    else
                    {
                        m_displayEntries[itemIndex].m_root.SetActive(true);
                    }
                }
            }

            if (m_selectedRoot != null)
            {
                // The selected template is visible only while a valid selection exists.
                m_selectedRoot.SetActive(IsSelectionValid());
            }
        }

        /// <summary>
        /// User-driven selection change: out-of-range becomes -1, and clearing an existing
        /// selection is refused when m_allowUserDeselection is false.
        /// </summary>
        private void SetSelection(int newSelection)
        {
            int oldSelection = selectedIndex;
            int selection = (newSelection < 0 || newSelection >= m_items.Count) ? -1 : newSelection;
            if (!m_allowUserDeselection && oldSelection >= 0 && selection < 0)
            {
                // Early out
                return;
            }

            bool selectionChanged = oldSelection != selection;
            // The index is stored even before creation, but sounds, scrolling and events need
            // clones.
            m_selectedItemIndex = selection;
            if (!m_created)
            {
                // Early out
                return;
            }

            // Sounds play only on a real change: every UIPlaySound and NGUIAudioEvent on this
            // object is triggered as for a click.
            if (selectionChanged)
            {
                // Play ngui on-click audio sound component
                UIPlaySound[] uiSources = GetComponents<UIPlaySound>();
                for (int playSoundIndex = 0, noofSources = uiSources.Length; playSoundIndex < noofSources; playSoundIndex++)
                {
                    uiSources[playSoundIndex].PlayTrigger(UIPlaySound.Trigger.OnClick);
                }
                NGUIAudioEvent[] eventSources = GetComponents<NGUIAudioEvent>();
                for (int playEventIndex = 0, noofSources = eventSources.Length; playEventIndex < noofSources; playEventIndex++)
                {
                    eventSources[playEventIndex].PlayTrigger(NGUIAudioEvent.Trigger.OnClick);
                }

                DisplaySelectionInScroll(false);
                UpdateDisplay();
            }

            // Fires even when the selection did not change, e.g. tapping the already-selected
            // entry.
            current = this;
            EventDelegate.Execute(m_onChange);
            current = null;
        }

        /// <summary>
        /// The wheel steps the selection rather than the offset: negative delta moves to the next
        /// item, positive to the previous, clamped at the ends, and nothing happens without a
        /// current selection.
        /// </summary>
        protected virtual void OnScroll(float delta)
        {
            // Any wheel input stops drag momentum, even when the selection cannot move.
            m_velocity = 0.0f;

            if (m_items == null || m_items.Count == 0)
            {
                // Early out
                return;
            }

            if (!IsSelectionValid())
            {
                // Early out
                return;
            }

            if (delta == 0.0f)
            {
                // Early out
                return;
            }

            int oldSelection = selectedIndex;
            int newSelection = delta < 0.0f ? Mathf.Clamp(oldSelection + 1, 0, m_items.Count - 1) : Mathf.Clamp(oldSelection - 1, 0, m_items.Count - 1);

            if (oldSelection != newSelection)
            {
                SetSelection(newSelection);
            }
        }

        private void OnBackgroundScroll(GameObject go, float delta)
        {
            if (!m_created)
            {
                // Early out
                return;
            }

            OnScroll(delta);
        }

        private void OnBackgroundInput(GameObject go, string input)
        {
            if (!m_created)
            {
                // Early out
                return;
            }

            // Send it to the item currently bound to the scroll list
            if (m_selectedGameObject != null)
            {
                // Text typed while the background is focused goes to the last clicked child, which
                // is also made the focused object.
                UICamera.selectedObject = m_selectedGameObject;
                current = this;
                UICamera.Notify(m_selectedGameObject, "OnInput", input);
                current = null;
            }
        }

        private void OnBackgroundSelect(GameObject go, bool isSelected)
        {
            // Moves focus from the background to the last clicked child, if there is one.
            if (isSelected && m_selectedGameObject != null)
            {
                UICamera.selectedObject = m_selectedGameObject;
            }
        }

        private void OnBackgroundPress(GameObject go, bool isPressed)
        {
            if (!m_created)
            {
                // Early out
                return;
            }

            // While pressed, Update leaves the velocity alone, so the list does not coast under
            // the pointer.
            m_pressed = isPressed;

            GameObject objectUnderPointer = null;
            int entryIndexUnderPointer = -1;
            // The selected entry is tested first, against the selected template's bounds and
            // colliders if it exists, otherwise against the selected clone with the normal ones.
            if (IsSelectionValid())
            {
                // If there is a selection then do a bounding check for that first
                List<ColliderReference> colliderList = m_selectedRoot == null ? m_normalColliders : m_selectedColliders;
                Transform rootTransform = m_selectedRoot == null ? m_displayEntries[m_selectedItemIndex].m_rootTransform : m_selectedRoot.transform;
                Bounds bounds = m_selectedRoot == null ? m_normalEntryBounds : m_selectedEntryBounds;
                // The hit point on the background collider is made relative to the entry's world
                // position and flattened, matching how the cached bounds were stored.
                Vector3 localPoint = UICamera.lastHit.point - rootTransform.position;
                localPoint.z = 0;

                // Check bounds
                if (bounds.Contains(localPoint))
                {
                    entryIndexUnderPointer = m_selectedItemIndex;
                }

                if (colliderList != null && colliderList.Count > 0)
                {
                    foreach (ColliderReference reference in colliderList)
                    {
                        if (reference.m_bounds.Contains(localPoint))
                        {
                            Transform child = rootTransform;
                            for (int indexGraphIndex = 0; indexGraphIndex < reference.m_indexGraph.Length; indexGraphIndex++)
                            {
                                // The recorded child-index path is replayed from the entry root to
                                // find the counterpart of the template collider.
                                child = child.GetChild(reference.m_indexGraph[indexGraphIndex]);
                            }

                            UIInteractable ui = child.GetComponent<UIInteractable>();
                            // A child with a disabled UIInteractable is passed over, so a collider
                            // beneath it in the list can still match.
                            if (ui != null && !ui.enabled)
                            {
                                continue;
                            }

                            objectUnderPointer = child.gameObject;
                        }
                    }
                }
            }

            // Other entries are tested afterwards, so when bounds overlap the last matching entry
            // and child win.
            int noofEntries = m_items.Count;
            for (int entryIndex = 0; entryIndex < noofEntries; entryIndex++)
            {
                if (entryIndex == m_selectedItemIndex)
                {
                    continue;
                }

                Transform entryTransform = m_displayEntries[entryIndex].m_rootTransform;
                Vector3 parentRelativePos = UICamera.lastHit.point - entryTransform.position;
                parentRelativePos.z = 0;

                // See if we need to gain the focus again
                if (m_normalEntryBounds.Contains(parentRelativePos))
                {
                    entryIndexUnderPointer = entryIndex;
                }

                // With m_selectedInteractionOnly, unselected entries can still be chosen, but
                // their children never receive presses.
                if (!m_selectedInteractionOnly && m_normalColliders != null && m_normalColliders.Count > 0)
                {
                    foreach (ColliderReference reference in m_normalColliders)
                    {
                        if (reference.m_bounds.Contains(parentRelativePos))
                        {
                            Transform child = entryTransform;
                            for (int indexGraphIndex = 0; indexGraphIndex < reference.m_indexGraph.Length; indexGraphIndex++)
                            {
                                child = child.GetChild(reference.m_indexGraph[indexGraphIndex]);
                            }

                            UIInteractable ui = child.GetComponent<UIInteractable>();
                            if (ui != null && !ui.enabled)
                            {
                                continue;
                            }

                            objectUnderPointer = child.gameObject;
                        }
                    }
                }
            }

            // A new press releases the previously pressed child and drops the clicked child's
            // focus before pressing the child under the pointer.
            if (isPressed)
            {
                if (m_pressedGameObject != null)
                {
                    current = this;
                    UICamera.Notify(m_pressedGameObject, "OnPress", false);
                    current = null;
                }
                if (m_selectedGameObject != null)
                {
                    current = this;
                    if (UICamera.selectedObject == m_selectedGameObject)
                    {
                        UICamera.selectedObject = null;
                    }
                    m_selectedGameObject = null;
                    current = null;
                }

                m_pressedGameObject = objectUnderPointer;

                if (m_pressedGameObject != null)
                {
                    current = this;
                    UICamera.Notify(m_pressedGameObject, "OnPress", true);
                    current = null;
                }
            }
            else if (m_pressedGameObject != null)
            {
                current = this;
                UICamera.Notify(m_pressedGameObject, "OnPress", false);
                current = null;

                // If we are releasing over the object that is currently pressed then treat it as a click
                // NOTE: We need to clear the 'dragged' flag otherwise nested scroll views don't work properly
                if (m_pressedGameObject == objectUnderPointer && !m_dragged)
                {
                    current = this;
                    m_selectedGameObject = m_pressedGameObject;
                    UICamera.selectedObject = m_selectedGameObject;
                    current = null;

                    current = this;
                    UICamera.Notify(m_pressedGameObject, "OnClick", null);
                    current = null;
                }

                m_pressedGameObject = null;
            }

            // A release without a drag stops momentum and selects the entry under the pointer;
            // released over empty space it gives -1, which deselects only if allowed.
            if (!isPressed && !m_dragged)
            {
                m_velocity = 0.0f;
                SetSelection(entryIndexUnderPointer);
            }

            // Cleared on every press and release, so a drag only affects the gesture it happened
            // in.
            m_dragged = false;
        }

        private void OnScrollBarChanged()
        {
            // Ignores bar changes made by this class itself, set while m_ignoreScrollEvents is
            // true.
            if (m_ignoreScrollEvents)
            {
                // Early out
                return;
            }

            m_velocity = 0.0f;

            if (m_items == null || m_items.Count == 0)
            {
                // Early out
                return;
            }

            // Maps the bar value 0..1 onto the offset, passing false so the bar is not written
            // back.
            SetScrollOffset(m_scrollBar.value * m_scrollHeight, false);

            UpdateDisplay();
        }

        /// <summary>
        /// Only vertical movement scrolls; delta.y is added straight to the offset and kept as
        /// velocity for momentum in Update.
        /// </summary>
        protected virtual void OnDrag(Vector2 delta)
        {
            if (!m_created)
            {
                // Early out
                return;
            }

            if (delta.y == 0.0f)
            {
                return;
            }

            // Marks the gesture as a drag, so its release neither clicks a child nor changes the
            // selection.
            m_dragged = true;

            m_velocity = delta.y;
            SetScrollOffset(m_scrollOffset + m_velocity, true);
        }

        private void OnBackgroundDrag(GameObject go, Vector2 delta)
        {
            if (!m_created)
            {
                // Early out
                return;
            }

            OnDrag(delta);
        }

        protected virtual void Update()
        {
            // Second ForceUpdate requested by UpdateScrollBarSize; the flag is only set when a bar
            // exists.
            if (m_updateScrollBar)
            {
                m_scrollBar.ForceUpdate();
                m_updateScrollBar = false;
            }

            if (!m_pressed)
            {
                // When released, velocity decays toward zero with SpringLerp (strength 20) over
                // NGUI's real-time delta and keeps scrolling while above 0.01 units per frame,
                // then snaps to zero.
                float delta = RealTime.deltaTime;
                m_velocity = NGUIMath.SpringLerp(m_velocity, 0, 20.0f, delta);
                if (Mathf.Abs(m_velocity) > 0.01f)
                {
                    SetScrollOffset(m_scrollOffset + m_velocity, true);
                    return;
                }
                m_velocity = 0;
            }
        }


        /// <summary>
        /// One template BoxCollider: its flattened bounds relative to the template root, the
        /// collider itself, and the child-index path used to find its twin in a clone.
        /// </summary>
        private class ColliderReference
        {
            public Bounds m_bounds;
            public Collider m_sourceCollider;
            public int[] m_indexGraph = new int[0];
        }

        /// <summary>
        /// One clone per item: its root, cached transform and optional label.
        /// </summary>
        private class DisplayEntry
        {
            public GameObject m_root = null;
            public UILabel m_label = null;
            public Transform m_rootTransform = null;
        }

        /// <summary>
        /// Optional template laid over the selected entry; if it is the same object as
        /// m_normalRoot, it is treated as absent.
        /// </summary>
        public GameObject m_selectedRoot = null;
        /// <summary>
        /// Required template for every entry; it is hidden once cloned.
        /// </summary>
        public GameObject m_normalRoot = null;
        [SerializeField]
        float m_initialScrollFraction = -1.0f;
        /// <summary>
        /// Gap added below each entry when computing entry height.
        /// </summary>
        public float m_verticalSeparation = 4.0f;
        public bool m_ignoreLabel = false;
        public bool m_allowUserDeselection = true;
        /// <summary>
        /// Restricts child presses to the selected entry.
        /// </summary>
        public bool m_selectedInteractionOnly = false;
        public bool m_alwaysShowScrollBar = true;
        /// <summary>
        /// Lower bound for the thumb's fractional length.
        /// </summary>
        public float m_minScrollBarThumbSize = 0.15f;

        public UIScrollBar m_scrollBar = null;

        public List<EventDelegate> m_onChange = new List<EventDelegate>();
        public List<EventDelegate> m_onCreated = new List<EventDelegate>();
        public List<EventDelegate> m_onDeleted = new List<EventDelegate>();
        /// <summary>
        /// Set to the list raising an event or notifying a child, and cleared right after.
        /// </summary>
        public static NGUIScrollList current;


        /// <summary>
        /// Entries that fit the clip area, capped at the item count; only feeds the thumb size.
        /// </summary>
        int m_noofDisplayedItems;
        UIPanel m_panel;
        UILabel m_selectedLabel;
        /// <summary>
        /// Language in effect at the last UpdateDisplay.
        /// </summary>
        ValedoLanguage m_language = ValedoLanguage.English;
        DisplayEntry[] m_displayEntries = new DisplayEntry[0];
        Vector3 m_selectedOffset = Vector3.zero;
        bool m_shuttingDown = false;

        /// <summary>
        /// Distance scrolled; 0 puts the first entry at the template's position.
        /// </summary>
        float m_scrollOffset = 0.0f;
        float m_entryHeight = 0.0f;
        float m_scrollHeight = 0.0f;
        bool m_created = false;
        /// <summary>
        /// Set while this class writes to the bar, to suppress OnScrollBarChanged.
        /// </summary>
        bool m_ignoreScrollEvents = false;
        List<ColliderReference> m_normalColliders = new List<ColliderReference>();
        List<ColliderReference> m_selectedColliders = new List<ColliderReference>();
        UIEventListener m_backgroundListener = null;
        UIWidget m_backgroundWidget = null;

        float m_velocity = 0.0f;
        bool m_pressed = false;
        bool m_dragged = false;

        /// <summary>
        /// Entry bounds relative to each template root, flattened in z, used by the press hit test.
        /// </summary>
        Bounds m_normalEntryBounds = new Bounds();
        Bounds m_selectedEntryBounds = new Bounds();

        /// <summary>
        /// Child currently receiving OnPress from this list.
        /// </summary>
        GameObject m_pressedGameObject = null;
        /// <summary>
        /// Child last clicked; it receives forwarded input and focus.
        /// </summary>
        GameObject m_selectedGameObject = null;
        /// <summary>
        /// Set at the end of Start; gates rebuilding when items change.
        /// </summary>
        bool m_started = false;
        /// <summary>
        /// Requests a second bar ForceUpdate on the next Update.
        /// </summary>
        bool m_updateScrollBar = false;
    }
}
