/*
 * Tests the exercise explorer screen's group and mode labels, group icon and explorer model. The
 * test gives the lateral group an icon from a one-sprite atlas and the flexion village group an
 * explorer prefab with a Robot child. It builds the screen inactive, activates it and checks what
 * each component shows. It then switches the current mode and finally deactivates the screen.
 */
using System.Collections.Generic;
using UnityEngine;
using ValedoHome;
using Valedo.Tests.Game.Start;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Exercises
{
	[Collection("EngineHost")]
	public class ExerciseExplorerTests
	{
		/// <summary>
		/// Adds a component of type T on a new child object of the given parent.
		/// </summary>
		static T Widget<T>(string name, GameObject parent) where T : Component
		{
			return Object(name, parent.transform).AddComponent<T>();
		}

		[Fact]
		public void TheExplorerShowsTheCurrentGroupsTitlesIconAndExplorerAndFollowsAModeChange()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				ExerciseManager manager = ExerciseManager.Instance;
				manager.CurrentExerciseMode = ExerciseManager.ExerciseMode.FlexionLateralPrecision1;
				UIAtlas atlas = Object("Atlas").AddComponent<UIAtlas>();
				atlas.spriteList = new List<UISpriteData> { new UISpriteData { name = "lateral", width = 60, height = 40, paddingLeft = 10, paddingRight = 10 } };
				ExerciseManager.ExerciseGroupTableEntry lateral = manager.ExerciseGroupData(ExerciseManager.ExerciseGroup.FlexionLateral);
				lateral.m_iconAtlas = atlas;
				lateral.m_iconSprite = "lateral";
				GameObject explorer = Object("Explorer", null, false);
				Object("Robot", explorer.transform);
				manager.VillageGroupData(ExerciseManager.VillageExerciseGroup.Flexion).m_explorerPrefab = explorer;

				// The exercise explorer screen
				GameObject screen = Object("ExerciseExplorer", null, false);
				UILabel groupTitle = Widget<UILabel>("GroupTitle", screen);
				groupTitle.gameObject.AddComponent<ExerciseGroupString>();
				UILabel secondHouse = Widget<UILabel>("SecondHouse", screen);
				// With group index 1 this label shows another group's title, Forward bend, while
				// the label without an index shows the current group.
				secondHouse.gameObject.AddComponent<ExerciseGroupString>().m_groupIndex = 1;
				UILabel description = Widget<UILabel>("Description", screen);
				description.gameObject.AddComponent<ExerciseString>().m_stringType = ExerciseString.StringType.ExerciseModeDescription;
				UISprite icon = Widget<UISprite>("Icon", screen);
				icon.height = 40;
				icon.gameObject.AddComponent<ExerciseGroupIcon>();
				ExerciseExplorerTexture texture = Widget<ExerciseExplorerTexture>("ExplorerTexture", screen);
				screen.SetActive(true);
				Frames(1);

				Assert.Equal("Side bend", groupTitle.text);
				Assert.Equal("Forward bend", secondHouse.text);
				Assert.Equal("Follow the line as closely as you can.", description.text);
				Assert.True(icon.enabled);
				Assert.Same(atlas, icon.atlas);
				Assert.Equal("lateral", icon.spriteName);
				// Worked: the padded sprite is 60 + 10 + 10 = 80 wide and 40 high, so at the
				// widget's height of 40 the width is 80 × 40 / 40 = 80.
				Assert.Equal(80, icon.width);	// the padded sprite's aspect at the widget's height
				// The explorer texture holds one instance of the prefab, recognised below by its
				// Robot child.
				Assert.Equal(1, texture.transform.childCount);
				GameObject shown = texture.transform.GetChild(0).gameObject;
				Assert.Equal("Robot", shown.transform.GetChild(0).name);

				// Changing the mode updates the labels without waiting for another frame.
				manager.CurrentExerciseMode = ExerciseManager.ExerciseMode.FlexionSagittalPrecision2;
				Assert.Equal("Forward bend", groupTitle.text);
				Assert.Equal("Follow a harder line as closely as you can.", description.text);
				Assert.False(icon.enabled);	// that group has no icon

				screen.SetActive(false);
				Frames(1);
				// Unity's overloaded == reports a destroyed object as null, so this checks that
				// the shown instance was destroyed when the screen closed.
				Assert.True(shown == null);
			}
		}
	}
}
