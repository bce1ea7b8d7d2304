/*
 * Drives the report screens and the PDF export inside the shared engine host. Each test boots a
 * start scene with a profile, records played games, builds the report widgets it needs by hand and
 * wires their fields by name, then steps frames and checks the labels, sprites and graph items
 * they produce. ReportScene supplies the charts and the exporter. The Export helper assembles a
 * three-page report with a viewer and preview, starts the export through the report screen and
 * waits for its finish list, then returns the one PDF found in the Download folder. The export
 * tests read that PDF back with PdfSharp and check the mail plugin's sent list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;
using static Valedo.Tests.Game.Report.ReportScene;
using Mode = ValedoHome.ExerciseManager.ExerciseMode;
using Group = ValedoHome.ExerciseManager.VillageExerciseGroup;
using EmailPlugin = com.belletro.valedohome.EmailPlugin;
using SharePlugin = com.belletro.valedohome.SharePlugin;

namespace Valedo.Tests.Game.Report
{
	/// <summary>
	/// Tests in one xUnit collection never run in parallel with each other, so they can share the
	/// engine host and static managers such as SaveGameManager.Instance.
	/// </summary>
	[Collection("EngineHost")]
	public class ReportTests
	{
		/// <summary>
		/// Steps one frame at a time until the condition holds, giving up after 2000 frames; the
		/// final assert then fails the test rather than letting it hang on a condition that never
		/// comes true.
		/// </summary>
		static void FramesUntil(Func<bool> done)
		{
			for (int i = 0; i < 2000 && !done(); i++) Frames(1);
			Assert.True(done());
		}

		/// <summary>
		/// Choosing a period must refresh the charts from the stored games: invalid before any
		/// period is chosen, period 5 finds only the first game, and period 0 finds the three later
		/// games and leaves out the first.
		/// </summary>
		[Fact]
		public void ReportScreenChartsTheGamesOfTheChosenPeriod()
		{
			using (var scene = new StartScene())
			{
				BootWithProfile(scene);
				Play(Mode.PelvisLateralTiltPrecision1, 20, 0, 30);
				Transform root;
				ReportTimeCharts charts = TimeCharts(null);
				charts.gameObject.SetActive(true);
				UILabel state = Widget<UILabel>("State", null);
				// The state label receives the screen's verdict, which is read two frames later as
				// invalid because no period has been set yet.
				ReportScreen screen = Screen(Exporter(out root), charts, state, null);
				Frames(2);
				Assert.Equal("invalid", state.text);

				screen.SetPeriod(5);
				Frames(2);
				Assert.Equal(("valid", "20 min", "1"), (state.text, charts.m_timeTotalMinutes.text, charts.m_countGames.text));

				Play(Mode.TwistTorsoPrecision1, 10, 0, 2);
				Play(Mode.FlexionLateralPrecision1, 5, 0, 1, 300, false);
				Play(Mode.SpecialMatchGame1, 0, 12, 1);
				screen.SetPeriod(0);
				Frames(2);
				// Worked numbers: the twist game's 10 minutes plus the flexion game's 5 make 15,
				// shown as 0 h and 15 min; the 2 sessions average 7.5 minutes, shown as 8 min; 300
				// matches the value passed with the flexion play.
				Assert.Equal(("0 h", "15 min", "3", "2", "8 min", "300"), (charts.m_timeTotalHours.text, charts.m_timeTotalMinutes.text, charts.m_countGames.text,
					charts.m_countSessions.text, charts.m_timeAverageMinutes.text, charts.m_highScore.text));
				ReportTimeCharts.PerGroupData twist = charts.m_groupData[(int)Group.Twist], flexion = charts.m_groupData[(int)Group.Flexion];
				// Twist holds 10 of the 15 minutes, 66.7%, shown as 67%; it is the most played
				// group and flexion the least, while pelvis has no game in the period and its row
				// is hidden.
				Assert.Equal("67%", twist.m_percentage.text);
				Assert.True(twist.m_mostPlayed.activeSelf && flexion.m_leastPlayed.activeSelf && !twist.m_leastPlayed.activeSelf);
				Assert.False(charts.m_groupData[(int)Group.Pelvis].m_root.activeSelf);
			}
		}

		[Fact]
		public void OverallGraphShowsAPeriodOfMoreThanAYear()
		{
			using (var scene = new StartScene())
			{
				BootWithProfile(scene);
				Play(Mode.PelvisLateralTiltPrecision1, 20, 0, 400);
				Play(Mode.TwistTorsoPrecision1, 10, 0, 35);
				// Every game's play time is set to its chosen length, so the graph's values come
				// from full-length games.
				foreach (SaveSession session in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
					foreach (SaveSessionGame game in session.m_sessionGames) game.m_playTimeSeconds = game.m_selectedLengthSeconds;
				// The graph object stays inactive while its fields are wired by name; each sprite
				// field named in the loop gets its own child widget.
				GameObject go = Object("OverallGraph", null, false);
				ReportOverallGraph overall = go.AddComponent<ReportOverallGraph>();
				GraphNGUI graph = Widget<GraphNGUI>("Graph", go.transform);
				foreach (string sprite in new[] { "m_targetArea", "m_pointGraphic", "m_invisiblePointGraphic", "m_lineGraphic" })
					Set(graph, sprite, Widget<UISprite>(sprite, graph.transform));
				Set(graph, "m_noDataWarning", Widget<UILabel>("NoData", graph.transform));
				ReportOverallGraphItem item = Widget<ReportOverallGraphItem>("Day", go.transform);
				Set(Set(item, "boxSprite", Widget<UISprite>("Box", item.transform)), "weeknumberLabel", Widget<UILabel>("Label", item.transform));
				GraphAxis axis = Widget<GraphAxis>("Axis", go.transform);
				Set(Set(axis, "unitLabel", Widget<UILabel>("Unit", axis.transform)), "axisDescription", Widget<UILabel>("Description", axis.transform));
				UIGrid days = Widget<UIGrid>("Days", go.transform);
				UILabel top = Widget<UILabel>("Top", go.transform);
				Set(Set(Set(Set(overall, "graphNGUI", graph), "graphItem", item), "verticalAxis", axis), "graphWeeksGrid", days);
				Set(Set(Set(overall, "topValueLabel", top), "centerValueLabel", Widget<UILabel>("Center", go.transform)), "weeksAxisLabel", Widget<UILabel>("Axis", go.transform));

				// "All time" for a player who started more than a year ago: a day per date, each game on its own day.
				overall.ShowGraph(DateTime.Today.AddDays(-400));
				// 400 days back through today inclusive is 400 + 1 = 401 day items in the grid;
				// the top value label shows 20 min, the larger of the two games' 20 and 10
				// minutes.
				Assert.Equal(401, days.transform.childCount);
				Assert.Equal("20 min", top.text);
			}
		}

		[Fact]
		public void ReportPagesCountMovementsAndRangeOfMotionSinceTheExportStart()
		{
			using (var scene = new StartScene())
			{
				BootWithProfile(scene);
				Play(Mode.SpecialMatchGame1, 0, 20, 30);
				Play(Mode.SpecialMatchGame1, 0, 12, 2);
				Play(Mode.TwistTorsoPrecision1, 10, 0, 1);
				// Each SetROM stores a record with sagittal maxima of 18, 36 and 72 degrees; the
				// history's first entry is then dated 30 days back, before the export start set
				// below.
				SaveProfileROMInfo rom = SaveGameManager.Instance.ActiveSaveProfile.m_romInfo;
				foreach (float angle in new[] { 18f, 36f, 72f })
					rom.SetROM(new RangeOfMotion { m_maxAngles = new SerializableVector3(angle, 0f, 0f) }, new RangeOfMotion());
				rom.m_romHistory[0].m_timeStamp = DateTime.Now.AddDays(-30);
				Transform root;
				ReportExporter exporter = Exporter(out root);
				// The exporter becomes the active one with a start a week back; the date range
				// widget is given it directly, and the page widgets are checked against that week.
				exporter.SetAsActiveExporter();
				exporter.ExportStartDate = DateTime.Now.AddDays(-7);

				GameObject page = Object("Page", root, false);
				ReportMovementCount moves = Widget<ReportMovementCount>("Moves", page.transform);
				moves.m_exerciseGroup = ExerciseManager.ExerciseGroup.SpecialMatch;
				ReportRangeOfMotion romPie = Widget<ReportRangeOfMotion>("Rom", page.transform);
				romPie.m_sensorType = ExerciseManager.SensorType.Pelvis;
				romPie.m_sensorAxis = ExerciseManager.SensorAxisType.Sagittal;
				romPie.m_medianAngle = Widget<UISprite>("Median", page.transform);
				romPie.m_maxAngle = Widget<UISprite>("Max", page.transform);
				UILabel romCount = Widget<ReportRangeOfMotionCount>("RomCount", page.transform).GetComponent<UILabel>();
				ReportBasicExerciseData twist = Widget<ReportBasicExerciseData>("Twist", page.transform);
				twist.m_exerciseGroup = ExerciseManager.ExerciseGroup.TwistTorso;
				twist.m_houseSegments = new UIWidget[0];
				twist.m_timeTotalMinutes = Widget<UILabel>("TwistMinutes", page.transform);
				twist.m_percentPrecision = Widget<UILabel>("TwistPrecision", page.transform);
				UIWidget twistColour = Widget<ReportExerciseColourer>("TwistColour", page.transform).GetComponent<UIWidget>();
				ReportExerciseColourer pelvis = Widget<ReportExerciseColourer>("PelvisColour", page.transform);
				pelvis.m_exerciseGroup = ExerciseManager.ExerciseGroup.PelvisLateralTilt;
				UILabel range = Set(Widget<ReportDateRange>("Range", page.transform), "m_reportExporter", exporter).GetComponent<UILabel>();
				page.SetActive(true);
				Frames(2);

				// 12 is the second match game's count alone, and 2 measurements are counted
				// because the redated record falls before the export start; the twist game gives
				// 10 min at 100% precision.
				Assert.Equal(("12", "2 measurements", "10 min", "100%"), (moves.GetComponent<UILabel>().text, romCount.text, twist.m_timeTotalMinutes.text, twist.m_percentPrecision.text));
				// Fill amounts are an angle over a full turn: 36 degrees gives 36/360 = 0.1 and 72
				// degrees gives 0.2.
				Assert.Equal((0.1f, 0.2f), (romPie.m_medianAngle.fillAmount, romPie.m_maxAngle.fillAmount));
				// The twist group, which was played, shows its village colour; the pelvis group,
				// with no game, shows the colourer's disable colour.
				Assert.Equal(ExerciseManager.Instance.VillageGroupData(Group.Twist).m_colour, twistColour.color);
				Assert.Equal(pelvis.m_disableColour, pelvis.GetComponent<UIWidget>().color);
				// The range label must end with today as dd MMM yyyy, with the month in the
				// invariant culture, so the check does not vary with the machine's locale.
				Assert.EndsWith(DateTime.Today.ToString("dd") + " " + DateTime.Today.ToString("MMM", System.Globalization.CultureInfo.InvariantCulture) + " " + DateTime.Today.Year, range.text);
			}
		}

		[Fact]
		public void WeekListOffersAllWeeksAndEachWeekOfThePlan()
		{
			using (var scene = new StartScene())
			{
				BootWithProfile(scene);
				// The plan started 8 days ago with two weeks: week one holds an exercise left
				// open, and the added week holds one completed with 120, later shown as 2 minutes.
				PlannerState plan = SaveGameManager.Instance.ActiveSaveProfile.GetCurrentPlannerState();
				plan.StartDate = DateTime.Today.AddDays(-8);
				plan.GetWeekData(0).AddExercise(false);
				plan.AddExerciseWeek().AddExercise(false).Complete(120);
				// A PersonalPlanManager is created and given a frame to start before the report
				// section is built.
				Object("PersonalPlanManager").AddComponent<PersonalPlanManager>();
				Frames(1);

				GameObject section = Object("ExercisePlanSection", null, false);
				ReportStatsExercisePlan stats = section.AddComponent<ReportStatsExercisePlan>();
				foreach (string label in new[] { "totalTimeHours", "totalTimeMinutes", "averageTimeHours", "averageTimeMinutes", "completedSessionsEntry", "noDataToBeGenerated" })
					Set(stats, label, Widget<UILabel>(label, section.transform));
				Set(stats, "header", Object("Header", section.transform));
				Set(stats, "changelogRoot", Object("Changelog", section.transform));
				GameObject graphGo = Object("WeekGraph", section.transform, false);
				ReportExercisePlanWeekGraph weekGraph = graphGo.AddComponent<ReportExercisePlanWeekGraph>();
				var days = new List<ReportExercisePlanDisplayDay>();
				for (int d = 0; d < 7; d++)
				{
					ReportExercisePlanDisplayDay day = Widget<ReportExercisePlanDisplayDay>("Day" + d, graphGo.transform);
					foreach (string label in new[] { "minutesLabel", "dayLabel" }) Set(day, label, Widget<UILabel>(label, day.transform));
					days.Add(Set(day, "boxSprite", Widget<UISprite>("Box", day.transform)));
				}
				GraphAxis axis = Widget<GraphAxis>("Axis", graphGo.transform);
				Set(Set(axis, "unitLabel", Widget<UILabel>("Unit", axis.transform)), "axisDescription", Widget<UILabel>("Description", axis.transform));
				Set(Set(Set(Set(weekGraph, "days", days), "verticalAxis", axis), "Background", Widget<UISprite>("Background", graphGo.transform)), "weeksAxisLabel", Widget<UILabel>("Axis", graphGo.transform));
				Set(stats, "weekGraph", weekGraph);
				Set(stats, "overallGraph", Widget<ReportExercisePlanOverallGraph>("Overall", section.transform));

				ReportWeeksList list = Object("WeeksList", section.transform).AddComponent<ReportWeeksList>();
				// The list stays disabled while its template, stats panel and grid are set, and is
				// enabled only once all of them are in place.
				list.enabled = false;
				GameObject template = Object("WeekTile");   // a prefab: its clones come out active
				ReportGUIWeek tileTemplate = template.AddComponent<ReportGUIWeek>();
				Set(Set(tileTemplate, "label", Widget<UILabel>("Label", template.transform)), "spriteSelected", Widget<UISprite>("Selected", template.transform));
				Set(Set(list, "reportGUIWeekTemplate", tileTemplate), "panelStatsExercisePlan", stats);
				UIGrid grid = Widget<UIGrid>("Grid", list.transform);
				Set(list, "grid", grid);
				list.enabled = true;
				section.SetActive(true);
				Frames(2);

				// Over all weeks one of the two exercises is completed, 1/2; the grid holds the
				// All weeks tile plus one tile per plan week, 3 in all.
				Assert.Equal("1/2", ((UILabel)Get(stats, "completedSessionsEntry")).text);
				Assert.Equal(3, grid.transform.childCount);
				ReportGUIWeek week2 = grid.transform.GetChild(2).GetComponent<ReportGUIWeek>();
				Assert.Equal(new[] { "All weeks", "Week 1", "Week 2" }, Array.ConvertAll(new[] { 0, 1, 2 }, i => grid.transform.GetChild(i).GetComponentInChildren<UILabel>().text));
				// A press and release on the Week 2 tile selects it: its selected sprite shows,
				// the All weeks sprite hides, the week graph appears and the stats narrow to that
				// week's one completed exercise, 1/1.
				week2.OnPress(true);
				week2.OnPress(false);
				Frames(1);

				Assert.True(week2.GetComponentInChildren<UISprite>(true).gameObject.activeSelf);
				Assert.False(grid.transform.GetChild(0).GetComponentInChildren<UISprite>(true).gameObject.activeSelf);
				Assert.True(graphGo.activeSelf);
				Assert.Equal("1/1", ((UILabel)Get(stats, "completedSessionsEntry")).text);
				// The 120 passed to Complete shows as 2 minutes on the second day box.
				Assert.Equal("2 minutes", ((UILabel)Get(days[1], "minutesLabel")).text);
			}
		}

		// The report with three pages, exported (and maybe e-mailed) from the report screen; returns the PDF written.
		static string Export(bool withEmail, out ReportExporter exporter, out Transform root, out UILabel state)
		{
			exporter = Exporter(out root);
			ReportPDFPage charts = TimeCharts(root);
			// The time charts page comes first; pages two and three are bare pages with only a
			// page number label, which is enough for the exporter to number and render them.
			var pages = new List<ReportPDFPage> { charts };
			for (int p = 2; p <= 3; p++)
			{
				GameObject page = Object("Page" + p, root, false);
				ReportPDFPage pdfPage = page.AddComponent<ReportPDFPage>();
				pdfPage.m_pageNumberLabel = Widget<UILabel>("PageNumber", page.transform);
				pages.Add(pdfPage);
			}
			// The exporter's page list is set by name in this order, and page three is later
			// checked as Page 3 of 3.
			Set(exporter, "m_PDFPages", pages);
			state = Widget<UILabel>("State", null);
			// The finish list writes finished on the state label, which is what the wait below
			// looks for.
			exporter.m_onReportFinished = Writes(state, "finished");
			GameObject viewerGo = Object("Viewer", null, false);
			// The viewer gets a preview whose container receives a copy of the pages after export;
			// the export test checks that copy.
			exporter.m_postExportViewer = viewerGo.AddComponent<ReportiPhonePDFViewer>();
			ReportPreview preview = Object("Preview", viewerGo.transform).AddComponent<ReportPreview>();
			Set(preview, "m_container", Widget<UIPanel>("Container", preview.transform).transform);
			exporter.m_postExportViewer.m_reportPreview = preview;
			viewerGo.SetActive(true);
			ReportScreen screen = Screen(exporter, null, state, null);
			Frames(2);

			screen.Export(withEmail);
			exporter.gameObject.SetActive(true);   // as the mode's export list does
			UILabel done = state;
			// done copies the out parameter, because C# does not let a lambda capture an out
			// parameter.
			FramesUntil(() => done.text == "finished");
			exporter.gameObject.SetActive(false);   // as the finish list does
			string download = Path.Combine(AndroidSharePlugin.GetStorageDirectory(), "Download");
			// Assert.Single fails when the Download folder holds no PDF or more than one, so each
			// export must be the only PDF written there.
			return Assert.Single(Directory.GetFiles(download, "*.pdf"));
		}

		[Theory]
		[InlineData(RuntimePlatform.Android)]
		[InlineData(RuntimePlatform.LinuxPlayer)]
		[InlineData(RuntimePlatform.IPhonePlayer)]
		public void ExportWritesAPdfWithAPagePerReportPage(RuntimePlatform platform)
		{
			using (var scene = new StartScene())
			{
				BootWithProfile(scene, platform);
				SharePlugin.Register();
				Play(Mode.TwistTorsoPrecision1, 10, 0, 1);
				ReportExporter exporter;
				Transform root;
				UILabel state;
				string pdf = Export(false, out exporter, out root, out state);

				// Opened in import mode to read it back: three pages, the report subject and a
				// single outline entry, and a width of 595 points, the A4 width.
				using (PdfDocument document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
				{
					Assert.Equal(3, document.PageCount);
					Assert.Equal("Anna", document.Info.Author);
					Assert.Equal("Valedo Home report", document.Info.Subject);
					Assert.Equal(595, (int)document.Pages[2].Width.Point);
					Assert.Equal("Valedo Home report", Assert.Single(document.Outlines).Title);
				}
				// The file name starts with the report title and the player's name, followed by
				// the current year.
				Assert.StartsWith("Valedo Home report Anna " + DateTime.Now.ToString("yyyy"), Path.GetFileName(pdf));
				// The third page's number label reads Page 3 of 3, and the charts page counted the
				// one twist game.
				Assert.Equal("Page 3 of 3", root.GetChild(2).GetComponentInChildren<UILabel>().text);
				Assert.Equal("1", ((ReportTimeCharts)root.GetChild(0).GetComponent<ReportPDFPage>()).m_countGames.text);
				// The preview container holds a copy of the report root with all three pages and
				// without the camera anchor, and the third page is active although the pages were
				// built inactive.
				Transform copy = exporter.m_postExportViewer.m_reportPreview.GetComponentInChildren<UIPanel>().transform.GetChild(0);
				Assert.Equal(3, copy.childCount);
				Assert.Null(copy.GetComponent<UIAnchorToCamera>());
				Assert.True(copy.GetChild(2).gameObject.activeSelf);
			}
		}

		[Fact]
		public void EmailedReportIsAttachedToAMailOrTheCannotEmailListRuns()
		{
			using (var scene = new StartScene())
			{
				BootWithProfile(scene, RuntimePlatform.Android);
				SharePlugin.Register();
				EmailPlugin.Register();
				for (int i = 0; i < 5; i++) Play(Mode.TwistTorsoPrecision1, 2, 0, 1);
				// The sent count is taken before the export, so the check below can demand exactly
				// one more mail.
				int sent = EmailPlugin.Sent.Count;
				ReportExporter exporter;
				Transform root;
				UILabel state;
				string pdf = Export(true, out exporter, out root, out state);

				EmailPlugin.Mail mail = EmailPlugin.Sent[EmailPlugin.Sent.Count - 1];
				Assert.Equal(sent + 1, EmailPlugin.Sent.Count);
				Assert.Equal((pdf, "Valedo Home report"), (mail.AttachmentPath, mail.Subject));
				// Mailing the report also sets the profile's flag for having emailed a report
				// after training.
				Assert.True(SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_hasEmailedReportAfterTraining);

				// With no mail app, a second export with email must run the cannot-email list
				// instead; the finally restores the flag so later tests in the collection see a
				// mail app again.
				EmailPlugin.HasMailApp = false;
				try
				{
					ReportScreen screen = Screen(exporter, null, state, null);
					Frames(2);
					screen.Export(true);
					Frames(2);
					Assert.Equal("cannot email", state.text);
				}
				finally { EmailPlugin.HasMailApp = true; }
			}
		}
	}
}
