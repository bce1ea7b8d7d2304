/*
 * Checks the sensor screens against simulated sensors. The status HUD has state lists, battery and
 * signal sprites, last-connected names and a model turned by the trunk sensor. The debug lists
 * show connected, preferred and found sensors alongside a status text, and a version popup and
 * label list the sensor libraries. Each test builds its widgets inactive, wires and activates
 * them, then steps frames until the shown values follow the simulated sensors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.com.belletro;
using UnityEngine;
using ValedoHome;
using Xunit;
using static Valedo.Tests.Game.GameScene;
using static Valedo.Tests.Game.Sensors.SensorScene;

namespace Valedo.Tests.Game.Sensors
{
	[Collection("EngineHost")]
	public class SensorDisplayTests
	{
		/// <summary>
		/// Makes a named object, under the given parent if one is passed, adds a UILabel to it and
		/// returns the label.
		/// </summary>
		static UILabel Label(string name, Transform parent = null) { return Object(name, parent).AddComponent<UILabel>(); }

		[Fact]
		public void TheSensorStatusShowsConnectionBatterySignalLastConnectedAndOrientation()
		{
			using (var scene = new SensorScene(RuntimePlatform.Android))
			{
				// The HUD: a state (action lists) with battery and signal per sensor, the last connected sensors, a sensor-driven model.
				GameObject hud = Object("SensorHUD", null, false);
				SensorDisplay display = hud.AddComponent<SensorDisplay>();
				display.m_unsupportedDeviceDisplay = Object("UnsupportedDevice", hud.transform);
				UILabel pelvisState = Label("PelvisState", hud.transform);
				display.m_pelvisInfo.m_actionListInvalid = Page(pelvisState, "no pelvis sensor");
				display.m_pelvisInfo.m_actionListLowBattery = Page(pelvisState, "pelvis battery low");
				display.m_pelvisInfo.m_actionListConnected = Page(pelvisState, "pelvis connected");
				display.m_pelvisInfo.m_batteryLevelSprite = Object("PelvisBattery", hud.transform).AddComponent<UISprite>();
				display.m_pelvisInfo.m_signalStrengthSprite = Object("PelvisSignal", hud.transform).AddComponent<UISprite>();
				SensorLastConnectedDisplay last = hud.AddComponent<SensorLastConnectedDisplay>();
				last.m_noSensorKey = "SENSOR_DEFAULT_NAME";
				last.m_label1 = Label("Last1", hud.transform);
				last.m_label2 = Label("Last2", hud.transform);
				Transform model = Object("TorsoModel", hud.transform).transform;
				Set(model.gameObject.AddComponent<SensorDrivenObject>(), "m_sensorType", ExerciseManager.SensorType.Torso);
				hud.SetActive(true);
				Frames(2);
				// With no sensor connected, the pelvis state runs the invalid list and both
				// last-connected labels show the localized default name.
				Assert.Equal("no pelvis sensor", pelvisState.text);
				Assert.False(display.m_unsupportedDeviceDisplay.activeSelf);
				string none = Localization.Localize("SENSOR_DEFAULT_NAME");
				Assert.Equal(new[] { none, none }, new[] { last.m_label1.text, last.m_label2.text });

				scene.ConnectTwo();
				FramesUntil(() => pelvisState.text == "pelvis connected", "the pelvis sensor shown connected");
				string pelvis = Manager.GetSensorInfo(ExerciseManager.SensorType.Pelvis).m_bluetoothUUID;
				// The expected battery fill depends on which simulated sensor became the pelvis,
				// 0.8 for First and 0.7 for the other, checked to three decimal places.
				Assert.Equal(pelvis == First ? 0.8f : 0.7f, display.m_pelvisInfo.m_batteryLevelSprite.fillAmount, 3);
				Assert.StartsWith("t_ui_iconSignal_0", display.m_pelvisInfo.m_signalStrengthSprite.spriteName);
				// Each label shows a formatted serial number followed by the Bluetooth id in
				// brackets; both sides are sorted, so the check does not depend on which sensor
				// lands on which label.
				var expected = Manager.GetAllSensorInfo().Select(info => SensorManager.FormatSensorName(info.m_serialNumber) + " (" + info.m_bluetoothUUID + ")").OrderBy(t => t);
				Assert.Equal(expected, new[] { last.m_label1.text, last.m_label2.text }.OrderBy(t => t));

				// Setting the pelvis battery to 15 runs the low battery list and gives a fill of
				// 15/100 = 0.15.
				SimulatedSensors.SetBattery(pelvis, 15);
				FramesUntil(() => pelvisState.text == "pelvis battery low", "the low battery shown");
				Assert.Equal(0.15f, display.m_pelvisInfo.m_batteryLevelSprite.fillAmount, 3);

				// Once calibrated, the model turns with the trunk sensor.
				Manager.OpenCalibrateScreen(false, false);
				scene.Calibrate();
				scene.Bend(ExerciseManager.SensorType.Torso, ExerciseManager.SensorAxisType.Sagittal, 30f);
				Frames(1);
				Quaternion expectedRotation = Manager.GetSensorOrientation(ExerciseManager.SensorType.Torso);
				// The torso orientation must have turned past 29 degrees after the 30-degree bend,
				// and the model must follow it to within half a degree.
				Assert.True(Quaternion.Angle(Quaternion.identity, expectedRotation) > 29f);
				Assert.True(Quaternion.Angle(expectedRotation, model.rotation) < 0.5f);
			}
		}

		[Fact]
		public void TheDebugScreensListTheSensorsAndTheirAngles()
		{
			using (var scene = new SensorScene(RuntimePlatform.Android))
			{
				scene.ConnectTwo();
				Manager.OpenCalibrateScreen(false, false);
				scene.Calibrate();
				scene.Bend(ExerciseManager.SensorType.Torso, ExerciseManager.SensorAxisType.Sagittal, 30f);

				GameObject debug = Object("Debug", null, false);
				SensorDebugList connected = debug.AddComponent<SensorDebugList>();
				connected.m_debugType = SensorManager.DebugListType.Connected;
				// Three labels for two sensors: the two filled labels are compared unordered, and
				// the spare one reads No Sensor.
				connected.m_labelArray = new[] { Label("C1", debug.transform), Label("C2", debug.transform), Label("C3", debug.transform) };
				UILabel[] preferred = { Label("P1", debug.transform), Label("P2", debug.transform), Label("P3", debug.transform) };
				Set(debug.AddComponent<WhiteListDebug>(), "m_labels", preferred);
				UILabel[] devices = { Label("D1", debug.transform), Label("D2", debug.transform), Label("D3", debug.transform) };
				Set(debug.AddComponent<ConnectedSensorsDebug>(), "m_labels", devices);
				UILabel status = Label("Status", debug.transform);
				status.gameObject.AddComponent<SensorDebugDisplay>();
				debug.SetActive(true);
				Frames(2);

				var names = Manager.GetAllSensorInfo().Select(info => info.m_name).OrderBy(t => t);
				Assert.Equal(names, connected.m_labelArray.Take(2).Select(l => l.text).OrderBy(t => t));
				Assert.Equal("No Sensor", connected.m_labelArray[2].text);
				// Both lists are sorted with the empty label last and the rest by text, so the two
				// sensor ids are expected first and the empty third label after them.
				Assert.Equal(new[] { First, Second, string.Empty }, preferred.Select(l => l.text).OrderBy(t => t.Length == 0).ThenBy(t => t));
				Assert.Equal(new[] { First, Second, string.Empty }, devices.Select(l => l.text).OrderBy(t => t.Length == 0).ThenBy(t => t));
				// The status text reports the calibrated, reading state and the torso's raw x
				// angle of 30.0 from the bend.
				Assert.Contains("Status: CalibratedAndReading", status.text);
				Assert.Contains("Torso (Raw, RoM): X[30.0,", status.text);
			}
		}

		[Theory]
		[InlineData(RuntimePlatform.LinuxPlayer)]
		[InlineData(RuntimePlatform.Android)]
		public void TheVersionPopupListsTheSensorLibraries(RuntimePlatform platform)
		{
			using (var scene = new SensorScene(platform))
			{
				UILabel item = Label("VersionItem");
				GameObject popup = Object("VersionPopup", null, false);
				Set(popup.AddComponent<SensorAPIVersionPopUpManager>(), "apiVersionTextItem", item.gameObject);
				UILabel facade = Object("FacadeVersion", null, false).AddComponent<UILabel>();
				facade.gameObject.AddComponent<SensorAPIVersionNumber>().apiComponentTypeLabel = SensorAPIVersionNumber.SensorAPIComponentType.Facade;
				popup.SetActive(true);
				facade.gameObject.SetActive(true);

				Dictionary<string, string> versions = Manager.VersionDictionary;
				// The facade's entry is keyed Facade on a phone and by its assembly file name on
				// the desktop player.
				Assert.Contains(scene.m_phone ? "Facade" : "Belletro.IMUSensorAPI.ValedoHome.Facade.dll", versions.Keys);
				string[] shown = popup.GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();
				// The popup shows one label per library, written as the key, three spaces, v. and
				// the version, and the labels are compared unordered.
				Assert.Equal(versions.Select(v => v.Key + "   v." + v.Value).OrderBy(t => t), shown.OrderBy(t => t));
				Assert.Equal(Manager.Version, facade.text);
				// On a phone the facade label shows the facade assembly's version; on other
				// platforms it is empty.
				Assert.Equal(scene.m_phone ? typeof(Belletro.IMUSensorAPI.ValedoHome.Facade.SensorManagementValedoHomeFacade).Assembly.GetName().Version.ToString() : string.Empty, facade.text);

				popup.SetActive(false);
				Frames(1);
				// Deactivating the popup clears its listed labels; inactive children are searched
				// too, so none may remain.
				Assert.Empty(popup.GetComponentsInChildren<UILabel>(true));
			}
		}
	}
}
