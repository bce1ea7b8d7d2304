using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// A recorded path section, shipped as a binary TextAsset under Resources/ExerciseSections. Only the header that
	/// the ExerciseManager filters by is read so far: the file version, whether it was recorded with sensors, and
	/// the exercise it was recorded for.
	/// </summary>
	public class ExerciseSectionFile
	{
		private const string ResourcesFolder = "ExerciseSections";

		public int m_version;
		public bool m_sensorMode;
		public ExerciseManager.ExerciseMode m_exercise;

		public static ExerciseSectionFile[] CreateFromResources()
		{
			List<ExerciseSectionFile> files = new List<ExerciseSectionFile>();
			foreach (TextAsset asset in Resources.LoadAll<TextAsset>(ResourcesFolder))
			{
				using (BinaryReader reader = new BinaryReader(new MemoryStream(asset.bytes)))
				{
					ExerciseSectionFile file = new ExerciseSectionFile();
					file.m_version = reader.ReadInt32();
					file.m_sensorMode = reader.ReadBoolean();
					file.m_exercise = (ExerciseManager.ExerciseMode)reader.ReadInt32();
					files.Add(file);
				}
			}
			DebugHelpers.Log("Loaded {0} recorded exercise sections", files.Count);
			return files.ToArray();
		}
	}
}
