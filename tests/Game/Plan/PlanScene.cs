/*
 * Builds the personal plan screen for the plan tests on a booted game. Boot adds the optional
 * profile, gives each exercise group an icon name and the in-game scene, and starts a
 * PersonalPlanManager. PlanScreen creates the plan panel, overview, information panel, picker and
 * popups under one inactive root, links them through their private fields, and lets Wire fill
 * every reference still empty with a new child object. Action lists from Marker and Shows stand in
 * for the popups' animations: they write a label or toggle a popup when they run. Tiles, Weeks,
 * Exercises and PickerButtons read the grids' children back, and Tap sends a press and release to
 * a tile.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using ValedoHome;
using ValedoHome.Actions;
using Valedo.Tests.Game.Start;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Plan
{
	// The frontend scene's PersonalPlanManager on a booted game with a player (or the guest) active.
	static class PlanScene
	{
		/// <summary>
		/// Pass guest as true to leave the guest active with no profile; the guest's title then has
		/// no name after it.
		/// </summary>
		public static PersonalPlanManager Boot(StartScene scene, bool guest = false)
		{
			scene.Boot();
			if (!guest)
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
			foreach (ExerciseManager.ExerciseGroup group in Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)))
			{
				ExerciseManager.ExerciseGroupTableEntry data = ExerciseManager.Instance.ExerciseGroupData(group);
				// Names each icon after its group, so TwistBow's sprite becomes "TwistBowIcon",
				// and sends every group to the "In-Game" level that the continue test waits for.
				data.m_iconSprite = group + "Icon";
				data.m_sceneName = "In-Game";
			}
			PersonalPlanManager manager = Object("PersonalPlanManager").AddComponent<PersonalPlanManager>();
			// One frame lets the new manager start before it is handed back.
			Frames(1);
			return manager;
		}

		// An action list that writes the text on a label when it runs (as a popup's show/close animation would be seen).
		public static GameObject Marker(UILabel label, string text)
		{
			GameObject list = Object("Actions");
			NGUILabelSetText setText = list.AddComponent<NGUILabelSetText>();
			setText.m_label = label;
			setText.m_text = text;
			return list;
		}

		// An action list that shows or hides a popup, as the scene's open/close animations end.
		public static GameObject Shows(GameObject popup, bool show)
		{
			GameObject list = Object("Actions");
			SetObjectActive action = list.AddComponent<SetObjectActive>();
			action.m_object = popup;
			action.m_active = show;
			return list;
		}

		// What the editor does when the designer drags a child object in: every empty serialized reference gets one.
		public static T Wire<T>(T component, int depth = 3) where T : Component
		{
			// Walks from the concrete type up through its base classes, stopping before
			// MonoBehaviour; DeclaredOnly takes each level's own fields once.
			for (Type type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type t = field.FieldType;
					// Skips fields Unity would not serialize and fields that already hold a live
					// object; Unity's bool conversion treats a destroyed object like null, and
					// values that are not Unity objects fall through to type checks they fail.
					if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.GetValue(component) as UnityEngine.Object) continue;
					if (t == typeof(GameObject)) field.SetValue(component, Object(field.Name, component.transform));
					else if (t == typeof(Transform)) field.SetValue(component, Object(field.Name, component.transform).transform);
					else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
					{
						// Each filled reference gets its own child under the component, named
						// after the field.
						Component child = Object(field.Name, component.transform).AddComponent(t);
						field.SetValue(component, child);
						// Recursion reaches only component types from the game's assembly, and
						// depth bounds it: Wire(c) with depth 3 fills four levels at most, because
						// the child wired with 0 gets its fields filled but no further recursion.
						if (depth > 0 && t.Assembly == typeof(PersonalPlan).Assembly) Wire(child, depth - 1);
					}
				}
			return component;
		}
	}

	/// <summary>
	/// An action that activates or deactivates m_object when its list runs.
	/// </summary>
	public class SetObjectActive : BaseAction
	{
		public GameObject m_object;
		public bool m_active;

		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			// m_object must be set before the list runs.
			m_object.SetActive(m_active);
			// Finishes at once, with no dependant handles added.
			return 0f;
		}
	}

	// The personal plan screen as the frontend scene holds it: the plan panel with its week/exercise overview, the
	// exercise information panel, the add-exercise picker, and the popups; week and exercise tiles from templates.
	sealed class PlanScreen
	{
		/// <summary>
		/// The root starts inactive, so the panels' setup waits until a test activates it.
		/// </summary>
		public readonly GameObject m_root = Object("PersonalPlanScreen", null, false);
		public readonly PersonalPlan m_plan;
		public readonly PersonalPlanOverview m_overview;
		public readonly PersonalPlanExerciseInformation m_information;
		public readonly PersonalPlanExercisesOverview m_picker;
		public readonly PersonalPlanExerciseInformationPopup m_infoPopup;
		public readonly PersonalPlanDeleteWeekPopup m_deleteWeekPopup;
		public readonly PersonalPlanPlanCompletedPopup m_completedPopup;
		/// <summary>
		/// Not under the root: the unfinished-exercises and stop-plan markers write their text
		/// here.
		/// </summary>
		public readonly UILabel m_shown = Object("Shown").AddComponent<UILabel>();

		public PlanScreen()
		{
			m_plan = m_root.AddComponent<PersonalPlan>();
			m_overview = Object("Overview", m_root.transform).AddComponent<PersonalPlanOverview>();
			m_information = Object("ExerciseInformation", m_root.transform).AddComponent<PersonalPlanExerciseInformation>();
			// The picker and popups start inactive; edit mode and the Shows action lists switch
			// them on.
			m_picker = Object("ExercisesOverview", m_root.transform, false).AddComponent<PersonalPlanExercisesOverview>();
			m_infoPopup = Object("ExerciseInformationPopup", m_root.transform, false).AddComponent<PersonalPlanExerciseInformationPopup>();
			m_deleteWeekPopup = Object("DeleteWeekPopup", m_root.transform, false).AddComponent<PersonalPlanDeleteWeekPopup>();
			m_completedPopup = Object("PlanCompletedPopup", m_root.transform, false).AddComponent<PersonalPlanPlanCompletedPopup>();

			// Explicit links come first, so the Wire pass below fills only what is still empty.
			Set(m_plan, "overviewPanel", m_overview);
			Set(m_plan, "exerciseInformationPanel", m_information);
			Set(m_plan, "exercisesOverviewPanel", m_picker);
			Set(m_plan, "exerciseInformationPopup", m_infoPopup);
			Set(m_plan, "planCompletedPopupActionList", PlanScene.Shows(m_completedPopup.gameObject, true));
			Set(m_plan, "deleteWeekActionList", PlanScene.Shows(m_deleteWeekPopup.gameObject, true));
			Set(m_plan, "unfinishedExercisesPopupActionList", PlanScene.Marker(m_shown, "unfinished exercises"));
			Set(m_plan, "stopPlanPopupActionList", PlanScene.Marker(m_shown, "stop plan"));
			// Set directly because the field is public: the info popup shows itself through this
			// list.
			m_infoPopup.activateSelfActionlist = PlanScene.Shows(m_infoPopup.gameObject, true);
			Set(m_overview, "personalPlan", m_plan);
			Set(m_overview, "exerciseInformationPanel", m_information);
			Set(m_overview, "guiWeekTemplate", PlanScene.Wire(Object("GUIWeek").AddComponent<GUIWeek>()));
			GUIExercise exerciseTemplate = PlanScene.Wire(Object("GUIExercise").AddComponent<GUIExercise>());
			// The info button points back at its own tile, so tapping it opens the popup on that
			// tile's exercise.
			Object("InfoButton", exerciseTemplate.transform).AddComponent<GUIExercisePopupButton>().exercise = exerciseTemplate;
			Set(m_overview, "guiExerciseTemplate", exerciseTemplate);
			Set(m_picker, "personalPlan", m_plan);
			Set(m_picker, "weeksOverview", m_overview);
			// The grey colour lets the guest test recognise a locked exercise by its icon turning
			// gray.
			Set(m_picker, "guiExerciseTemplate", Set(PlanScene.Wire(Object("GUIExerciseButton").AddComponent<GUIExerciseButton>()), "greyedOutColor", Color.gray));
			// Wire leaves arrays empty, so the mode buttons are given two plain children; the
			// tests read the first one's active flag.
			Set(m_information, "editButtons", new[] { Object("ModeLeft", m_information.transform), Object("ModeRight", m_information.transform) });
			Set(m_information, "debugButtons", new GameObject[0]);
			Set(m_deleteWeekPopup, "personalPlanOverview", m_overview);
			Set(m_deleteWeekPopup, "closeActionList", PlanScene.Shows(m_deleteWeekPopup.gameObject, false));
			Set(m_completedPopup, "personalPlan", m_plan);
			Set(m_plan, "setStartDatePopupPanel", Set(Object("SetStartDatePopup", m_root.transform, false).AddComponent<PersonalPlanSetStartDatePopup>(), "personalPlan", m_plan));
			Set(m_completedPopup, "closeActionList", PlanScene.Shows(m_completedPopup.gameObject, false));
			// The delete-week popup is left out; its references are all set above.
			foreach (Component c in new Component[] { m_plan, m_overview, m_information, m_picker, m_infoPopup, m_completedPopup })
				PlanScene.Wire(c);
			// The difficulty grid exists only once Wire has created it; five steps cover the
			// highest difficulty the tests set.
			Set(Get(m_information, "difficultyGrid"), "length", 5);
		}

		// The tiles a grid holds (instantiated from the templates).
		static List<T> Tiles<T>(object owner, string grid) where T : Component
		{
			// The grid itself comes from Wire; the panel fills it with copies of its templates.
			Transform parent = ((UIGrid)Get(owner, grid)).transform;
			var tiles = new List<T>();
			// Keeps the children's order; a child without a T adds null.
			for (int i = 0; i < parent.childCount; i++) tiles.Add(parent.GetChild(i).GetComponent<T>());
			return tiles;
		}

		/// <summary>
		/// Each access reads the grid again, so it reflects the tiles as they are after a tap or an
		/// edit.
		/// </summary>
		public List<GUIWeek> Weeks { get { return Tiles<GUIWeek>(m_overview, "weeksGrid"); } }
		public List<GUIExercise> Exercises { get { return Tiles<GUIExercise>(m_overview, "exercisesGrid"); } }
		public List<GUIExerciseButton> PickerButtons { get { return Tiles<GUIExerciseButton>(m_picker, "exercisesGrid"); } }

		// A tap on a tile, as NGUI sends it: pressed, then released in place.
		public static void Tap(Component tile)
		{
			// SendMessage reaches every component on the tile's object, as NGUI's press and
			// release would.
			tile.SendMessage("OnPress", true);
			tile.SendMessage("OnPress", false);
		}
	}
}
