/*
 * Tests NGUI-based widgets built directly on the engine host without booting the game: choice
 * stepping, scroll list popup, colour changes on press and disable, grid sorting, progress pips,
 * anchoring, 3D tracking, scrolling text and category colours. Private fields are set through
 * GameScene's Set helper, and components are wired while inactive, then activated and stepped with
 * Frames.
 */
using System.Collections.Generic;
using UnityEngine;
using ValedoHome;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game
{
	[Collection("EngineHost")]
	public class WidgetTests : System.IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test and disposes it after, so every test starts and
		/// ends on a reset host.
		/// </summary>
		public WidgetTests() { EngineHost.Reset(); }
		public void Dispose() { EngineHost.Reset(); }

		/// <summary>
		/// A clickable button: UIClick takes OnClick messages and the returned UIInteractable
		/// controls whether clicks count.
		/// </summary>
		static UIInteractable Button(string name, Transform parent)
		{
			GameObject button = Object(name, parent);
			button.AddComponent<UIClick>();
			return button.AddComponent<UIInteractable>();
		}

		[Fact]
		public void ChoiceStepsThroughItsChoicesWithItsButtons()
		{
			GameObject choiceObject = Object("Choice", null, false);
			NGUIChoice choice = choiceObject.AddComponent<NGUIChoice>();
			UILabel label = Object("Label", choiceObject.transform).AddComponent<UILabel>();
			// With m_localised on, the choices are keys: "MIN" shows as "min" and "PERFECT" as
			// "Perfect!".
			Set(choice, "m_label", label);
			Set(choice, "m_choices", new List<string> { "MIN", "HIGHSCORE", "PERFECT" });
			Set(choice, "m_localised", true);
			choice.m_changeTimeSeconds = 0f;
			choice.m_leftButton = Button("Left", choiceObject.transform);
			choice.m_rightButton = Button("Right", choiceObject.transform);
			choiceObject.SetActive(true);
			Assert.Equal("min", label.text);
			// At the first choice the left button is disabled.
			Assert.False(choice.m_leftButton.enabled);

			// Two clicks move from index 0 to 2, the last, which disables the right button.
			choice.m_rightButton.SendMessage("OnClick");
			choice.m_rightButton.SendMessage("OnClick");
			Assert.Equal(2, choice.value);
			Assert.Equal("Perfect!", label.text);
			Assert.True(choice.m_leftButton.enabled);
			Assert.False(choice.m_rightButton.enabled);
			choice.m_rightButton.SendMessage("OnClick");	// not interactable at the end
			Assert.Equal(2, choice.value);
		}

		/// <summary>
		/// Builds a clipped list 200 by 100 with a 30-high label as the entry template and four
		/// items.
		/// </summary>
		static NGUIScrollList ScrollList(Transform parent)
		{
			GameObject listObject = Object("ScrollList", parent, false);
			listObject.AddComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 200f, 100f);
			NGUIScrollList list = listObject.AddComponent<NGUIScrollList>();
			GameObject entry = Object("Entry", listObject.transform);
			UILabel entryLabel = entry.AddComponent<UILabel>();
			entryLabel.width = 200;
			entryLabel.height = 30;
			list.m_normalRoot = entry;
			list.items = new List<string> { "Monday", "Tuesday", "Wednesday", "Thursday" };
			listObject.SetActive(true);
			return list;
		}

		[Fact]
		public void ScrollListShowsItsItemsAndPopupPicksOne()
		{
			GameObject popupObject = Object("Popup", null, false);
			NGUIScrollListPopup popup = popupObject.AddComponent<NGUIScrollListPopup>();
			popup.m_scrollList = ScrollList(popupObject.transform);
			popup.m_displayLabel = Object("Shown", popupObject.transform).AddComponent<UILabel>();
			UILabel state = Object("State").AddComponent<UILabel>();
			popup.m_displayActions = Object("Show");
			popup.m_displayActions.AddComponent<ValedoHome.Actions.NGUILabelSetText>().m_label = state;
			popup.m_displayActions.GetComponent<ValedoHome.Actions.NGUILabelSetText>().m_text = "open";
			popup.m_hideActions = Object("Hide");
			popup.m_hideActions.AddComponent<ValedoHome.Actions.NGUILabelSetText>().m_label = state;
			popup.m_hideActions.GetComponent<ValedoHome.Actions.NGUILabelSetText>().m_text = "closed";
			popupObject.SetActive(true);
			Frames(2);

			NGUIScrollList list = popup.m_scrollList;
			List<string> shown = new List<string>();
			foreach (GameObject entry in list.displayEntries) shown.Add(entry.GetComponent<UILabel>().text);
			Assert.Equal(new[] { "Monday", "Tuesday", "Wednesday", "Thursday" }, shown);
			// The hide actions have already run once, before the popup is opened.
			Assert.Equal("closed", state.text);

			popupObject.SendMessage("OnClick");
			Assert.True(popup.isOpen);
			Assert.Equal("open", state.text);
			// Picking index 2 puts its text in the popup and its label, closes the popup and runs
			// the hide actions.
			list.selectedIndex = 2;
			Assert.Equal("Wednesday", popup.text);
			Assert.Equal("Wednesday", popup.m_displayLabel.text);
			Assert.False(popup.isOpen);
			Assert.Equal("closed", state.text);
		}

		[Fact]
		public void ColourChangerFollowsPressAndInteractableState()
		{
			GameObject button = Object("Button", null, false);
			UISprite sprite = Object("Background", button.transform).AddComponent<UISprite>();
			NGUIColourChanger changer = button.AddComponent<NGUIColourChanger>();
			changer.m_gameObject = button;
			// A zero duration makes each colour apply at once; only RGB channels change, so alpha
			// stays 1 when disabled.
			changer.m_duration = 0f;
			changer.m_colourPressed = Color.red;
			changer.m_colourDisabled = Color.grey;
			changer.m_channels = ColourChannels.Red | ColourChannels.Green | ColourChannels.Blue;
			UIInteractable interactable = button.AddComponent<UIInteractable>();
			button.SetActive(true);
			Frames(1);
			Assert.Equal(Color.white, sprite.color);
			changer.OnPress(true);
			Assert.Equal(Color.red, sprite.color);
			changer.OnPress(false);
			Assert.Equal(Color.white, sprite.color);
			// Turning interactable off gives the disabled grey on the colour channels.
			interactable.SetActive(false);
			Assert.Equal(Color.grey.r, sprite.color.r, 3);
			Assert.Equal(1f, sprite.color.a);
		}

		[Fact]
		public void DynamicGridOrdersItemsByPositionAndProgressGridShowsItsValue()
		{
			GameObject gridObject = Object("Grid", null, false);
			UIDynamicGrid grid = gridObject.AddComponent<UIDynamicGrid>();
			grid.sorted = true;
			grid.arrangement = UIGrid.Arrangement.Vertical;
			grid.cellHeight = 100f;
			Transform[] items = new Transform[3];
			// Sorted by starting y, highest first: 30, -50, -120, so with 100-high cells item 1
			// lands at 0, item 0 at -100 and item 2 at -200.
			float[] starts = { -50f, 30f, -120f };
			for (int i = 0; i < 3; i++)
			{
				items[i] = Object("Item" + i, gridObject.transform, false).transform;
				// Each item is given its grid through the private uiDynamicGrid field.
				Set(items[i].gameObject.AddComponent<UIDynamicGridItem>(), "uiDynamicGrid", grid);
				items[i].localPosition = new Vector3(0f, starts[i], 0f);
				items[i].gameObject.SetActive(true);
			}
			gridObject.SetActive(true);
			Frames(2);
			grid.Reposition();
			Assert.Equal(0f, items[1].localPosition.y);		// highest first
			Assert.Equal(-100f, items[0].localPosition.y);
			Assert.Equal(-200f, items[2].localPosition.y);

			GameObject template = Object("Pip", null, false);
			UIProgressGridItem pip = template.AddComponent<UIProgressGridItem>();
			Set(pip, "onSprite", Object("On", template.transform).AddComponent<UISprite>());
			Set(pip, "offSprite", Object("Off", template.transform).AddComponent<UISprite>());
			GameObject progressObject = Object("Progress", null, false);
			UIProgressGrid progress = progressObject.AddComponent<UIProgressGrid>();
			Set(progress, "progressGridItemTemplate", pip);
			Set(progress, "length", 4);
			progressObject.SetActive(true);
			Frames(1);
			// 3, then 4, 4, 3: the second increase has no effect, as the value stays within the
			// length of 4.
			progress.Value = 3;
			progress.Increase();
			progress.Increase();
			progress.Decrease();
			Assert.Equal(3, progress.Value);
			Assert.Equal(4, progressObject.transform.childCount);
			// Counts pips whose On sprite is active: one per unit of value.
			int on = 0;
			foreach (UIProgressGridItem item in progressObject.GetComponentsInChildren<UIProgressGridItem>(true))
				if (item.transform.Find("On").gameObject.activeSelf) on++;
			Assert.Equal(3, on);
		}

		[Fact]
		public void AnchorPlacesItselfAtTheTargetsCorner()
		{
			GameObject root = Object("Root");
			UIWidget target = Object("Target", root.transform).AddComponent<UIWidget>();
			target.width = 100;
			target.height = 40;
			target.transform.localPosition = new Vector3(10f, 20f, 0f);
			GameObject anchored = Object("Badge", root.transform, false);
			UIWidget badge = anchored.AddComponent<UIWidget>();
			badge.width = 10;
			badge.height = 10;
			WidgetAnchor anchor = anchored.AddComponent<WidgetAnchor>();
			anchor.m_target = target;
			anchor.m_anchorPoint = WidgetAnchor.AnchorPoint.TopRight;
			anchor.m_pivotPoint = WidgetAnchor.AnchorPoint.Center;
			anchored.SetActive(true);
			Frames(1);
			// Top right is the target's position plus (1 - pivot) times its size; with a centre
			// pivot of 0.5 that is (10 + 50, 20 + 20) = (60, 40).
			Vector2 pivot = target.pivotOffset;
			Vector3 expected = new Vector3(10f + (1f - pivot.x) * 100f, 20f + (1f - pivot.y) * 40f, 0f);
			Assert.Equal(expected.x, anchored.transform.localPosition.x, 3);
			Assert.Equal(expected.y, anchored.transform.localPosition.y, 3);
		}

		[Fact]
		public void TrackerFollowsTheObjectOnScreenAndTextScrollsAndColourIsApplied()
		{
			GameObject cameraObject = Object("Main Camera");
			// The MainCamera tag makes this the camera the tracker projects through.
			cameraObject.tag = "MainCamera";
			cameraObject.AddComponent<Camera>();
			GameObject tracked = Object("Tracked");
			// The tracked point lies straight ahead of the camera, so the tracker's local position
			// comes out as just its 2D offset.
			tracked.transform.position = new Vector3(0f, 0f, 10f);
			GameObject hole = Object("Hole", null, false);
			UITracking3DPoint tracker = hole.AddComponent<UITracking3DPoint>();
			tracker.SetObject(tracked.transform);
			Set(tracker, "m_offset2D", new Vector2(5f, 7f));
			hole.SetActive(true);
			Frames(1);
			Assert.Equal(5f, hole.transform.localPosition.x, 2);
			Assert.Equal(7f, hole.transform.localPosition.y, 2);

			GameObject panelObject = Object("Panel");
			UIPanel panel = panelObject.AddComponent<UIPanel>();
			panel.clipping = UIDrawCall.Clipping.SoftClip;
			// Eight lines overflow the 50-high clip area, so the text has room to scroll upward.
			panel.clipRange = new Vector4(0f, 0f, 200f, 50f);
			GameObject textObject = Object("Text", panelObject.transform, false);
			UILabel text = textObject.AddComponent<UILabel>();
			text.text = "line\nline\nline\nline\nline\nline\nline\nline";
			VerticalScrollingText scrolling = textObject.AddComponent<VerticalScrollingText>();
			scrolling.m_uiLabel = text;
			scrolling.m_scrollTime = 2f;
			// Without real time, scrolling uses game time, which Frames advances.
			scrolling.m_realTime = false;
			textObject.SetActive(true);
			Frames(1);
			float start = textObject.transform.localPosition.y;
			Frames(50);
			Assert.True(textObject.transform.localPosition.y > start + 1f);

			GameObject titleObject = Object("Title", null, false);
			UILabel title = titleObject.AddComponent<UILabel>();
			// The category colour replaces RGB but keeps the label's alpha of 0.5.
			title.color = new Color(1f, 1f, 1f, 0.5f);
			titleObject.AddComponent<ColouredWidget>().m_ColourCategory = ColouredWidget.ColourCategory.TornedexTitle;
			titleObject.SetActive(true);
			Frames(1);
			Assert.Equal(new Color(0.4f, 0.4f, 0.4f, 0.5f), title.color);
		}
	}
}
