using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ValedoHome;
using Xunit;
using static Valedo.Tests.Game.GameScene;
using static Valedo.Tests.Game.Sensors.SensorScene;

namespace Valedo.Tests.Game.Sensors
{
	[Collection("EngineHost")]
	public class SensorManagementScreenTests
	{
		// The sensor management screen as the scene holds it: a scroll list of rows (name, a display per state, a connect
		// button), the close button and the connected / not connected messages.
		sealed class ManagementScreen
		{
			/// <summary>
			/// Created inactive; the start flow's "sensors" page activates it.
			/// </summary>
			public readonly GameObject m_object = Object("SensorManagementScreen", null, false);
			public readonly SensorManagementScreen m_screen;
			public readonly NGUIScrollList m_list;

			public ManagementScreen()
			{
				m_screen = m_object.AddComponent<SensorManagementScreen>();
				GameObject listObject = Object("List", m_object.transform);
				listObject.AddComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 300f, 400f);
				m_list = listObject.AddComponent<NGUIScrollList>();
				m_list.m_ignoreLabel = true;
				GameObject row = Object("Row", listObject.transform);
				SensorManagementScreenEntry entry = row.AddComponent<SensorManagementScreenEntry>();
				entry.m_nameLabel = Object("Name", row.transform).AddComponent<UILabel>();
				entry.m_nameLabel.width = 300;
				entry.m_nameLabel.height = 40;
				// One object per state, named after it, so Shows finds each state's display by
				// name.
				for (int i = 0; i < entry.m_stateDisplays.Length; i++) entry.m_stateDisplays[i] = Object(((SensorManagementScreen.FullSensorState)i).ToString(), row.transform);
				UIButton connect = Object("Connect", row.transform).AddComponent<UIButton>();
				connect.onClick.Add(new EventDelegate { target = entry, methodName = "OnConnectPressed" });
				// Rows are looked up by the child names given here.
				m_list.m_normalRoot = row;
				m_screen.m_menu = m_list;
				m_screen.m_closeButton = Object("Close", m_object.transform).AddComponent<UIInteractable>();
				m_screen.m_connectedMessage = Object("Connected", m_object.transform);
				m_screen.m_notConnectedMessage = Object("NotConnected", m_object.transform);
			}

			/// <summary>
			/// A snapshot: rows made later are not in the array.
			/// </summary>
			public GameObject[] Rows { get { return m_list.displayEntries.ToArray(); } }

			public string Name(GameObject row) { return row.transform.Find("Name").GetComponent<UILabel>().text; }

			public bool Shows(GameObject row, SensorManagementScreen.FullSensorState state) { return row.transform.Find(state.ToString()).gameObject.activeSelf; }

			// The player taps the row's connect button (the list hands the tap on to the row's button).
			public void Connect(GameObject row) { UICamera.Notify(row.transform.Find("Connect").gameObject, "OnClick", null); }
		}

		// The calibration page as the scene holds it: its controller with the countdown (on a phone none, the player bends
		// when asked), its in-game open and close lists; and the SensorManager's failure page with the reason.
		static CalibrateScreen CalibrationPage(SensorScene scene)
		{
			CalibrateScreen page = Object("CalibrationPage").AddComponent<CalibrateScreen>();
			// On a phone there is no countdown; the desktop counts one second.
			page.m_countdownSeconds = scene.m_phone ? 0 : 1;
			page.m_countdownLabel = Object("Countdown", page.transform).AddComponent<UILabel>();
			page.m_actionsInGameOpen = Page(scene.m_page, "in-game calibration");
			page.m_actionsInGameClose = Page(scene.m_page, "in-game calibration closed");
			// The manager's failure page and reason are private fields, set by reflection.
			Set(Manager, "m_calibrateFailedActions", Page(scene.m_page, "calibration failed"));
			GameObject reason = Object("Reason", page.transform);
			reason.AddComponent<UILabel>();
			Set(Manager, "m_calibrateFailedReason", reason.AddComponent<UILocalize>());
			return page;
		}

		[Theory]
		[InlineData(RuntimePlatform.LinuxPlayer)]
		[InlineData(RuntimePlatform.Android)]
		[InlineData(RuntimePlatform.IPhonePlayer)]
		public void TheRangeOfMotionTestAsksForSensorsThenCalibratesThenOpens(RuntimePlatform platform)
		{
			// A fixed engine random seed makes repeated runs draw the same values.
			UnityEngine.Random.InitState(7);
			ManagementScreen screen = null;
			// The scene calls the factory while starting, which assigns the screen for the test to
			// use.
			using (var scene = new SensorScene(platform, () => (screen = new ManagementScreen()).m_object))
			{
				UILabel page = scene.m_page;

				// No sensors yet: the sensor management screen opens first.
				Manager.OpenRangeOfMotionScreen();
				Assert.Equal("sensors", page.text);
				Assert.True(screen.m_object.activeSelf);
				// Requires a connection before the screen may close: the close button stays off
				// until two sensors are connected.
				screen.m_screen.SetEnsureConnection(true);

				// It lists the sensors found, ordered by Bluetooth id, each not connected.
				scene.Discovered();
				Frames(2);
				// The rows follow the ordinal order of the Bluetooth ids.
				SensorManager.SensorInfo[] found = Manager.GetAllSensorInfo().OrderBy(info => info.m_bluetoothUUID, StringComparer.Ordinal).ToArray();
				GameObject[] rows = screen.Rows;
				Assert.Equal(found.Select(info => info.m_name), rows.Select(screen.Name));
				Assert.All(rows, row => Assert.True(screen.Shows(row, SensorManagementScreen.FullSensorState.DisconnectedNotEnoughConnected)));
				Assert.False(screen.m_screen.m_closeButton.interactable);
				Assert.True(screen.m_screen.m_notConnectedMessage.activeSelf);

				// The player connects two of them; then the screen may be closed.
				screen.Connect(rows[0]);
				screen.Connect(rows[1]);
				FramesUntil(() => rows.Take(2).All(row => screen.Shows(row, SensorManagementScreen.FullSensorState.Connected)), "two connected sensors");
				Assert.True(Manager.AreTwoSensorsConnected());
				Assert.All(rows.Skip(2), row => Assert.True(screen.Shows(row, SensorManagementScreen.FullSensorState.DisconnectedEnoughConnected)));
				Assert.True(screen.m_screen.m_closeButton.interactable);
				Assert.True(screen.m_screen.m_connectedMessage.activeSelf);

				// Closing it goes on to the calibration page, first asking to put the sensors on.
				CalibrateScreen calibration = CalibrationPage(scene);
				// Deactivating the screen counts as closing it, and the start flow moves on.
				screen.m_object.SetActive(false);
				Assert.Equal("attach sensors", page.text);
				calibration.AttachedSensors();

				// The player starts, shown the countdown, but does not bend (on the desktop, holds the mouse button): the
				// calibration fails and says why.
				Input.SetMouseButton(0, true);
				calibration.StartCalibration();
				Assert.Equal(scene.m_phone ? "0" : "1", calibration.m_countdownLabel.text);
				FramesUntil(() => page.text == "calibration failed", "the failure");
				Input.SetMouseButton(0, false);
				// The reason is the library's (the bend timed out; on Android right after connecting, maybe the orientation not
				// yet streaming); the desktop's Fake gives none.
				string reason = calibration.transform.Find("Reason").GetComponent<UILabel>().text;
				Assert.Equal(Manager.GetInterface().GetCalibrationFailureDescription(), reason);
				// Only a phone's library gives a reason starting with "Failed"; the desktop's is
				// empty.
				Assert.Equal(scene.m_phone, reason.StartsWith("Failed"));

				// Retrying goes back to the calibration; calibrated, the range of motion test opens.
				calibration.Retry();
				Assert.Equal("calibrate", page.text);
				// With the page, calibrating taps its start button, and its retry button first on
				// any later attempt.
				scene.Calibrate(calibration);
				Frames(1);
				Assert.Equal("range of motion", page.text);
			}
		}

		[Fact]
		public void ASensorLostInAGameAsksForItThenCalibratesOnTheInGamePage()
		{
			ManagementScreen screen = null;
			using (var scene = new SensorScene(RuntimePlatform.LinuxPlayer, () => (screen = new ManagementScreen()).m_object))
			{
				scene.ConnectTwo();
				Manager.OpenCalibrateScreen(false, false);
				scene.Calibrate();
				Manager.SendMessage("CalibrateScreenFinished");
				CalibrateScreen calibration = CalibrationPage(scene);
				SaveGameManager.Instance.StartNewSessionGame();
				// Starts a mini-game session, so a lost sensor is handled in game.
				Games.MiniGameScene.Session(null);
				Frames(2);

				// The trunk sensor goes: the sensor management screen opens; the player connects it again and closes it.
				string lost = Manager.GetSensorInfo(ExerciseManager.SensorType.Torso).m_bluetoothUUID;
				Manager.DisconnectSensor(lost);
				FramesUntil(() => screen.m_object.activeSelf, "the sensor management screen");
				Manager.ConnectSensor(lost);
				FramesUntil(Manager.AreTwoSensorsConnected, "the sensor again");
				// Closed only after both sensors are back; the in-game calibration page follows.
				screen.m_object.SetActive(false);

				// The in-game page asks to calibrate; once calibrated it closes and the game goes on.
				Assert.Equal("in-game calibration", scene.m_page.text);
				scene.Calibrate(calibration);
				Frames(1);
				Assert.Equal("in-game calibration closed", scene.m_page.text);
				Assert.True(Manager.AreSensorsActiveAndCalibrated(false));
			}
		}
	}
}
