/*
 * Tests action lists: a GameObject whose action components ActionListManager runs in turn,
 * returning a handle that reports whether the list is still running and can cancel it. The shared
 * Panel builds a shake followed by label, slider, button and speech-bubble actions. The tests run
 * that list instantly, over frames, and cancelled part way, and one test tweens an effect's
 * intensity. The engine host is reset before and after each test so scene objects do not carry
 * over between them.
 */
using System.Collections.Generic;
using UnityEngine;
using ValedoHome;
using ValedoHome.Actions;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game
{
	[Collection("EngineHost")]
	public class ActionListTests : System.IDisposable
	{
		public ActionListTests() { EngineHost.Reset(); }
		public void Dispose() { EngineHost.Reset(); }

		// A panel with a label, a slider, a button and a speech bubble, and an action list that shakes then sets them.
		class Panel
		{
			public GameObject m_list = Object("Actions");
			public UILabel m_label = Object("Label").AddComponent<UILabel>();
			public UISlider m_slider = Object("Slider").AddComponent<UISlider>();
			public UIInteractable m_button = Object("Button").AddComponent<UIInteractable>();
			public Transform m_shaken = Object("Shaken").transform;
			public SpeechBubble m_bubble;
			public UILabel m_bubbleLabel;

			public Panel(float shakeSeconds)
			{
				// The bubble object is switched on only at the end, once its localizer and scaled
				// child are wired.
				GameObject bubble = Object("Bubble", null, false);
				m_bubbleLabel = Object("Text", bubble.transform).AddComponent<UILabel>();
				UILocalize localize = m_bubbleLabel.gameObject.AddComponent<UILocalize>();
				localize.key = string.Empty;
				m_bubble = bubble.AddComponent<SpeechBubble>();
				m_bubble.m_localizer = localize;
				m_bubble.m_scaleChild = m_bubbleLabel.gameObject;
				bubble.SetActive(true);

				ShakeBy shake = m_list.AddComponent<ShakeBy>();
				shake.m_transform = m_shaken;
				shake.m_vector = new Vector3(5f, 0f, 0f);
				shake.m_duration = shakeSeconds;
				NGUILabelSetText setText = m_list.AddComponent<NGUILabelSetText>();
				setText.m_label = m_label;
				setText.m_text = "Ready";
				NGUISliderChangeValue slide = m_list.AddComponent<NGUISliderChangeValue>();
				slide.m_slider = m_slider;
				// A delta of -0.25 from the slider's starting value of 1 gives the 0.75 that
				// AllSet expects.
				slide.m_delta = -0.25f;
				NGUIButtonSetActive button = m_list.AddComponent<NGUIButtonSetActive>();
				button.m_interactable = m_button;
				button.m_setActive = false;
				SpeechBubbleSetText say = m_list.AddComponent<SpeechBubbleSetText>();
				say.m_speechBubble = m_bubble;
				say.m_key = "PERFECT";
			}

			public bool AllSet
			{
				// True once every action after the shake has run; the PERFECT key is expected to
				// show as "Perfect!" in the bubble label.
				get { return m_label.text == "Ready" && Mathf.Approximately(m_slider.value, 0.75f) && !m_button.enabled && m_bubbleLabel.text == "Perfect!"; }
			}
		}

		[Fact]
		public void InstantListPerformsEveryActionAtOnce()
		{
			Panel panel = new Panel(1f);
			// Instant mode performs every action inside Execute, so the list has already finished
			// when the handle is checked.
			ulong handle = ActionListManager.Execute(panel.m_list, instantMode: true, realTime: true);
			Assert.NotEqual(0UL, handle);
			Assert.True(panel.AllSet);
			Assert.False(ActionListManager.IsExecuting(handle));
			// A null list yields the zero handle, which a real run did not return above.
			Assert.Equal(0UL, ActionListManager.Execute(null));
		}

		[Fact]
		public void TimedListWaitsForEachActionsDuration()
		{
			Panel panel = new Panel(0.5f);
			ulong handle = ActionListManager.Execute(panel.m_list, false, false);
			// After five frames the half-second shake is still running, so the label action behind
			// it has not fired and the shaken transform has left the origin.
			Frames(5);
			Assert.Equal(string.Empty, panel.m_label.text ?? string.Empty);
			Assert.True(ActionListManager.IsExecuting(handle));
			Assert.True(ActionListManager.IsExecuting(panel.m_list));
			Assert.NotEqual(Vector3.zero, panel.m_shaken.localPosition);
			// Forty more frames outlast the shake, by which time every later action has run and
			// the handle is no longer executing.
			Frames(40);
			Assert.True(panel.AllSet);
			Assert.False(ActionListManager.IsExecuting(handle));
		}

		[Fact]
		public void CancelStopsTheListAndItsRunningTween()
		{
			Panel panel = new Panel(1f);
			ulong handle = ActionListManager.Execute(panel.m_list, false, true);
			Frames(5);
			// Cancelling mid-shake must also stop the tween: the position read right after Cancel
			// must not change over the next 80 frames, and the label never becomes Ready.
			ActionListManager.Cancel(handle);
			Vector3 stopped = panel.m_shaken.localPosition;
			Frames(80);
			Assert.False(ActionListManager.IsExecuting(handle));
			Assert.NotEqual("Ready", panel.m_label.text);
			Assert.Equal(stopped, panel.m_shaken.localPosition);
		}

		[Fact]
		public void EffectIntensityTweensOverTheDuration()
		{
			GameObject effectObject = Object("Effect");
			EffectBase effect = effectObject.AddComponent<EffectBase>();
			effect.SetEffectIntensity(0f);
			GameObject list = Object("Actions");
			SetEffectIntensity action = list.AddComponent<SetEffectIntensity>();
			action.m_effect = effect;
			action.m_intensity = 1f;
			action.m_duration = 1f;
			ulong handle = ActionListManager.Execute(list, false, false);
			Frames(25);
			// Part way through the one-second tween the intensity lies strictly between its ends;
			// the 0.1 to 0.9 range leaves room for frame timing.
			Assert.InRange(effect.GetEffectIntensity(), 0.1f, 0.9f);
			Frames(40);
			// Compared to three decimal places, since the tween's end value can carry float
			// rounding.
			Assert.Equal(1f, effect.GetEffectIntensity(), 3);
			Assert.False(ActionListManager.IsExecuting(handle));
		}
	}
}
