/*
 * Stores the player's profiles, sensor data and alert data in PlayerPrefs as serialized strings,
 * and tracks the session and game currently being recorded into the active profile. A nested name
 * list maps list positions to numbered PlayerPrefs keys. Only the active profile is held in
 * memory, and the others are read from PlayerPrefs when asked for. CommitSaveGame only raises a
 * flag, and the next Update writes every key at once and then broadcasts OnProfileChanged.
 * Loading, switching and deleting fall back to a new trial profile when no profile can be loaded,
 * and the whole store can be written to and rebuilt from one binary stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Singletons/SaveGameManager")]
	public class SaveGameManager : MonoBehaviour
	{
		public delegate void StartGameSession();

		/// <summary>
		/// Serialized list of numeric suffixes, one per profile in display order, from which each
		/// position's two PlayerPrefs keys are built. Suffixes come from a counter that only grows,
		/// so a deleted profile's keys are never reused. For example, with suffixes [1,2,3],
		/// deleting position 1 leaves [1,3], and the next new profile gets 4.
		/// </summary>
		[SerializeAll]
		private class SaveProfileNameList
		{
			private const string SaveProfileFileName = "saveProfile-";

			private const string SaveProfileBasicInfoFileName = "saveProfileBasic-";

			private List<uint> m_nameIndices = new List<uint>();

			private uint m_nextProfileFileNameIndex = 1u;

			/// <summary>
			/// Starts at -1 before any profile exists. The setter cannot set it back to -1, because
			/// it silently ignores any value outside 0..NoofProfiles-1.
			/// </summary>
			private int m_activeProfileIndex = -1;

			public int ActiveProfileIndex
			{
				get
				{
					return this.m_activeProfileIndex;
				}
				set
				{
					if (value >= 0 && value < this.NoofProfiles)
					{
						this.m_activeProfileIndex = value;
					}
				}
			}

			public string ActiveProfileFileName
			{
				get
				{
					// An empty name makes GetSerializedData report no data, so a list with no
					// active profile loads nothing.
					return (this.m_activeProfileIndex >= 0) ? this.ProfileFileNameAtIndex(this.m_activeProfileIndex) : string.Empty;
				}
			}

			public string ActiveProfileBasicInfoFileName
			{
				get
				{
					return (this.m_activeProfileIndex >= 0) ? this.ProfileBasicInfoFileNameAtIndex(this.m_activeProfileIndex) : string.Empty;
				}
			}

			public void AddNewProfile()
			{
				this.m_nameIndices.Add(this.m_nextProfileFileNameIndex);
				// This must come after the Add, or the setter's range check would reject Count -
				// 1.
				this.ActiveProfileIndex = this.m_nameIndices.Count - 1;
				this.m_nextProfileFileNameIndex += 1u;
			}

			/// <summary>
			/// Removes both PlayerPrefs entries and the list entry but leaves m_activeProfileIndex
			/// unchanged, so the caller must shift or reselect it. Removing by value matches
			/// removing at profileIndex because suffixes are unique.
			/// </summary>
			public void DeleteProfile(int profileIndex)
			{
				if (profileIndex < this.NoofProfiles)
				{
					PlayerPrefs.DeleteKey(this.ProfileFileNameAtIndex(profileIndex));
					PlayerPrefs.DeleteKey(this.ProfileBasicInfoFileNameAtIndex(profileIndex));
					this.m_nameIndices.Remove(this.m_nameIndices[profileIndex]);
				}
			}

			public int NoofProfiles
			{
				get
				{
					return this.m_nameIndices.Count;
				}
			}

			public string ProfileFileNameAtIndex(int indexInList)
			{
				return (indexInList >= this.NoofProfiles) ? string.Empty : this.ProfileFileName(this.m_nameIndices[indexInList]);
			}

			public string ProfileBasicInfoFileNameAtIndex(int indexInList)
			{
				return (indexInList >= this.NoofProfiles) ? string.Empty : this.ProfileBasicInfoFileName(this.m_nameIndices[indexInList]);
			}

			private string ProfileBasicInfoFileName(uint index)
			{
				return SaveProfileBasicInfoFileName + index;
			}

			private string ProfileFileName(uint index)
			{
				return SaveProfileFileName + index;
			}
		}

		/// <summary>
		/// DeserializeAllData rejects any stream whose leading number is higher than this.
		/// </summary>
		private const int CLOUD_DATA_VERSION = 1;
		private const string SaveProfileListName = "saveProfileList";
		private const string SaveSensorDataName = "SavedSensorData";
		private const string SaveAlertDataName = "SavedAlertData";
		private static SaveGameManager ms_instance;
		private SavedSensorData m_sensorData;
		private SavedAlertData m_alertData;
		private SaveGameManager.SaveProfileNameList m_saveProfileNameList;
		private SaveProfile m_saveProfile;
		/// <summary>
		/// Both are added to the active profile's lists when they start, so they are saved with it,
		/// and ending them only drops these references.
		/// </summary>
		private SaveSession m_currentSession;
		private SaveSessionGame m_currentSessionGame;
		/// <summary>
		/// Set by CommitSaveGame and cleared by Update after a write that did not throw.
		/// m_profileSwitched is carried along until then and passed with OnProfileChanged.
		/// </summary>
		private bool m_savePending;
		private bool m_savePendingRetry;
		private bool m_profileSwitched;
		/// <summary>
		/// Real time at the last pause, or -1 while no pause is being timed.
		/// </summary>
		private float m_pauseTimeSeconds = -1f;

		public SaveGameManager.StartGameSession OnStartGameSession;

		public static SaveGameManager Instance
		{
			get
			{
				return SaveGameManager.ms_instance;
			}
		}

		public SaveSession CurrentSession
		{
			get
			{
				return this.m_currentSession;
			}
		}

		public SaveSessionGame CurrentSessionGame
		{
			get
			{
				return this.m_currentSessionGame;
			}
		}

		public SaveProfile ActiveSaveProfile
		{
			get
			{
				return this.m_saveProfile;
			}
		}

		public SavedSensorData SensorData
		{
			get
			{
				return this.m_sensorData;
			}
		}

		public SavedAlertData AlertData
		{
			get
			{
				return this.m_alertData;
			}
		}

		/// <summary>
		/// Only the first instance registers itself. The profile list is loaded first because the
		/// active profile's key comes from it. An unreadable list is wiped and replaced, and an
		/// unreadable active profile is deleted, which itself reselects or creates a profile. A
		/// trial profile is made if none loaded. The save requested at the end is written by the
		/// next Update.
		/// </summary>
		protected virtual void Awake()
		{
			if (SaveGameManager.ms_instance != null)
			{
				return;
			}
			SaveGameManager.ms_instance = this;
			if (!SaveGameManager.GetSerializedData<SaveGameManager.SaveProfileNameList>(SaveProfileListName, out this.m_saveProfileNameList))
			{
				this.m_saveProfileNameList = null;
			}
			if (this.m_saveProfileNameList == null)
			{
				PlayerPrefs.DeleteKey(SaveProfileListName);
				this.m_saveProfileNameList = new SaveGameManager.SaveProfileNameList();
			}
			else
			{
				if (!SaveGameManager.GetSerializedData<SaveProfile>(this.m_saveProfileNameList.ActiveProfileFileName, out this.m_saveProfile))
				{
					this.m_saveProfile = null;
				}
				if (this.m_saveProfile == null)
				{
					this.DeleteProfile(this.m_saveProfileNameList.ActiveProfileIndex);
				}
			}
			if (this.m_saveProfile == null || this.m_saveProfileNameList.NoofProfiles == 0)
			{
				this.AddNewProfile_Internal(new SaveProfileBasicInfo(), true, string.Empty);
			}
			else
			{
				this.m_saveProfile.InitialiseOrUpgrade();
			}
			if (!SaveGameManager.GetSerializedData<SavedSensorData>(SaveSensorDataName, out this.m_sensorData))
			{
				this.m_sensorData = null;
			}
			if (this.m_sensorData == null)
			{
				this.m_sensorData = new SavedSensorData();
			}
			else
			{
				this.m_sensorData.InitialiseOrUpgrade();
			}
			if (!SaveGameManager.GetSerializedData<SavedAlertData>(SaveAlertDataName, out this.m_alertData))
			{
				this.m_alertData = null;
			}
			if (this.m_alertData == null)
			{
				this.m_alertData = new SavedAlertData();
			}
			else
			{
				this.m_alertData.InitialiseOrUpgrade();
			}
			Global.OnCommandStringReplace += new Global.CommandStringReplacement(this.OnCommandStringReplace);
			if (this.m_currentSession == null)
			{
				this.StartNewSession();
			}
			this.CommitSaveGame();
		}

		protected virtual void OnDestroy()
		{
			if (!(SaveGameManager.ms_instance != this))
			{
				Global.OnCommandStringReplace -= new Global.CommandStringReplacement(this.OnCommandStringReplace);
				SaveGameManager.ms_instance = null;
			}
		}

		/// <summary>
		/// Performs the deferred save. All five keys are written and then flushed by
		/// PlayerPrefs.Save, so several commits in one frame cost a single write. If any step
		/// throws, m_savePending stays true and the whole write is retried next frame.
		/// OnProfileChanged is only sent after a write that succeeded.
		/// </summary>
		protected virtual void Update()
		{
			if (this.m_savePending)
			{
				try
				{
					PlayerPrefs.SetString(SaveProfileListName, Storage.SerializeToString(this.m_saveProfileNameList));
					PlayerPrefs.SetString(this.m_saveProfileNameList.ActiveProfileFileName, Storage.SerializeToString(this.m_saveProfile));
					PlayerPrefs.SetString(this.m_saveProfileNameList.ActiveProfileBasicInfoFileName, Storage.SerializeToString(this.m_saveProfile.m_basicInfo));
					PlayerPrefs.SetString(SaveSensorDataName, Storage.SerializeToString(this.m_sensorData));
					PlayerPrefs.SetString(SaveAlertDataName, Storage.SerializeToString(this.m_alertData));
					PlayerPrefs.Save();
					this.m_savePending = false;
					this.m_savePendingRetry = false;
				}
				catch (Exception)
				{
					this.m_savePendingRetry = true;
				}
				if (!this.m_savePendingRetry)
				{
					this.BroadcastProfileChanged(this.m_profileSwitched);
					this.m_profileSwitched = false;
				}
			}
		}

		/// <summary>
		/// Resuming after more than 1800 real seconds sends the player to the title screen. For
		/// example, a pause at 100 s and a resume at 2000 s gives 1900 s. A resume with no recorded
		/// pause does nothing.
		/// </summary>
		protected virtual void OnApplicationPause(bool pause)
		{
			if (pause)
			{
				this.m_pauseTimeSeconds = Time.realtimeSinceStartup;
			}
			else if (this.m_pauseTimeSeconds >= 0f)
			{
				float pausedSeconds = Time.realtimeSinceStartup - this.m_pauseTimeSeconds;
				this.m_pauseTimeSeconds = -1f;
				if (pausedSeconds > 1800f)
				{
					Global.KickToTitleScreen();
				}
			}
		}

		private void OnKickToTitleScreen()
		{
			this.EndSession();
		}

		/// <summary>
		/// Fills in placeholder ids for text substitution. An id that matches no branch leaves
		/// replacement as the caller passed it.
		/// </summary>
		private void OnCommandStringReplace(string id, ref string replacement)
		{
			if (id == "activeprofilename" && this.ActiveSaveProfile != null)
			{
				replacement = this.ActiveSaveProfile.m_basicInfo.m_playerName;
			}
			else if (id == "activeprofilenamewithguest" && this.ActiveSaveProfile != null)
			{
				if (this.ActiveSaveProfileIsTrialUser)
				{
					replacement = Localization.Localize("PROFILE_GUESTNAME", new object[0]);
				}
				else
				{
					replacement = this.ActiveSaveProfile.m_basicInfo.m_playerName;
				}
			}
			else if (id.StartsWith("profilename"))
			{
				// "profilename" is 11 characters long, so "profilename3" gives "3". Only positions
				// from 1 to NoofProfiles - 1 are accepted, and an unreadable profile leaves
				// replacement unchanged.
				string indexText = id.Substring(11);
				int profileIndex;
				if (int.TryParse(indexText, out profileIndex) && profileIndex > 0 && profileIndex < this.NoofProfiles)
				{
					SaveProfileBasicInfo profileBasicInfo = this.GetProfileBasicInfo(profileIndex);
					if (profileBasicInfo != null)
					{
						replacement = profileBasicInfo.m_playerName;
					}
				}
			}
			else if (id == "version")
			{
				TextAsset textAsset = (TextAsset)Resources.Load("versionNumber", typeof(TextAsset));
				replacement = textAsset.text;
			}
			else if (id == "primarycolor")
			{
				ExerciseManager.VillageExerciseGroup currentVillageGroup = ExerciseManager.Instance.CurrentVillageGroup;
				ExerciseManager.VillageExerciseGroupTableEntry villageGroupData = ExerciseManager.Instance.VillageGroupData(currentVillageGroup);
				Color colour = villageGroupData.m_colour;
				// The 24-bit value from ToInt24 is formatted as uppercase hex without leading
				// zeros and put in brackets as NGUI colour markup.
				int rgb = ValedoUnityExtensions.ToInt24(colour);
				string hex = rgb.ToString("X");
				replacement = "[" + hex + "]";
			}
			else if (id == "secondarycolor")
			{
				ExerciseManager.VillageExerciseGroup currentVillageGroup = ExerciseManager.Instance.CurrentVillageGroup;
				ExerciseManager.VillageExerciseGroupTableEntry villageGroupData = ExerciseManager.Instance.VillageGroupData(currentVillageGroup);
				Color colour = villageGroupData.m_secondaryColour;
				int rgb = ValedoUnityExtensions.ToInt24(colour);
				string hex = rgb.ToString("X");
				replacement = "[" + hex + "]";
			}
			else if (id == "tertiarycolor")
			{
				ExerciseManager.VillageExerciseGroup currentVillageGroup = ExerciseManager.Instance.CurrentVillageGroup;
				ExerciseManager.VillageExerciseGroupTableEntry villageGroupData = ExerciseManager.Instance.VillageGroupData(currentVillageGroup);
				Color colour = villageGroupData.m_tertiaryColour;
				int rgb = ValedoUnityExtensions.ToInt24(colour);
				string hex = rgb.ToString("X");
				replacement = "[" + hex + "]";
			}
			else if (id == "regularcolor")
			{
				// In NGUI markup, [-] ends the last colour tag.
				replacement = "[-]";
			}
		}

		/// <summary>
		/// Returns false with null data for an empty key, a missing or empty stored string, or any
		/// exception while reading or deserializing. A true result does not guarantee non-null
		/// data, which is why callers also test the value.
		/// </summary>
		private static bool GetSerializedData<T>(string dataName, out T data) where T : class
		{
			if (string.IsNullOrEmpty(dataName))
			{
				data = null;
				return false;
			}
			try
			{
				string serialized = PlayerPrefs.GetString(dataName);
				if (!string.IsNullOrEmpty(serialized))
				{
					data = Storage.Deserialize<T>(serialized);
					return true;
				}
			}
			catch (Exception)
			{
			}
			data = null;
			return false;
		}

		private void BroadcastProfileChanged(bool activeProfileSwitched)
		{
			Global.BroadcastMessage("OnProfileChanged", new object[]
			{
				activeProfileSwitched
			});
		}

		/// <summary>
		/// Ends the current session first. Otherwise the null check below would skip starting a
		/// session, and later games would go into a session held by the previous profile. A new
		/// position is then appended and made active, and the in-memory profile is replaced. Only
		/// non-trial profiles are logged to analytics, at the new position NoofProfiles - 1.
		/// </summary>
		private void AddNewProfile_Internal(SaveProfileBasicInfo basicData, bool isTrialUser, string associatedFacebookID)
		{
			this.EndSession();
			this.m_profileSwitched = true;
			basicData.m_lastSelected = DateTime.Now;
			this.m_saveProfileNameList.AddNewProfile();
			this.m_saveProfile = new SaveProfile(basicData);
			this.m_saveProfile.m_settings.m_associatedFacebookID = associatedFacebookID;
			if (!isTrialUser && AnalyticsManager.Instance != null)
			{
				AnalyticsManager.Instance.LogProfileCreatedEvent(this.NoofProfiles - 1, basicData);
			}
			if (this.m_currentSession == null)
			{
				this.StartNewSession();
			}
			this.CommitSaveGame();
		}

		/// <summary>
		/// Only marks the data dirty; the write happens in the next Update.
		/// </summary>
		public void CommitSaveGame()
		{
			this.m_savePending = true;
		}

		/// <summary>
		/// Closes any game in progress and opens a session if none exists. OnStartGameSession fires
		/// while no game is current. Settings are read from ExerciseManager: length is stored in
		/// seconds (2.5 minutes becomes 150), and the tier count is stored one higher than
		/// reported. The game joins the session list at once but is only saved on a later commit,
		/// such as from EndSessionGame.
		/// </summary>
		public SaveSessionGame StartNewSessionGame()
		{
			if (this.m_currentSessionGame != null)
			{
				this.EndSessionGame();
			}
			if (this.m_currentSession == null)
			{
				this.StartNewSession();
			}
			if (this.OnStartGameSession != null)
			{
				this.OnStartGameSession();
			}
			this.m_currentSessionGame = new SaveSessionGame();
			this.m_currentSessionGame.m_gameName = ExerciseManager.Instance.CurrentExerciseMode.ToString();
			this.m_currentSessionGame.m_exerciseGroupName = ExerciseManager.Instance.CurrentExerciseGroup.ToString();
			this.m_currentSessionGame.m_selectedLengthSeconds = ExerciseManager.Instance.CurrentExerciseLengthMinutes * 60f;
			this.m_currentSessionGame.m_selectedMovementCount = ExerciseManager.Instance.CurrentExerciseMovementCount;
			this.m_currentSessionGame.m_whenPlayed = DateTime.Now;
			this.m_currentSessionGame.m_gameType = ExerciseManager.Instance.CurrentExerciseModeData().m_gameType.ToString();
			this.m_currentSessionGame.m_challenge = ExerciseManager.Instance.CurrentExerciseChallenge();
			this.m_currentSessionGame.m_difficultyTierCount = ExerciseManager.Instance.CurrentExerciseDifficultyTierCount + 1;
			this.m_currentSession.m_sessionGames.Add(this.m_currentSessionGame);
			this.m_saveProfile.m_basicInfo.m_lastUsed = DateTime.Now;
			return this.m_currentSessionGame;
		}

		/// <summary>
		/// Requires a current game, because its settings are copied instead of reread from
		/// ExerciseManager. The previous game is committed but stays in the session list, and the
		/// challenge is not carried over.
		/// </summary>
		public SaveSessionGame RestartSessionGame()
		{
			if (this.m_currentSessionGame != null)
			{
				this.m_saveProfile.m_basicInfo.m_lastUsed = DateTime.Now;
				this.CommitSaveGame();
			}
			SaveSessionGame currentSessionGame = this.m_currentSessionGame;
			if (this.m_currentSession == null)
			{
				this.StartNewSession();
			}
			if (this.OnStartGameSession != null)
			{
				this.OnStartGameSession();
			}
			this.m_currentSessionGame = new SaveSessionGame();
			this.m_currentSessionGame.m_gameName = currentSessionGame.m_gameName;
			this.m_currentSessionGame.m_exerciseGroupName = currentSessionGame.m_exerciseGroupName;
			this.m_currentSessionGame.m_selectedLengthSeconds = currentSessionGame.m_selectedLengthSeconds;
			this.m_currentSessionGame.m_selectedMovementCount = currentSessionGame.m_selectedMovementCount;
			this.m_currentSessionGame.m_whenPlayed = DateTime.Now;
			this.m_currentSessionGame.m_gameType = currentSessionGame.m_gameType;
			this.m_currentSessionGame.m_challenge = null;
			this.m_currentSessionGame.m_difficultyTierCount = currentSessionGame.m_difficultyTierCount;
			this.m_currentSession.m_sessionGames.Add(this.m_currentSessionGame);
			this.m_saveProfile.m_basicInfo.m_lastUsed = DateTime.Now;
			return this.m_currentSessionGame;
		}

		/// <summary>
		/// Any open session is ended first. The new session is added to the active profile, so
		/// m_saveProfile must already be set.
		/// </summary>
		public SaveSession StartNewSession()
		{
			if (this.m_currentSession != null)
			{
				this.EndSession();
			}
			this.m_currentSession = new SaveSession();
			this.m_saveProfile.m_sessions.Add(this.m_currentSession);
			return this.m_currentSession;
		}

		/// <summary>
		/// Closing the game stamps the profile's last-used time and requests a save. The session
		/// needs no save step of its own because it already sits in the profile's list.
		/// </summary>
		public void EndSession()
		{
			if (this.m_currentSession != null)
			{
				this.EndSessionGame();
				this.m_currentSession = null;
			}
		}

		public void EndSessionGame()
		{
			if (this.m_currentSessionGame != null)
			{
				this.m_saveProfile.m_basicInfo.m_lastUsed = DateTime.Now;
				this.CommitSaveGame();
				this.m_currentSessionGame = null;
			}
		}

		public void AddNewProfile(SaveProfileBasicInfo basicData, string associatedFacebookID)
		{
			this.AddNewProfile_Internal(basicData, false, associatedFacebookID);
		}

		/// <summary>
		/// Deletes a profile and keeps the active position on a sensible profile. If a position
		/// before the active one is deleted, the active index moves down by one: with [A,B,C]
		/// active at 2, deleting 0 leaves [B,C] active at 1, which is still C. If the active
		/// profile is deleted, the remaining profile with the latest last-selected time becomes
		/// active, with position 0 as the default.
		/// </summary>
		public void DeleteProfile(int profileIndex)
		{
			// Captured before the list changes. The nested delete does not move the active index,
			// so the checks below still see the old position.
			bool deletedActiveProfile = profileIndex == this.m_saveProfileNameList.ActiveProfileIndex;
			this.m_saveProfileNameList.DeleteProfile(profileIndex);
			if (profileIndex == this.ActiveProfileIndex)
			{
				int newActiveIndex = 0;
				DateTime latestSelected = DateTime.MinValue;
				if (this.m_saveProfile != null)
				{
					for (int i = 0; i <= this.NoofProfiles; i++)
					{
						SaveProfileBasicInfo profileBasicInfo = this.GetProfileBasicInfo(i);
						// The old active position is skipped because GetProfileBasicInfo would
						// return the deleted profile's in-memory info for it. The other positions
						// are read from the already shifted list.
						if (i != this.ActiveProfileIndex && profileBasicInfo != null && profileBasicInfo.m_lastSelected.Ticks > latestSelected.Ticks)
						{
							newActiveIndex = i;
							latestSelected = this.GetProfileBasicInfo(i).m_lastSelected;
						}
					}
				}
				// The setter ignores an out-of-range value, for example 0 when no profile remains.
				this.m_saveProfileNameList.ActiveProfileIndex = newActiveIndex;
			}
			else if (profileIndex < this.ActiveProfileIndex)
			{
				this.m_saveProfileNameList.ActiveProfileIndex = this.ActiveProfileIndex - 1;
			}
			if (deletedActiveProfile)
			{
				this.EndSession();
				this.m_profileSwitched = true;
				if (this.m_saveProfileNameList.NoofProfiles > 0)
				{
					if (!SaveGameManager.GetSerializedData<SaveProfile>(this.m_saveProfileNameList.ActiveProfileFileName, out this.m_saveProfile))
					{
						this.m_saveProfile = null;
					}
					// An unreadable replacement is deleted in turn through this same method, and
					// the check below creates a trial profile if nothing is left.
					if (this.m_saveProfile == null)
					{
						this.DeleteProfile(this.m_saveProfileNameList.ActiveProfileIndex);
					}
				}
			}
			if (this.m_saveProfile == null || this.m_saveProfileNameList.NoofProfiles == 0)
			{
				this.AddNewProfile_Internal(new SaveProfileBasicInfo(), true, string.Empty);
			}
			else
			{
				this.m_saveProfile.InitialiseOrUpgrade();
			}
			if (this.m_currentSession == null)
			{
				this.StartNewSession();
			}
			this.CommitSaveGame();
		}

		public bool ActiveSaveProfileIsTrialUser
		{
			get
			{
				return this.ActiveSaveProfile == null || string.IsNullOrEmpty(this.ActiveSaveProfile.m_basicInfo.m_playerName);
			}
		}

		public int NoofProfiles
		{
			get
			{
				return this.m_saveProfileNameList.NoofProfiles;
			}
		}

		public int ActiveProfileIndex
		{
			get
			{
				return this.m_saveProfileNameList.ActiveProfileIndex;
			}
		}

		/// <summary>
		/// Position 0 is treated as the trial profile here, and CullInvalidProfiles never deletes
		/// it.
		/// </summary>
		public void SetTrialUserProfileActive()
		{
			this.SetActiveProfileIndex(0);
		}

		/// <summary>
		/// Out-of-range positions are ignored, and picking the current position only rebroadcasts
		/// OnProfileChanged without reloading. Otherwise the session ends and the profile is loaded
		/// with the same delete-and-fallback steps as DeleteProfile. Its last-selected time is then
		/// stamped and a save requested. Analytics logs the switch only when neither the old nor
		/// the new position is 0.
		/// </summary>
		public void SetActiveProfileIndex(int profileIndex)
		{
			if (profileIndex < 0 || profileIndex >= this.NoofProfiles)
			{
				return;
			}
			if (profileIndex == this.m_saveProfileNameList.ActiveProfileIndex)
			{
				this.BroadcastProfileChanged(true);
				return;
			}
			if (profileIndex != 0 && this.m_saveProfileNameList.ActiveProfileIndex != 0)
			{
				AnalyticsManager.Instance.LogProfileSwitchedEvent();
			}
			this.EndSession();
			this.m_profileSwitched = true;
			this.m_saveProfileNameList.ActiveProfileIndex = profileIndex;
			if (!SaveGameManager.GetSerializedData<SaveProfile>(this.m_saveProfileNameList.ActiveProfileFileName, out this.m_saveProfile))
			{
				this.m_saveProfile = null;
			}
			if (this.m_saveProfile == null)
			{
				this.DeleteProfile(this.m_saveProfileNameList.ActiveProfileIndex);
			}
			if (this.m_saveProfile == null || this.m_saveProfileNameList.NoofProfiles == 0)
			{
				this.AddNewProfile_Internal(new SaveProfileBasicInfo(), true, string.Empty);
			}
			else
			{
				this.m_saveProfile.InitialiseOrUpgrade();
			}
			if (this.m_currentSession == null)
			{
				this.StartNewSession();
			}
			this.m_saveProfile.m_basicInfo.m_lastSelected = DateTime.Now;
			this.CommitSaveGame();
		}

		/// <summary>
		/// Deletes every profile from position 1 onward whose basic info is missing or not
		/// validated. The index only advances past a kept profile, because a deletion shifts the
		/// next profile into the same position. For example, with [T, A valid, B invalid, C valid],
		/// B is removed at 2 and C is then checked at 2.
		/// </summary>
		public void CullInvalidProfiles()
		{
			int i = 1;
			while (i < this.NoofProfiles)
			{
				SaveProfileBasicInfo profileBasicInfo = this.GetProfileBasicInfo(i);
				if (profileBasicInfo != null && profileBasicInfo.m_validated)
				{
					i++;
				}
				else
				{
					DebugHelpers.LogWarning("Deleting Profile: {0} ({1})", new object[]
					{
						i,
						(profileBasicInfo != null) ? profileBasicInfo.m_playerName : string.Empty
					});
					this.DeleteProfile(i);
				}
			}
		}

		public int NoofValidProfiles()
		{
			int noofProfiles = SaveGameManager.Instance.NoofProfiles;
			int validCount = 0;
			for (int i = 0; i < noofProfiles; i++)
			{
				SaveProfileBasicInfo profileBasicInfo = this.GetProfileBasicInfo(i);
				if (profileBasicInfo != null && profileBasicInfo.m_validated)
				{
					validCount++;
				}
			}
			return validCount;
		}

		/// <summary>
		/// The active position returns the live in-memory object, which may hold unsaved changes.
		/// Any other position returns a newly deserialized object on each call, so edits to it are
		/// not written back. Positions past the end return null.
		/// </summary>
		public SaveProfileBasicInfo GetProfileBasicInfo(int profileIndex)
		{
			if (profileIndex == this.ActiveProfileIndex)
			{
				return this.m_saveProfile.m_basicInfo;
			}
			if (profileIndex >= this.NoofProfiles)
			{
				return null;
			}
			SaveProfileBasicInfo result;
			if (!SaveGameManager.GetSerializedData<SaveProfileBasicInfo>(this.m_saveProfileNameList.ProfileBasicInfoFileNameAtIndex(profileIndex), out result))
			{
				result = null;
			}
			return result;
		}

		public SaveProfile GetProfile(int profileIndex)
		{
			if (profileIndex == this.ActiveProfileIndex)
			{
				return this.m_saveProfile;
			}
			if (profileIndex >= this.NoofProfiles)
			{
				return null;
			}
			SaveProfile result;
			if (!SaveGameManager.GetSerializedData<SaveProfile>(this.m_saveProfileNameList.ProfileFileNameAtIndex(profileIndex), out result))
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Writes the version, the sensor data, the alert data and the profile list, then a profile
		/// string and a basic-info string for each position in order. The active profile is
		/// serialized from memory so that unsaved changes are included, while the others are copied
		/// as raw PlayerPrefs text. DeserializeAllData reads in exactly this order, so the two must
		/// change together.
		/// </summary>
		public void SerializeAllData(BinaryWriter writer)
		{
			writer.Write(CLOUD_DATA_VERSION);
			string sensorDataText = Storage.SerializeToString(this.m_sensorData);
			writer.Write(sensorDataText);
			string alertDataText = Storage.SerializeToString(this.m_alertData);
			writer.Write(alertDataText);
			string nameListText = Storage.SerializeToString(this.m_saveProfileNameList);
			writer.Write(nameListText);
			for (int i = 0; i < this.m_saveProfileNameList.NoofProfiles; i++)
			{
				bool isActive = i == this.m_saveProfileNameList.ActiveProfileIndex;
				string profileText = (!isActive) ? PlayerPrefs.GetString(this.m_saveProfileNameList.ProfileFileNameAtIndex(i)) : Storage.SerializeToString(this.m_saveProfile);
				string basicInfoText = (!isActive) ? PlayerPrefs.GetString(this.m_saveProfileNameList.ProfileBasicInfoFileNameAtIndex(i)) : Storage.SerializeToString(this.m_saveProfile.m_basicInfo);
				writer.Write(profileText);
				writer.Write(basicInfoText);
			}
		}

		private void ICloudLog(string message)
		{
		}

		private void ICloudLogWarning(string message)
		{
		}

		private void ICloudLogError(string message)
		{
		}

		/// <summary>
		/// Rebuilds the store from a stream written by SerializeAllData. A newer version is
		/// rejected before anything changes. Sensor or alert data that fail to parse keep their
		/// current values, but a failed profile list returns false after those two may already have
		/// been replaced. An empty list string keeps the current list, whose count decides how many
		/// string pairs are read.
		/// </summary>
		public bool DeserializeAllData(BinaryReader reader)
		{
			this.ICloudLog("Deserializing savegamemanager now:");
			int version = reader.ReadInt32();
			if (version > CLOUD_DATA_VERSION)
			{
				this.ICloudLogError(string.Concat(new object[]
				{
					"\tVersion number ",
					version,
					" was newer than the current version ",
					CLOUD_DATA_VERSION
				}));
				return false;
			}
			this.ICloudLog("\tVersion number is " + version);
			string sensorDataText = reader.ReadString();
			if (!string.IsNullOrEmpty(sensorDataText))
			{
				try
				{
					this.m_sensorData = Storage.Deserialize<SavedSensorData>(sensorDataText);
					this.ICloudLog("\tSensor Data is " + this.m_sensorData);
				}
				catch (Exception)
				{
					this.ICloudLogError("\tFailed to read sensor data.");
				}
			}
			else
			{
				this.ICloudLogError("\tSensor data was null or empty so did not try to read it.");
			}
			string alertDataText = reader.ReadString();
			if (!string.IsNullOrEmpty(alertDataText))
			{
				try
				{
					this.m_alertData = Storage.Deserialize<SavedAlertData>(alertDataText);
					this.ICloudLog("\tAlert data " + this.m_alertData);
				}
				catch (Exception)
				{
					this.ICloudLogError("\tFailed to read alert data.");
				}
			}
			else
			{
				this.ICloudLogError("\tDid not try to read alert data because it was null or empty.");
			}
			string nameListText = reader.ReadString();
			if (!string.IsNullOrEmpty(nameListText))
			{
				try
				{
					this.m_saveProfileNameList = Storage.Deserialize<SaveGameManager.SaveProfileNameList>(nameListText);
				}
				catch (Exception)
				{
					this.ICloudLogError("\tFailed to read profile name list.");
					return false;
				}
			}
			else
			{
				this.ICloudLogError("\tDid not try to read save profile name list because it was null or empty.");
			}
			for (int i = 0; i < this.m_saveProfileNameList.NoofProfiles; i++)
			{
				string profileText = reader.ReadString();
				string basicInfoText = reader.ReadString();
				// Only the active profile is parsed into memory, and its basic info is later saved
				// from that profile. Inactive profiles are stored as raw text under their keys.
				if (i == this.m_saveProfileNameList.ActiveProfileIndex)
				{
					if (!string.IsNullOrEmpty(profileText))
					{
						try
						{
							this.m_saveProfile = Storage.Deserialize<SaveProfile>(profileText);
							this.ICloudLog(string.Concat(new object[]
							{
								"\tProfile #",
								i,
								" (which was the active one) read as ",
								this.m_saveProfile
							}));
						}
						catch (Exception)
						{
							this.ICloudLogError("\tFailed to read profile #" + i + string.Empty);
						}
					}
				}
				else
				{
					PlayerPrefs.SetString(this.m_saveProfileNameList.ProfileFileNameAtIndex(i), profileText);
					PlayerPrefs.SetString(this.m_saveProfileNameList.ProfileBasicInfoFileNameAtIndex(i), basicInfoText);
					this.ICloudLog(string.Concat(new object[]
					{
						"\tProfile #",
						i,
						" (an inactive one) was read and written away"
					}));
					this.ICloudLog("\t\t" + this.m_saveProfileNameList.ProfileFileNameAtIndex(i) + ": " + profileText);
					this.ICloudLog("\t\t" + this.m_saveProfileNameList.ProfileBasicInfoFileNameAtIndex(i) + ": " + basicInfoText);
				}
			}
			this.ICloudLog("\tCommitting save game.");
			this.CommitSaveGame();
			this.ICloudLog("\tUpdate.");
			// Calling Update directly writes everything now instead of next frame. The new session
			// then replaces any current one in the loaded profile.
			this.Update();
			this.ICloudLog("Successfully finished reading the save profile!");
			this.StartNewSession();
			return true;
		}
	}
}
