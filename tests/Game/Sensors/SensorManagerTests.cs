/*
 * Runs the SensorManager on the Android platform against simulated sensors, starting from an empty
 * save directory. It waits for discovery, connects both sensors and waits for the not-calibrated
 * status, then turns one simulated sensor and checks the raw angles and orientation the manager
 * reports. The engine, the simulated sensor list, the platform and the temporary directory are set
 * up before the try block and undone in the finally block, because the tests of the EngineHost
 * collection share one engine.
 */
using System;
using System.Diagnostics;
using com.com.belletro;
using UnityEngine;
using ValedoHome;
using Xunit;

namespace Valedo.Tests.Game.Sensors
{
	/// <summary>
	/// Tests in one xUnit collection run one after another, so the static platform and path changed
	/// here are not seen by a test running at the same time.
	/// </summary>
	[Collection("EngineHost")]
	public class SensorManagerTests
	{
		const string First = "D4:CA:6E:00:01:01", Second = "D4:CA:6E:00:01:02";

		[Fact]
		public void OnAndroidTheSensorManagerConnectsTwoSensorsAndFollowsTheirOrientation()
		{
			EngineHost.Reset();
			RuntimePlatform platform = Application.platform;
			Application.platform = RuntimePlatform.Android;
			// A first start: no sensors remembered from an earlier run.
			Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "valedo-sensors-" + Guid.NewGuid().ToString("N"));
			AndroidSensorApi.Register();
			SimulatedSensors.Clear();
			SimulatedSensors.Add(First, 30, 80);
			SimulatedSensors.Add(Second, 25, 70);
			try
			{
				// As the "Global Initialisation" scene holds them.
				new GameObject("SaveGameManager").AddComponent<SaveGameManager>();
				SensorManager sensorManager = new GameObject("SensorManager").AddComponent<SensorManager>();

				// The scan finds both; the player picks them on the sensor management screen.
				SensorScene.FramesUntil(() => sensorManager.GetAllSensorInfo().Length == 2, "discovery");
				Assert.True(sensorManager.ConnectSensor(First));
				Assert.True(sensorManager.ConnectSensor(Second));
				SensorScene.FramesUntil(sensorManager.AreTwoSensorsConnected, "two connected sensors");
				SensorScene.FramesUntil(() => sensorManager.GetTrueStatus() == SensorManager.Status.NotCalibrated, "status");

				// Bend the torso sensor 30 degrees forward (about the body's left axis).
				string torso = sensorManager.GetSensorInfo(ExerciseManager.SensorType.Torso).m_bluetoothUUID;
				// A 30 degree turn has a half angle of 15 degrees, so w = cos 15° ≈ 0.966 and the
				// y part is sin 15° ≈ 0.259, with x and z zero: a turn about y.
				float half = 15f * Mathf.Deg2Rad;
				SimulatedSensors.SetOrientation(torso, Mathf.Cos(half), 0f, Mathf.Sin(half), 0f);
				SensorScene.FramesUntil(() => Math.Abs(sensorManager.GetRawAngle(ExerciseManager.SensorAxisType.Sagittal, ExerciseManager.SensorType.Torso) - 30f) < 0.1f, "torso flexion");

				// The pelvis sensor was not turned, so it stays near 0, and the expected
				// differential of -30 equals the pelvis's 0 minus the torso's 30.
				Assert.Equal(0f, sensorManager.GetRawAngle(ExerciseManager.SensorAxisType.Sagittal, ExerciseManager.SensorType.Pelvis), 3);
				Assert.Equal(-30f, sensorManager.GetRawAngle(ExerciseManager.SensorAxisType.Sagittal, ExerciseManager.SensorType.Differential), 1);
				Quaternion orientation = sensorManager.GetSensorOrientation(ExerciseManager.SensorType.Torso);
				// After the 30 degree turn, the forward axis tips to y = -sin 30° = -0.5 and z =
				// cos 30° ≈ 0.866.
				Vector3 forward = orientation * Vector3.forward;
				Assert.Equal(-0.5f, forward.y, 3);
				Assert.Equal(Mathf.Cos(30f * Mathf.Deg2Rad), forward.z, 3);
			}
			finally
			{
				EngineHost.Reset();
				SimulatedSensors.Clear();
				Application.platform = platform;
				System.IO.Directory.Delete(Application.persistentDataPath, true);
			}
		}
	}
}
