/*
 * Snaps positions and rotations by rounding each component to the nearest multiple of a step.
 */
using UnityEngine;

namespace ValedoHome
{
	public static class Maths
	{
		public static float SnapToGrid(float value, float step)
		{
			// A zero or negative step leaves the value unchanged; e.g. 7.4 with step 5 gives 5.
			return step > 0f ? Mathf.Round(value / step) * step : value;
		}

		public static void SnapPosToGrid(ref Vector3 pos, float grid)
		{
			pos = new Vector3(SnapToGrid(pos.x, grid), SnapToGrid(pos.y, grid), SnapToGrid(pos.z, grid));
		}

		public static void SnapOrientToGrid(ref Quaternion rot, float degrees)
		{
			Vector3 euler = rot.eulerAngles;
			// Euler angles are snapped like a position, e.g. 44 degrees with step 15 gives 45.
			SnapPosToGrid(ref euler, degrees);
			rot = Quaternion.Euler(euler);
		}
	}
}
