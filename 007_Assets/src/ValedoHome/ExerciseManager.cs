/*
 * Acts as a single scene-wide registry that maps every exercise mode to its exercise group, and
 * every group to its village group. It does this through three inspector-filled tables indexed by
 * the enum's integer value, and it also tracks the current mode, length, movement count and
 * progress-challenge mode. Awake must run before Instance is used: it caches the enum value
 * arrays, counts enabled modes per group and all groups per village, builds name-to-enum
 * dictionaries, resets defaults, loads recorded sections and subscribes to command string
 * replacement. A play list is filled with PlayListAdd, applied with PlayListSetCurrentGame and
 * advanced with PlayListIncrementGame. Progression and replay challenges are picked per 1-based
 * difficulty tier, with replay choices and completions stored through SaveGameManager.
 */
using UnityEngine;
using System.Collections.Generic;


namespace ValedoHome
{
	/// <summary>
	/// Singleton component holding the exercise mode, exercise group and village group tables,
	/// the currently selected exercise and its settings, and the play list of games.
	/// </summary>
	[AddComponentMenu("ValedoHome/Singletons/ExerciseManager")]
	public class ExerciseManager : MonoBehaviour
	{
		// a single static instance of this class is retained
		private static ExerciseManager ms_instance;
		// returns the singleton instance of this class


		public static ExerciseManager Instance
		{
			// Stays null until the first Awake runs; a second component's Awake does not replace
			// it.
			get { return ms_instance; }
		}


		#region EnumDeclareations

		public enum TutorialType
		{
			Simple,
			Complex,
		}

		/// <summary>
		/// The declaration order matters: the mode table is indexed by the cast integer value, and
		/// the in-group index functions walk the values in this order. Inserting a member in the
		/// middle shifts every later table slot by one.
		/// </summary>
		public enum ExerciseMode
		{
			// FLEXION-EXTENSION - Torso
			TwistTorsoPrecision1,
			TwistTorsoPrecision2,
			TwistTorsoStable1,
			TwistTorsoStable2,
			TwistBowStable1,
			TwistCombinedPrecision1,
			TwistCombinedStable1,


			// FLEXION-EXTENSION - Pelvis
			PelvisLateralTiltPrecision1,
			PelvisLateralTiltPrecision2,

			PelvisSagittalTiltPrecision1,
			PelvisSagittalTiltPrecision2,

			PelvisCombinedPrecision1,
			PelvisCombinedPrecision2,



			// FLEXION-EXTENSION - Torso
			FlexionLateralPrecision1,
			FlexionLateralPrecision2,
			FlexionLateralStable1,
			FlexionLateralStable2,

			FlexionSagittalPrecision1,
			FlexionSagittalPrecision2,

			FlexionCombinedPrecision1,
			FlexionCombinedPrecision2,

			// FLEXION-EXTENSION - Special Squat
			SpecialMiniSquatStable1,





			// FLEXION-EXTENSION - Kneeling
			KneelingCatCowRelax1,

			KneelingLateralTiltRelax1,

			KneelingCombinedRelax1,


			// FLEXION-EXTENSION - Sitting Torso
			SittingTwistPrecision1,
			SittingTwistPrecision2,
			SittingTwistStable1,

			SittingBowPrecision1,
			SittingBowStable1,


			// FLEXION-EXTENSION - Combined
			SittingCombinedPrecision1,
			SittingCombinedStable1,




			// *** SPECIAL GAMES ***
			SpecialMiniSquatLong1,
			SpecialSnitchGame4,
			SpecialMatchGame1,
			SpecialMiniSquatFree,
			SpecialTadasana,
			SpecialBoat,



			FutureExerciseMode1,
			FutureExerciseMode2,
			FutureExerciseMode3,
		}


		/// <summary>
		/// As with ExerciseMode, the group table is indexed by the cast value, and the village
		/// index functions walk the groups in declaration order.
		/// </summary>
		public enum ExerciseGroup
		{
			// L-R Flexion and Extension - Torso
			TwistTorso,
			TwistBow,
			TwistCombined,

			// L-R Flexion and Extension - Pelvis
			PelvisLateralTilt,
			PelvisSagittalTilt,
			PelvisCombined,

			// CIRCUMDUCTION - Torso and Pelvis
			FlexionLateral,
			FlexionSagittal,
			FlexionCombined,

			//special squat
			SpecialMiniSquat,

			// COG - Kneeling
			KneelingLateralTilt,
			KneelingCatCow,
			KneelingCombined,

			// COG - Sitting Torso
			SittingTwist,
			SittingBow,
			SittingCombined,


			//special squat tadsana
			SpecialTadasana,
			//match
			SpecialMatch,
			SpecialSnitchGame,
			SpecialBoat,


			//Dummy modes (no assets, etc)
			FutureExerciseGroup1,
			FutureExerciseGroup2,
			FutureExerciseGroup3,
		}


		public enum SortedExerciseGroup
		{
			FlexionLateral,
			FlexionSagittal,
			FlexionCombined,
			TwistTorso,
			TwistBow,
			TwistCombined,
			PelvisLateralTilt,
			PelvisSagittalTilt,
			PelvisCombined,
			SpecialMiniSquat,
			SpecialTadasana,
			SpecialMatch,
			KneelingLateralTilt,
			KneelingCatCow,
			KneelingCombined,
			SittingTwist,
			SittingBow,
			SittingCombined,
		}


		public enum SensorType
		{
			Pelvis,
			Torso,
			Differential	// difference between pelvis and torso
		}

		public enum SensorAxisType
		{
			Sagittal,	// front-back rotation
			Coronal,    // left-right tilt
			Transverse, // left-right twist
		}

		public enum VillageExerciseGroup
		{
			Twist,
			Pelvis,
			Flexion,
			Special, // Special Squat
			Kneeling,
			Sitting,
		}

		public enum CameraModeType
		{
			TopDown,
			Side,
			Combined,
		}

		public enum GameType
		{
			Flying,
			Jumping,
			Snitch,
			Match,
			Tadasana
		}
		#endregion

		#region ClassDeclarations

		/// <summary>
		/// Describes one input axis: which sensor, which axis of it, and whether to invert.
		/// ShouldClampYMovement reads the Y instance of it.
		/// </summary>
		[System.Serializable]
		public class SensorInputAxis
		{
			public SensorType m_sensorType = SensorType.Pelvis;
			public SensorAxisType m_sensorAxis = SensorAxisType.Sagittal;
			public bool m_invert = false;
		}


		[System.Serializable]
		public class VillageExerciseGroupTableEntry
		{
			/// <summary>
			/// Color's default is transparent black, so new entries start with white as the primary
			/// colour instead.
			/// </summary>
			public VillageExerciseGroupTableEntry() { m_colour = Color.white; }

			public Color m_colour; // used for tutorial background
			public Color m_secondaryColour; // used for tutorial background

			public Color m_tertiaryColour;

			public string m_music; // music for tutorial screen

			[LocalizationKey]
			public string m_title;

			public string m_sensorMovementName;

			/// <summary>
			/// The animation array is pre-sized to two slots and the text array below to three, so
			/// new entries show that many fields in the inspector.
			/// </summary>
			public AnimationClip[] m_calibrateAnim = new AnimationClip[2];
			public Vector3 m_calibrateAvatarPosition = new Vector3(0F, 0F, 0F);

			[LocalizationKey]
			public string[] m_calibrateText = new string[3];
		

			public GameObject m_explorerPrefab;
		}


		/// <summary>
		/// Holds one progression challenge per difficulty tier, with tiers counted from 1. The tier
		/// count is a separate serialized number and is not tied to the array length.
		/// </summary>
		[System.Serializable]
		public class ExerciseProgressionChallenges
		{
			[SerializeField]
			ChallengeReference[] m_progressionChallenges;

			[SerializeField]
			int m_difficultyTiers = 5;

			public int GetDifficultyTiers()
			{
				return m_difficultyTiers;
			}

			public ChallengeReference GetProgressionChallenge(int difficultyTier)
			{
				// Tier 1 maps to slot 0. With five challenges, tiers 1 to 5 resolve, while tier 0
				// or tier 6 falls outside and yields null.
				int index = difficultyTier - 1;
				if (index < 0 || index >= m_progressionChallenges.Length)
					return null;
				return m_progressionChallenges[index];
			}
		}


		/// <summary>
		/// Holds a pool of interchangeable replay challenges for each difficulty tier. The pool is
		/// reached through a 1-based tier in GetReplayChallenge but a 0-based tier in
		/// GetIndexOfCurrentChallenge.
		/// </summary>
		[System.Serializable]
		public class ExerciseReplayChallenges
		{
			[SerializeField]
			int m_difficultyTiers = 5;

			[System.Serializable]
			public class ReplayChallenges
			{
				[SerializeField]
				internal ChallengeReference[] m_replayChallenges;
			}

			[SerializeField]
			ReplayChallenges[] m_difficultyReplayChallenges;

			public int GetDifficultyTiers()
			{
				return m_difficultyTiers;
			}

			/// <summary>
			/// Picks one challenge from the tier's pool and keeps that pick in the profile settings
			/// until it has been played. A new random pick is made only when nothing is saved, or
			/// when the saved pick equals the last played one, which CheckChallengeForCompletion
			/// records on completion.
			/// </summary>
			public ChallengeReference GetReplayChallenge(ExerciseGroup exerciseGroup, int difficultyTier)
			{
				int index = difficultyTier - 1;
				if (index < 0 || index >= m_difficultyReplayChallenges.Length)
				{
					Debug.LogWarning("WARNING! Getting challenge with out of range difficulty tier, returning NULL");
					return null;
				}
				// An empty pool returns before any save data is read or written.
				if (m_difficultyReplayChallenges[index].m_replayChallenges.Length == 0)
					return null;
				// A stored seed of 0 is replaced with a random value in 0 to 12311 (the upper
				// bound of the integer Range is exclusive), and it is written back to the profile
				// data.
				int seed = SaveGameManager.Instance.ActiveSaveProfile.m_data.GetValue<int>("seed", 0);
				if (seed == 0)
					seed = SaveGameManager.Instance.ActiveSaveProfile.m_data.SetValue<int>("seed", Random.Range(0, 12312));
				int lastPlayedIndex = -1;       // index for getting last played replay challenge from session games
				int savedChallengeIndex = SaveGameManager.Instance.ActiveSaveProfile.m_settings.CurrentReplayChallenge(exerciseGroup, difficultyTier);
				int replayIndex = 0; // the final replay challenge index as chosen in this function, if there's a saved replay challenge index, we'll use that

				// Walks every game of every session, so the last non -1 value in enumeration order
				// wins and ends up as lastPlayedIndex.
				foreach (SaveSession s in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
				{
					foreach (SaveSessionGame sg in s.m_sessionGames)
					{
						int lastPlayed = sg.ReplayChallengeLastPlayed(exerciseGroup, difficultyTier);
						if (lastPlayed != -1)
						{
							lastPlayedIndex = lastPlayed;
						}
					}
				}
				// With nothing saved, a random index is drawn and moved on by one if it repeats
				// the last played. For example, with 3 challenges, drawing 2 when 2 was last
				// played gives (2+1)%3 = 0. With a single challenge, the step wraps back to 0, so
				// it repeats.
				if (savedChallengeIndex == -1)
				{
					replayIndex = Random.Range(0, m_difficultyReplayChallenges[index].m_replayChallenges.Length);
					if (replayIndex == lastPlayedIndex)
					{
						replayIndex = (replayIndex + 1) % m_difficultyReplayChallenges[index].m_replayChallenges.Length;
					}
				}
				else if (lastPlayedIndex == savedChallengeIndex)
				{
					Debug.LogWarning("Last Played Replay Challenge is " + lastPlayedIndex);
					Debug.LogWarning("amount of challenges on difficulty tier: " + m_difficultyReplayChallenges[index].m_replayChallenges.Length);

					replayIndex = Random.Range(0, m_difficultyReplayChallenges[index].m_replayChallenges.Length);
					Debug.LogWarning("randomindex: " + replayIndex + " | last played: " + lastPlayedIndex);
					if (replayIndex == lastPlayedIndex)
					{
						Debug.LogWarning("chosen index is same as last played, changing randomindex... ");
						replayIndex = (replayIndex + 1) % m_difficultyReplayChallenges[index].m_replayChallenges.Length;
					}
					Debug.LogWarning("Random New Replay Challenge is " + replayIndex);
				}
				else
				{
					// The saved pick has not been played yet, so it is kept, and the same replay
					// challenge is offered across calls.
					replayIndex = savedChallengeIndex;
				}

				// The chosen index is stored and the save is committed on every call, including
				// when the saved index was kept unchanged.
				SaveGameManager.Instance.ActiveSaveProfile.m_settings.SetCurrentReplayChallenge(exerciseGroup, difficultyTier, replayIndex);
				SaveGameManager.Instance.CommitSaveGame();

				ChallengeReference replayChallenge = m_difficultyReplayChallenges[index].m_replayChallenges[replayIndex];
				if (m_difficultyReplayChallenges[index].m_replayChallenges.Length == 0 || replayChallenge == null)
					return null;
				return replayChallenge;
			}

			/// <summary>
			/// Here the tier is already 0-based, since callers pass difficultyLevel - 1. The
			/// challenge is matched by Identifier, and 0 is returned when there is no match, which
			/// reads the same as a match at slot 0.
			/// </summary>
			public int GetIndexOfCurrentChallenge(int tier, Challenge challenge)
			{
				ReplayChallenges pool = m_difficultyReplayChallenges[tier];
				for (int i = 0; i < pool.m_replayChallenges.Length; i++)
				{
					ChallengeReference chRef = pool.m_replayChallenges[i];
					Challenge ch = chRef.GetChallenge();
					if(ch.Identifier == challenge.Identifier)
					{
						return i;
					}
				}
				return 0;
			}
		}


		[System.Serializable]
		public class ExerciseGroupTableEntry
		{
			public VillageExerciseGroup m_villageGroup;

			/// <summary>
			/// A value of exactly "In-Game" marks a regular game; any other value makes
			/// IsCustomGameType true, which switches the tutorial animation logic and turns off Y
			/// clamping.
			/// </summary>
			public string m_sceneName;
			public string m_regionName;

			public SensorInputAxis m_sensorInputX;
			public SensorInputAxis m_sensorInputY;
			public bool m_clampBackwardsYMovement;

			public bool m_directControls;

			public bool m_holeInTheWall;
			public bool m_holeInTheWallGems;

			public CameraModeType m_cameraMode;

			[LocalizationKey]
			public string m_title;

			public UIAtlas m_iconAtlas;
			public string m_iconSprite;
			public string m_iconFillSprite;

			public StretchManager.StretchType[] m_stretchTypes = new StretchManager.StretchType[0];

			public bool m_usesMpiAccuracy = true;
			public bool m_usesMpiSmoothness = true;
			public bool m_usesMpiIsolationCapacity = true;

			public ExerciseGroup[] m_requiresPlayToUnlock = new ExerciseGroup[0];
			public bool m_alwaysLockedAsGuest = false;
			public bool m_startsUnlocked = false;

			public float m_tutorialYOffset = 0.0F;

			[LocalizationKey]
			public string m_tutorialDescription;

			public Challenge.ChallengeFootStandType[] m_overrideDifficultyFootstands;

			public bool m_tutorialAnimsPingpong = false;
			public AnimationClip m_tutorialAnim = null;
			public AnimationClip[] m_tutorialAnims = new AnimationClip[0];
			public float m_tutorialAnimMidTime = 0.5F;
			public float m_tutorialAnimNegTime = 0.25F;
			public float m_tutorialAnimPosTime = 0.75F;
			public int m_tutorialAvatarCameraIndex;
			public bool m_tutorialAnimationMirrored = false;
			public ExerciseGroup m_tutorialXGroup;
			public ExerciseGroup m_tutorialYGroup;

			public bool m_disabled = false;

			public string m_sensorSubMovementName = null;
			public string m_sensorSubMovementNameAlternative = null;

			public ExerciseReplayChallenges m_replayChallenges;


			/// <summary>
			/// Forwards to the replay pool, so each call may write and commit the save profile.
			/// </summary>
			public Challenge GetNewReplayChallenge(ExerciseGroup exerciseGroup, int difficultyTier)
			{
				return m_replayChallenges.GetReplayChallenge(exerciseGroup, difficultyTier);
			}

			/// <summary>
			/// A non-empty alternative name takes precedence over the plain sub-movement name.
			/// </summary>
			public string GetSensorSubMovementName()
			{
				if (!string.IsNullOrEmpty(m_sensorSubMovementNameAlternative))
					return m_sensorSubMovementNameAlternative;
				return m_sensorSubMovementName;
			}

			public bool IsCustomGameType()
			{
				// Tutorial game?
				if (m_sceneName != "In-Game")
					return true;
				// Regular game?
				return false;
			}

			/// <summary>
			/// Custom games count only the non-null clips. Regular games report one clip, or two
			/// for the combined camera, where GetTutorialAnimClip supplies one clip from the X
			/// group and one from the Y group.
			/// </summary>
			public int GetNoofTutorialAnimClips()
			{
				if (IsCustomGameType())
				{
					int result = 0;
					for (int i = 0; i < m_tutorialAnims.Length; ++i)
						if (m_tutorialAnims[i] != null)
							++result;
					return result;
				}
				else
				{
					return (m_cameraMode != CameraModeType.Combined) ? 1 : 2;
				}
			}

			public bool DoTutorialAnimClipsPingPong()
			{
				if (!IsCustomGameType())
					return false;
				return m_tutorialAnimsPingpong;
			}

			/// <summary>
			/// For custom games, clipIndex counts only non-null slots: with [A, null, B], index 1
			/// returns B. For the combined camera, index 0 asks the X group and index 1 asks the Y
			/// group for that group's first clip, and indexes of 2 or more yield null.
			/// </summary>
			public AnimationClip GetTutorialAnimClip(int clipIndex)
			{
				if (IsCustomGameType())
				{
					int j = 0;
					for (int i = 0; i < m_tutorialAnims.Length; ++i)
						if (m_tutorialAnims[i] != null)
						{
							if (j == clipIndex)
								return m_tutorialAnims[i];
							++j;
						}

					return null;
				}
				else
				{
					if (m_cameraMode == CameraModeType.Combined)
					{
						if (clipIndex >= 2)
							return null;
						ExerciseGroupTableEntry groupTableEntry = ExerciseManager.Instance.ExerciseGroupData(clipIndex > 0 ? m_tutorialYGroup : m_tutorialXGroup);
						return groupTableEntry.GetTutorialAnimClip(0);
					}
					else
					{
						return (clipIndex > 0) ? null : m_tutorialAnim;
					}
				}
			}

			/// <summary>
			/// Follows the same X/Y group delegation as GetTutorialAnimClip for the combined
			/// camera, but has no upper bound on the index: any index above 0 takes the Y group.
			/// Custom games get all three times set to 0.
			/// </summary>
			public void GetTutorialAnimTimes(int clipIndex, out float midTime, out float negTime, out float posTime)
			{
				if (!IsCustomGameType())
				{
					if (m_cameraMode == CameraModeType.Combined)
					{
						ExerciseGroupTableEntry groupTableEntry = ExerciseManager.Instance.ExerciseGroupData(clipIndex > 0 ? m_tutorialYGroup : m_tutorialXGroup);
						groupTableEntry.GetTutorialAnimTimes(0, out midTime, out negTime, out posTime);
					}
					else
					{
						midTime = m_tutorialAnimMidTime;
						// Mirroring swaps the negative and positive times. With the defaults 0.25
						// and 0.75, a mirrored entry reports neg 0.75 and pos 0.25, while mid
						// stays 0.5.
						negTime = (!m_tutorialAnimationMirrored) ? m_tutorialAnimNegTime : m_tutorialAnimPosTime;
						posTime = (!m_tutorialAnimationMirrored) ? m_tutorialAnimPosTime : m_tutorialAnimNegTime;
					}
				}
				else
				{
					midTime = 0.0F;
					negTime = 0.0F;
					posTime = 0.0F;
				}
			}

			/// <summary>
			/// The current session game's starting difficulty is treated as a 1-based tier. With
			/// three overrides, difficulty 3 reads slot 2 and difficulty 4 falls back to Normal.
			/// </summary>
			public Challenge.ChallengeFootStandType GetFootStand()
			{
				int diff = SaveGameManager.Instance.CurrentSessionGame.m_startingDifficulty;
				if (m_overrideDifficultyFootstands.Length < diff)
					return Challenge.ChallengeFootStandType.Normal;
				return m_overrideDifficultyFootstands[diff - 1];
			}
		}

		[System.Serializable]
		public class ExerciseModeTableEntry
		{
			public ExerciseModeTableEntry() { }

			public ExerciseGroup m_exerciseGroup;

			/// <summary>
			/// RecordedSectionsForExerciseMode reads the second alternative only when the first
			/// flag is also set. AlternativeExerciseModeData reads m_altLoad without checking
			/// either flag.
			/// </summary>
			public bool m_useAltLoad = false;
			public bool m_useAltLoad2 = false;
			public ExerciseMode m_altLoad;
			public ExerciseMode m_altLoad2;

			[LocalizationKey]
			public string m_title;

			[LocalizationKey]
			public string m_description;

			[LocalizationKey]
			public string m_tutorialInGame;

			[LocalizationKey]
			public string[] m_tutorialInGamePerDifficulty;

			public bool m_90DegOffsetToPlayer = false;
			public enum PlayerFlyStyle
			{
				Normal,
				Cave,
				Swim,
				Jump
			}
			public PlayerFlyStyle m_playerFlyStyle;

			public bool m_useFuelHoops = false;
			public float m_numOfFuelHoopsMult;

			public bool m_useBarriers = false;

			public bool m_useBombs = false;

      public bool m_longSquats = false;
      public bool m_enabled = true;

			public GameType m_gameType = GameType.Flying;

			public string m_sensorMovementMode = null;

			public int m_minimumDifficulty = 1;

			public ExerciseProgressionChallenges m_progressionChallenges;

			/// <summary>
			/// GetProgressionChallengesLeft assigns this for every mode it visits.
			/// GetNewProgressionChallenge passes it on as the progress-challenge mode.
			/// </summary>
			public ExerciseMode exerciseMode;

			/// <summary>
			/// Difficulty is 1-based. With three per-difficulty keys, difficulty 2 reads slot 1,
			/// while difficulty 4 or a null array falls back to the single key.
			/// </summary>
			public string GetTutorialInGameKey(int difficulty)
			{
				if (m_tutorialInGamePerDifficulty != null && m_tutorialInGamePerDifficulty.Length >= difficulty)
				{
					return m_tutorialInGamePerDifficulty[difficulty - 1];
				}
				return m_tutorialInGame;
			}

			/// <summary>
			/// Before returning the challenge for the tier, this records the entry's mode as the
			/// manager's progress-challenge mode. CurrentExerciseDifficultyTier and the completion
			/// checks then use that mode.
			/// </summary>
			public Challenge GetNewProgressionChallenge(int difficultyTier)
			{
				ExerciseManager.Instance.AlternativeExerciseModeForCurrentProgressChallenge(exerciseMode);
				return m_progressionChallenges.GetProgressionChallenge(difficultyTier);
			}
		}
        #endregion

    #region ExerciseManager
    // delegate declaration
    public delegate void ExerciseModeChanged(ExerciseMode exerciseMode);

        // all activities in the game are associated with a "mode"
        private ExerciseMode m_currentExerciseMode = ExerciseMode.FlexionLateralPrecision1;
		/// <summary>
		/// These start at the same values that SetDefaultValues assigns.
		/// </summary>
		int m_currentExerciseLengthMinutes = 4;
		int m_currentExerciseMovementCount = 10;

        /// <summary>
        /// Invoked only when the mode actually changes, and before the clamp flag is recached.
        /// </summary>
        public ExerciseModeChanged OnExerciseModeChanged;

        private ExerciseSectionFile[] m_recordedSections;

		/// <summary>
		/// Sized from the enum counts and filled once in Awake; mode counts include enabled modes
		/// only, while group counts include every group.
		/// </summary>
		int[] m_noofExerciseGroupsInVillageGroup = new int[System.Enum.GetValues(typeof(VillageExerciseGroup)).Length];
		int[] m_noofExerciseModesInExerciseGroup = new int[System.Enum.GetValues(typeof(ExerciseGroup)).Length];

		/// <summary>
		/// One queued game: the mode, the length in minutes, the movement count, and the difficulty
		/// to store for that mode.
		/// </summary>
		private struct PlayListEntry
		{
			public ExerciseMode m_mode;
			public int m_length;
			public int m_movements;
			public int m_difficulty;
		}

		private List<PlayListEntry> m_playList = new List<PlayListEntry>();
		/// <summary>
		/// Points at the entry that PlayListSetCurrentGame applies next; it is reset to 0 by
		/// PlayListClear.
		/// </summary>
		private int m_playListCurrentGameIndex = 0;

		/// <summary>
		/// Cached in Awake so that the index and search loops below can walk the enum values
		/// without allocating a new array each time.
		/// </summary>
		private ExerciseGroup[] m_exerciseGroupValues;
		private ExerciseMode[] m_exerciseModeValues;

		[SerializeField]
		public VillageExerciseGroupTableEntry[] m_villageGroupTable = new VillageExerciseGroupTableEntry[System.Enum.GetValues(typeof(VillageExerciseGroup)).Length];
		[SerializeField]
		public ExerciseModeTableEntry[] m_exerciseModeTable = new ExerciseModeTableEntry[System.Enum.GetValues(typeof(ExerciseMode)).Length];
		[SerializeField]
		public ExerciseGroupTableEntry[] m_exerciseGroupTable = new ExerciseGroupTableEntry[System.Enum.GetValues(typeof(ExerciseGroup)).Length];

		/// <summary>
		/// Filled in Awake, so the name lookups below need Awake to have run first.
		/// </summary>
		Dictionary<string, ExerciseMode> m_exerciseModeLUT;
		Dictionary<string, ExerciseGroup> m_exerciseGroupLUT;
		Dictionary<string, VillageExerciseGroup> m_villageGroupLUT;
		Dictionary<string, GameType> m_gameTypeLUT;

		protected virtual void Awake()
		{
			// A duplicate component returns here, leaving its own caches, counts and dictionaries
			// unset.
			if (ms_instance != null)
			{
				DebugHelpers.LogError("ExerciseManager class is a singleton, and only one can exist in a scene");
				return;
			}
			ms_instance = this;

			m_exerciseGroupValues = HelperFunctions.CreateEnumValueArray<ExerciseGroup>();	// cache the enums from the beginning
			m_exerciseModeValues = HelperFunctions.CreateEnumValueArray<ExerciseMode>();

			// Counts only enabled modes, matching GetIndexOfExerciseModeInExerciseGroup, which
			// also skips disabled modes.
			for(int i = 0, c = m_exerciseModeValues.Length; i < c; ++i)
			{
				ExerciseGroup exerciseGroup = GetExerciseGroupFromMode(m_exerciseModeValues[i]);
				if (ExerciseModeData(m_exerciseModeValues[i]).m_enabled)
				{
					m_noofExerciseModesInExerciseGroup[(int)exerciseGroup]++;
				}
			}
			// Counts every group without checking m_disabled, matching the village index
			// functions, which count groups the same way.
			for(int i = 0, c = m_exerciseGroupValues.Length; i < c; ++i)
			{
				VillageExerciseGroup villageGroup = GetVillageGroupFromExerciseGroup(m_exerciseGroupValues[i]);
				m_noofExerciseGroupsInVillageGroup[(int)villageGroup]++;
			}

			m_exerciseModeLUT = HelperFunctions.CreateNameToEnumDictionary<ExerciseMode>();
			m_exerciseGroupLUT = HelperFunctions.CreateNameToEnumDictionary<ExerciseGroup>();
			m_villageGroupLUT = HelperFunctions.CreateNameToEnumDictionary<VillageExerciseGroup>();
			m_gameTypeLUT = HelperFunctions.CreateNameToEnumDictionary<GameType>();

			// The stored mode already equals the default at this point, so the mode setter does
			// nothing and the cached clamp flag keeps its initial false until a different mode is
			// set.
			SetDefaultValues();

			m_recordedSections = ExerciseSectionFile.CreateFromResources();

			// Subscribing here lets the tokens handled by OnCommandStringReplace resolve against
			// the current selection; OnDestroy removes the handler.
			Global.OnCommandStringReplace += OnCommandStringReplace;
		}


		protected void OnDestroy()
		{
			Global.OnCommandStringReplace -= OnCommandStringReplace;
		}

		protected virtual void OnEnable()
		{
		}

		public void SetDefaultValues()
		{
			CurrentExerciseMode = ExerciseMode.FlexionLateralPrecision1;
			CurrentExerciseLengthMinutes = 4;
			CurrentExerciseMovementCount = 10;

			PlayListClear();
		}

		/// <summary>
		/// Setting the same mode is a no-op. A change notifies listeners first and then recaches
		/// the clamp flag, so a handler that calls IsClampingYMovement still sees the previous
		/// mode's value.
		/// </summary>
		public ExerciseMode CurrentExerciseMode
		{
			get { return m_currentExerciseMode; }
			set
			{
				if (! m_currentExerciseMode.Equals(value))
				{
					m_currentExerciseMode = value;
					if (OnExerciseModeChanged != null)
					{
						OnExerciseModeChanged(m_currentExerciseMode);
					}
					CacheExerciseModeData();
				}
			}
		}

		bool m_cachedIsClampingYMovement;
		void CacheExerciseModeData()
		{
			m_cachedIsClampingYMovement = ShouldClampYMovement();
		}

		// look up the table of all exercise modes passed in. Only returns valid value for mode entered, no other lookup
		public ExerciseModeTableEntry ExerciseModeData(ExerciseMode exerciseMode)
		{
			// The cast value indexes the table directly, so the table needs a slot for every enum
			// value.
			return m_exerciseModeTable[(int)exerciseMode];
		}
		public ExerciseModeTableEntry CurrentExerciseModeData()
		{
			return ExerciseModeData(CurrentExerciseMode);
		}
		// look up the table entry of the current mode's alternative mode
		public ExerciseModeTableEntry AlternativeExerciseModeData()
		{
			// Reads m_altLoad whether or not m_useAltLoad is set on the current entry.
			return ExerciseModeData(CurrentExerciseModeData().m_altLoad);
		}

		Challenge m_currentExerciseChallenge;
		public Challenge CurrentExerciseChallenge()
		{
			return m_currentExerciseChallenge;
		}
		public void SetCurrentExerciseChallenge(Challenge challlenge)
		{
			m_currentExerciseChallenge = challlenge;
		}
		/// <summary>
		/// Reads the saved difficulty for the progress-challenge mode, not for CurrentExerciseMode,
		/// so it follows the last mode passed to
		/// AlternativeExerciseModeForCurrentProgressChallenge.
		/// </summary>
		public int CurrentExerciseDifficultyTier
		{
			get
			{
				return SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetExerciseDifficulty(m_progressChallengeMode);
			}
		}

		public ExerciseGroup GetExerciseGroupFromMode(ExerciseMode exerciseMode)
		{
			return ExerciseModeData(exerciseMode).m_exerciseGroup;
		}

		public ExerciseGroup CurrentExerciseGroup
		{
			get { return GetExerciseGroupFromMode(CurrentExerciseMode); }
			// Switches to the first mode in declaration order that belongs to the group, without
			// checking m_enabled. If no mode maps to the group, the current mode is left as it
			// was.
			set
			{
				if (GetExerciseGroupFromMode(CurrentExerciseMode) == value)
					return;

				for (int i = 0, c = m_exerciseModeValues.Length; i < c; ++i)
				{
					ExerciseMode searchMode = m_exerciseModeValues[i];
					if (GetExerciseGroupFromMode(searchMode) == value)
					{
						CurrentExerciseMode = searchMode;
						break;
					}
				}
			}
		}


		// look up the table of exercise groups passed in
		public ExerciseGroupTableEntry ExerciseGroupData(ExerciseGroup exerciseGroup)
		{
			return m_exerciseGroupTable[(int)exerciseGroup];
		}
		// get entry of exercise group from exercise mode
		public ExerciseGroupTableEntry ExerciseGroupData(ExerciseMode exerciseMode)
		{
			return ExerciseGroupData(GetExerciseGroupFromMode(exerciseMode));
		}
		public ExerciseGroupTableEntry CurrentExerciseGroupData()
		{
			return ExerciseGroupData(CurrentExerciseMode);
		}

		// look up the table of all village groups passed in. Only returns valid value for village entered, no other lookup
		public VillageExerciseGroupTableEntry VillageGroupData(VillageExerciseGroup villageGroup)
		{
			return m_villageGroupTable[(int)villageGroup];
		}

		public VillageExerciseGroup GetVillageGroupFromExerciseGroup(ExerciseGroup exerciseGroup)
		{
			return ExerciseGroupData(exerciseGroup).m_villageGroup;
		}

		// get entry of current village from exercise group
		public VillageExerciseGroupTableEntry VillageGroupData(ExerciseGroup exerciseGroup)
		{
			return m_villageGroupTable[(int)GetVillageGroupFromExerciseGroup(exerciseGroup)];
		}
		// get entry of current village from exercise mode
		public VillageExerciseGroupTableEntry VillageGroupData(ExerciseMode exerciseMode)
		{
			return VillageGroupData(GetExerciseGroupFromMode(exerciseMode));
		}
		public VillageExerciseGroup GetVillageGroupFromMode(ExerciseMode exerciseMode)
		{
			return GetVillageGroupFromExerciseGroup(GetExerciseGroupFromMode(exerciseMode));
		}
		public VillageExerciseGroupTableEntry CurrentVillageGroupData()
		{
			return VillageGroupData(CurrentExerciseMode);
		}

		public VillageExerciseGroup CurrentVillageGroup
		{
			get { return GetVillageGroupFromMode(CurrentExerciseMode); }
			// Works like the group setter: it takes the first mode in declaration order whose
			// village group matches, or changes nothing if there is none.
			set
			{
				if (GetVillageGroupFromMode(CurrentExerciseMode) == value)
					return;

				for (int i = 0, c = m_exerciseModeValues.Length; i < c; ++i)
				{
					ExerciseMode searchMode = m_exerciseModeValues[i];
					if (GetVillageGroupFromMode(searchMode) == value)
					{
						CurrentExerciseMode = searchMode;
						break;
					}
				}
			}
		}

		public int CurrentExerciseLengthMinutes
		{
			// The SpecialMatch group always reports 0 minutes, but the stored length is kept and
			// returns once another group is current.
			get
			{
				// special match can't have a length
				if (CurrentExerciseGroup == ExerciseGroup.SpecialMatch)
					return 0;

				return m_currentExerciseLengthMinutes;
			}
			set { m_currentExerciseLengthMinutes = value; }
		}
		public int CurrentExerciseMovementCount
		{
			// Only SpecialMatch reads the stored count; every other group gets 0.
			get
			{
				// only special match uses a movement count
				if (CurrentExerciseGroup == ExerciseGroup.SpecialMatch)
					return m_currentExerciseMovementCount;

				return 0;
			}
			// Clamps to the range 5 to 25: 30 becomes 25 and 0 becomes 5. PlayListSetCurrentGame
			// and SetDefaultValues also go through this setter.
			set { m_currentExerciseMovementCount = Mathf.Clamp(value, 5, 25); }
		}
		public int CurrentExerciseDifficultyTierCount
		{
			get {
				Debug.Log("Returning current difficulty tier count: " + ExerciseModeData(CurrentExerciseMode).m_progressionChallenges.GetDifficultyTiers());
				// The returned tier count comes from the progress-challenge mode's table entry.
				return ExerciseModeData(m_progressChallengeMode).m_progressionChallenges.GetDifficultyTiers();
			}
		}

		public int GetNoofExerciseModesInExerciseGroup(ExerciseGroup exerciseGroup)
		{
			return m_noofExerciseModesInExerciseGroup[(int)exerciseGroup];
		}
		public int GetNoofExerciseModesInCurrentExerciseGroup()
		{
			return GetNoofExerciseModesInExerciseGroup(CurrentExerciseGroup);
		}

		/// <summary>
		/// Counts the enabled modes of the same group that come before this mode in declaration
		/// order. With A (enabled), B (disabled) and C (enabled) in a group, C returns 1. The
		/// mode's own enabled flag is not checked.
		/// </summary>
		public int GetIndexOfExerciseModeInExerciseGroup(ExerciseMode exerciseMode)
		{
			ExerciseGroup exerciseGroup = GetExerciseGroupFromMode(exerciseMode);
			int index = 0;
			for (int i = 0, c = m_exerciseModeValues.Length; i < c; ++i)
			{
				ExerciseMode searchMode = m_exerciseModeValues[i];
				if (exerciseMode == searchMode)
				{
					return index;
				}
				if (ExerciseModeData(searchMode).m_enabled && GetExerciseGroupFromMode(searchMode) == exerciseGroup)
					index++;
			}
			throw new System.IndexOutOfRangeException();
		}

		public int GetIndexOfCurrentExerciseModeInGroup()
		{
			return GetIndexOfExerciseModeInExerciseGroup(CurrentExerciseMode);
		}

		/// <summary>
		/// The inverse of GetIndexOfExerciseModeInExerciseGroup over enabled modes only. In the
		/// example above, index 1 gives C. An index at or past the enabled count throws.
		/// </summary>
		public ExerciseMode GetExerciseFromIndexInExerciseGroup(ExerciseGroup exerciseGroup, int index)
		{
			int idx = 0;
			for (int i = 0, c = m_exerciseModeValues.Length; i < c; ++i)
			{
				ExerciseMode searchMode = m_exerciseModeValues[i];
				if (ExerciseModeData(searchMode).m_enabled && GetExerciseGroupFromMode(searchMode) == exerciseGroup)
				{
					if (idx == index)
						return searchMode;
					++idx;
				}
			}
			throw new System.IndexOutOfRangeException();
		}
		public ExerciseMode GetExerciseFromIndexInCurrentExerciseGroup(int index)
		{
			return GetExerciseFromIndexInExerciseGroup(CurrentExerciseGroup, index);
		}

		public int GetNoofExerciseGroupsInVillageGroup(VillageExerciseGroup villageGroup)
		{
			return m_noofExerciseGroupsInVillageGroup[(int)villageGroup];
		}
		public int GetNoofExerciseGroupsInCurrentVillageGroup()
		{
			return GetNoofExerciseGroupsInVillageGroup(CurrentVillageGroup);
		}


		/// <summary>
		/// Position among all groups of the same village in declaration order; disabled groups are
		/// counted too.
		/// </summary>
		public int GetIndexOfExerciseGroupInVillageGroup(ExerciseGroup exerciseGroup)
		{
			VillageExerciseGroup villageGroup = GetVillageGroupFromExerciseGroup(exerciseGroup);
			int index = 0;
			for(int i = 0, c = m_exerciseGroupValues.Length; i < c; ++i)
			{
				ExerciseGroup searchGroup = m_exerciseGroupValues[i];
				if (exerciseGroup == searchGroup)
				{
					return index;
				}
				if (GetVillageGroupFromExerciseGroup(searchGroup) == villageGroup)
					index++;
			}
			throw new System.IndexOutOfRangeException();
		}
		public int GetIndexOfCurrentExerciseGroupInVillageGroup()
		{
			return GetIndexOfExerciseGroupInVillageGroup(CurrentExerciseGroup);
		}

		/// <summary>
		/// The inverse of GetIndexOfExerciseGroupInVillageGroup; an index at or past the village's
		/// group count throws.
		/// </summary>
		public ExerciseGroup GetExerciseGroupFromIndexInVillageGroup(VillageExerciseGroup villageGroup, int index)
		{
			int idx = 0;
			for(int i = 0, c = m_exerciseGroupValues.Length; i < c; ++i)
			{
				ExerciseGroup searchGroup = m_exerciseGroupValues[i];
				if (GetVillageGroupFromExerciseGroup(searchGroup) == villageGroup)
				{
					if (idx == index)
						return searchGroup;
					++idx;
				}
			}
			throw new System.IndexOutOfRangeException();
		}
		public ExerciseGroup GetExerciseGroupFromIndexInCurrentVillageGroup(int index)
		{
			return GetExerciseGroupFromIndexInVillageGroup(CurrentVillageGroup, index);
		}


		/// <summary>
		/// Joins the localized village title and the localized group title with a single space.
		/// </summary>
		public string GetFullExerciseName(ExerciseGroup group)
		{
			ExerciseGroupTableEntry groupData = ExerciseManager.Instance.ExerciseGroupData(group);
			ExerciseManager.VillageExerciseGroupTableEntry villageGroup = ExerciseManager.Instance.VillageGroupData(groupData.m_villageGroup);

			return Localization.Localize(villageGroup.m_title) + " " + Localization.Localize(groupData.m_title);
		}

		public string GetExerciseDistrict(ExerciseGroup group)
		{
			ExerciseGroupTableEntry groupData = ExerciseManager.Instance.ExerciseGroupData(group);
			ExerciseManager.VillageExerciseGroupTableEntry villageGroup = ExerciseManager.Instance.VillageGroupData(groupData.m_villageGroup);

			return Localization.Localize(villageGroup.m_title);
		}

		public string GetExerciseName(ExerciseGroup group)
		{
			ExerciseGroupTableEntry groupData = ExerciseManager.Instance.ExerciseGroupData(group);

			return Localization.Localize(groupData.m_title);
		}

		public string GetExerciseDescription(ExerciseGroup group)
		{
			ExerciseGroupTableEntry groupData = ExerciseManager.Instance.ExerciseGroupData(group);

			return Localization.Localize(groupData.m_tutorialDescription);
		}

		public Color GetExerciseColor(ExerciseGroup group)
		{
			ExerciseGroupTableEntry groupData = ExerciseManager.Instance.ExerciseGroupData(group);
			ExerciseManager.VillageExerciseGroupTableEntry villageGroup = ExerciseManager.Instance.VillageGroupData(groupData.m_villageGroup);

			return villageGroup.m_colour;
		}

		public string GetExerciseIcon(ExerciseGroup group)
		{
			ExerciseGroupTableEntry groupData = ExerciseManager.Instance.ExerciseGroupData(group);

			return groupData.m_iconSprite;
		}

		/// <summary>
		/// Returns the value cached on the last mode change, whereas ShouldClampYMovement evaluates
		/// the current group entry each time it is called.
		/// </summary>
		public bool IsClampingYMovement()
		{
			return m_cachedIsClampingYMovement;
		}

		/// <summary>
		/// All of the following must hold: a regular game, a camera other than top-down, a Y input
		/// on the torso sensor's sagittal axis, and the entry's clamp flag set.
		/// </summary>
		public bool ShouldClampYMovement()
		{
			ExerciseGroupTableEntry groupTableEntry = CurrentExerciseGroupData();
			if (groupTableEntry.IsCustomGameType())
				return false;
			if (groupTableEntry.m_cameraMode == CameraModeType.TopDown)
				return false;
			if (groupTableEntry.m_sensorInputY.m_sensorType != SensorType.Torso)
				return false;
			if (groupTableEntry.m_sensorInputY.m_sensorAxis != SensorAxisType.Sagittal)
				return false;
			if (!groupTableEntry.m_clampBackwardsYMovement)
				return false;

			return true;
		}

		public bool GetExerciseModeFromName(string exerciseModeName, out ExerciseMode exerciseMode)
		{
			// An empty or null name returns false with a fixed fallback mode. An unknown name also
			// returns false, but leaves the enum default, the first member TwistTorsoPrecision1,
			// in the out value.
			if (string.IsNullOrEmpty(exerciseModeName))
			{
				exerciseMode = ExerciseMode.FlexionCombinedPrecision1;
				return false;
			}
			return m_exerciseModeLUT.TryGetValue(exerciseModeName, out exerciseMode);
		}

		public bool GetExerciseGroupFromName(string exerciseGroupName, out ExerciseGroup exerciseGroup)
		{
			if (string.IsNullOrEmpty(exerciseGroupName))
			{
				exerciseGroup = ExerciseGroup.FlexionCombined;
				return false;
			}
			// As with modes, an unknown name returns false with the enum's first member,
			// TwistTorso, while an empty name returns FlexionCombined.
			return m_exerciseGroupLUT.TryGetValue(exerciseGroupName, out exerciseGroup);
		}

		public bool GetVillageGroupFromName(string villageGroupName, out VillageExerciseGroup villageGroup)
		{
			if (string.IsNullOrEmpty(villageGroupName))
			{
				villageGroup = VillageExerciseGroup.Flexion;
				return false;
			}
			return m_villageGroupLUT.TryGetValue(villageGroupName, out villageGroup);
		}

		public bool GetGameTypeFromName(string gameTypeName, out GameType gameType)
		{
			if (string.IsNullOrEmpty(gameTypeName))
			{
				gameType = GameType.Flying;
				return false;
			}
			return m_gameTypeLUT.TryGetValue(gameTypeName, out gameType);
		}

		public ExerciseSectionFile[] RecordedSections
		{
			get { return m_recordedSections; }
		}

		/// <summary>
		/// Returns null only when no sections were loaded, and otherwise returns an array, which
		/// may be empty. A section matches when its version is below 5, which matches every mode,
		/// or when its exercise is the mode or one of its enabled alternatives.
		/// </summary>
		public ExerciseSectionFile[] RecordedSectionsForExerciseMode(ExerciseMode exerciseMode, bool useSensors)
		{
			if (m_recordedSections == null)
				return null;

			ExerciseMode exerciseMode2 = exerciseMode;
			ExerciseMode exerciseMode3 = exerciseMode;

			if (ExerciseModeData(exerciseMode).m_useAltLoad)
			{
				exerciseMode2 = ExerciseModeData(exerciseMode).m_altLoad;

				if (ExerciseModeData(exerciseMode).m_useAltLoad2)
				{
					exerciseMode3 = ExerciseModeData(exerciseMode).m_altLoad2;
				}
			}

			List<ExerciseSectionFile> result = new List<ExerciseSectionFile>();
			foreach (ExerciseSectionFile es in m_recordedSections)
			{
				// The first pass keeps only sections recorded in the requested sensor mode.
				if (useSensors == es.m_sensorMode)
				{
					if ((es.m_version < 5) || (es.m_exercise == exerciseMode) || (es.m_exercise == exerciseMode2) || (es.m_exercise == exerciseMode3))
						result.Add(es);
				}
			}
			// When no section matched in the requested sensor mode, the same match is rerun over
			// every section regardless of sensor mode.
			if (result.Count == 0)
			{
				foreach (ExerciseSectionFile es in m_recordedSections)
				{
					if ((es.m_version < 5) || (es.m_exercise == exerciseMode) || (es.m_exercise == exerciseMode2) || (es.m_exercise == exerciseMode3))
						result.Add(es);
				}
			}
			return result.ToArray();
		}

		public ExerciseSectionFile[] RecordedSectionsForCurrentExerciseMode()
		{
			// Trial-user profiles are served the sections recorded without sensors.
			bool useSensors = !SaveGameManager.Instance.ActiveSaveProfileIsTrialUser;
			return RecordedSectionsForExerciseMode(CurrentExerciseMode, useSensors);
		}

		/// <summary>
		/// Replaces known token ids with localized titles from the current selection. Ids it does
		/// not recognise leave the replacement untouched.
		/// </summary>
		private void OnCommandStringReplace(string id, ref string replacement)
		{
			if (id == "exercisegrouprequiredforunlock")
			{
				ExerciseGroupTableEntry exerciseGroup = ExerciseManager.Instance.CurrentExerciseGroupData();
				// Groups that start unlocked leave the replacement unchanged.
				if (exerciseGroup.m_startsUnlocked == true)
				{
					return;
				}

				// Only the first required group is named. A locked-at-start group is expected to
				// list at least one.
				string exerciseGroupName = ExerciseManager.Instance.ExerciseGroupData(exerciseGroup.m_requiresPlayToUnlock[0]).m_title;
				
				replacement = Localization.Localize(exerciseGroupName);
			}
			else if (id == "villagegroupname")
			{
				ExerciseManager.VillageExerciseGroup villageGroup = ExerciseManager.Instance.CurrentVillageGroup;
				string villageGroupName = ExerciseManager.Instance.VillageGroupData(villageGroup).m_title;
				replacement = Localization.Localize(villageGroupName);
			}
			else if (id == "exercisegroupname")
			{
				ExerciseManager.ExerciseGroup exerciseGroup = ExerciseManager.Instance.CurrentExerciseGroup;
				string exerciseGroupName = ExerciseManager.Instance.ExerciseGroupData(exerciseGroup).m_title;
				replacement = Localization.Localize(exerciseGroupName);
			}
			else if (id == "exercisemodename")
			{
				ExerciseManager.ExerciseMode exerciseMode = ExerciseManager.Instance.CurrentExerciseMode;
				string exerciseModeName = ExerciseManager.Instance.ExerciseModeData(exerciseMode).m_title;
				replacement = Localization.Localize(exerciseModeName);
			}
		}


		// -------------
		// playlist stuff
		// -------------

		public void PlayListClear()
		{
			// Also resets the position, so the next PlayListSetCurrentGame applies the first entry
			// of whatever is added afterwards.
			if (m_playList != null)
				m_playList.Clear();
			m_playListCurrentGameIndex = 0;
		}

		public bool PlayListExists()
		{
			return (m_playList.Count > 0);
		}

		public void PlayListAdd(ExerciseMode mode, int length, int movements, int difficulty)
		{
			PlayListEntry entry;
			entry.m_mode = mode;
			entry.m_length = length;
			entry.m_movements = movements;
			entry.m_difficulty = difficulty;
			m_playList.Add(entry);
		}

		/// <summary>
		/// True while an entry exists after the current one. With 3 entries, index 1 gives 1 &lt;
		/// 2, true, and index 2 gives false. An empty list gives 0 &lt; -1, false.
		/// </summary>
		public bool PlayListHasRemainingGames()
		{
			return (m_playListCurrentGameIndex < m_playList.Count - 1);
		}

		/// <summary>
		/// Applies the current entry's mode, length and movement count through the setters, so the
		/// mode change event fires and the movements are clamped to 5 to 25. It then stores the
		/// entry's difficulty for that mode in the active profile, and returns false once the index
		/// is past the end.
		/// </summary>
		public bool PlayListSetCurrentGame()
		{
			if (m_playListCurrentGameIndex >= m_playList.Count)
				return false;

			CurrentExerciseMode = m_playList[m_playListCurrentGameIndex].m_mode;
			CurrentExerciseLengthMinutes = m_playList[m_playListCurrentGameIndex].m_length;
			CurrentExerciseMovementCount = m_playList[m_playListCurrentGameIndex].m_movements;

			// Store difficulty in save profile
			if (SaveGameManager.Instance != null)
			{
				SaveGameManager.Instance.ActiveSaveProfile.m_exercises.SetExerciseDifficulty(m_playList[m_playListCurrentGameIndex].m_mode,
					m_playList[m_playListCurrentGameIndex].m_difficulty);
			}
			return true;
		}

		/// <summary>
		/// Advances only when another entry follows, so the index never moves past the last entry
		/// through this method.
		/// </summary>
		public bool PlayListIncrementGame()
		{
			if (!PlayListHasRemainingGames())
				return false;

			m_playListCurrentGameIndex++;
			return true;
		}

		/// <summary>
		/// Completion is checked against CurrentExerciseMode rather than the mode of the passed
		/// entry. Only the group is then compared with the entry's group.
		/// </summary>
		public bool HasExerciseGroupCompletedChallengeBefore(ExerciseModeTableEntry exerciseModeData, int difficultyTier)
		{
			bool savedGameExists = false;
			foreach (SaveSession s in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
			{
				foreach (SaveSessionGame sg in s.m_sessionGames)
				{
					if (!sg.HasCompletedChallenge(difficultyTier, CurrentExerciseMode))
						continue;

					ExerciseGroup completedGroup;
					// The return value is not read, so an empty or unknown stored name compares as
					// whatever fallback value the lookup writes out.
					Instance.GetExerciseGroupFromName(sg.m_exerciseGroupName, out completedGroup);
					if (completedGroup == exerciseModeData.m_exerciseGroup)
					{
						savedGameExists = true;
						break;
					}
				}
				if (savedGameExists)
					break;
			}
			return savedGameExists;
		}

		/// <summary>
		/// Scans every game of every session without stopping early; any single completion makes
		/// the result true.
		/// </summary>
		public bool HasExerciseModeCompletedChallenge(ExerciseMode exerciseMode, int difficultyTier)
		{
			bool savedGameExists = false;

			foreach (SaveSession s in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
			{
				foreach (SaveSessionGame sg in s.m_sessionGames)
				{
					if (sg.HasCompletedChallenge(difficultyTier, exerciseMode))
						savedGameExists = true;
				}
			}
			return savedGameExists;
		}

		/// <summary>
		/// Visits every mode, writes each mode's value into its own table entry as a side effect,
		/// and keeps the modes of the group that qualify. A mode qualifies when the tier is at
		/// least its minimum difficulty, a progression challenge exists for that tier, and no saved
		/// game has completed it. m_enabled is not checked.
		/// </summary>
		public List<ExerciseModeTableEntry> GetProgressionChallengesLeft(ExerciseGroup ofExerciseGroup, int ofDifficultyTier)
		{
			List<ExerciseModeTableEntry> result = new List<ExerciseModeTableEntry>();

			foreach (ExerciseMode e in System.Enum.GetValues(typeof(ExerciseMode)))
			{
				ExerciseModeTableEntry entry = Instance.ExerciseModeData(e);
				entry.exerciseMode = e;
				if (entry.m_exerciseGroup == ofExerciseGroup)
				{
					if (ofDifficultyTier >= entry.m_minimumDifficulty)
					{
						if (entry.m_progressionChallenges.GetProgressionChallenge(ofDifficultyTier) != null)
						{
							if (!Instance.HasExerciseModeCompletedChallenge(e, ofDifficultyTier))
								result.Add(entry);
						}
					}
				}
			}
			return result;
		}

		// special note that the exercisemode that gets chosen by the player may not be exactly the folder's mode due to
		// having alternative modes (m_altLoad) that the player can't choose to play at all but still get completed. For example Flexion/Lateral Stable modes
		public void AlternativeExerciseModeForCurrentProgressChallenge(ExerciseMode exerciseMode)
		{
			// Stored so that tier lookups and completion records go to this mode, which can be an
			// alternative mode, rather than to CurrentExerciseMode.
			m_progressChallengeMode = exerciseMode;
		}

		ExerciseMode m_progressChallengeMode;

		/// <summary>
		/// Returns true only when this call records a new completion in the current session game. A
		/// progression challenge counts once per tier for the progress-challenge mode. A replay
		/// challenge counts when its pool index differs from the group's last played index for the
		/// tier.
		/// </summary>
		public bool CheckChallengeForCompletion(Challenge challenge, int difficultyLevel, ExerciseMode exerciseMode, ExerciseGroup exerciseGroup, ExerciseGroupTableEntry exerciseGroupData)
		{
			//somehow we still don't have challenge, which will cause null exceptions when checking Evaluate()
			if (challenge == null)
			{
				return false;
			}
			// The just-completed flag is set whenever the challenge evaluates as met, even when no
			// session game exists or nothing new gets recorded.
			if (challenge.Evaluate(0.0f))
			{
				challenge.IsJustCompleted = true;
			}
			if (SaveGameManager.Instance.CurrentSessionGame != null)
			{
				if (!SaveGameManager.Instance.CurrentSessionGame.DifficultyTierCompleted(m_progressChallengeMode, difficultyLevel) &&
					challenge.Evaluate(0.0f) && !challenge.IsReplayChallenge)
				{
					Debug.LogWarning("The current progression challenge was considered completed! Saving to the current session game!");
					SaveGameManager.Instance.CurrentSessionGame.SetDifficultyTierCompleted(m_progressChallengeMode, difficultyLevel);
					SaveGameManager.Instance.CurrentSessionGame.m_completedChallenge = true;
					return true;
				}
				// The tier is passed 1-based for the last played lookup but 0-based for the pool
				// index lookup. Recording the index here is what makes GetReplayChallenge draw a
				// different challenge next time.
				if (SaveGameManager.Instance.CurrentSessionGame.ReplayChallengeLastPlayed(exerciseGroup, difficultyLevel) !=
					exerciseGroupData.m_replayChallenges.GetIndexOfCurrentChallenge(difficultyLevel - 1, challenge)
					&& challenge.Evaluate(0.0f) && challenge.IsReplayChallenge)
				{
					SaveGameManager.Instance.CurrentSessionGame.SetLastReplayChallenge(exerciseGroup, difficultyLevel, exerciseGroupData.m_replayChallenges.GetIndexOfCurrentChallenge(difficultyLevel - 1, challenge));
					Debug.LogWarning("The current replay challenge was considered completed! Saving to the current session game!");
					SaveGameManager.Instance.CurrentSessionGame.SetDifficultyTierCompleted(m_progressChallengeMode, difficultyLevel);
					SaveGameManager.Instance.CurrentSessionGame.m_completedChallenge = true;
					return true;
				}
			}
			return false;
		}
		#endregion ExerciseManager
	}
}
