/*
 * Turns game events into analytics hits. Each public Log method builds a category, an action, a
 * label and a numeric value and passes them to SendEvent, which forwards them to the tracker set
 * in the inspector.
 */
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// The Analytics Manager singleton sends the game's usage events (profiles, games, range of motion, reports,
	/// settings) to Google Analytics as category / action / label / value hits.
	/// </summary>
	[AddComponentMenu("ValedoHome/Singletons/AnalyticsManager")]
	public class AnalyticsManager : MonoBehaviour
	{
		public static AnalyticsManager Instance { get { return ms_instance; } }

		public GoogleAnalyticsV3 m_googleAnalytics;

		private static AnalyticsManager ms_instance;

		protected virtual void Awake()
		{
			// The most recent instance to wake becomes Instance, replacing any earlier one.
			ms_instance = this;
		}

		protected virtual void OnDestroy()
		{
			// Clears Instance only if it still points to this object, so destroying an older
			// instance does not unregister a newer one.
			if(ms_instance == this)
				ms_instance = null;
		}

		public void LogProfileCreatedEvent(int profileIndex, SaveProfileBasicInfo info)
		{
			// The label is the gender and the birth year joined by a space; the value is the
			// profile index.
			SendEvent("Profile", "Created", info.m_gender + " " + info.m_dateOfBirth.Year, profileIndex);
		}

		public void LogProfileSwitchedEvent()
		{
			SendEvent("Profile", "Switched", string.Empty, 0);
		}

		public void LogMovementUnlockedEvent(string movement, string subMovement)
		{
			SendEvent("Movement", "Unlocked", movement + " " + subMovement, 0);
		}

		public void LogROMEvent(RangeOfMotion pelvis, RangeOfMotion torso)
		{
			SendEvent("RangeOfMotion", "Captured", string.Format("pelvis {0}..{1} torso {2}..{3}",
				pelvis.m_minAngles, pelvis.m_maxAngles, torso.m_minAngles, torso.m_maxAngles), 0);
		}

		public void LogROMViewHistoryEvent()
		{
			SendEvent("RangeOfMotion", "ViewedHistory", string.Empty, 0);
		}

		public void LogSessionGameCompleteEvent(ExerciseManager.ExerciseGroup group, string movementName, string subMovementName, string movementMode, SaveSessionGame game)
		{
			// The value is the game's score, or 0 when no game is passed.
			SendEvent("Game", "Complete", group + " " + movementName + " " + subMovementName + " " + movementMode, game == null ? 0 : game.m_score);
		}

		public void LogLeftInGamePauseMenuEvent(bool continued, float targetTimeSeconds)
		{
			// The cast drops the fraction, so a target of 90.7 seconds is sent as 90.
			SendEvent("Game", continued ? "PauseContinued" : "PauseQuit", string.Empty, (long)targetTimeSeconds);
		}

		public void LogAchievementEvent(string achievementKey, int unlockedCount)
		{
			SendEvent("Achievement", "Unlocked", achievementKey, unlockedCount);
		}

		public void LogReportViewedEvent(int period)
		{
			SendEvent("Report", "Viewed", string.Empty, period);
		}

		public void LogReportEmailedEvent(int period)
		{
			SendEvent("Report", "Emailed", string.Empty, period);
		}

		public void LogReportExportedEvent(int exportPeriod)
		{
			SendEvent("Report", "Exported", string.Empty, exportPeriod);
		}

		public void LogSettingsChangedEvent(float musicVolume, float sfxVolume)
		{
			SendEvent("Settings", "Volume", "music " + musicVolume + " sfx " + sfxVolume, 0);
		}

		public void LogVillagerOpenedEvent(string group)
		{
			SendEvent("Villager", "Opened", group, 0);
		}

		private void SendEvent(string category, string action, string label, long value)
		{
			// Without a tracker the event is dropped after a warning; nothing is queued.
			if(m_googleAnalytics == null)
			{
				DebugHelpers.LogWarning("Analytics event {0} / {1} not sent: no tracker.", category, action);
				return;
			}
			m_googleAnalytics.LogEvent(category, action, label, value);
		}
	}
}
