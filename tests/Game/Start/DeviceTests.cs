/*
 * Drives three device checks after boot. The invalid-device action picks its list from the
 * platform and the simulated Android API level, the Android back button runs whichever action list
 * was set, and the iOS low-battery check applies once a named profile exists. Each result is read
 * from a label that the test's action lists write to.
 */
using UnityEngine;
using ValedoHome;
using ValedoHome.Actions;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game.Start
{
	[Collection("EngineHost")]
	public class DeviceTests
	{
		// An action list that writes the text on the label.
		static GameObject Writes(UILabel label, string text)
		{
			GameObject list = Object(text);
			NGUILabelSetText set = list.AddComponent<NGUILabelSetText>();
			set.m_label = label;
			set.m_text = text;
			return list;
		}

		[Theory]
		[InlineData(RuntimePlatform.Android, 18, "invalid")]
		[InlineData(RuntimePlatform.Android, 19, "valid")]
		[InlineData(RuntimePlatform.LinuxPlayer, 10, "valid")]
		public void UnsupportedDeviceCheckPicksTheActionLists(RuntimePlatform platform, int apiLevel, string expected)
		{
			using (var scene = new StartScene())
			{
				scene.Boot(platform);
				com.belletro.valedohome.NativeBridge.Register();
				// The API level is set on the native bridge after boot and before the check runs:
				// 18 on Android selects the invalid list, 19 selects the valid one, and the
				// desktop row stays valid at level 10.
				com.belletro.valedohome.NativeBridge.ApiLevel = apiLevel;
				int requests = com.belletro.valedohome.NativeBridge.BluetoothRequests;
				UILabel label = Object("Label").AddComponent<UILabel>();
				Set(DeviceManager.Instance, "m_showUnsupportedDeviceWarningActionList", Writes(label, "warning"));
				Set(DeviceManager.Instance, "m_showUnsupportedDeviceContinueTrialActionList", Writes(label, "trial"));
				GameObject check = Object("Check");
				ExecuteInvalidDeviceIfElseActionList action = check.AddComponent<ExecuteInvalidDeviceIfElseActionList>();
				action.m_actionListInvalidDevice = Writes(label, "invalid");
				action.m_actionListValidDevice = Writes(label, "valid");

				ActionListManager.Execute(check, true, true);
				Frames(3);
				Assert.Equal(expected, label.text);
				// A Bluetooth request is counted only on Android at level 19 or higher, so the
				// Android 19 row expects one more than before and the other two rows expect no
				// change.
				Assert.Equal(platform == RuntimePlatform.Android && apiLevel >= 19 ? requests + 1 : requests, com.belletro.valedohome.NativeBridge.BluetoothRequests);

				DeviceManager.Instance.ShowUnsupportedDeviceWarning();
				Frames(2);
				Assert.Equal("warning", label.text);
				DeviceManager.Instance.ShowUnsupportedDeviceContinueTrial();
				Frames(2);
				Assert.Equal("trial", label.text);
			}
		}

		[Fact]
		public void BackButtonRunsTheCurrentActionList()
		{
			using (var scene = new StartScene())
			{
				scene.Boot(RuntimePlatform.Android);
				UILabel label = Object("Label").AddComponent<UILabel>();
				Input.SetKey(KeyCode.Escape, true);
				Frames(1);
				// With no action list set, pressing Escape for a frame leaves the label unchanged.
				Assert.NotEqual("back", label.text);
				Input.SetKey(KeyCode.Escape, false);

				AndroidBackButton.Instance.SetActionList(Writes(label, "back"));
				Input.SetKey(KeyCode.Escape, true);
				Frames(2);
				Assert.Equal("back", label.text);
			}
		}

		[Fact]
		public void LowBatteryCheckOnlyForNamedProfiles()
		{
			using (var scene = new StartScene())
			{
				scene.Boot(RuntimePlatform.IPhonePlayer);
				iOSLowBatteryManager battery = Object("Battery").AddComponent<iOSLowBatteryManager>();
				// Without a named profile no low-battery check is needed; once a named profile is
				// added the check is needed, and the simulated device reports no low battery.
				Assert.False(battery.RequiresLowBatteryCheck());
				SaveGameManager.Instance.AddNewProfile(new SaveProfileBasicInfo { m_playerName = "Anna" }, string.Empty);
				Assert.True(battery.RequiresLowBatteryCheck());
				Assert.False(battery.HasLowBattery());
			}
		}
	}
}
