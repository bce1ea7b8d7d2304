/*
 * Holds six angle values in three pairs (flexion/extension, lateral right/left, axial right/left).
 * ToString formats them as one comma-separated line in that order, each with two decimals.
 */
using System;

namespace Belletro.IMUSensorAPI.RoM
{
    public class RoM
    {
        public float Flexion { get; set; }
        public float Extension { get; set; }
        public float LateralRight { get; set; }
        public float LateralLeft { get; set; }
        public float AxialRight { get; set; }
        public float AxialLeft { get; set; }

        public override string ToString()
        {
            // sagittal, lateral, axial
            return String.Format("{0}, {1}, {2}, {3}, {4}, {5}", Flexion.ToString("f2"), Extension.ToString("f2"), LateralRight.ToString("f2"), LateralLeft.ToString("f2"), AxialRight.ToString("f2"), AxialLeft.ToString("f2"));
        }
    }
}
