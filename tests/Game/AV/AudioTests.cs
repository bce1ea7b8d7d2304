/*
 * Checks the game's audio components by running them in the engine host and finding the
 * AudioObjects they spawn by name. One test boots the start scene to check that profile volumes
 * are applied on start and saved from the settings sliders. The others build components by hand,
 * set private fields through GameScene.Set, and reset the engine host before and after so their
 * objects don't leak into the next test. CategoryVolume reads the controller's private volume
 * table to see what was applied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;

namespace Valedo.Tests.Game.AV
{
	/// <summary>
	/// xUnit does not run tests of the same collection in parallel, which matters here because all
	/// of them share the engine host's global state.
	/// </summary>
	[Collection("EngineHost")]
	public class AudioTests
	{
		// The sounds playing now, by audio ID (each plays on its own AudioObject).
		internal static List<AudioObject> Playing(string audioID)
		{
			// Matches on the name "AudioObject:" followed by the ID and returns an empty list when
			// nothing matches.
			var found = new List<AudioObject>();
			foreach (AudioObject o in UnityEngine.Object.FindObjectsOfType<AudioObject>())
				if (o.name == "AudioObject:" + audioID) found.Add(o);
			return found;
		}

		static float CategoryVolume(string category)
		{
			// Reads the controller's private per-category volume table through reflection; an
			// unknown category throws KeyNotFoundException.
			var volumes = (Dictionary<string, float>)GameScene.Get(AudioController.Instance, "m_categoryVolumes");
			return volumes[category];
		}

		/// <summary>
		/// A curve from 0 to 1, so the fader's input maps straight to volume.
		/// </summary>
		static AnimationCurve Linear() { return AnimationCurve.Linear(0f, 0f, 1f, 1f); }

		[Fact]
		public void VolumeSettingsOfTheProfileAreAppliedOnStartAndTheSlidersSaveThem()
		{
			using (var scene = new StartScene())
			{
				// The first boot creates and commits a profile with music at 0.3 and SFX at 0.6,
				// and two frames pass before the second boot reads it back.
				scene.Boot();
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_dateOfBirth = new DateTime(1970, 5, 17), m_validated = true }, string.Empty);
				SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_musicVol = 0.3f;
				SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_sfxVol = 0.6f;
				SaveGameManager.Instance.CommitSaveGame();
				GameScene.Frames(2);

				// Booting again is expected to apply the saved volumes to the controller's
				// categories.
				scene.Boot();
				Assert.True(AudioController.Instance.PlayWithZeroVolume);
				Assert.Equal(0.3f, CategoryVolume("Music"));
				Assert.Equal(0.6f, CategoryVolume("SFX"));

				// The settings screen: a music and an SFX slider.
				GameObject screen = GameScene.Object("Settings", null, false);
				// Builds a settings screen by hand: slider 0 drives music and slider 1 drives SFX,
				// each through OnVolumeChanged on its own AudioVolumeSlider.
				var sliders = new UISlider[2];
				for (int i = 0; i < 2; i++)
				{
					GameObject go = GameScene.Object(i == 0 ? "Music" : "SFX", screen.transform);
					sliders[i] = go.AddComponent<UISlider>();
					AudioVolumeSlider volume = go.AddComponent<AudioVolumeSlider>();
					volume.m_isMusic = i == 0;
					sliders[i].onChange.Add(new EventDelegate(volume.OnVolumeChanged));
				}
				// On activation the sliders are expected to show the saved 0.3 and 0.6.
				screen.SetActive(true);
				Assert.Equal(0.3f, sliders[0].value);
				Assert.Equal(0.6f, sliders[1].value);

				GameScene.Frames(1);
				// Each slider change sets its category volume at once and plays one preview sound:
				// music_volume_change for music and shaman_button for SFX.
				sliders[0].value = 0.8f;
				Assert.Equal(0.8f, CategoryVolume("Music"));
				Assert.Single(Playing("music_volume_change"));
				sliders[1].value = 0.1f;
				Assert.Equal(0.1f, CategoryVolume("SFX"));
				Assert.Single(Playing("shaman_button"));

				// Closing the screen is expected to log the new volumes and save them, so the next
				// boot shows 0.8 for music and 0.1 for SFX.
				screen.SetActive(false);
				GameScene.Frames(2);
				Assert.True(scene.Logged("Settings / Volume / music 0.8 sfx 0.1"));
				scene.Boot();
				Assert.Equal(0.8f, SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_musicVol);
				Assert.Equal(0.1f, CategoryVolume("SFX"));
			}
		}

		[Fact]
		public void MusicManagerCrossFadesToANewTuneOnlyWhenItChanges()
		{
			EngineHost.Reset();
			MusicManager music = GameScene.Object("Music").AddComponent<MusicManager>();
			// A fade time of 0 starts the intro right away, so its object can be looked up on the
			// next line.
			music.FadeToMusic("music_intro", 0f);
			AudioObject intro = Playing("music_intro")[0];

			// A new tune stores the 6 second cross-fade on the controller; after two frames the
			// intro object has been destroyed, which Unity's overloaded == reports as null.
			music.FadeToMusic("music_game", 6f);
			Assert.Equal(6f, AudioController.Instance.musicCrossFadeTime);
			GameScene.Frames(2);
			Assert.True(intro == null);
			AudioObject game = Playing("music_game")[0];
			Assert.True(game.GetComponent<AudioSource>().loop);

			// Asking for the tune that is already playing changes nothing: the same object
			// survives and the fade time stays 6 instead of becoming 1.
			music.FadeToMusic("music_game", 1f);
			GameScene.Frames(1);
			Assert.True(game != null);
			Assert.Equal(6f, AudioController.Instance.musicCrossFadeTime);

			// Null stops the music; asking for the same tune afterwards starts exactly one new
			// instance.
			music.FadeToMusic(null, 1f);
			GameScene.Frames(1);
			Assert.True(game == null);
			music.FadeToMusic("music_game", 1f);
			Assert.Single(Playing("music_game"));
			EngineHost.Reset();
		}

		[Fact]
		public void EmittersFollowTheirCurvesAndTheCrossFaderGivesTheRestToTheSecondSound()
		{
			EngineHost.Reset();
			// Makes sure the game is not paused before the emitters start.
			Global.Pause(false, true);
			GameScene.Object("AudioController").AddComponent<AudioController>();
			// Created inactive so every field is set before the components are enabled.
			GameObject ambience = GameScene.Object("Ambience", null, false);
			GameScene.Set(ambience.AddComponent<AudioEmitter>(), "m_soundEffect", "amb_high");
			GameObject low = GameScene.Object("Low", ambience.transform);
			GameScene.Set(low.AddComponent<AudioEmitter>(), "m_soundEffect", "amb_low");
			AudioCrossFader fader = ambience.AddComponent<AudioCrossFader>();
			GameScene.Set(fader, "m_volumeCurve", Linear());
			GameScene.Set(fader, "m_interpolateSpeed", 5f);
			// The child emitter's sound is the one the fader hands the remaining volume to.
			GameScene.Set(fader, "m_crossFadeEmitter", low.GetComponent<AudioEmitter>());
			AudioCurveBasedPitch pitch = ambience.AddComponent<AudioCurveBasedPitch>();
			// With this curve an input of 1 is expected to give a pitch near 2 and an input of 0 a
			// pitch near 1, as the assertions below check.
			GameScene.Set(pitch, "m_pitchCurve", AnimationCurve.Linear(0f, 0f, 1f, 12f));
			GameScene.Set(pitch, "m_interpolateSpeed", 5f);
			ambience.SetActive(true);

			// Height 1 (PlayerEffects): the high ambience fades up and rises an octave, the low one fades out.
			for (int i = 0; i < 100; i++) { fader.SetVolumeParameter(1f); pitch.SetPitchParameter(1f); GameScene.Frames(1); }
			AudioObject high = Playing("amb_high")[0];
			Assert.InRange(high.volumeItem, 0.95f, 1f);
			Assert.InRange(high.pitch, 1.9f, 2f);
			Assert.InRange(Playing("amb_low")[0].volumeItem, 0f, 0.05f);

			// Paused: the curves hold and no sound plays; resumed, they follow the new input again.
			Global.Pause(true, true);
			GameScene.Frames(3);
			Assert.Empty(Playing("amb_high"));
			Global.Pause(false, true);
			for (int i = 0; i < 100; i++) { fader.SetVolumeParameter(0f); pitch.SetPitchParameter(0f); GameScene.Frames(1); }
			Assert.InRange(Playing("amb_high")[0].volumeItem, 0f, 0.05f);
			Assert.InRange(Playing("amb_high")[0].pitch, 1f, 1.05f);
			Assert.InRange(Playing("amb_low")[0].volumeItem, 0.95f, 1f);

			// Replacing the cross-fade sound is expected to start amb_cave and stop amb_low within
			// one frame.
			fader.SetCrossFadeSound("amb_cave");
			GameScene.Frames(1);
			Assert.Single(Playing("amb_cave"));
			Assert.Empty(Playing("amb_low"));
			EngineHost.Reset();
		}

		[Fact]
		public void TriggersPlayOnEnableOnDisableAndOnComingIntoRangeUntilTheSceneUnloads()
		{
			EngineHost.Reset();
			// Tagged as the main camera; in this test it is the listener position that the
			// proximity trigger measures against.
			GameObject cameraObject = GameScene.Object("Camera");
			cameraObject.AddComponent<Camera>();
			cameraObject.tag = "MainCamera";
			// The door's first trigger keeps its default type, which the test expects to play on
			// enable. Its sound is parented under the door, while the disable sound ends up with
			// no parent.
			GameObject door = GameScene.Object("Door", null, false);
			AudioTrigger onEnable = door.AddComponent<AudioTrigger>();
			GameScene.Set(onEnable, "m_triggerSound", "door_open");
			AudioTrigger onDisable = door.AddComponent<AudioTrigger>();
			GameScene.Set(onDisable, "m_triggerType", AudioTrigger.TriggerType.OnDisable);
			GameScene.Set(onDisable, "m_triggerSound", "door_close");
			door.SetActive(true);
			Assert.Equal(door.transform, Playing("door_open")[0].transform.parent);
			door.SetActive(false);
			Assert.Null(Playing("door_close")[0].transform.parent);

			GameObject river = GameScene.Object("River", null, false);
			river.transform.position = new Vector3(0f, 0f, 20f);
			AudioTrigger near = river.AddComponent<AudioTrigger>();
			GameScene.Set(near, "m_triggerType", AudioTrigger.TriggerType.OnProximity);
			GameScene.Set(near, "m_triggerSound", "river");
			river.SetActive(true);
			// The camera walks up to the river, back, and up again: a sound each time it comes within range (5).
			var played = new List<int>();
			for (int i = 0; i < 60; i++)
			{
				cameraObject.transform.position = new Vector3(0f, 0f, i < 20 ? i : i < 40 ? 40 - i : i - 40);
				GameScene.Frames(1);
				if (Playing("river").Count > 0) played.Add(i);
			}
			Assert.Equal(new List<int> { 15, 55 }, played);

			// After the scene-unload callbacks have run, moving the camera in and out of range is
			// expected to play nothing.
			Global.m_onSceneUnloadCallbacks();
			for (int i = 0; i < 10; i++) { cameraObject.transform.position = new Vector3(0f, 0f, 20f * (i % 2)); GameScene.Frames(1); }
			Assert.Empty(Playing("river"));
			EngineHost.Reset();
		}

		[Fact]
		public void ButtonsPlayTheirSoundOnTheirTriggerOnly()
		{
			EngineHost.Reset();
			GameObject button = GameScene.Object("StartButton");
			NGUIAudioEvent sound = button.AddComponent<NGUIAudioEvent>();
			// A Start button sound set to play on click at half volume.
			sound.m_type = NGUIAudioEvent.AudioType.Start;
			sound.m_trigger = NGUIAudioEvent.Trigger.OnClick;
			sound.m_volume = 0.5f;
			GameScene.Frames(1);
			// Hover and press are sent first to show that they play nothing for a click trigger.
			button.SendMessage("OnHover", true);
			button.SendMessage("OnPress", true);
			Assert.Empty(Playing("ui_start_button"));
			button.SendMessage("OnClick");
			// The click plays ui_start_button, and its AudioSource carries the configured volume
			// of 0.5.
			Assert.Equal(0.5f, Playing("ui_start_button")[0].GetComponent<AudioSource>().volume);
			EngineHost.Reset();
		}
	}
}
