using System;
using UnityEngine;

namespace ValedoHome
{
	public static class ValedoUnityExtensions
	{
		public static Vector3 GetRotatedAroundAxis(this Vector3 vector, float angleDegrees, Vector3 axis)
		{
			return Quaternion.AngleAxis(angleDegrees, axis) * vector;
		}

		/// <summary>
		/// The colour as 0xRRGGBB.
		/// </summary>
		public static int ToInt24(this Color colour)
		{
			Color32 colour32 = colour;
			// Alpha is dropped, e.g. Color(1, 0, 1) gives 0xFF00FF.
			return (colour32.r << 16) | (colour32.g << 8) | colour32.b;
		}

		public static string GetDateRangeLocalized(this DateTime from, DateTime to)
		{
			return from.ToString("d", Localization.CurrentCulture) + " - " + to.ToString("d", Localization.CurrentCulture);
		}

		public static T GetComponentInChildren<T>(this Component component, bool includeInactive) where T : Component
		{
			T[] found = component.GetComponentsInChildren<T>(includeInactive);
			// First match or null; finds inactive objects only when includeInactive is set.
			return found.Length > 0 ? found[0] : null;
		}

		/// <summary>
		/// Reads the part of the render texture (rect in normalised viewport units) into a new texture.
		/// </summary>
		public static Texture2D ToTexture(this RenderTexture renderTexture, Rect rect)
		{
			// E.g. rect (0, 0, 0.5, 1) on 1024x768 reads 512x768 from the lower left.
			Rect pixels = new Rect(rect.x * renderTexture.width, rect.y * renderTexture.height, rect.width * renderTexture.width, rect.height * renderTexture.height);
			Texture2D texture = new Texture2D(Mathf.RoundToInt(pixels.width), Mathf.RoundToInt(pixels.height), TextureFormat.RGB24, false);
			RenderTexture previous = RenderTexture.active;
			// ReadPixels reads the active render texture, so it's swapped in and restored after.
			RenderTexture.active = renderTexture;
			texture.ReadPixels(pixels, 0, 0);
			// Without Apply the read pixels aren't uploaded for drawing.
			texture.Apply();
			RenderTexture.active = previous;
			return texture;
		}

		/// <summary>
		/// The text of a movement-score challenge for the exercise mode.
		/// </summary>
		public static string GetMPIChallengeDescription(this ExerciseManager.ExerciseMode mode)
		{
			return Localization.Localize("CHALLENGE_MPI_DESCRIPTION", Localization.Localize(ExerciseManager.Instance.ExerciseModeData(mode).m_title));
		}
	}
}
