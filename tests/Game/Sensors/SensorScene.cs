using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using com.com.belletro;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Sensors
{
	// A started game with a player's profile, on the desktop (the Fake's keyboard sensors) or on a phone (two sensors of the
	// Android or iOS device stand-in), and the player's body moves that reach the sensors.
	sealed class SensorScene : IDisposable
	{
		public const string First = "D4:CA:6E:00:03:01", Second = "D4:CA:6E:00:03:02";
		public readonly StartScene m_start = new StartScene();
		public readonly bool m_phone;
		public readonly UILabel m_page;

		[DllImport("__Internal")] static extern void sim_reset();
		[DllImport("__Internal")] static extern void sim_addSensor(string uuid, int rssi, int battery);
		[DllImport("__Internal")] static extern void sim_setOrientation(string uuid, float w, float x, float y, float z);

		/// <summary>Starts the game; the title scene's start flow (with the given sensor management screen) comes before the player's profile.</summary>
		public SensorScene(RuntimePlatform platform, Func<GameObject> sensorManagementScreen = null)
		{
			// Every platform but the desktop player counts as a phone.
			m_phone = platform != RuntimePlatform.LinuxPlayer;
			if (platform == RuntimePlatform.IPhonePlayer)
			{
				// The native sensors are reset first so none from an earlier test remain.
				sim_reset();
				sim_addSensor("6F1C2A10-0301", -50, 80);
				sim_addSensor("6F1C2A10-0302", -55, 70);
			}
			if (platform == RuntimePlatform.Android)
			{
				AndroidSensorApi.Register();
				com.belletro.valedohome.NativeBridge.Register();
				SimulatedSensors.Clear();
				SimulatedSensors.Add(First, -50, 80);
				SimulatedSensors.Add(Second, -55, 70);
			}
			m_start.Boot(platform);
			// Taps are ignored until the title screen has faded in.
			FramesUntil(() => !UICamera.eventHandlingDisabled, "the title screen to fade in");
			// Built before the profile is added, so the start flow's pages are in place when it
			// runs.
			m_page = Pages(sensorManagementScreen != null ? sensorManagementScreen() : null);
			SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna" }, string.Empty);
		}

		public static SensorManager Manager { get { return SensorManager.Instance; } }

		public static void FramesUntil(Func<bool> condition, string what)
		{
			// 60 seconds of wall time at most. Each step advances the game 0.02 seconds, and the
			// short sleep gives the sensor threads time to run.
			Stopwatch clock = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(60), "timed out waiting for " + what);
				EngineHost.Step(0.02f);
				System.Threading.Thread.Sleep(2);
			}
		}

		/// <summary>The sensors found nearby, waiting for the phone's scan.</summary>
		public List<string> Discovered()
		{
			// At least two, since a phone's scan may report sensors one at a time.
			FramesUntil(() => Manager.GetAllSensorInfo().Length >= 2, "discovery");
			return new List<SensorManager.SensorInfo>(Manager.GetAllSensorInfo()).ConvertAll(info => info.m_bluetoothUUID);
		}

		public void ConnectTwo()
		{
			List<string> found = Discovered();
			Manager.ConnectSensor(found[0]);
			Manager.ConnectSensor(found[1]);
			// NotCalibrated is only reached once both sensors are connected.
			FramesUntil(() => Manager.GetTrueStatus() == SensorManager.Status.NotCalibrated, "two connected sensors");
		}

		/// <summary>The calibration screen's steps: the player stands straight, on a phone then bends forward as it asks (no
		/// countdown there, so no stillness check; the Fake takes a part of its countdown). With the page, the player taps its
		/// start button (after a failure, its retry button first).</summary>
		public void Calibrate(CalibrateScreen page = null)
		{
			Manager.PrepareForCalibration();
			// The library's calibrator is reached by reflection through the facade.
			object calibrator = m_phone ? Get(Get(Manager.GetInterface(), "m_facade"), "Calibrator") : null;
			// The library gives up on a bend that comes too late (a busy machine); the player then tries again.
			for (int attempt = 0; !Manager.AreSensorsActiveAndCalibrated(false); attempt++)
			{
				// Gives up after five attempts.
				Assert.True(attempt < 5, "calibration");
				// The timer is read before starting; a different one afterwards shows the standing
				// pose was taken.
				object timer = m_phone ? Get(calibrator, "CalibrationTimer") : null;
				// A countdown of 0 on a phone, 1 on the desktop.
				if (page == null) Manager.PerformSensorCalibration(m_phone ? 0 : 1);
				else
				{
					if (attempt > 0) page.Retry();
					page.StartCalibration();
				}
				if (m_phone)
				{
					// Only once the library has taken the standing pose (its own thread; it then times the bend) may the
					// player bend: a bend that reaches the sensors first is calibrated as the standing pose.
					FramesUntil(() => Get(calibrator, "CalibrationTimer") != timer || Manager.GetTrueStatus() == SensorManager.Status.CalibrationFailed, "the standing pose");
					Bend(ExerciseManager.SensorType.Torso, ExerciseManager.SensorAxisType.Sagittal, 40f);
					Bend(ExerciseManager.SensorType.Torso, ExerciseManager.SensorAxisType.Sagittal, 0f);
				}
				FramesUntil(() => Manager.AreSensorsActiveAndCalibrated(false) || Manager.GetTrueStatus() == SensorManager.Status.CalibrationFailed, "calibration");
			}
		}

		/// <summary>Moves a body part to the angle (degrees) about the axis and waits until the game reads it.</summary>
		public void Bend(ExerciseManager.SensorType part, ExerciseManager.SensorAxisType axis, float degrees)
		{
			if (m_phone)
			{
				// The library's frame: x forward, y left, z up; a forward bend turns about y, a side bend about x, a twist about z.
				float half = degrees * Mathf.Deg2Rad / 2f, s = Mathf.Sin(half);
				string id = Manager.GetSensorInfo(part).m_bluetoothUUID;
				// A side bend turns about x with the opposite sign.
				float x = axis == ExerciseManager.SensorAxisType.Coronal ? -s : 0f, y = axis == ExerciseManager.SensorAxisType.Sagittal ? s : 0f, z = axis == ExerciseManager.SensorAxisType.Transverse ? s : 0f;
				if (Application.platform == RuntimePlatform.Android) SimulatedSensors.SetOrientation(id, Mathf.Cos(half), x, y, z);
				else sim_setOrientation(id, Mathf.Cos(half), x, y, z);
			}
			else
			{
				// The Fake's keyboard axes, scaled by its pretend range of motion (pelvis 20 degrees; trunk -10..60, 50, 30).
				bool torso = part == ExerciseManager.SensorType.Torso;
				// For example, a trunk bend of 30 gives -30 / 60 = -0.5; -8 gives 8 / 10 = 0.8; a
				// pelvis bend of 10 gives -0.5.
				float range = !torso ? 20f : axis == ExerciseManager.SensorAxisType.Sagittal ? (degrees >= 0f ? 60f : 10f) : axis == ExerciseManager.SensorAxisType.Coronal ? 50f : 30f;
				// The trunk's axes and the pelvis's forward bend run against the degrees; the
				// pelvis's other axes run with them.
				float sign = torso || axis == ExerciseManager.SensorAxisType.Sagittal ? -1f : 1f;
				Input.SetAxis("Sensor" + (torso ? "Torso" : "Pelvis") + axis, sign * degrees / range);
			}
			// Done once the read angle is within 0.5 degrees of the target.
			FramesUntil(() => Math.Abs(Manager.GetRawAngle(axis, part) - degrees) < 0.5f, "a move of " + degrees + " degrees");
		}

		/// <summary>The start-flow manager of the scene, whose pages (action lists) write which page shows on the label.</summary>
		static UILabel Pages(GameObject sensorManagementScreen)
		{
			GameObject flow = Object("StartupFlowManager", null, false);
			StartupFlowManager manager = flow.AddComponent<StartupFlowManager>();
			// One slot per start-flow position, all left empty.
			manager.m_startupActions = new GameObject[Enum.GetValues(typeof(Global.StartupFlowPosition)).Length];
			UILabel page = Object("Page", flow.transform).AddComponent<UILabel>();
			manager.m_actionsSensorManagement = Page(page, "sensors", sensorManagementScreen);
			manager.m_actionsCalibrationScreenOpenWithAttach = Page(page, "attach sensors");
			manager.m_actionsCalibrationScreenOpenNoAttach = Page(page, "calibrate");
			manager.m_actionsCalibrationScreenClose = Page(page, "calibration closed");
			manager.m_actionsRangeOfMotionOpen = Page(page, "range of motion");
			manager.m_actionsRangeOfMotionClose = Page(page, "range of motion closed");
			flow.SetActive(true);
			return page;
		}

		/// <summary>An action list that sets the label's text and, like the scene's, shows the page's object.</summary>
		public static GameObject Page(UILabel label, string text, GameObject show = null)
		{
			GameObject list = Object(text, label.transform.parent);
			ValedoHome.Actions.NGUILabelSetText setText = list.AddComponent<ValedoHome.Actions.NGUILabelSetText>();
			setText.m_label = label;
			setText.m_text = text;
			if (show != null) list.AddComponent<ShowObject>().m_object = show;
			return list;
		}

		public void Dispose()
		{
			// Zeroing the axes keeps the next test from starting bent.
			foreach (string axis in new[] { "SensorTorsoSagittal", "SensorTorsoCoronal", "SensorTorsoTransverse", "SensorPelvisSagittal", "SensorPelvisCoronal", "SensorPelvisTransverse" }) Input.SetAxis(axis, 0f);
			m_start.Dispose();
			SimulatedSensors.Clear();
		}
	}

	// Stands in for the scene's object-activation action (from an asset package that is not in the project).
	public class ShowObject : ValedoHome.Actions.BaseAction
	{
		public GameObject m_object;

		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			m_object.SetActive(true);
			return 0f;
		}
	}
}
