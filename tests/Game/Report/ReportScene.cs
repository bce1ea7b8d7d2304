using System;
using UnityEngine;
using ValedoHome;
using ValedoHome.Actions;
using Valedo.Tests.Game.Start;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Report
{
	// A booted game with Anna's profile, her recorded games and the report objects a report scene holds.
	static class ReportScene
	{
		public static void BootWithProfile(StartScene scene, RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
		{
			scene.Boot(platform);
			// The tests later read this profile back as the active one, and its name appears as
			// the PDF author.
			SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_dateOfBirth = new DateTime(1970, 5, 17), m_validated = true }, string.Empty);
		}

		// A game as gameplay records it: started through SaveGameManager, completed daysAgo; the session ends with it unless more follow.
		public static void Play(ExerciseManager.ExerciseMode mode, int minutes, int movements, double daysAgo, uint score = 100, bool endSession = true)
		{
			// The exercise is set before the game starts, so the game is recorded under this mode,
			// length and movement count.
			ExerciseManager.Instance.CurrentExerciseMode = mode;
			ExerciseManager.Instance.CurrentExerciseLengthMinutes = minutes;
			ExerciseManager.Instance.CurrentExerciseMovementCount = movements;
			SaveSessionGame game = SaveGameManager.Instance.StartNewSessionGame();
			game.m_score = score;
			// Played and completed share one moment. daysAgo is a double, so fractional days are
			// allowed, and 1 means this time yesterday.
			game.m_whenPlayed = game.m_whenCompleted = DateTime.Now.AddDays(-daysAgo);
			game.m_endReason = SaveSessionGame.EndReason.Complete;
			// With endSession false the session stays open and the next Play joins it. Two such
			// games count as one session.
			if (endSession) SaveGameManager.Instance.EndSession();
			else SaveGameManager.Instance.EndSessionGame();
		}

		// An action list that writes the text on the label.
		public static GameObject Writes(UILabel label, string text)
		{
			GameObject list = Object(text);
			NGUILabelSetText set = list.AddComponent<NGUILabelSetText>();
			set.m_label = label;
			set.m_text = text;
			return list;
		}

		public static T Widget<T>(string name, Transform parent) where T : Component
		{
			return Object(name, parent).AddComponent<T>();
		}

		// The first report page: time charts with a pie slice and legend per village group (inactive, as pages wait for the exporter).
		public static ReportTimeCharts TimeCharts(Transform parent)
		{
			GameObject page = Object("TimeCharts", parent, false);
			page.AddComponent<UIPanel>();
			ReportTimeCharts charts = page.AddComponent<ReportTimeCharts>();
			// Every slot of m_groupData is filled, because the charts and the tests index it by
			// village group.
			for (int i = 0; i < charts.m_groupData.Length; i++)
			{
				charts.m_groupData[i] = new ReportTimeCharts.PerGroupData
				{
					m_pie = Widget<UISprite>("Pie", page.transform), m_root = Object("Root", page.transform), m_percentage = Widget<UILabel>("Percent", page.transform),
					m_mostPlayed = Object("Most", page.transform), m_leastPlayed = Object("Least", page.transform), m_legendRoot = Object("Legend", page.transform).transform
				};
			}
			charts.m_timeTotalHours = Widget<UILabel>("Hours", page.transform);
			charts.m_timeTotalMinutes = Widget<UILabel>("Minutes", page.transform);
			charts.m_timeAverageMinutes = Widget<UILabel>("Average", page.transform);
			charts.m_countGames = Widget<UILabel>("Games", page.transform);
			charts.m_countSessions = Widget<UILabel>("Sessions", page.transform);
			charts.m_highScore = Widget<UILabel>("HighScore", page.transform);
			ReportPageBookmark bookmark = Widget<ReportPageBookmark>("Bookmark", page.transform);
			bookmark.m_bookmarkName = "REPORTEXPORT_SUBJECT";
			return charts;
		}

		public static UIToggle Toggle(string name)
		{
			return Widget<UIToggle>(name, null);
		}

		// The report screen with one mode exporting through the exporter, six periods and the data valid/invalid/cannot-email lists.
		public static ReportScreen Screen(ReportExporter exporter, ReportTimeCharts charts, UILabel state, GameObject exportList)
		{
			GameObject go = Object("ReportScreen", null, false);
			ReportScreen screen = go.AddComponent<ReportScreen>();
			screen.m_modes = new[] { new ReportScreen.ModeInfo { m_toggle = Toggle("Mode"), m_exporter = exporter, m_exportActionList = exportList } };
			// Six period toggles, so SetPeriod takes 0 to 5.
			screen.m_periodToggles = new UIToggle[6];
			for (int i = 0; i < 6; i++) screen.m_periodToggles[i] = Toggle("Period" + i);
			screen.m_actionListDataValid = Writes(state, "valid");
			screen.m_actionListDataInvalid = Writes(state, "invalid");
			screen.m_actionListCannotEmail = Writes(state, "cannot email");
			screen.m_timeCharts = charts;
			// Activated only after every field is set, so the screen's startup sees a complete
			// setup.
			go.SetActive(true);
			return screen;
		}

		// The exporter (inactive until its export list activates it), with its camera and the pages under the report root.
		public static ReportExporter Exporter(out Transform root)
		{
			GameObject go = Object("ReportExporter", null, false);
			go.AddComponent<Camera>();
			ReportExporter exporter = go.AddComponent<ReportExporter>();
			exporter.m_renderCamera = go.GetComponent<Camera>();
			root = Object("ReportRoot").transform;
			// The report root follows the exporter's camera. The preview copy made on export has
			// no such anchor.
			root.gameObject.AddComponent<UIAnchorToCamera>().m_camera = exporter.m_renderCamera;
			// m_anchor is not public and is set by reflection.
			Set(exporter, "m_anchor", root);
			return exporter;
		}
	}
}
