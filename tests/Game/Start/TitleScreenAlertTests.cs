/*
 * Tests the title screen alerts read from a JSON file: which alerts show, whether a required
 * version blocks the game with no close or continue, that viewed alerts are remembered and kept
 * alerts are used when the download fails, and that a file without alerts lets the game continue.
 * Each test writes the file into the scene's data folder and points TitleScreenAlerts at it with a
 * file URL.
 */
using System;
using System.Diagnostics;
using System.IO;
using Path = System.IO.Path;
using UnityEngine;
using ValedoHome;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Start
{
	[Collection("EngineHost")]
	public class TitleScreenAlertTests
	{
		/// <summary>
		/// Builds and wires a TitleScreenAlerts, then runs frames until the window or continue
		/// object becomes active, giving up after 20 s of real time, since the file is fetched
		/// while frames run.
		/// </summary>
		sealed class AlertScreen
		{
			public GameObject m_window = Object("Window", null, false), m_close = Object("Close"), m_continue = Object("Continue");
			public UILabel m_label = Object("Alert").AddComponent<UILabel>();
			public TitleScreenAlerts m_alerts;

			public AlertScreen(string url)
			{
				GameObject go = Object("TitleScreenAlerts", null, false);
				m_alerts = go.AddComponent<TitleScreenAlerts>();
				m_alerts.m_window = m_window;
				m_alerts.m_closeWindow = m_close;
				m_alerts.m_alertLabel = m_label;
				m_alerts.m_continue = m_continue;
				m_alerts.m_fileURL = url;
				go.SetActive(true);
				Frames(1);
				Stopwatch wait = Stopwatch.StartNew();
				while (!m_window.activeSelf && !m_continue.activeSelf && wait.Elapsed.TotalSeconds < 20) Frames(1);
			}
		}

		[Fact]
		public void UnseenAlertsShowOnceAndARequiredVersionBlocks()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				string file = Path.Combine(scene.m_data, "alerts.json");
				// Four alerts: a required version well ahead, an older required version, one with
				// lowercase language keys and one with French text only.
				File.WriteAllText(file, "{\"alerts\":[{\"id\":7,\"requiredVersion\":\"99.0.0.0\",\"text\":{\"English\":\"Please update\"}}," +
					"{\"id\":5,\"requiredVersion\":\"0.9.0.0\",\"text\":{\"English\":\"Already up to date\"}},{\"id\":3,\"text\":{\"german\":\"Hallo\",\"english\":\"Hello\"}},{\"id\":4,\"text\":{\"french\":\"Salut\"}}]}");
				var screen = new AlertScreen("file://" + file);

				// The first shown is the alert with the lowercase "english" key, which can be
				// closed; the next is the required-version alert, with neither close nor continue.
				Assert.True(screen.m_window.activeSelf);
				Assert.Equal("Hello", screen.m_label.text);
				Assert.True(screen.m_close.activeSelf);
				screen.m_alerts.ShowNextAlertOrContinue();
				Assert.Equal("Please update", screen.m_label.text);
				Assert.False(screen.m_close.activeSelf);
				Assert.False(screen.m_continue.activeSelf);
				Frames(2);

				// Next start, offline: the alerts kept from last time; the seen one stays hidden, the blocking one shows again.
				scene.Boot();
				// The closed alert's id is saved as viewed, so after the restart it stays hidden.
				Assert.Contains(3L, SaveGameManager.Instance.AlertData.m_viewedIDs);
				// The missing file makes the download fail, and the blocking alert kept from the
				// last run shows again.
				screen = new AlertScreen("file://" + Path.Combine(scene.m_data, "missing.json"));
				Assert.True(scene.Logged("Alert download error"));
				Assert.Equal("Please update", screen.m_label.text);
				Assert.False(screen.m_close.activeSelf);
			}
		}

		[Fact]
		public void ARequiredVersionWithATwoDigitMajorBlocks()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				string file = Path.Combine(scene.m_data, "alerts.json");
				// A two-digit major must count as newer; a plain string comparison would put "10"
				// before any major from 2 to 9.
				File.WriteAllText(file, "{\"alerts\":[{\"id\":8,\"requiredVersion\":\"10.0.0.0\",\"text\":{\"English\":\"Please update\"}}]}");
				var screen = new AlertScreen("file://" + file);

				Assert.True(screen.m_window.activeSelf);
				Assert.False(screen.m_close.activeSelf);
			}
		}

		[Fact]
		public void NoAlertsContinues()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				string file = Path.Combine(scene.m_data, "alerts.json");
				// Valid JSON without an alerts list is logged as invalid; continue shows and the
				// window stays hidden.
				File.WriteAllText(file, "{\"news\":[]}");
				var screen = new AlertScreen("file://" + file);
				Assert.True(scene.Logged("Alert downloaded an invalid JSON file"));
				Assert.True(screen.m_continue.activeSelf);
				Assert.False(screen.m_window.activeSelf);
			}
		}
	}
}
