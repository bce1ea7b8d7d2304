using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Dynamic Grid algorithm based on neatly arranging transforms in ascending X or Y order (to replicate the "snap" behaviour).
/// This is from the DynamicGrid sample provided by NGUI.
/// 
/// Horizontal items are ordered from the smallest to the largest x, vertical items from the largest to the smallest y.
/// </summary>
[ExecuteInEditMode]
public class UIDynamicGrid: UIGrid
{
    /// <summary>
    /// Keyed by the item's x or y, so iterating the values gives ascending position. The dictionary
    /// is reused and cleared on each call.
    /// </summary>
    private SortedDictionary<float, Transform> itemDictionary = new SortedDictionary<float, Transform>();

    /// <summary>
    /// From NGUI.
    /// </summary>
    List<Transform> GetSortedTransforms()
    {
        itemDictionary.Clear();

        List<Transform> list = new List<Transform>();

        UIDynamicGridItem[] components = gameObject.transform.GetComponentsInChildren<UIDynamicGridItem>();
        foreach (UIDynamicGridItem item in components)
        {
            Transform t = item.transform;
            float value = 0f;

            if (arrangement == Arrangement.Horizontal)
            {
                value = t.localPosition.x;
            }
            else
            {
                value = t.localPosition.y;
            }

            // Two items may share the same x or y value, keep only the first.
            if (itemDictionary.ContainsKey(value))
            {
                continue;
            }

            // An item whose coordinate duplicates an earlier one is left out of the list, so the
            // sorted path never moves it.
            itemDictionary.Add(value, t);
        }

        // We were doing an ascending order, for vertical arrangement we reverse it so it's descending.
        list.AddRange(itemDictionary.Values);
        if (arrangement != Arrangement.Horizontal) list.Reverse();

        return list;
    }

    /// <summary>
    /// On item movement or scrolling, the grids are repositioned
    /// </summary>
    public override void Reposition ()
    {
        // Before Start, repositioning is only flagged through repositionNow.
        if (!mStarted)
        {
            repositionNow = true;
        }
        else
        {
            int x = 0;
            int y = 0;

            // If sorted, order the items by their position
            if (sorted)
            {
                List<Transform> list = GetSortedTransforms();

                for (int i = 0, imax = list.Count; i < imax; ++i)
                {
                    Transform t = list[i];
                    // With hideInactive set, an inactive item is skipped and takes no cell.
                    if (!NGUITools.GetActive(t.gameObject) && hideInactive) continue;
                    float z = t.localPosition.z;
                    // Horizontal fills rows, vertical fills columns. With maxPerLine 3, cellWidth
                    // 100 and cellHeight 50, the fourth item goes to (0, -50) horizontally and to
                    // (100, 0) vertically.
                    t.localPosition =
                    (arrangement == Arrangement.Horizontal) ?
                    new Vector3(cellWidth * x, -cellHeight * y, z) :
                    new Vector3(cellWidth * y, -cellHeight * x, z);

                    // A maxPerLine of 0 or less never wraps, so all items stay on one line.
                    if (++x >= maxPerLine && maxPerLine > 0)
                    {
                        x = 0;
                        ++y;
                    }
                }
            }
            // If not sorted, just reposition the object normally
            else 
            {
                base.Reposition();
            }
        }
    }
}
