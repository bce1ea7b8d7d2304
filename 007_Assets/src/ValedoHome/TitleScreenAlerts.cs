/*
 * Downloads a JSON alert list from m_fileURL at startup and shows the relevant alerts one at a
 * time before revealing the continue control. If the download or parse fails, the alert list kept
 * in the save game is used, and whichever list is used is saved back. Alerts are filtered by
 * required version, viewed IDs and text in the current language, then sorted so version-blocked
 * alerts come last. ShowNextAlertOrContinue is called by the coroutine and then by the UI; it
 * marks each dismissed alert as viewed and advances to the next one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System.Text.RegularExpressions;


namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/PressStart/TitleScreenAlerts")]
	
	
	
	public class TitleScreenAlerts : MonoBehaviour
    {
        public GameObject m_window;
        public GameObject m_closeWindow;
        public UILabel m_alertLabel;
        public GameObject m_continue;

        public string m_fileURL = string.Empty;
        
		private class Alert
        {
            /// <summary>
            /// Set when the alert needs a newer build than this one; such an alert can't be closed.
            /// </summary>
            public bool m_versionBlocked = false;
            public long m_id = -1;
            public string m_text = string.Empty;
        }
        private List<Alert> m_alerts = new List<Alert>();
        /// <summary>
        /// -1 means no alert has been shown yet, so the first advance marks nothing as viewed.
        /// </summary>
        private int m_currentAlertIndex = -1;

        private static Regex ms_versionRegexPattern = new Regex(@".*?([0-9]+)\.([0-9]+)\.([0-9]+)\.([0-9]+).*", RegexOptions.Singleline);
        private uint m_version;

        private class AlertComparer : Comparer<Alert>
        {
            /// <summary>
            /// Equal IDs compare equal; otherwise unblocked alerts sort before blocked ones, and
            /// IDs ascend within each group.
            /// </summary>
            public override int Compare(Alert a, Alert b)
            {
                if (a.m_id == b.m_id)
                    return 0;

                if (a.m_versionBlocked != b.m_versionBlocked)
                    return a.m_versionBlocked ? 1 : -1;

                return (a.m_id > b.m_id) ? 1 : -1;
            }
        }

        protected virtual void Start()
        {
            m_continue.SetActive(false);

            string versionString = Localization.Localize("VERSION_NUMBER");
            DebugHelpers.Log("Game Version: {0}", versionString);

            Match match = ms_versionRegexPattern.Match(versionString);
            // On no match m_version stays 0, and any parsable requiredVersion above 0 then blocks
            // its alert.
            if (match.Success)
            {
                m_version = uint.Parse(match.Groups[1].Value) << 24;
                m_version |= uint.Parse(match.Groups[2].Value) << 16;
                m_version |= uint.Parse(match.Groups[3].Value) << 8;
                m_version |= uint.Parse(match.Groups[4].Value);
            }
            
			StartCoroutine(DownloadAndCheckAlerts());
        }

        private IEnumerator DownloadAndCheckAlerts()
        {
            // Starts from the alerts saved after the last successful download, so a failed request
            // still shows those.
            List<object> alertObjects = SaveGameManager.Instance.AlertData.m_lastValidAlerts;

            WWW jsonDownloader = new WWW(m_fileURL);
            // Yielding the WWW object suspends the coroutine until the request completes.
            yield return jsonDownloader;

            if (jsonDownloader.error != null)
            {
                DebugHelpers.LogError("Alert download error: {0}", jsonDownloader.error);
            }
            else
            {
                Dictionary<string, object> jsonDict = Json.Deserialize(jsonDownloader.text) as Dictionary<string, object>;
                if ((jsonDict == null) || (!jsonDict.ContainsKey("alerts")))
                {
                    DebugHelpers.LogError("Alert downloaded an invalid JSON file");
                }
                else
                {
                    // If "alerts" isn't a list the cast yields null, so no alerts show and null is
                    // saved.
                    alertObjects = jsonDict["alerts"] as List<object>;
                }
            }

            jsonDownloader.Dispose();

            SaveGameManager.Instance.AlertData.m_lastValidAlerts = alertObjects;
            SaveGameManager.Instance.CommitSaveGame();

            if (alertObjects != null)
            {
                foreach (object alertObject in alertObjects)
                {
                    Dictionary<string, object> alertDict = alertObject as Dictionary<string, object>;

                    long alertID = -1;
                    string alertText = string.Empty;
                    bool alertVersionBlocked = false;

                    object dictObject;
                    if (alertDict.TryGetValue("requiredVersion", out dictObject))
                    {
                        string versionString = dictObject as string;
                        if (!string.IsNullOrEmpty(versionString))
                        {
                            Match match = ms_versionRegexPattern.Match(versionString);
                            if (match.Success)
                            {
                                uint requiredVersion = uint.Parse(match.Groups[1].Value) << 24;
                                requiredVersion |= uint.Parse(match.Groups[2].Value) << 16;
                                requiredVersion |= uint.Parse(match.Groups[3].Value) << 8;
                                requiredVersion |= uint.Parse(match.Groups[4].Value);

                                if (requiredVersion > m_version)
                                    alertVersionBlocked = true;
                                else
                                    continue;
                            }
                        }
                    }

                    if (alertDict.TryGetValue("id", out dictObject))
                    {
                        // MiniJSON returns integers as long, which this cast relies on. Blocked
                        // alerts ignore the viewed list, so they reappear on every start.
                        long id = (long)dictObject;
                        if (!alertVersionBlocked && SaveGameManager.Instance.AlertData.m_viewedIDs.Contains(id))
                            continue;
                        
                        alertID = id;
                    }

                    if (alertDict.TryGetValue("text", out dictObject))
                    {
                        Dictionary<string, object> textStrings = dictObject as Dictionary<string, object>;
                        if (textStrings != null)
                        {
                            // Keys are matched case-insensitively against the lowercased language
                            // enum name; if several keys match, the last one wins.
                            string currentLanguage = Localization.CurrentLanguage.ToString().ToLower();
                            
                            foreach (KeyValuePair<string, object> kvp in textStrings)
                            {
                                // Only display alerts w/ matching translations
                                if (kvp.Key.ToLower() != currentLanguage)
                                    continue;

                                alertText = kvp.Value as string;
                            }
                        }
                    }
                    
                    // Alerts without an ID or without text in the current language are skipped.
                    if (alertID < 0 || string.IsNullOrEmpty(alertText))
                        continue;

                    Alert alert = new Alert();
                    alert.m_versionBlocked = alertVersionBlocked;
                    alert.m_id = alertID;
                    alert.m_text = alertText;

                    m_alerts.Add(alert);
                }

                m_alerts.Sort(new AlertComparer());
            }
            
            m_currentAlertIndex = -1;
            ShowNextAlertOrContinue();
        }

        public void ShowNextAlertOrContinue()
        {
            if (m_currentAlertIndex >= 0)
            {
                // Saves right away, so a dismissed alert stays viewed even if the app quits.
                SaveGameManager.Instance.AlertData.m_viewedIDs.Add(m_alerts[m_currentAlertIndex].m_id);
                SaveGameManager.Instance.CommitSaveGame();
            }

            m_currentAlertIndex++;

            // After the last alert, or at once when there are none, the window closes and the
            // continue control appears.
            if (m_currentAlertIndex >= m_alerts.Count)
            {
                m_window.SetActive(false);
                m_continue.SetActive(true);
                return;
            }

            Alert alert = m_alerts[m_currentAlertIndex];
            m_alertLabel.text = alert.m_text;
            m_closeWindow.SetActive(!alert.m_versionBlocked);
            m_window.SetActive(true);
        }
	}
}
