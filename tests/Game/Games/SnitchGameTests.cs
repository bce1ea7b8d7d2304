using System.Collections.Generic;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;
using static Valedo.Tests.Game.Games.MiniGameScene;

namespace Valedo.Tests.Game.Games
{
	// The "In-Game-Snitch" scene: the session controller, the robot (top and bottom halves with six runes), the fixed cursor
	// in front of it, the rune display of the HUD and the twist game manager joining them.
	sealed class SnitchScene
	{
		public GameplayManagerGeneric m_gameplay;
		public GameModeManagerTwist m_manager;
		public SnitchControls m_snitch;
		public RuneDisplay m_display;
		public SnitchCursor m_cursor;

		static MeshRenderer Renderer(string name, Transform parent)
		{
			MeshRenderer renderer = With<MeshRenderer>(name, parent);
			// Each renderer gets its own material, so setting one rune's glow colour leaves the
			// others unchanged.
			renderer.material = new Material(Shader.Find("Glow"));
			return renderer;
		}

		public SnitchScene()
		{
			GameObject root = Object("Scene", null, false);
			m_gameplay = Session(root.transform);

			m_snitch = With<SnitchControls>("Snitch", root.transform);
			m_snitch.m_core = Object("Core", m_snitch.transform);
			m_snitch.m_top = Object("Top", m_snitch.m_core.transform);
			m_snitch.m_bottom = Object("Bottom", m_snitch.transform);
			m_snitch.m_mouth = new[] { Object("Happy", m_snitch.transform), Object("Neutral", m_snitch.transform), Object("Sad", m_snitch.transform) };
			m_snitch.m_blink = Object("Blink", m_snitch.transform);

			// The cursor's target sits on the robot's surface facing the player once the game turns the cursor into place
			m_cursor = With<SnitchCursor>("Cursor", m_snitch.transform);
			m_cursor.m_target = Object("CursorTarget", m_cursor.transform);
			// The cursor target is one unit up and each rune target one unit back. The game turns
			// these toward each other when it checks a match.
			m_cursor.m_target.transform.localPosition = new Vector3(0f, 1f, 0f);
			m_cursor.m_glow = Renderer("CursorGlow", m_cursor.transform);

			m_display = With<RuneDisplay>("RuneDisplay", root.transform);
			// One HUD slot for each of the six runes.
			m_display.m_sprites = new UISprite[6];
			for (int i = 0; i < 6; i++)
				m_display.m_sprites[i] = With<UISprite>("Rune", Object("Slot" + i, m_display.transform).transform);

			m_manager = With<GameModeManagerTwist>("GameModeManager", root.transform);
			m_manager.m_gameplayManager = m_gameplay;
			m_manager.m_snitch = m_snitch;
			m_manager.m_cursor = m_cursor;
			m_manager.m_runeDisplay = m_display;
			m_manager.m_soundOverRune = With<AudioEmitter>("SoundOverRune", root.transform);
			m_manager.m_runeNames = new[] { "sun", "moon", "star", "tree", "wave", "fire" };
			for (int i = 0; i < 6; i++)
			{
				SnitchRune rune = With<SnitchRune>("Rune" + i, m_snitch.transform);
				rune.m_target = Object("Target", rune.transform);
				rune.m_target.transform.localPosition = new Vector3(0f, 0f, -1f);
				rune.m_render = Renderer("Render", rune.transform);
				rune.m_glowRender = Renderer("Glow", rune.transform);
				// The manager's rune and colour arrays are filled by index, so they must already
				// hold six entries. Colour shade i/6 keeps the runes apart.
				m_manager.m_runes[i] = rune;
				m_manager.m_runeColors[i] = new Color(1f, i / 6f, 0f, 1f);
				m_manager.m_runeColorsHighlight[i] = new Color(1f, 1f, i / 6f, 1f);
			}
			root.SetActive(true);
		}

		/// <summary>The rune glowing now, -1 for none.</summary>
		public int Glowing()
		{
			// Takes the first rune with a visible glow, so when several glow the lowest index
			// wins.
			for (int i = 0; i < 6; i++)
				if (m_manager.m_runes[i].m_glowRender.material.GetColor("_Color").a > 0f) return i;
			return -1;
		}

		/// <summary>
		/// Counts the active HUD sprites, the runes matched so far this round.
		/// </summary>
		public int RunesShownOnHud()
		{
			int shown = 0;
			foreach (UISprite sprite in m_display.m_sprites)
				if (sprite.gameObject.activeSelf) shown++;
			return shown;
		}

		/// <summary>
		/// Euler angles come back in 0..360. For example 350 becomes -10, so a small turn either
		/// way stays small.
		/// </summary>
		static float Signed(float degrees) { return degrees > 180f ? degrees - 360f : degrees; }

		/// <summary>
		/// The player twists the trunk (top half) or the pelvis (bottom half) to turn the rune back under the cursor
		/// (desktop: the axes scale to the range of motion, 50 degrees on the top half and 30 on the bottom).
		/// </summary>
		public void TurnToCursor(SnitchRune rune)
		{
			// For example, a top rune at x = 25° gives a torso sagittal of 0.5. The coronal sign
			// is flipped on the torso but not on the pelvis.
			float a = Signed(rune.transform.localEulerAngles.x), b = Signed(rune.transform.localEulerAngles.y);
			// The half is known only from the rune's parent: runes under m_top belong to the
			// trunk, all others to the pelvis.
			bool top = rune.transform.parent == m_snitch.m_top.transform;
			Input.SetAxis("SensorTorsoSagittal", top ? a / 50f : 0f);
			Input.SetAxis("SensorTorsoCoronal", top ? -b / 50f : 0f);
			Input.SetAxis("SensorPelvisSagittal", top ? 0f : a / 30f);
			Input.SetAxis("SensorPelvisCoronal", top ? 0f : b / 30f);
		}

		public static void Straighten()
		{
			// Zeroes every axis TurnToCursor sets, so no turn carries over into the next frame or
			// the next test.
			foreach (string axis in new[] { "SensorTorsoSagittal", "SensorTorsoCoronal", "SensorPelvisSagittal", "SensorPelvisCoronal" })
				Input.SetAxis(axis, 0f);
		}
	}

	[Collection("EngineHost")]
	public class SnitchGameTests
	{
		static SnitchScene Start(StartScene start)
		{
			start.Boot();
			SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
			ExerciseManager.Instance.CurrentExerciseMode = ExerciseManager.ExerciseMode.SpecialSnitchGame4;
			ExerciseManager.Instance.CurrentExerciseLengthMinutes = 1;
			SaveGameManager.Instance.StartNewSessionGame();
			// The range-of-motion test saved a range wider than the desktop input, so the input spans the player's range
			var rom = new RangeOfMotion { m_maxAngles = new SerializableVector3(90f, 90f, 90f), m_minAngles = new SerializableVector3(-90f, -90f, -90f) };
			// The same range is saved for both pelvis and torso.
			SensorManager.Instance.SaveROM(rom, rom);
			return new SnitchScene();
		}

		[Fact]
		public void ThePlayerRemembersTheShownRunesAndTwistsEachUnderTheCursorInTurn()
		{
			using (var start = new StartScene())
			{
				SnitchScene scene = Start(start);
				SaveSessionGame game = SaveGameManager.Instance.CurrentSessionGame;
				var remembered = new List<int>();
				int rounds = 0, lastShown = 0;
				try
				{
					// Each frame the player watches the robot: a new glowing rune is the next of the pattern; once the robot
					// can be moved, the next rune to match (the HUD shows those matched) is turned under the cursor.
					FramesUntil(scene.m_gameplay.HasGameFinished, "the end of the game", 0.05f, () =>
					{
						int glowing = scene.Glowing();
						// No glow means the pattern is over. Clearing the list lets the next
						// round's pattern start fresh.
						if (glowing < 0) remembered.Clear();
						else if (remembered.Count == 0 || remembered[remembered.Count - 1] != glowing) remembered.Add(glowing);

						int shown = scene.RunesShownOnHud();
						// The HUD falling from two runes to none marks a finished round;
						// difficulty 1 shows two runes per round.
						if (shown == 0 && lastShown == 2) rounds++;
						lastShown = shown;
						// remembered[shown] is the next rune still to match. Straightening between
						// matches stops a turn from overshooting.
						if (!scene.m_snitch.m_blockMovement && shown < remembered.Count) scene.TurnToCursor(scene.m_manager.m_runes[remembered[shown]]);
						else SnitchScene.Straighten();
					});
				}
				finally
				{
					SnitchScene.Straighten();
				}

				// Difficulty 1: two runes a round, each held two seconds; every matched rune scores
				Assert.True(rounds >= 3, "rounds played: " + rounds);
				// 20 per round is two runes at 10 each, the score per rune the next test checks.
				Assert.True(game.m_score >= (uint)(rounds * 20), "score " + game.m_score);
				Assert.Equal(SaveSessionGame.EndReason.Complete, game.m_endReason);
			}
		}

		[Fact]
		public void HoldingTheSecondRuneFirstMatchesNothingUntilTheFirstIsTurnedUnderTheCursor()
		{
			using (var start = new StartScene())
			{
				SnitchScene scene = Start(start);
				var remembered = new List<int>();
				try
				{
					// Movement is unblocked only after the whole pattern has been shown, so both
					// runes are remembered by then.
					FramesUntil(() => !scene.m_snitch.m_blockMovement, "the robot to be free to move", 0.05f, () =>
					{
						int glowing = scene.Glowing();
						if (glowing < 0) remembered.Clear();
						else if (remembered.Count == 0 || remembered[remembered.Count - 1] != glowing) remembered.Add(glowing);
					});
					Assert.Equal(2, remembered.Count);

					// Three times the hold time on the wrong rune: nothing matches
					for (int i = 0; i < 120; i++) { scene.TurnToCursor(scene.m_manager.m_runes[remembered[1]]); EngineHost.Step(0.05f); }
					Assert.Equal(0, scene.RunesShownOnHud());
					Assert.Equal(0u, SaveGameManager.Instance.CurrentSessionGame.m_score);

					FramesUntil(() => scene.RunesShownOnHud() == 1, "the first rune matched", 0.05f, () => scene.TurnToCursor(scene.m_manager.m_runes[remembered[0]]));
					Assert.Equal(scene.m_manager.m_runeNames[remembered[0]], scene.m_display.m_sprites[0].spriteName);
					// One matched rune scores 10.
					Assert.Equal(10u, SaveGameManager.Instance.CurrentSessionGame.m_score);
				}
				finally
				{
					SnitchScene.Straighten();
				}
			}
		}
	}
}
