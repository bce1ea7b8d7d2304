/*
 * Holds one ExerciseSectionFile, a default one from Awake until SetExercise replaces it. It
 * samples a section's recorded points by a fraction t with linear interpolation, and a static
 * helper tests the file's difficulty bitmask.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/Section")]
	public class Section : MonoBehaviour
	{
		private ExerciseSectionFile				m_sectionData;
		
		/// <summary>
		/// Interpolation uses this count, not the points array length.
		/// </summary>
		private int								numberOfRecordPoint = ExerciseSectionFile.NoofExerciseSectionFileRecordPoints;
		
		
		protected virtual void Awake()
		{
			m_sectionData = new ExerciseSectionFile();
		}
		
		//--------------------------------------
		//Gets the offset with respect to t
		//t must be between 0 and 1
		//where 0 will be reported as the start
		public Vector2 GetOffset(float t, int exerciseSection)
		{
			if (m_sectionData == null)
			{
				return new Vector2(0, 0);
			}
			
			//Handle t being out of range
			if (t < 0)
			{
				return m_sectionData.m_sections[exerciseSection].points[0];
			}
			if (t > 1.0f)
			{
				return m_sectionData.m_sections[exerciseSection].points[m_sectionData.m_sections[exerciseSection].points.Length - 1];
			}
			
			//Get two points
			float expPosition = t*numberOfRecordPoint;
			// With 10 record points, t = 0.35 gives position 3.5, so points 3 and 4 are blended
			// half and half; t = 1 clamps both indices to 9 and returns point 9.
			int bIndex = Mathf.Clamp(Mathf.FloorToInt(expPosition), 0, numberOfRecordPoint - 1);
			int fIndex = Mathf.Clamp(bIndex + 1, 0, numberOfRecordPoint - 1);
			
			Vector2 before = m_sectionData.m_sections[exerciseSection].points[bIndex];
			Vector2 after = m_sectionData.m_sections[exerciseSection].points[fIndex];
			float scale = 1.0f;
			
			Vector2 obtainedPoint = Vector2.Lerp(before, after, Mathf.Clamp(expPosition - bIndex, 0.0f, 1.0f))*scale;
			
			return obtainedPoint;
		}
		
		public static bool HasDifficultyFlag(ExerciseSectionFile exercise, int sectionDifficulty)
		{
			// True when this difficulty's bit is set in the file's flags.
			int flagValue = ExerciseSectionFile.DifficultyValueToFlag(sectionDifficulty);
			return (flagValue & exercise.m_difficultyFlags) != 0;
		}

		public void SetExercise(ExerciseSectionFile exercise)
		{
			m_sectionData = exercise;
		}
	}
}
