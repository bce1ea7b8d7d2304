/*
 * Checks Global's pause switch and the DisplayInGameHUD broadcast on the shared engine host. The
 * constructor and Dispose both reset the host, so scene objects and pause state cannot carry over
 * from one test to the next.
 */
using UnityEngine;
using ValedoHome;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game
{
	[Collection("EngineHost")]
	public class GlobalTests : System.IDisposable
	{
		public GlobalTests() { EngineHost.Reset(); }
		/// <summary>
		/// Unpauses before the reset, so a test that fails while paused does not hand the next test
		/// a time scale of zero.
		/// </summary>
		public void Dispose() { Global.Pause(false, true); EngineHost.Reset(); }

		/// <summary>
		/// Records the arguments its private, two-argument handler receives.
		/// </summary>
		class Receiver : MonoBehaviour
		{
			public string m_heard;
			private void OnDisplayInGameHUD(bool display, bool immediate) { m_heard = display + "," + immediate; }
		}

		/// <summary>
		/// Its handler always throws, standing in for a receiver whose message handler fails.
		/// </summary>
		class Thrower : MonoBehaviour
		{
			private void OnDisplayInGameHUD(bool display, bool immediate) { throw new System.InvalidOperationException("broken receiver"); }
		}

		[Fact]
		public void PauseCallsThePauseCallbacksOnChange()
		{
			int calls = 0;
			bool last = false;
			Global.PauseChangeCallback callback = paused => { calls++; last = paused; };
			Global.m_onPauseChangeCallbacks += callback;
			try
			{
				Global.Pause(true, true);
				Assert.True(Global.IsPaused());
				Assert.True(last);
				Assert.Equal(0f, Time.timeScale);
				// A second pause request while already paused must not reach the callback, so the
				// count stays at one.
				Global.Pause(true, false);
				Assert.Equal(1, calls);
				Global.Pause(false, true);
				Assert.False(last);
				Assert.Equal(1f, Time.timeScale);
			}
			finally
			{
				// Removing the callback in finally keeps a failed assertion from leaving it on the
				// static event for later tests.
				Global.m_onPauseChangeCallbacks -= callback;
			}
		}

		[Fact]
		public void BroadcastReachesPrivateHandlerWithTwoArgumentsPastAFailingReceiver()
		{
			Object("Broken").AddComponent<Thrower>();
			Receiver receiver = Object("HUD").AddComponent<Receiver>();
			GameObject list = Object("Actions");
			ValedoHome.Actions.DisplayInGameHUD show = list.AddComponent<ValedoHome.Actions.DisplayInGameHUD>();
			// Both values differ from the defaults a silent receiver might show, so the heard text
			// proves each argument was passed through.
			show.m_show = false;
			show.m_immediate = true;
			ActionListManager.Execute(list);
			// The expected text is display then immediate, joined with a comma as Receiver builds
			// it.
			Assert.Equal("False,True", receiver.m_heard);
		}
	}
}
