using System;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using UnityEngine;
using ValedoHome;

namespace Valedo.Tests.Game.Start
{
	// A fresh start of the game on a data folder, the way the host boots it, with the Debug log collected.
	sealed class StartScene : IDisposable
	{
		/// <summary>
		/// Each test gets its own folder, so no saves are shared; Dispose deletes it.
		/// </summary>
		public readonly string m_data = Path.Combine(Path.GetTempPath(), "valedo-start-" + Guid.NewGuid().ToString("N"));
		public readonly List<string> m_log = new List<string>();

		/// <summary>
		/// Subscribed in the constructor so that log lines from Boot are caught too.
		/// </summary>
		public StartScene() { Debug.LogMessage += Collect; }

		/// <summary>
		/// Collect and Logged both lock the list, so a line added during a lookup cannot disturb
		/// it.
		/// </summary>
		void Collect(string text, string stack, LogType type) { lock (m_log) m_log.Add(text); }

		/// <summary>
		/// Matches any logged line that contains the text.
		/// </summary>
		public bool Logged(string text) { lock (m_log) return m_log.Exists(l => l.Contains(text)); }

		/// <summary>Starts the game anew (as after relaunching the app) on this data folder and runs a few frames.</summary>
		public void Boot(RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
		{
			// Reset and the cleared loaded flag make Boot a full first load; platform and data
			// path are set before the game starts.
			EngineHost.Reset();
			Global.ms_gameLoaded = false;
			Application.platform = platform;
			Application.persistentDataPath = m_data;
			ValedoHome.Host.Program.Boot();
			GameScene.Frames(5);
		}

		public void Dispose()
		{
			Debug.LogMessage -= Collect;
			EngineHost.Reset();
			// Later tests start on desktop again.
			Application.platform = RuntimePlatform.LinuxPlayer;
			if (Directory.Exists(m_data)) Directory.Delete(m_data, true);
		}
	}
}
