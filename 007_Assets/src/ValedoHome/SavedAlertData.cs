/*
 * Holds alert state to be serialized: the last valid alerts, untyped, and the IDs already viewed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
    [SerializeAll]
    public class SavedAlertData
    {
        public List<object> m_lastValidAlerts;
        /// <summary>
        /// Empty, not null, on construction, while m_lastValidAlerts stays null until assigned.
        /// </summary>
        public List<long> m_viewedIDs = new List<long>();

        public SavedAlertData()
        {
            this.InitialiseOrUpgrade();
        }

        public void InitialiseOrUpgrade()
        {

        }
    }
}
