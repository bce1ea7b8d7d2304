/*
 * Drives the cloud-backup screen by turning each backend result into UI changes. Awake picks the
 * backend, and button handlers start login, logout, backup or restore. Each bool result becomes
 * busy-graphic action lists, an error or success panel, and updated button visibility.
 * m_lastOperation records the latest request so that RetryLastAction can replay it and
 * FinishedCloudProcess can pick the success text. UpdateStatus sets buttons from the sign-in state
 * and asks for the last backup time and backup presence. On the Android backend those replies
 * arrive asynchronously.
 */
using System;
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Manager that handles GUI interaction.
    /// </summary>
    [AddComponentMenu("ValedoHome/UI/StartupChoices/CloudBackupManager")]
    public class CloudBackupManager : MonoBehaviour
    {
        /// <summary>
        /// Holds one set of start, failure and success action lists for each long-running
        /// operation, assigned in the Inspector.
        /// </summary>
        [Serializable]
        private class CloudBackupBusyGraphics
        {
            [Serializable]
            public class BusyGraphicsActionLists
            {
                [SerializeField] private GameObject m_start;
                [SerializeField] private GameObject m_failed;
                [SerializeField] private GameObject m_succeeded;

                private void Perform(GameObject actionList)
                {
                    ActionListManager.Execute(actionList);
                }

                public void Start()
                {
                    Perform(m_start);
                }

                public void Fail()
                {
                    Perform(m_failed);
                }

                public void Succeed()
                {
                    Perform(m_succeeded);
                }

                /// <summary>
                /// Runs the success list for true and the failure list for false.
                /// </summary>
                public void Complete(bool success)
                {
                    if (success)
                    {
                        Succeed();
                    } 
                    else
                    {
                        Fail();
                    }
                }
            }

            [SerializeField] public BusyGraphicsActionLists m_loggingIn;
            [SerializeField] public BusyGraphicsActionLists m_backingUp;
            [SerializeField] public BusyGraphicsActionLists m_restoring;
        }

        [SerializeField] private CloudBackupBusyGraphics m_busyGraphics;
        
        public UILabel m_processActiveLabel;
        public GameObject m_actionsProcessStarted;
        public GameObject m_actionsProcessFinished;

        public UILabel m_lastBackedupLabel;
        public UIInteractable m_backupButton;
        public UIInteractable m_restoreButton;
        public UIInteractable m_loginButton;
        public UIInteractable m_logoutButton;

        public GameObject m_actionsShowError;
        public UILabel m_errorLabel;
        public UIInteractable m_retryButton;

        public GameObject m_actionsProcessSuccessful;
        public UILabel m_successLabel;

        private enum CloudOperation
        {
            Backup,
            Restore,
            Login,
            Logout
        }

        private CloudOperation m_lastOperation;
        private CloudBackupInterface m_interface;

        /// <summary>
        /// The Android backend is used only on Android, and the debug backend otherwise. All four
        /// buttons are hidden first, and UpdateStatus then shows the ones that match the sign-in
        /// state.
        /// </summary>
        void Awake()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                m_interface = new CloudBackupInterfaceAndroid();
            }
            if (m_interface == null)
            {
                m_interface = new DebugCloudBackupInterface();  
            }

            if (m_backupButton != null)
            {
                m_backupButton.SetActive(false);
            }
            if (m_restoreButton != null)
            {
                m_restoreButton.SetActive(false);
            }
            if (m_loginButton != null)
            {
                m_loginButton.gameObject.SetActive(false);
            }
            if (m_logoutButton != null)
            {
                m_logoutButton.gameObject.SetActive(false);
            }

            UpdateStatus();
        }

        /// <summary>
        /// The backend may invoke OnLoginCloud synchronously; the Android one does when the user is
        /// already signed in.
        /// </summary>
        public void LoginCloud()
        {
            m_lastOperation = CloudOperation.Login;

            m_interface.Login(OnLoginCloud);
            m_busyGraphics.m_loggingIn.Start();
        }

        /// <summary>
        /// Failure shows the localized error and the retry button. Success refreshes buttons and
        /// backup info; unlike backup and restore, no success or finished lists run.
        /// </summary>
        public void OnLoginCloud(bool success)
        {
            if (!success)
            {
                m_busyGraphics.m_loggingIn.Fail();
                Localization.LocalizeAndSetOnLabel(m_errorLabel, m_interface.GetError());
                if (m_retryButton != null)
                {
                    m_retryButton.SetActive(true);
                }
                ActionListManager.Execute(m_actionsShowError);
            }
            else
            {
                m_busyGraphics.m_loggingIn.Succeed();
                UpdateStatus();
            }
        }

        /// <summary>
        /// Logout has no busy graphics and reports synchronously on the Android backend.
        /// </summary>
        public void LogoutCloud()
        {
            m_lastOperation = CloudOperation.Logout;

            m_interface.Logout(OnLogoutCloud);
        }

        public void OnLogoutCloud(bool success)
        {
            if (!success)
            {
                Localization.LocalizeAndSetOnLabel(m_errorLabel, m_interface.GetError());
                if (m_retryButton != null)
                {
                    m_retryButton.SetActive(true);
                }
                ActionListManager.Execute(m_actionsShowError);
            }
            else
            {
                UpdateStatus();
            }
        }

        /// <summary>
        /// The active label, start lists and m_lastOperation are set before calling the backend,
        /// because the result can arrive later and FinishedCloudProcess reads m_lastOperation.
        /// </summary>
        public void BackupToCloud()
        {
            Localization.LocalizeAndSetOnLabel(m_processActiveLabel, "CLOUD_BACKUPACTIVE");
            ActionListManager.Execute(m_actionsProcessStarted);

            m_lastOperation = CloudOperation.Backup;
            m_busyGraphics.m_backingUp.Start();

            m_interface.Backup(OnBackup);
        }

        /// <summary>
        /// The busy graphics close first, then buttons and backup info refresh, then the result
        /// panel appears.
        /// </summary>
        private void OnBackup(bool success)
        {
            m_busyGraphics.m_backingUp.Complete(success);
            UpdateStatus();
            FinishedCloudProcess(success);
        }

        public void RestoreFromCloud()
        {
            Localization.LocalizeAndSetOnLabel(m_processActiveLabel, "CLOUD_RESTOREACTIVE");
            ActionListManager.Execute(m_actionsProcessStarted);

            m_lastOperation = CloudOperation.Restore;
            m_busyGraphics.m_restoring.Start();

            m_interface.Restore(OnRestore);
        }

        private void OnRestore(bool success)
        {
            m_busyGraphics.m_restoring.Complete(success);
            UpdateStatus();
            FinishedCloudProcess(success);
        }

        /// <summary>
        /// Replays whichever operation was requested last, the same way as pressing its button
        /// again.
        /// </summary>
        public void RetryLastAction()
        {
            switch (m_lastOperation)
            {
                case CloudOperation.Backup:
                    {
                        BackupToCloud();
                        break;
                    }
                case CloudOperation.Restore:
                    {
                        RestoreFromCloud();
                    }
                    break;
                case CloudOperation.Login:
                    {
                        LoginCloud();
                        break;
                    }
                case CloudOperation.Logout:
                    {
                        LogoutCloud();
                        break;
                    }
            }
        }

        /// <summary>
        /// The backup button follows the sign-in state, while the restore button is only hidden
        /// here. It is shown only by OnBackupExists once a backup is confirmed. On Android, the
        /// HasBackup call finds the fetch started by LastBackupTime still running and starts none,
        /// but that one fetch answers both stored callbacks.
        /// </summary>
        private void UpdateStatus()
        {
            var loggedIn = m_interface.IsAvailable();

            m_loginButton.gameObject.SetActive(!loggedIn);
            m_logoutButton.gameObject.SetActive(loggedIn);

            if (m_backupButton != null)
            {
                m_backupButton.SetActive(loggedIn);
            }
            if (m_restoreButton != null && !loggedIn)
            {
                m_restoreButton.SetActive(false);
            }

            m_interface.LastBackupTime(OnLastBackupTime);
            m_interface.HasBackup(OnBackupExists);
        }

        /// <summary>
        /// An empty time shows "-". Otherwise the text is parsed with the invariant culture and
        /// shown in the general "G" format of the current localization culture.
        /// </summary>
        private void OnLastBackupTime(string time)
        {
            if (m_lastBackedupLabel != null)
            {
                if (string.IsNullOrEmpty(time))
                {
                    m_lastBackedupLabel.text = "-";
                }
                else
                {
                    var date = DateTime.Parse(time, System.Globalization.CultureInfo.InvariantCulture);
                    m_lastBackedupLabel.text = date.ToString("G", Localization.CurrentCulture);
                }
            }
        }

        /// <summary>
        /// Sign-in is checked again because this reply can arrive after the state has changed, for
        /// example after a logout.
        /// </summary>
        private void OnBackupExists(bool backupExists)
        {
            var loggedIn = m_interface.IsAvailable();

            if (m_restoreButton != null)
            {
                m_restoreButton.SetActive(loggedIn && backupExists);
            }
        }

        /// <summary>
        /// Only backup and restore reach this method in the shown code, so only those two success
        /// keys are set.
        /// </summary>
        private void FinishedCloudProcess(bool success)
        {
            if (!success)
            {
                Localization.LocalizeAndSetOnLabel(m_errorLabel, m_interface.GetError());
                if (m_retryButton != null)
                {
                    m_retryButton.SetActive(true);
                }
                ActionListManager.Execute(m_actionsShowError);
            }
            else
            {
                var successKey = string.Empty;
                switch (m_lastOperation)
                {
                    case CloudOperation.Backup: { successKey = "CLOUD_BACKUPSUCCESS"; break; }
                    case CloudOperation.Restore: { successKey = "CLOUD_RESTORESUCCESS"; break; }
                }
                Localization.LocalizeAndSetOnLabel(m_successLabel, successKey);
                ActionListManager.Execute(m_actionsProcessSuccessful);
            }

            // Runs after either the error list or the success list, so the screen always leaves
            // its busy state.
            ActionListManager.Execute(m_actionsProcessFinished);
        }
    }
}
