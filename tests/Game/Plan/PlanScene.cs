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
		public static PersonalPlanManager Boot(StartScene scene, bool guest = false)
		{
			scene.Boot();
			if (!guest)
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna", m_validated = true }, string.Empty);
			PersonalPlanManager manager = Object("PersonalPlanManager").AddComponent<PersonalPlanManager>();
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
	}
}
