/*
 * Backs up and restores all save data as one named cloud file through the Google Play Games
 * saved-game service. Each public operation first checks that it is running on Android and that
 * the user is signed in. On failure it records an error code and reports through a bool or string
 * callback, and GetError later turns that code into a localization key. Backup and Restore open
 * the file and continue through chained asynchronous callbacks that report through the shared
 * m_lastCallback. HasBackup and LastBackupTime share one metadata fetch, whose result goes to
 * whichever callbacks are stored in fields when it completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace ValedoHome
{
    /// <summary>
    /// Interface that handles cross-platform backup on Android.
    /// </summary>
    public class CloudBackupInterfaceAndroid : CloudBackupInterface
    {
        /// <summary>
        /// Builds a configuration with saved games enabled, then initializes and activates the Play
        /// Games platform so that Social.localUser and PlayGamesPlatform.Instance route to it; this
        /// must happen before any other call on this class.
        /// </summary>
        public CloudBackupInterfaceAndroid()
        {
            var config = new PlayGamesClientConfiguration.Builder()
                .EnableSavedGames()
                .Build();

            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = true;
            PlayGamesPlatform.Activate();
        }

        /// <summary>
        /// When the user is already authenticated, success is reported synchronously without
        /// prompting; otherwise the result arrives later from Social.localUser.Authenticate.
        /// </summary>
        public void Login(BoolDelegate callback)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                if (LoginCheck())
                {
                    callback(true);
                    // The caller hears of success first; the metadata fetch started next answers
                    // any HasBackup or LastBackupTime callbacks stored earlier, once it completes.
                    FatchMetaData();
                }
                else
                {
                    Social.localUser.Authenticate((bool success) => {
                        if (success)
                        {
                            callback(true);
                            FatchMetaData();
                        }
                        else
                        {
                            m_error = AndroidCloudError.LoginFailed;
                            callback(false);
                        }
                    }); 
                }
            }
            else
            {
                m_error = AndroidCloudError.NonAndroidDevice;
                callback(false);
            }
        }

        /// <summary>
        /// Signs out only when a user is signed in, and reports the result synchronously in both
        /// cases.
        /// </summary>
        public void Logout(BoolDelegate callback)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                m_lastCallback = callback;
                if (!LoginCheck())
                {
                    m_error = AndroidCloudError.NotLoggedIn;
                    callback(false);
                }
                else
                {
                    PlayGamesPlatform.Instance.SignOut();
                    callback(true);
                }
            }
            else
            {
                m_error = AndroidCloudError.NonAndroidDevice;
                callback(false);
            }
        }

        /// <summary>
        /// A not-signed-in failure is reported at once without storing the callback; otherwise the
        /// result arrives asynchronously via OnSavedGameOpenedSave and OnSavedGameWritten.
        /// </summary>
        public void Backup(BoolDelegate callback)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                if (!LoginCheck())
                {
                    m_error = AndroidCloudError.NotLoggedIn;
                    callback(false);
                }
                else
                {
                    // Stored because the chained callbacks have no other way to reach the caller;
                    // a later Backup or Restore overwrites it.
                    m_lastCallback = callback;

                    ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
                    // Opens the single named file from cache or network, and when versions
                    // conflict keeps the one with the longest playtime.
                    savedGameClient.OpenWithAutomaticConflictResolution(m_FileName,
                        DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime,
                        OnSavedGameOpenedSave);
                }
            }
            else
            {
                m_error = AndroidCloudError.NonAndroidDevice;
                callback(false);
            }
        }

        /// <summary>
        /// On a successful open, every save record is serialized through SaveGameManager into an
        /// in-memory stream and committed to the opened file; an open failure records
        /// FileOpenFailed and reports false.
        /// </summary>
        void OnSavedGameOpenedSave(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            if (status == SavedGameRequestStatus.Success)
            {
                MemoryStream ms = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(ms);
                SaveGameManager.Instance.SerializeAllData(writer);
                SaveGame(game, ms.GetBuffer(), TimeSpan.MinValue);
            }
            else
            {
                m_error = AndroidCloudError.FileOpenFailed;
                if (m_lastCallback != null)
                {
                    m_lastCallback(false);
                }
            }
        }

        /// <summary>
        /// Builds a metadata update with the given playtime and a description containing the local
        /// save time, then commits bytes and metadata together, with the outcome going to
        /// OnSavedGameWritten.
        /// </summary>
        void SaveGame(ISavedGameMetadata game, byte[] savedData, TimeSpan totalPlaytime)
        {
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

            SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder()
                .WithUpdatedPlayedTime(totalPlaytime)
                .WithUpdatedDescription("Saved game at " + DateTime.Now);

            SavedGameMetadataUpdate updatedMetadata = builder.Build();

            savedGameClient.CommitUpdate(game, updatedMetadata, savedData, OnSavedGameWritten);
        }

        /// <summary>
        /// With no stored callback this returns before anything else, so in that case neither an
        /// error code is recorded nor metadata refetched.
        /// </summary>
        void OnSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            if (m_lastCallback == null)
            {
                return;
            }

            if (status == SavedGameRequestStatus.Success)
            {
                Debug.Log("Game saved successfully!");
                m_lastCallback(true);
                // Refetching after a successful save lets stored backup-presence and timestamp
                // callbacks see the new file and time.
                FatchMetaData();
            }
            else
            {
                m_error = AndroidCloudError.FileSaveFailed;
                m_lastCallback(false);
            }
        }

        /// <summary>
        /// Follows the same checks and open call as Backup, but continues to OnSavedGameOpenedLoad
        /// to read instead of write.
        /// </summary>
        public void Restore(BoolDelegate callback)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                if (!LoginCheck())
                {
                    m_error = AndroidCloudError.NotLoggedIn;
                    callback(false);
                }
                else
                {
                    m_lastCallback = callback;

                    ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
                    savedGameClient.OpenWithAutomaticConflictResolution(m_FileName,
                        DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime,
                        OnSavedGameOpenedLoad);
                }
            }
            else
            {
                m_error = AndroidCloudError.NonAndroidDevice;
                callback(false);
            }
        }

        void OnSavedGameOpenedLoad(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            if (status == SavedGameRequestStatus.Success)
            {
                ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
                // Reads the whole binary content of the opened file; the result goes to
                // OnSavedGameDataRead.
                savedGameClient.ReadBinaryData(game, OnSavedGameDataRead);
            }
            else
            {
                m_error = AndroidCloudError.FileOpenFailed;
                if (m_lastCallback != null)
                {
                    m_lastCallback(false);
                }
            }
        }

        /// <summary>
        /// A successful read with bytes replaces local data through
        /// SaveGameManager.DeserializeAllData. If that returns false, InvalidArguments is recorded
        /// and false reported. A successful read with null bytes skips deserialization and still
        /// reports true.
        /// </summary>
        void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] fileBytes)
        {
            if (status == SavedGameRequestStatus.Success)
            {
                Debug.Log("Game loaded!");
                if (fileBytes != null)
                {
                   
                    MemoryStream ms = new MemoryStream(fileBytes);
                    BinaryReader reader = new BinaryReader(ms);
                    if (!SaveGameManager.Instance.DeserializeAllData(reader))
                    {
                        m_error = AndroidCloudError.InvalidArguments;
                        if (m_lastCallback != null)
                        {
                            m_lastCallback(false);
                        }
                        return;
                    }
                }
                if (m_lastCallback != null)
                {
                    m_lastCallback(true);
                }
            }
            else
            {
                m_error = AndroidCloudError.FileLoadFailed;
                if (m_lastCallback != null)
                {
                    m_lastCallback(false);
                }
            }
        }

        /// <summary>
        /// True only on Android with a signed-in user; only the non-Android branch changes m_error.
        /// </summary>
        public bool IsAvailable()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return LoginCheck();
            }
            else
            {
                m_error = AndroidCloudError.NonAndroidDevice;
                return false;
            }
        }

        /// <summary>
        /// The answer comes later from OnFetchMetaData. If a fetch is already running, none is
        /// started and the running one answers this stored callback.
        /// </summary>
        public void HasBackup(BoolDelegate callback)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                if (!LoginCheck())
                {
                    m_error = AndroidCloudError.NotLoggedIn;
                    callback(false);
                }
                else
                {
                   m_backupCallback = callback;
                   FatchMetaData();
                }
            }
            else
            {
                m_error = AndroidCloudError.NonAndroidDevice;
                callback(false);
            }
        }

        /// <summary>
        /// Works like HasBackup, but yields the file's last-modified timestamp as text, or an empty
        /// string on any failure.
        /// </summary>
        public void LastBackupTime(StringDelegate callback)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                if (!LoginCheck())
                {
                    m_error = AndroidCloudError.NotLoggedIn;
                    callback(string.Empty);
                }
                else
                {
                    m_timeStampCallback = callback;
                    FatchMetaData();
                }
            }
            else
            {
                m_error = AndroidCloudError.NonAndroidDevice;
                callback(string.Empty);
            }
        }

        /// <summary>
        /// Maps the most recent recorded code to a localization key. Codes are only overwritten,
        /// never cleared, so this reports the last failure even after later successes. m_error
        /// starts at its default, NonAndroidDevice.
        /// </summary>
        public string GetError()
        {
            switch (m_error)
            {
                case AndroidCloudError.NonAndroidDevice: return "CLOUD_ERRORMESSAGE_NONADNROIDDEVICE";
                case AndroidCloudError.NotLoggedIn: return "CLOUD_ERRORMESSAGE_NOTLOGGEDIN";
                case AndroidCloudError.LoginFailed: return "CLOUD_ERRORMESSAGE_LOGINFAILED";
                case AndroidCloudError.FileOpenFailed: return "CLOUD_ERRORMESSAGE_FILEOPENFAILED";
                case AndroidCloudError.FileSaveFailed: return "CLOUD_ERRORMESSAGE_SAVEFAILED";
                case AndroidCloudError.FileLoadFailed: return "CLOUD_ERRORMESSAGE_LOADFAILED";
                case AndroidCloudError.InvalidArguments: return "CLOUD_ERRORMESSAGE_INVALIDARGS";
                default: break;
            }
            return string.Empty;
        }

        private bool LoginCheck()
        {
            return Social.localUser.authenticated;
        }


        /// <summary>
        /// The flag keeps fetches from overlapping. Reading network only bypasses the local cache,
        /// so the result reflects what the service holds.
        /// </summary>
        private void FatchMetaData()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                if (!m_IsFetchingMetaData)
                {
                    m_IsFetchingMetaData = true;
                    ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
                    savedGameClient.FetchAllSavedGames(DataSource.ReadNetworkOnly, OnFetchMetaData);
                }
            }
        }
            
        /// <summary>
        /// Clears the flag first so a callback it invokes may start a new fetch. On failure or when
        /// no file matches, false and an empty string go to the stored callbacks. Otherwise each
        /// matching entry yields true and its timestamp. Stored callbacks are kept, so each later
        /// fetch, such as after a login or a backup, calls them again.
        /// </summary>
        private void OnFetchMetaData(SavedGameRequestStatus status, List<ISavedGameMetadata> savedGames)
        {
            m_IsFetchingMetaData = false;
            if (status != SavedGameRequestStatus.Success || !savedGames.Exists(g => g.Filename == m_FileName))
            {
                if (m_backupCallback != null)
                {
                    m_backupCallback(false);
                }
                if (m_timeStampCallback != null)
                {
                    m_timeStampCallback(string.Empty);
                }
                return;
            }
            if (status == SavedGameRequestStatus.Success)
            {
                foreach (var savedGame in savedGames)
                {
                    if (savedGame.Filename == m_FileName)
                    {
                        if (m_backupCallback != null)
                        {
                            m_backupCallback(true);
                        }
                        if (m_timeStampCallback != null)
                        {
                            m_timeStampCallback(savedGame.LastModifiedTimestamp.ToString());
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Error codes recorded by the operations above; NonAndroidDevice is first and so is the
        /// field's default value.
        /// </summary>
        enum AndroidCloudError
        {
            NonAndroidDevice,
            NotLoggedIn,
            LoginFailed,
            FileOpenFailed,
            FileSaveFailed,
            FileLoadFailed,
            InvalidArguments
        };

        private AndroidCloudError m_error;

        /// <summary>
        /// Name of the one cloud file that Backup and Restore open and that the metadata check
        /// matches against.
        /// </summary>
        private String m_FileName = "ValedoSaveGame";
        /// <summary>
        /// Shared by Backup, Restore and Logout, so only the most recent caller receives an
        /// asynchronous result.
        /// </summary>
        BoolDelegate m_lastCallback;
        BoolDelegate m_backupCallback;
        StringDelegate m_timeStampCallback;
        /// <summary>
        /// Set while FetchAllSavedGames is outstanding and cleared when OnFetchMetaData runs.
        /// </summary>
        private bool m_IsFetchingMetaData;
    }
}
