using UnityEngine;
using System;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/RecordManager")]
	public class RecordManager : MonoBehaviour
	{
		// tracks

		public Path m_sec1_startPath = null; // Starting path for section 1 (tutorial)
		public Path m_sec1_recordPath = null; // Recording path for section 1

		public Path m_sec1_endPath; // end path of the section 1 track, transports player to sec1_start_path to loop through sec 1

		public Path m_sec2_startPath = null; // Starting path for section 2 track
		public Path m_sec2_recordPath1 = null; // Recording path for section 2, first part
		public Path m_sec2_recordPath2 = null; // Recording path for section 2, second part
					
		public Path m_sec2_endPath;
		
		public Path m_sec3_startPath = null; // Starting path for section 3 track
		public Path m_sec3_recordPath1 = null; // Recording path for section 3 track, first part
		public Path m_sec3_recordPath2 = null; // Recording path for section 3 track, second part
		public Path m_sec3_recordPath3 = null; // Recording path for section 3 track, third part
				
		public Path m_sec3_endPath;

		
		public Section m_section = null;  // the section, which includes the 3d section and exercise information
				
		public UISprite m_recordingTimer = null; // progress indicator for how far along in the recording the user is
		public UILabel m_countDown = null; // countdown for how far you are along in a recording path

		Player m_player = null; // player control
		bool m_preRecord = false; // true when the record process is starting, but before its actually recording the first path
		bool m_recording = false; // true when the recording process is actually on
		int m_recordedPoints = 0; // the number of points recorded since the start of the section
		int m_recordingSection = 0;
		
		static int m_noofRecordPoints = ExerciseSectionFile.NoofExerciseSectionFileRecordPoints; // the number of points stored per section
		
		static RecordManager ms_instance = null;
		public static RecordManager Instance {get {return ms_instance;}}
		
		// record save
		public UIToggle m_DiffT;
		public UIToggle m_Diff1;
		public UIToggle m_Diff2;
		public UIToggle m_Diff3;
		public UIToggle m_Diff4;
		public UIToggle m_Diff5;

		public ExerciseCameraGroup m_cameraGroup;

		/// <summary>
		/// Exercise file that contains the exercise data for the active session
		/// </summary>
		ExerciseSectionFile m_fileData = null;

		int m_length = 1;

		/// <summary>
		/// executed when the game starts
		/// </summary>
		protected virtual void Awake()
		{
			// ResetRecordData(1) here makes sure m_fileData has a section array before any other
			// Start runs; Start resets again once the player exists.
			ms_instance = this;
			m_fileData = new ExerciseSectionFile();
			ResetRecordData(1);
		}
		
		/// <summary>
		/// executed when the game ends, or when the game scene is changed
		/// </summary>
		protected void OnDestroy()
		{
			// Only the registered instance clears the static, so a newer instance isn't
			// unregistered by an older one being destroyed.
			if (ms_instance == this)
			{
				ms_instance = null;
			}
		}
		protected virtual void Start()
		{
			m_player = Player.Instance;
			m_player.InitializeAfterRegionLoad(null, m_cameraGroup);
			ResetRecordData(1);
		}

		/// <summary>
		/// The blend length is stored divided by 200; a stored 0.5 reads back as 100.
		/// </summary>
		public float GetBlendLength() { return m_fileData.m_blendLength * 200f; }
		public int GetDifficultyFlags() { return m_fileData.m_difficultyFlags; }
		
		public void SetBlendLength(float valueIn) { m_fileData.m_blendLength = (valueIn / 200f); }
		
		
		public void SetDifficultyFlags(int valueIn) { m_fileData.m_difficultyFlags = valueIn; }
		
		/// <summary>
		/// Resets the record data
		/// </summary>
		void ResetRecordData(int length)
		{
			m_preRecord = false;
			m_recording = false;
			m_recordedPoints = 0;

			m_fileData.m_sections = new ExerciseSectionFile.ExerciseSectionFileSection[length];
			for (int i = 0; i < m_fileData.m_sections.Length; ++i)
			{
				m_fileData.m_sections[i].points = new Vector2[m_noofRecordPoints];

				for (int pointNumber = 0; pointNumber < m_fileData.m_sections[i].points.Length; ++pointNumber)
				{
                    if (ExerciseManager.Instance != null && ExerciseManager.Instance.IsClampingYMovement())
                    {
                        // With Y movement clamped, untouched points default to the gameplay Y
                        // offset instead of zero.
                        m_fileData.m_sections[i].points[pointNumber] = Vector2.up * GameplayManager.Instance.m_addedYOffset;
                    }
                    else
                    {
                        m_fileData.m_sections[i].points[pointNumber].Set(0, 0);
                    }
				}
			}
		}

		public void SetRecordingLength(int length)
		{
			// Number of recording paths, 1 to 3; it selects which section's track is used and
			// takes effect on the next StartRecording.
			m_length = length;
		}

		/// <summary>
		/// Starts the recording process
		/// </summary>
		
		public void StartRecording()
		{
			ResetRecordData(m_length);
			m_player.TeleportToPath( GetStartPath() );
			m_player.SetCamera();
			
			m_preRecord = true;
			
			// The progress bar stays hidden until the player reaches the start path; only the
			// countdown shows during pre-record.
			m_recordingTimer.transform.parent.gameObject.SetActive(false);
			m_countDown.gameObject.SetActive(true);

			m_sec1_recordPath.ClearIdealPath();
			m_sec2_recordPath1.ClearIdealPath();
			m_sec2_recordPath2.ClearIdealPath();
			m_sec3_recordPath1.ClearIdealPath();
			m_sec3_recordPath2.ClearIdealPath();
			m_sec3_recordPath3.ClearIdealPath();
		}
		
		/// <summary>
		/// Logs the given point to the current recording section
		/// </summary>
		
		void LogPoint(int pointIndexIn, Vector2 point)
		{
			// The clamp keeps the index within the per-section point array, so a t of 1 or more
			// still maps to at most the array length.
			int pointIndex = Mathf.Min(pointIndexIn, m_noofRecordPoints);

			// Any indices skipped since the last logged point are filled with this point, so a
			// frame that jumps ahead leaves no stale gaps.
			while (pointIndex > m_recordedPoints)
			{
				 m_fileData.m_sections[m_recordingSection - 1].points[m_recordedPoints] = point;
				++m_recordedPoints;
			}
			
			// The rest of the section is padded with the latest point, so the exercise pushed to
			// m_section is always complete even mid-recording.
			for (int i = m_recordedPoints; i < m_noofRecordPoints; ++i)
			{
				 m_fileData.m_sections[m_recordingSection - 1].points[i] = point;
			}
			
			m_section.SetExercise(m_fileData);
		}
		
		/// <summary>
		/// Logs the given point to the current recording section
		/// </summary>
		
		void LogPoint(float t, Path path)
		{
			// The path parameter t is mapped onto point slots: with N points, t = 0.25 lands on
			// index floor(N / 4).
			int pointIndex = Mathf.Min( Mathf.FloorToInt(t * m_noofRecordPoints), m_noofRecordPoints);
			Vector2 point = new Vector2();
			Vector3 playerPosition = m_player.transform.position;
			
			Vector3 closestPathPoint = path.GetPoint(t);
			Vector3 pathForward = path.GetForward(t);
			
			Quaternion pathRotation = Quaternion.LookRotation( pathForward, Vector3.up );
			
			// The offset is measured in the path's own frame: x is sideways from the path and y is
			// up from it, both at parameter t.
			point.x = Vector3.Dot( (playerPosition - closestPathPoint), pathRotation * Vector3.right );
			point.y = Vector3.Dot( (playerPosition - closestPathPoint), pathRotation * Vector3.up );
			
			LogPoint(pointIndex, point);
		}
		
		/// <summary>
		/// Update is called once per frame
		/// </summary>
		
		protected virtual void Update()
		{
			if (m_recording && IsRecordingPath(m_player.m_path))
			{
				float closestT = m_player.m_path.GetClosestPoint( m_player.transform.position );				
				LogPoint( closestT, m_player.m_path );

				// Overall progress across all recording paths; with m_length 3, section 2 and t
				// 0.5 the fill is (0.5 + 1) / 3 = 0.5.
				m_recordingTimer.fillAmount = (Mathf.Clamp01(closestT) + m_recordingSection - 1f) / m_length;

				// The countdown is shown only on the last recording path.
				if (m_length == GetRecordingPathDist(m_player.m_path))
				{
					// (1 - t) * 20 drops below 5 once t passes 0.75; at t 0.9 it shows "2.0".
					float time = (1f - closestT) * 20;
					if (time < 5)
					{
						m_countDown.text = time.ToString("0.0");
						m_countDown.gameObject.SetActive(true);
					}
				}
			}
			
			if (m_preRecord)
			{
				float closestT = m_player.m_path.GetClosestPoint( m_player.transform.position );
				// During pre-record the countdown runs from 5 to 0 as the player crosses the start
				// path.
				m_countDown.text = ((1f - closestT) * 5).ToString("0.0");
			}
		}
		
		/// <summary>
		/// Called when the save button is pressed, saves the recording as a file
		/// </summary>
		
		public void SaveRecording()
		{
			if (m_recording || m_preRecord)
			{
				return;
			}
			
			// record the flags and save the file
			m_fileData.m_difficultyFlags = 0;
			
			if (m_DiffT.value)
			{
				m_fileData.m_difficultyFlags |= ExerciseSectionFile.DifficultyValueToFlag(0);
			}
			
			if (m_Diff1.value)
			{
				m_fileData.m_difficultyFlags |= ExerciseSectionFile.DifficultyValueToFlag(1);
			}
			
			if (m_Diff2.value)
			{
				m_fileData.m_difficultyFlags |= ExerciseSectionFile.DifficultyValueToFlag(2);
			}
			
			if (m_Diff3.value)
			{
				m_fileData.m_difficultyFlags |= ExerciseSectionFile.DifficultyValueToFlag(3);
			}
			
			if (m_Diff4.value)
			{
				m_fileData.m_difficultyFlags |= ExerciseSectionFile.DifficultyValueToFlag(4);
			}
			
			if (m_Diff5.value)
			{
				m_fileData.m_difficultyFlags |= ExerciseSectionFile.DifficultyValueToFlag(5);
			}
	
			// The timestamp keeps each saved file name distinct.
			string timeName = DateTime.Now.ToString("yyyy-MM-ddThh_mm_ss");
			string filename = m_fileData.GetFilenameForCurrentData(timeName);
			
			m_fileData.WriteOutFile(filename);
		}
		
		/// <summary>
		/// Finishes the recording of the current section and logs its ideal path
		/// </summary>
	
		void FinishRecordingSection()
		{
			if (m_recording == false)
			{
				return;
			}

			m_fileData.m_exercise = ExerciseManager.Instance.CurrentExerciseMode;
			bool trialUser = SaveGameManager.Instance.ActiveSaveProfileIsTrialUser;
			// The sensor mode is false only for a trial user profile.
			m_fileData.m_sensorMode = trialUser == false;

			m_section.SetExercise(m_fileData);

			Path recordpath = GetRecordingPathFromDist(m_recordingSection);
			recordpath.LogIdealPath( m_section, ExerciseManager.CameraModeType.Combined, m_recordingSection - 1 );
		}

		void FinishRecording()
		{
			m_preRecord = false;
			m_recording = false;
			m_fileData.m_exercise = ExerciseManager.Instance.CurrentExerciseMode;
			m_section.SetExercise(m_fileData);

			m_recordingTimer.transform.parent.gameObject.SetActive(false);

			// Each section slot i is paired with the recording path at position i + 1.
			for (int i = 0; i < m_length; ++i)
			{
				Path recordpath = GetRecordingPathFromDist(i+1);
				recordpath.LogIdealPath( m_section, ExerciseManager.CameraModeType.Combined, i );
			}
		}
		
		bool IsStartPath(Path path)
		{
			return path == m_sec1_startPath  || path == m_sec2_startPath || path == m_sec3_startPath;
		}
		
		Path GetStartPath()
		{
			switch (m_length)
			{
				case 1:
					return m_sec1_startPath;
				case 2:
					return m_sec2_startPath;
				case 3:
					return m_sec3_startPath;
				default:
					return m_sec1_startPath;
			}
		}

		/// <summary>
		/// Determines if the given path is in the sections set of recording paths
		/// </summary>
		bool IsRecordingPath(Path path)
		{
			switch (m_length)
			{
				case 1:
					return path == m_sec1_recordPath;
				case 2:
					return path == m_sec2_recordPath1  || path == m_sec2_recordPath2;
				case 3:
					return path == m_sec3_recordPath1  || path == m_sec3_recordPath2 || path == m_sec3_recordPath3;
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns the 1-based position of a recording path within its section's track; any other
		/// path counts as 1.
		/// </summary>
		int GetRecordingPathDist(Path path)
		{
			if (path == m_sec1_recordPath || path == m_sec2_recordPath1 || path == m_sec3_recordPath1)
			{
				return 1;
			}
			else if (path == m_sec2_recordPath2 || path == m_sec3_recordPath2)
			{
				return 2;
			}
			else if (path == m_sec3_recordPath3)
			{
				return 3;
			}
			else
			{
				return 1;
			}
		}

		Path GetRecordingPathFromDist(int dist)
		{
			if (m_length == 2)
			{
				switch (dist)
				{
					case 1:
						return m_sec2_recordPath1;
					case 2:
						return m_sec2_recordPath2;
				}
			}
			if (m_length == 3)
			{
				switch (dist)
				{
					case 1:
						return m_sec3_recordPath1;
					case 2:
						return m_sec3_recordPath2;
					case 3:
						return m_sec3_recordPath3;
				}
			}

			return m_sec1_recordPath;
		}
		
		bool IsEndPath(Path path)
		{
			return path == m_sec1_endPath  || path == m_sec2_endPath || path == m_sec3_endPath;
		}
		
		Path GetEndPath()
		{
			switch (m_length)
			{
				case 1:
					return m_sec1_endPath;
				case 2:
					return m_sec2_endPath;
				case 3:
					return m_sec3_endPath;
				default:
					return m_sec1_recordPath;
			}
		}

		public bool PlayerReachedEnd(Path path)
		{
			// The path is captured first so the return value reports whether a teleport moved the
			// player.
			Path startPath = m_player.m_path;
			if (IsEndPath(path))
			{
				m_player.TeleportToPath( GetStartPath() );
			}
			if (IsRecordingPath(path))
			{
				FinishRecordingSection();
				m_countDown.gameObject.SetActive(false);
			}
			
			if (IsStartPath(path) && m_preRecord)
			{
				m_preRecord = false;
				m_recording = true;
				// Section stays 0 until PlayerReachedStart hits the first recording path and sets
				// it.
				m_recordingSection = 0;

				m_recordingTimer.transform.parent.gameObject.SetActive(true);
				m_countDown.gameObject.SetActive(false);
			}

			return m_player.m_path != startPath;
		}
		
		public void PlayerReachedStart(Path path)
		{
			if (m_recording == true && IsEndPath(path))
			{
				FinishRecording();
			}
			
			if (IsRecordingPath(path) && m_recording == true)
			{
				m_recordingSection = GetRecordingPathDist(path);
				// Each recording path fills its own section from index 0.
				m_recordedPoints = 0;
			}
		}
	}
}
