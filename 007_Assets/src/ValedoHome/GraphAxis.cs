/*
 * Lays out numbered tick labels along one axis of a graph by cloning a template label. Setup
 * removes the previous clones and spaces new ones evenly across the container's height or width,
 * depending on the configured direction. It labels them with evenly stepped values from zero up to
 * the given maximum and keeps going for any extra units.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ValedoHome
{
    public class GraphAxis : MonoBehaviour
    {
        public enum GraphAxisDirection
        {
            Up, 
            Down, 
            Left, 
            Right
        }

        /// <summary>
        /// This array is indexed by casting GraphAxisDirection, so its order must match the enum.
        /// </summary>
        private Vector3[] directions = {Vector3.up, Vector3.down, Vector3.left, Vector3.right};

        private UIWidget graphBackground;
        private int unitsAmount;
        private double maxValue;

        [SerializeField]
        private UILabel unitLabel;
        [SerializeField]
        private UILabel axisDescription;
        [LocalizationKey]
        public string axisDescriptionKey = "REPORT_MINUTESAXISDESCRIPTION";
        [SerializeField]
        private GraphAxisDirection direction;

        private List<UILabel> unitLabels = new List<UILabel>();
        

        public void Setup(UIWidget graphContainer, int unitsAmount, double maxValue, int extraUnits)
        {
            ClearUnitLabels();

            graphBackground = graphContainer;
            this.unitsAmount = unitsAmount;
            this.maxValue = maxValue;

            // The extent is divided into unitsAmount-1 gaps so the first and last labels sit at
            // the two ends. For example, a height of 200 with 5 units gives 50. A unitsAmount of 1
            // gives a zero divisor.
            int unitDistance;
            if (direction == GraphAxisDirection.Up || direction == GraphAxisDirection.Down)
            {
                unitDistance = Mathf.RoundToInt(graphBackground.height / (unitsAmount - 1));
            }
            else
            {
                unitDistance = Mathf.RoundToInt(graphBackground.width / (unitsAmount - 1));
            }

            // For example, a maxValue of 120 over 5 units steps by 30: 0, 30, 60, 90, 120, then
            // 150 for one extra unit. A zero step is replaced by 1 so the labels still count
            // upward.
            double unitValueIncrease = maxValue / (unitsAmount - 1);
            if (unitValueIncrease == 0)
            {
                unitValueIncrease = 1;
            }

            for (int i = 0; i < unitsAmount + extraUnits; ++i)
            {
                UILabel clone = Instantiate(unitLabel) as UILabel;
                clone.gameObject.SetActive(true);
                clone.transform.parent = transform;
                clone.transform.localScale = Vector3.one;
                clone.transform.localPosition = directions[(int)direction] * unitDistance * i;
                clone.transform.localPosition += unitLabel.transform.localPosition;

                double unitValue = (unitValueIncrease * i);

                // Smaller values keep more decimals: two below 10, one below 100, and none
                // otherwise. For example, 33.333 shows as 33.3.
                int decimalsToRoundTo = 0;
                if (unitValue < 100f)
                {
                    decimalsToRoundTo = 1;
                }

                if (unitValue < 10f)
                {
                    decimalsToRoundTo = 2;
                }

                clone.text = Math.Round(unitValue, decimalsToRoundTo).ToString();

                unitLabels.Add(clone);
            }

            axisDescription.text = Localization.Localize(axisDescriptionKey);
        }

        /// <summary>
        /// Each clone is detached before it is destroyed, because Destroy only takes effect at the
        /// end of the frame.
        /// </summary>
        private void ClearUnitLabels()
        {
            foreach (UILabel unitLabel in unitLabels)
            {
                unitLabel.transform.parent = null;
                Destroy(unitLabel.gameObject);
            }

            unitLabels.Clear();
        }
    }
}
