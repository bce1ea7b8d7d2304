/*
 * Fills a popup with one row for each planner change in a given index range, taken from a plan's
 * changelog. Rows come from cloning a template, are laid out in a grid, and the scroll view then
 * goes back to its start.
 */
using System.Collections.Generic;

namespace ValedoHome
{
    public class ReportChangelogPopup : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private ReportGUIChangelog changelogGUITemplate;
        [UnityEngine.SerializeField]
        private UIGrid grid;
        [UnityEngine.SerializeField]
        private UIDraggablePanel scrollview;

        public void OpenChangelogPopup(PlannerState plannerState)
        {

            // The overload without a range covers every change, from index 0 up to the list count.
            CreateLog(plannerState, 0, plannerState.GetChangeLogData().GetChanges().Count);

        }

        public void OpenChangelogPopup(PlannerState plannerState, int changeStart, int changeEnd)
        {

            CreateLog(plannerState, changeStart, changeEnd);

        }

        /// <summary>
        /// The start index is included and the end index is excluded. Both must lie within the
        /// change list, or indexing throws.
        /// </summary>
        public void CreateLog(PlannerState plannerState, int changelogStartIndex, int toChangelogIndex)
        {

            gameObject.SetActive(true);

            grid.Reposition();
            PlannerChangelogData changelogData = plannerState.GetChangeLogData();

            List<PlannerChangeData> changes = changelogData.GetChanges();

            // Rows from a previous opening are destroyed, so each call shows only the requested
            // range.
            grid.transform.DestroyChildren();

            for (int i = changelogStartIndex; i < toChangelogIndex; i++)
            {
                ReportGUIChangelog guiLog = changelogGUITemplate.NewGUIChangelog(grid.transform);

                guiLog.Setup(changes[i]);
            }
            // Repositioning after the rows are added lays the new children out in the grid.
            grid.Reposition();

            if(scrollview != null)
            {
                scrollview.ResetPosition();
            }
        }
    }

}
