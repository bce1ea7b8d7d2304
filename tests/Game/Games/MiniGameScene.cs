/*
 * Each helper builds on GameScene.Object: With adds one component to a new object, Session wires
 * the generic gameplay manager's HUD, and FramesUntil steps the engine until a condition holds.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using ValedoHome;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Games
{
	// What the mini-game scenes share: the game session controller with its HUD, and frame stepping until a condition holds.
	static class MiniGameScene
	{
		public static T With<T>(string name, Transform parent = null) where T : Component { return Object(name, parent).AddComponent<T>(); }

		public static GameplayManagerGeneric Session(Transform root)
		{
			GameplayManagerGeneric gameplay = With<GameplayManagerGeneric>("GameplayManagerGeneric", root);
			gameplay.m_labelGameCombo = With<UILabel>("Combo", root);
			gameplay.m_labelGameScore = With<UILabel>("Score", root);
			gameplay.m_spriteComboGuageFill = With<UISprite>("ComboFill", root);
			gameplay.m_comboGuageColors = new Color[0];
			return gameplay;
		}

		public static void FramesUntil(Func<bool> condition, string what, float seconds = 0.05f, Action eachFrame = null)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!condition())
			{
				// The 60 s limit is wall-clock time, not game time. The condition is checked
				// before every step, so one that already holds steps no frame, and eachFrame runs
				// just before each step.
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(60), "timed out waiting for " + what);
				if (eachFrame != null) eachFrame();
				EngineHost.Step(seconds);
			}
		}
	}
}
