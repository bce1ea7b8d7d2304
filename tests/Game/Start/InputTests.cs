using System;
using System.Diagnostics;
using com.com.belletro;
using UnityEngine;
using ValedoHome;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Start
{
	[Collection("EngineHost")]
	public class InputTests
	{
		/// <summary>
		/// Two simulated sensor ids: one to discover, connect and later remove.
		/// </summary>
		const string First = "D4:CA:6E:00:02:01", Second = "D4:CA:6E:00:02:02";

		// Bends the sensor forward by the given degrees and waits until the game reads it.
		static void Bend(SensorManager sensors, string id, float degrees)
		{
			// Cos and sin of half the angle are the two nonzero parts of a unit quaternion for a
			// turn about one axis; 40 degrees gives 0.940 and 0.342.
			float half = degrees * Mathf.Deg2Rad / 2f;
			SimulatedSensors.SetOrientation(id, Mathf.Cos(half), 0f, Mathf.Sin(half), 0f);
			// Waits until the reading is within 0.5 degree, since it reaches the game over several
			// frames.
			Sensors.SensorScene.FramesUntil(() => Math.Abs(sensors.GetRawAngle(ExerciseManager.SensorAxisType.Sagittal, ExerciseManager.SensorType.Torso) - degrees) < 0.5f, "a bend of " + degrees);
		}

		[Fact]
		public void OnAPhoneInputComesFromTiltUntilTwoSensorsAreCalibrated()
		{
			// Registered and filled before Boot, so the game discovers exactly these two sensors.
			AndroidSensorApi.Register();
			SimulatedSensors.Clear();
			SimulatedSensors.Add(First, 30, 80);
			SimulatedSensors.Add(Second, 25, 70);
			using (var scene = new StartScene())
			{
				try
				{
					scene.Boot(RuntimePlatform.Android);
					var axis = new ExerciseManager.SensorInputAxis { m_sensorType = ExerciseManager.SensorType.Torso, m_sensorAxis = ExerciseManager.SensorAxisType.Sagittal };
					Input.acceleration = new Vector3(0.25f, 0f, 0f);
					Frames(1);
					// Phone tilt is scaled by two: an acceleration x of 0.25 reads as 0.5, and
					// -0.25 reads as -0.5.
					Assert.Equal(0.5f, InputManager.Instance.GetX(axis), 3);

					// Put on the sensors and calibrate: stand straight, then bend forward, as the calibration screen asks.
					SensorManager sensors = SensorManager.Instance;
					Sensors.SensorScene.FramesUntil(() => sensors.GetAllSensorInfo().Length == 2, "discovery");
					sensors.ConnectSensor(First);
					sensors.ConnectSensor(Second);
					Sensors.SensorScene.FramesUntil(() => sensors.GetTrueStatus() == SensorManager.Status.NotCalibrated, "two connected sensors");
					string torso = sensors.GetSensorInfo(ExerciseManager.SensorType.Torso).m_bluetoothUUID;
					sensors.OpenCalibrateScreen(false, false);
					// The library gives up on a bend that comes too late (a busy machine); the player then tries again.
					for (int attempt = 0; !sensors.AreSensorsActiveAndCalibrated(true); attempt++)
					{
						// Stops after five attempts, so a calibration that never succeeds fails
						// the test instead of hanging it.
						Assert.True(attempt < 5, "calibration");
						Bend(sensors, torso, 0);
						sensors.PerformSensorCalibration(0);
						Bend(sensors, torso, 40);
						Sensors.SensorScene.FramesUntil(() => sensors.AreSensorsActiveAndCalibrated(true) || sensors.GetTrueStatus() == SensorManager.Status.CalibrationFailed, "calibration");
					}
					// The range of motion screen saves the player's range: 60 degrees every way.
					var rom = new RangeOfMotion { m_minAngles = new SerializableVector3(-60f, -60f, -60f), m_maxAngles = new SerializableVector3(60f, 60f, 60f) };
					sensors.SaveROM(rom, rom);
					Bend(sensors, torso, 0);
					float upright = float.NaN;
					// NaN makes the first comparison false, so at least two readings are taken;
					// the wait ends when two readings in a row differ by under 1e-4.
					Sensors.SensorScene.FramesUntil(() => Math.Abs(upright - (upright = InputManager.Instance.GetX(axis))) < 1e-4f, "the input to settle");

					// Now tilting the phone does nothing, bending forward moves the input.
					Input.acceleration = new Vector3(-0.25f, 0f, 0f);
					Frames(1);
					// With both sensors calibrated, the opposite tilt leaves the input where it
					// was.
					Assert.Equal(upright, InputManager.Instance.GetX(axis), 3);
					Bend(sensors, torso, 30);
					Sensors.SensorScene.FramesUntil(() => InputManager.Instance.GetX(axis) > upright + 0.2f, "the input to follow the bend");

					// Taking a sensor off goes back to tilting.
					sensors.DisconnectSensor(First);
					Sensors.SensorScene.FramesUntil(() => !sensors.AreTwoSensorsConnected(), "a sensor removed");
					// One more frame so the input switches back to tilt.
					Frames(1);
					Assert.Equal(-0.5f, InputManager.Instance.GetX(axis), 3);
				}
				finally
				{
					// Cleared even when the test fails, so later tests never discover these
					// sensors.
					SimulatedSensors.Clear();
				}
			}
		}

		[Fact]
		public void TheScreenStaysAwakeWhilePlayingAndSleepsAgainAfterAPause()
		{
			using (var scene = new StartScene())
			{
				// Starts from a known value, and the end of the test sets it back.
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
				scene.Boot();
				SensorManager sensors = SensorManager.Instance;

				sensors.StartGame(ExerciseManager.Instance.CurrentExerciseMode, 1);
				Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);

				// Paused, the screen may sleep again, but only after a while.
				sensors.SetGamePaused(true);
				// With 0.1 s frames, 6 s of pause keeps the screen awake and 18 s lets it sleep,
				// so the delay lies between the two.
				Frames(60, 0.1f);
				Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
				Frames(120, 0.1f);
				Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);

				sensors.SetGamePaused(false);
				Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
		}
	}
}
