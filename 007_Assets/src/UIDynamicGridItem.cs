using UnityEngine;

/// <summary>
/// This is to be attached to any items that need to have dynamic re-ordering
/// in the UIDynamicGrid.
/// </summary>
public class UIDynamicGridItem: UIDragObject
{

    /// <summary>
    /// Stores the grid containing all the items.
    /// </summary>
    [SerializeField]
    private UIDynamicGrid uiDynamicGrid;

    /// <summary>
    /// To prevent undesirable panel spasms when repositioning when sporting.
    /// </summary>
    [SerializeField]
    private UIDragPanelContents uiDragPanelContents;

    /// <summary>
    /// Stores if we are in reposition mode.
    /// Checks against false = no items in reposition mode (sporting).
    /// true                = 1 item in reposition mode and indicates that all other items
    ///                       should not accept dragging.
    /// </summary>
    private bool isRepositioning;

    /// <summary>
    /// To stop accidental dragging misinterepreted as repositioning an item.
    /// If distance between current item position and the stored item position is
    /// within some threshold, we can enter reposition mode.
    /// </summary>
    private Vector3 pressedPosition;

    /// <summary>
    /// To stop accidental dragging misinterepreted as repositioning an item.
    /// We need to stay on the item for at least 0.3 seconds to enter reposition mode.
    /// </summary>
    private float startTime;

    public UIDynamicGrid UiDynamicGrid
    {
        get { return uiDynamicGrid; }
        set { uiDynamicGrid = value; }
    }
    public UIDragPanelContents UiDragPanelContents
    {
        get { return uiDragPanelContents; }
        set { uiDragPanelContents = value; }
    }

    protected override void OnPress(bool pressed)
    {
        base.OnPress(pressed);

        // Check if we have stopped repositioning.
        if (!pressed)
        {
            // Releasing the press asks the grid to lay the items out again, so a dropped item
            // settles into a slot. The flag is cleared so the next press has to earn reposition
            // mode again.
            uiDynamicGrid.repositionNow = true;
            isRepositioning = false;
        }
        // Check if we have started repositioning.
        else
        {
            // OnDrag compares against this time and position to decide whether the press was a
            // deliberate hold.
            startTime         = Time.realtimeSinceStartup;
            pressedPosition   = transform.position;
        }
    }

    protected override void OnDrag ( Vector2 delta )
    {
        // Check if we have acquired reposition mode after 0.3 seconds.
        if (Time.realtimeSinceStartup - startTime > 0.3 &&
            Vector3.Distance(pressedPosition, transform.position) < 0.025f)
        {
            // Reposition mode needs the press held for more than 0.3 s of real time while the item
            // has moved less than 0.025 units. For example, held 0.4 s and moved 0.01 qualifies; a
            // quick swipe does not. Once set, the flag stays true until release.
            isRepositioning = true;
        }

        if (isRepositioning)
        {
            // Before reposition mode is reached the item itself is not dragged.
            base.OnDrag(delta);
        }
    }

    protected override void LateUpdate()
    {
        // Don't drag panel this panel if we are repositoining.
        if (isRepositioning)
        {
            // This is set again every frame, so panel dragging is off exactly while this item is
            // being repositioned.
            uiDragPanelContents.enabled = false;
        }
        else
        {
            uiDragPanelContents.enabled = true;
        }

        base.LateUpdate();
    }
}
