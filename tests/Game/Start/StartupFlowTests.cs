/*
 * Tests the startup flow screens: the question label chosen from the profile state and where the
 * player came from, the year picker, validation and creation on the create-profile page, managing,
 * editing and deleting profiles, and a startup choice loading the flow scene. Pages are built by
 * hand from NGUI components, each object kept inactive until its fields are wired so the
 * components' activation code sees them. Global statics changed by a test are set back before it
 * ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ValedoHome;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Start
{
	[Collection("EngineHost")]
	public class StartupFlowTests
	{
		/// <summary>
		/// Builds an inactive popup with its scroll list; localised is off so items show as given,
		/// and null items leave the list to be filled by a populator.
		/// </summary>
		static NGUIScrollListPopup Popup(string name, List<string> items)
		{
			GameObject go = Object(name, null, false);
			NGUIScrollListPopup popup = go.AddComponent<NGUIScrollListPopup>();
			popup.m_scrollList = Object(name + "List").AddComponent<NGUIScrollList>();
			popup.m_scrollList.localised = false;
			if (items != null) popup.m_scrollList.items = items;
			return popup;
		}

		// The create-profile page as the scene holds it: name, day / month / year popups, gender and terms toggles.
		sealed class CreatePage
		{
			/// <summary>
			/// The two continue buttons whose interactable state the validity checks set.
			/// </summary>
			public CreateProfileManager m_manager;
			public UIInteractable m_detailsContinue, m_termsContinue;

			/// <summary>
			/// "--" sits at index 0 in the day and month lists, so index d selects day d and index
			/// m selects month m. The year popup is activated first so YearPopupPopulator fills it
			/// before Enter looks up a year; the manager stays inactive until every field is set.
			/// </summary>
			public CreatePage()
			{
				var days = new List<string> { "--" };
				for (int d = 1; d <= 31; d++) days.Add(d.ToString());
				var months = new List<string> { "--" };
				for (int m = 1; m <= 12; m++) months.Add("M" + m);
				NGUIScrollListPopup year = Popup("Year", null);
				year.gameObject.AddComponent<YearPopupPopulator>();
				year.gameObject.SetActive(true);
				GameObject go = Object("CreateProfile", null, false);
				m_manager = go.AddComponent<CreateProfileManager>();
				m_manager.m_nameInput = Object("Name").AddComponent<UIInput>();
				m_manager.m_nameInput.label = Object("NameLabel").AddComponent<UILabel>();
				m_manager.m_dayPopup = Popup("Day", days);
				m_manager.m_monthPopup = Popup("Month", months);
				m_manager.m_yearPopup = year;
				m_manager.m_maleToggle = Object("Male").AddComponent<UIToggle>();
				m_manager.m_femaleToggle = Object("Female").AddComponent<UIToggle>();
				m_manager.m_readTermsToggle = Object("Terms").AddComponent<UIToggle>();
				m_manager.m_continueInteractableDetails = m_detailsContinue = Object("DetailsContinue").AddComponent<UIInteractable>();
				m_manager.m_continueInteractableTerms = m_termsContinue = Object("TermsContinue").AddComponent<UIInteractable>();
				go.SetActive(true);
			}

			/// <summary>
			/// Day and month are passed as popup indices; the year is found by its text, and a year
			/// missing from the list gives index -1. Name goes to both value and label, female is
			/// always ticked, and both validity checks run directly.
			/// </summary>
			public void Enter(string name, int day, int month, int year, bool terms)
			{
				m_manager.m_nameInput.value = name;
				m_manager.m_nameInput.label.text = name;
				m_manager.m_dayPopup.selectedIndex = day;
				m_manager.m_monthPopup.selectedIndex = month;
				m_manager.m_yearPopup.selectedIndex = m_manager.m_yearPopup.items.IndexOf(year.ToString());
				m_manager.m_femaleToggle.value = true;
				m_manager.m_readTermsToggle.value = terms;
				m_manager.CheckValidity_Details();
				m_manager.CheckValidity_Terms();
			}
		}

		[Fact]
		public void QuestionLabelFollowsTheProfilesAndWhereThePlayerCameFrom()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				// Builds a new label each call; the five distinct strings make the result name the
				// branch the label chose.
				Func<string> ask = () =>
				{
					GameObject go = Object("Question", null, false);
					UILabel label = go.AddComponent<UILabel>();
					StartupChoiceQuestionLabel question = go.AddComponent<StartupChoiceQuestionLabel>();
					question.m_firstProfile = "first";
					question.m_invalidProfileStart = "invalid start";
					question.m_invalidProfileFrontend = "invalid frontend";
					question.m_fromStart = "start";
					question.m_fromFrontend = "frontend";
					go.SetActive(true);
					Frames(1);
					return label.text;
				};
				// Guest only, not from the frontend: the first-profile question.
				Global.ms_enteredFrontend = false;
				Assert.Equal("first", ask());
				SaveGameManager save = SaveGameManager.Instance;
				save.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
				Assert.Equal("start", ask());
				// Both added profiles are marked unvalidated and the player came from the
				// frontend; the flag is reset after so later tests start from the start screen.
				save.ActiveSaveProfile.m_basicInfo.m_validated = false;
				save.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Ben", m_validated = true }, string.Empty);
				save.ActiveSaveProfile.m_basicInfo.m_validated = false;
				Global.ms_enteredFrontend = true;
				Assert.Equal("invalid frontend", ask());
				Global.ms_enteredFrontend = false;
			}
		}

		[Fact]
		public void YearPickerListsTheLast120Years()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				NGUIScrollListPopup year = Popup("Year", null);
				year.gameObject.AddComponent<YearPopupPopulator>();
				year.gameObject.SetActive(true);
				// "--" followed by the current year at index 1 down to the year 120 years earlier
				// at index 121: 1 + 121 entries = 122, with nothing picked.
				Assert.Equal(122, year.items.Count);
				Assert.Equal("--", year.items[0]);
				Assert.Equal(DateTime.Today.Year.ToString(), year.items[1]);
				Assert.Equal((DateTime.Today.Year - 120).ToString(), year.items[121]);
				Assert.Equal(0, year.selectedIndex);
			}
		}

		/// <summary>
		/// Cases: empty name fails the details, a birthday after today fails the details, unticked
		/// terms fail only the terms, and all given passes both; the terms result depends only on
		/// the toggle.
		/// </summary>
		[Theory]
		[InlineData("", 1970, true, false, true)]
		[InlineData("Anna", 0, true, false, true)]
		[InlineData("Anna", 1970, false, true, false)]
		[InlineData("Anna", 1970, true, true, true)]
		public void CreateProfileRefusesWhatIsMissing(string name, int year, bool terms, bool detailsValid, bool termsValid)
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				var page = new CreatePage();
				// Year 0: a birthday tomorrow (on 31 December, 30 February: the year picker has no later year).
				DateTime tomorrow = DateTime.Today.AddDays(1);
				bool sameYear = tomorrow.Year == DateTime.Today.Year;
				if (year == 0) page.Enter(name, sameYear ? tomorrow.Day : 30, sameYear ? tomorrow.Month : 2, DateTime.Today.Year, terms);
				else page.Enter(name, 28, 12, year, terms);
				// Details use 28 December for every case except year 0.
				Assert.Equal(detailsValid, page.m_detailsContinue.interactable);
				Assert.Equal(termsValid, page.m_termsContinue.interactable);
			}
		}

		[Fact]
		public void CreatedProfileIsEditedListedSelectedAndDeleted()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				var page = new CreatePage();
				page.Enter("Anna", 17, 5, 1970, true);
				// Creating adds the profile after the guest (2 in all) and makes it active.
				page.m_manager.CreateNewProfile();
				SaveGameManager save = SaveGameManager.Instance;
				Assert.Equal(2, save.NoofProfiles);
				Assert.Equal("Anna", save.ActiveSaveProfile.m_basicInfo.m_playerName);
				Assert.Equal(new DateTime(1970, 5, 17), save.ActiveSaveProfile.m_basicInfo.m_dateOfBirth);
				Assert.Equal(SaveProfileBasicInfo.Gender.Female, save.ActiveSaveProfile.m_basicInfo.m_gender);
				save.ActiveSaveProfile.m_basicInfo.m_validated = true;
				Frames(2);

				// Manage: the create button stays while under the limit; selecting the guest and back.
				GameObject manageObject = Object("Manage", null, false);
				ManageProfileManager manage = manageObject.AddComponent<ManageProfileManager>();
				manage.m_createInterface = Object("Create").AddComponent<UIInteractable>();
				manage.m_confirmationLabel = Object("Confirm").AddComponent<UILabel>();
				// The key's {0} takes the profile name, so selecting index 1 shows its name
				// followed by "?".
				manage.m_confirmationKey = "{0}?";
				manageObject.SetActive(true);
				Assert.True(manage.m_createInterface.interactable);
				manage.ShowSelectProfileConfirmation(1);
				Assert.Equal("Anna?", manage.m_confirmationLabel.text);
				// With the guest active, showing and confirming the selection of index 1 makes it
				// active again.
				save.SetTrialUserProfileActive();
				manage.ShowSelectProfileConfirmation(1);
				manage.ConfirmSelectProfile();
				Assert.Equal(1, save.ActiveProfileIndex);

				// Adds the limit count of profiles on top of the guest and the created one;
				// toggling the manage object reruns its activation check, which then disables
				// create.
				for (int i = 0; i < Global.ms_limitedProfileCount; i++)
				{
					save.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "P" + i, m_validated = true }, string.Empty);
					Frames(1);
				}
				manageObject.SetActive(false);
				manageObject.SetActive(true);
				Assert.False(manage.m_createInterface.interactable);

				// Edit the active profile, then delete it: the guest becomes active.
				save.SetActiveProfileIndex(1);
				GameObject editObject = Object("Edit", null, false);
				EditProfileManager edit = editObject.AddComponent<EditProfileManager>();
				// The edit manager reuses the create page's inputs; on activation it fills them
				// from the active profile and enables continue for its valid details.
				edit.m_nameInput = page.m_manager.m_nameInput;
				edit.m_dayPopup = page.m_manager.m_dayPopup;
				edit.m_monthPopup = page.m_manager.m_monthPopup;
				edit.m_yearPopup = page.m_manager.m_yearPopup;
				edit.m_maleToggle = page.m_manager.m_maleToggle;
				edit.m_femaleToggle = page.m_manager.m_femaleToggle;
				edit.m_continueInteractableDetails = Object("EditContinue").AddComponent<UIInteractable>();
				editObject.SetActive(true);
				Assert.Equal("Anna", edit.m_nameInput.value);
				Assert.True(edit.m_continueInteractableDetails.interactable);
				// The new name is read from the input's label text, which SaveProfileDetails
				// stores in the active profile.
				edit.m_nameInput.label.text = "Anne";
				edit.SaveProfileDetails();
				Assert.Equal("Anne", save.ActiveSaveProfile.m_basicInfo.m_playerName);
				int before = save.NoofProfiles;
				// Deleting the active profile lowers the count by one and leaves the guest active.
				edit.DeleteActiveProfile();
				Assert.Equal(before - 1, save.NoofProfiles);
				Assert.True(save.ActiveSaveProfileIsTrialUser);
			}
		}

		[Fact]
		public void StartupChoiceLoadsTheFlowAtTheChosenPosition()
		{
			using (var scene = new StartScene())
			{
				scene.Boot();
				UILabel label = null;
				// The "StartupChoices" scene: the flow manager with an action list per position, each writing its name.
				EngineHost.RegisterScene("StartupChoices", () =>
				{
					label = Object("Label").AddComponent<UILabel>();
					GameObject go = Object("StartupFlowManager", null, false);
					StartupFlowManager flow = go.AddComponent<StartupFlowManager>();
					flow.m_startupActions = new GameObject[4];
					foreach (Global.StartupFlowPosition position in Enum.GetValues(typeof(Global.StartupFlowPosition)))
					{
						GameObject list = Object(position.ToString());
						ValedoHome.Actions.NGUILabelSetText set = list.AddComponent<ValedoHome.Actions.NGUILabelSetText>();
						set.m_label = label;
						set.m_text = position.ToString();
						flow.m_startupActions[(int)position] = list;
					}
					go.SetActive(true);
				});
				try
				{
					GameObject choice = Object("ManageProfilesButton");
					choice.AddComponent<ValedoHome.Actions.DisplayStartupChoice>().m_choice = Global.StartupFlowPosition.ManageProfiles;
					// The choice loads the StartupChoices scene, whose flow runs the list for
					// ManageProfiles; up to 500 frames are run until the label exists and shows
					// that name.
					ActionListManager.Execute(choice, false, true);
					for (int i = 0; i < 500 && (label == null || label.text != "ManageProfiles"); i++) Frames(1);

					Assert.Equal("StartupChoices", Application.loadedLevelName);
					Assert.Equal("ManageProfiles", label.text);
				}
				finally
				{
					// The chosen position is kept in a static, so it is set back to ChooseProfile
					// for later tests.
					Global.ms_startupFlowPosition = Global.StartupFlowPosition.ChooseProfile;
				}
			}
		}
	}
}
