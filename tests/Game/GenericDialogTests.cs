/*
 * Tests the generic dialog's open-and-close path and the click trigger it relies on. The dialog is
 * built in code with localized title, message and button texts. An OpenGenericDialog action fills
 * these from keys and attaches an action list to each button. A click on a button reports that
 * button to the dialog and runs the close list; the chosen button's own list runs only when
 * ExecuteButtonActions is called.
 */
using UnityEngine;
using ValedoHome;
using ValedoHome.Actions;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game
{
	[Collection("EngineHost")]
	public class GenericDialogTests : System.IDisposable
	{
		/// <summary>
		/// The engine host is reset both before and after each test, so each test starts with an
		/// empty scene and leaves one behind.
		/// </summary>
		public GenericDialogTests() { EngineHost.Reset(); }
		public void Dispose() { EngineHost.Reset(); }

		static UILocalize Text(string name, Transform parent)
		{
			UILocalize localize = Object(name, parent).AddComponent<UILabel>().gameObject.AddComponent<UILocalize>();
			// The dialog is expected to enable the texts it localizes; this one starts off so it
			// localizes nothing by itself.
			localize.enabled = false;	// the dialog enables the texts it localizes
			return localize;
		}

		[Fact]
		public void OpenShowsTextAndButtonPressClosesAndRunsTheButtonsList()
		{
			// Dialog prefab: title, message, two buttons whose click lists report the button to the dialog
			GameObject dialogObject = Object("Dialog", null, false);
			UIGenericDialog dialog = dialogObject.AddComponent<UIGenericDialog>();
			Set(dialog, "m_title", Text("Title", dialogObject.transform));
			Set(dialog, "m_message", Text("Message", dialogObject.transform));
			GameObject closeList = Object("CloseActions", dialogObject.transform);
			Set(dialog, "m_closeActionList", closeList);
			NGUILabelSetText closing = closeList.AddComponent<NGUILabelSetText>();
			UILabel state = Object("State").AddComponent<UILabel>();
			closing.m_label = state;
			closing.m_text = "closed";
			GameObject[] buttons = new GameObject[2];
			for (int i = 0; i < 2; i++)
			{
				buttons[i] = Object("Button" + i, dialogObject.transform);
				Text("Text", buttons[i].transform);
				GameObject clickList = Object("ClickActions", buttons[i].transform);
				// Each button's click list holds an action naming that button, which is how the
				// dialog learns which button was pressed.
				clickList.AddComponent<GenericDialogButtonPressed>().m_button = buttons[i];
				OnEventPerformActions onClick = buttons[i].AddComponent<OnEventPerformActions>();
				onClick.m_eventType = OnEventPerformActions.PerformEvent.OnNGUIClick;
				onClick.m_actionListObject = clickList;
			}
			dialogObject.SetActive(true);
			Frames(1);

			// The action that opens it, with the chosen texts and what each button does
			GameObject yesList = Object("YesActions");
			UILabel result = Object("Result").AddComponent<UILabel>();
			NGUILabelSetText yes = yesList.AddComponent<NGUILabelSetText>();
			yes.m_label = result;
			yes.m_text = "yes";
			GameObject openList = Object("OpenActions");
			OpenGenericDialog open = openList.AddComponent<OpenGenericDialog>();
			// Keys, not texts: the assertions below expect them localized to "Highscore",
			// "Perfect!" and "Guest".
			open.m_dialogInfo = new UIGenericDialog.DialogInfo { m_title = "HIGHSCORE", m_message = "PERFECT" };
			open.m_buttonInfo = new[]
			{
				new UIGenericDialog.ButtonInfo { m_message = "PROFILE_LASTPLAYED_NEVER" },
				new UIGenericDialog.ButtonInfo { m_message = "PROFILE_GUESTNAME", m_actionList = yesList },
			};
			ActionListManager.Execute(openList);
			Frames(1);
			Assert.Equal("Highscore", dialogObject.transform.Find("Title").GetComponent<UILabel>().text);
			Assert.Equal("Perfect!", dialogObject.transform.Find("Message").GetComponent<UILabel>().text);
			Assert.Equal("Guest", buttons[1].transform.Find("Text").GetComponent<UILabel>().text);

			// The click runs the button's click list, which is expected to run the close list at
			// once.
			buttons[1].SendMessage("OnClick");
			Assert.Equal("closed", state.text);
			// The yes list belongs to the second button, so its text appears only after the dialog
			// runs the pressed button's actions.
			dialog.ExecuteButtonActions();	// as the close list's end does
			Assert.Equal("yes", result.text);
		}

		[Fact]
		public void OnEventPerformActionsRunsItsListOnClick()
		{
			GameObject list = Object("Actions");
			UILabel label = Object("Label").AddComponent<UILabel>();
			NGUILabelSetText setText = list.AddComponent<NGUILabelSetText>();
			setText.m_label = label;
			setText.m_text = "Clicked";
			GameObject button = Object("Button", null, false);
			OnEventPerformActions trigger = button.AddComponent<OnEventPerformActions>();
			trigger.m_eventType = OnEventPerformActions.PerformEvent.OnNGUIClick;
			trigger.m_actionListObject = list;
			button.SetActive(true);
			Frames(1);
			// Checked before the click, after one frame, to show that enabling the trigger runs
			// nothing.
			Assert.NotEqual("Clicked", label.text);
			button.SendMessage("OnClick");
			Assert.Equal("Clicked", label.text);
		}
	}
}
