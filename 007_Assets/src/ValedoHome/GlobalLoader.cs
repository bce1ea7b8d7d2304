/*
 * Loads the shared "Global Initialisation" scene additively when no ExerciseManager exists yet,
 * for example when a scene is opened on its own. If this instance did the load and m_fakeGameSetup
 * is set, Start seeds a test exercise with the default mode, length, movement count and
 * difficulty, then starts a new session. The object destroys itself on its first Update.
 */
using System;
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Streaming/GlobalLoader")]
	public class GlobalLoader : MonoBehaviour
	{
		public bool m_fakeGameSetup = false;
		private bool m_useDefaultsIfAvailable;

		public ExerciseManager.ExerciseMode m_defaultExerciseMode = ExerciseManager.ExerciseMode.FlexionLateralPrecision1;
		[Range(1, 5)]
		public int m_defaultStartingDifficulty = 1;
		[Range(1, 6)]
		public int m_defaultLengthMinutes = 4;
		[Range(5, 25)]
		public int m_defaultMovementCount = 10;

		#region Base
		protected virtual void Awake() 
		{ 
            // we only want this to be called once throughout the game
            if(ExerciseManager.Instance == null)
            {
                Global.ms_gameLoaded = true;
                m_useDefaultsIfAvailable = true;
                Application.LoadLevelAdditive("Global Initialisation");
            }
		}

		protected virtual void OnEnable() { }

		protected virtual void Start()
		{
			// m_useDefaultsIfAvailable is set only when this instance triggered the global load,
			// so the defaults never override a game that was already running.
			if (m_useDefaultsIfAvailable && m_fakeGameSetup)
			{
				if(ExerciseManager.Instance != null)
				{
					ExerciseManager.Instance.CurrentExerciseMode = m_defaultExerciseMode;
					ExerciseManager.Instance.CurrentExerciseLengthMinutes = m_defaultLengthMinutes;
					ExerciseManager.Instance.CurrentExerciseMovementCount = m_defaultMovementCount;

					if (SaveGameManager.Instance != null)
					{
						SaveGameManager.Instance.ActiveSaveProfile.m_exercises.SetExerciseDifficulty(m_defaultExerciseMode, m_defaultStartingDifficulty);
						SaveGameManager.Instance.StartNewSessionGame();
					}
				}
			}


		}

		protected virtual void Update() { Destroy( this.gameObject ); }
		#endregion
	}
}
