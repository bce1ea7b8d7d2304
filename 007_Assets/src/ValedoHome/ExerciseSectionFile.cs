using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// A recorded path section, shipped as a binary TextAsset under Resources/ExerciseSections: a header (file version,
	/// whether it was recorded with sensors, the exercise it was recorded for), the difficulties it serves as flags,
	/// the blend length, then the recorded parts, each NoofExerciseSectionFileRecordPoints offsets along the path.
	/// The RecordManager writes these files.
	/// </summary>
	public class ExerciseSectionFile
	{
		private const string ResourcesFolder = "ExerciseSections";
		public const int CurrentVersion = 5;
		public const int NoofExerciseSectionFileRecordPoints = 200;

		public struct ExerciseSectionFileSection
		{
			public Vector2[] points;
		}

		public int m_version = CurrentVersion;
		public bool m_sensorMode;
		public ExerciseManager.ExerciseMode m_exercise;
		public int m_difficultyFlags;
		public float m_blendLength;
		public ExerciseSectionFileSection[] m_sections;

		/// <summary>
		/// Difficulty 0 is the tutorial, 1 to 5 the difficulty tiers; each is one bit.
		/// </summary>
		public static int DifficultyValueToFlag(int difficulty)
		{
			// Tutorial 0 gives 1, tier 3 gives 1 << 3 = 8. C# masks the shift count to five bits,
			// so a difficulty of 32 wraps back to 1.
			return 1 << difficulty;
		}

		public static ExerciseSectionFile[] CreateFromResources()
		{
			List<ExerciseSectionFile> files = new List<ExerciseSectionFile>();
			foreach (TextAsset asset in Resources.LoadAll<TextAsset>(ResourcesFolder))
			{
				// Fields are read in exactly the order WriteOutFile writes them. Any change to one
				// side must be made on the other, or the shipped files no longer load.
				using (BinaryReader reader = new BinaryReader(new MemoryStream(asset.bytes)))
				{
					ExerciseSectionFile file = new ExerciseSectionFile();
					file.m_version = reader.ReadInt32();
					file.m_sensorMode = reader.ReadBoolean();
					file.m_exercise = (ExerciseManager.ExerciseMode)reader.ReadInt32();
					file.m_difficultyFlags = reader.ReadInt32();
					file.m_blendLength = reader.ReadSingle();
					// Section and point counts come from the file itself. A truncated asset makes
					// BinaryReader throw EndOfStreamException partway through.
					file.m_sections = new ExerciseSectionFileSection[reader.ReadInt32()];
					for (int i = 0; i < file.m_sections.Length; ++i)
					{
						// Each section stores its own point count, so this loop accepts sections
						// of any length, not only NoofExerciseSectionFileRecordPoints.
						file.m_sections[i].points = new Vector2[reader.ReadInt32()];
						for (int p = 0; p < file.m_sections[i].points.Length; ++p)
						{
							// x is read before y, matching the writer.
							file.m_sections[i].points[p] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
						}
					}
					files.Add(file);
				}
			}
			DebugHelpers.Log("Loaded {0} recorded exercise sections", files.Count);
			return files.ToArray();
		}

		/// <summary>
		/// Where a new recording of the current exercise goes: Resources/ExerciseSections under the data path (the editor's
		/// Assets/Resources), read at the next start, named after the exercise, the input and the given time.
		/// </summary>
		public string GetFilenameForCurrentData(string timeName)
		{
			// The .bytes extension lets Unity import the file as a TextAsset, which LoadAll needs.
			// The middle part is "Touch" whenever m_sensorMode is false.
			string name = string.Format("{0}_{1}_{2}.bytes", m_exercise, m_sensorMode ? "Sensors" : "Touch", timeName);
			return System.IO.Path.Combine(Application.dataPath, "Resources", ResourcesFolder, name);
		}

		public void WriteOutFile(string filename)
		{
			// Creates the folder when it is missing, so the first recording on a fresh checkout
			// does not fail.
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filename));
			// File.Create overwrites any file with the same name, so distinct timeName values keep
			// recordings apart.
			using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
			{
				writer.Write(m_version);
				writer.Write(m_sensorMode);
				writer.Write((int)m_exercise);
				writer.Write(m_difficultyFlags);
				writer.Write(m_blendLength);
				// Each count is written before its items, so the reader can size its arrays first.
				writer.Write(m_sections.Length);
				foreach (ExerciseSectionFileSection section in m_sections)
				{
					writer.Write(section.points.Length);
					foreach (Vector2 point in section.points)
					{
						writer.Write(point.x);
						writer.Write(point.y);
					}
				}
			}
			DebugHelpers.Log("Recorded exercise section written to {0}", filename);
		}
	}
}
