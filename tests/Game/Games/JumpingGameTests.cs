using System;
using System.Diagnostics;
using com.com.belletro;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Games
{
	[Collection("EngineHost")]
	public class JumpingGameTests
	{
		const string First = "D4:CA:6E:00:03:01", Second = "D4:CA:6E:00:03:02";

		// Polls with a short real pause: the squat recogniser reads the sensor on its own thread.
		static void FramesUntil(Func<bool> condition, string what)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "timed out waiting for " + what);
				EngineHost.Step(0.02f);
				System.Threading.Thread.Sleep(5);
			}
		}

		[Fact]
		public void OnAPhoneASquatOfThePelvisSensorIsAJumpDownThenUpOnceTheGameIsPlaying()
		{
			AndroidSensorApi.Register();
			SimulatedSensors.Clear();
			SimulatedSensors.Add(First, 30, 80);
			SimulatedSensors.Add(Second, 25, 70);
			using (var scene = new StartScene())
			{
				try
				{
					scene.Boot(RuntimePlatform.Android);
					SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
					SensorManager sensors = SensorManager.Instance;
					FramesUntil(() => sensors.GetAllSensorInfo().Length == 2, "discovery");
					sensors.ConnectSensor(First);
					sensors.ConnectSensor(Second);
					FramesUntil(() => sensors.GetTrueStatus() == SensorManager.Status.NotCalibrated, "two connected sensors");
					sensors.OpenCalibrateScreen(false, false);
					sensors.PerformSensorCalibration(0);
					string torso = sensors.GetSensorInfo(ExerciseManager.SensorType.Torso).m_bluetoothUUID;
					string pelvis = sensors.GetSensorInfo(ExerciseManager.SensorType.Pelvis).m_bluetoothUUID;
					for (int degrees = 5; degrees <= 60; degrees += 5)
					{
						float half = degrees * Mathf.Deg2Rad / 2f;
						SimulatedSensors.SetOrientation(torso, Mathf.Cos(half), 0f, Mathf.Sin(half), 0f);
						Frames(10);
					}
					FramesUntil(() => sensors.AreSensorsActiveAndCalibrated(true), "calibration");
					SimulatedSensors.SetOrientation(torso, 1f, 0f, 0f, 0f);

					// Sinking before the game plays is no jump
					SimulatedSensors.SetVelocity(pelvis, 0f, 0f, -1.5f);
					Frames(30);
					Assert.False(InputManager.Instance.GetJumpDetected(false));
					SimulatedSensors.SetVelocity(pelvis, 0f, 0f, 0f);

					// The mini-squat game starts and plays: going down, then coming up, each reads as a jump once
					// (the exercise tables name the movement as the sensor library's rules do)
					ExerciseManager exercises = ExerciseManager.Instance;
					exercises.CurrentExerciseMode = ExerciseManager.ExerciseMode.SpecialMiniSquatStable1;
					exercises.CurrentVillageGroupData().m_sensorMovementName = "Special";
					exercises.CurrentExerciseGroupData().m_sensorSubMovementName = "SpecialMiniSquat";
					exercises.CurrentExerciseModeData().m_sensorMovementMode = "SpecialMiniSquatStable1";
					sensors.StartGame(exercises.CurrentExerciseMode, 1);
					sensors.SetGameGameplayActive(true);
					Frames(10);
					SimulatedSensors.SetVelocity(pelvis, 0f, 0f, -1.5f);
					FramesUntil(() => InputManager.Instance.GetJumpDetected(false), "the squat down");
					Assert.False(InputManager.Instance.GetJumpDetected(true));
					SimulatedSensors.SetVelocity(pelvis, 0f, 0f, 0f);
					FramesUntil(() => !InputManager.Instance.GetJumpDetected(false), "the frame after");
					SimulatedSensors.SetVelocity(pelvis, 0f, 0f, 1.5f);
					FramesUntil(() => InputManager.Instance.GetJumpDetected(true), "the squat up");
				}
				finally
				{
					SimulatedSensors.Clear();
				}
			}
		}
	}
}
