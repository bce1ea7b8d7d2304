using UnityEngine;
using System.Collections.Generic;
using System;

namespace ValedoHome
{
	/// <summary>
	/// Handles all of the stage progression for the Range Of Motion sequence.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Global/RangeOfMotion/RangeOfMotionProgressManager")]
	public class RangeOfMotionProgressManager : MonoBehaviour
	{
		/// <summary>
		/// Structure that defines a range of motion progress stage, set in the inspector: the stage button,
		/// the stage cover, and the substages, each holding its text, animation clip and ROM information display object.
		/// </summary>
		[System.Serializable]
		public class Stage
		{
			public UIInteractable m_button;
			public BoxCollider m_cover;
			/// <summary>
			/// Each stage defaults to two substages, and the final-stage checks use the array
			/// length.
			/// </summary>
			public SubStage[] m_substage = new SubStage[2];
		}
		
		[System.Serializable]
		public class SubStage
		{
			[LocalizationKey]
			public string m_string;
			public AnimationClip m_exampleClip;
			public RangeOfMotionDisplay m_ROMDisplay;
			public ROMAvatar.ROMStageData m_ROMAvatarData;
			public bool m_hasHipBar;
			public bool m_fadeOnAnimationRestart = true;
			public Vector3 m_hipBarScale = Vector3.one;
			public float m_humanAngle;
			/// <summary>
			/// The sign sets the direction. A negative value needs the angle at or below it, a
			/// positive value needs it at or above it, and 0 never passes except on the final
			/// substage.
			/// </summary>
			public float m_minRequiredAngle;
		}
		
		/// <summary>
		/// All of the progress stage information.
		/// </summary>
		[SerializeField]
		public Stage[] m_progressStages = new Stage[6];
		/// <summary>
		/// The animation that contains the various clips, used to justify the ROM avatar's display.
		/// </summary>
		public Animation m_humanAvatarAnimation;
		/// <summary>
		/// The transparent texture placed over the human avatar animation's texture, used for clip transitioning.
		/// </summary>
		public UITexture m_humanAvatarOverlay;
		/// <summary>
		/// The ROM avatar script that simulates the pressure image using the sensor.
		/// </summary>
		public ROMAvatar m_ROMAvatar;
		public GameObject m_ROMAvatarHipBar;
		/// <summary>
		/// The main text field that describes the content being displayed at the moment.
		/// </summary>
		public UILocalize m_descriptionLabel;
		public UILocalize m_captureLabel;
		/// <summary>
		/// The capture button.
		/// </summary>
		public UIInteractable m_captureButton;
		public GameObject m_exampleDelayStartActionList;
		public GameObject m_finishedActionList;

		public UILabel m_debugAngleDisplay;
		public UIInteractable m_debugSkipButton;

		/// <summary>
		/// Every fade uses half of this, so it lasts 0.075 s.
		/// </summary>
		private const float FADE_TIME = 0.15f;

		/// <summary>
		/// The furthest stage reached. ActivateNextOrLatestStage jumps back to it after revisiting
		/// an earlier stage.
		/// </summary>
		private int m_highestStage;
		private int m_currentStage;
		private int m_currentSubStage;
		private bool m_showAdditionalInfo;
		private bool m_humanAnimationFading = false;
		private bool m_fadeOnAnimationRestart = false;
		private string m_humanAnimationPlaying = string.Empty;

		// iTween arguments used in this class.
		private iTween.ArgumentData m_iTweenArgsHumanAnimReplay;
		private iTween.ArgumentData m_iTweenArgsHumanFadeOn;
		private iTween.ArgumentData m_iTweenArgsROMFadeOff;
		private iTween.ArgumentData m_iTweenArgsROMFadeOn;
		private iTween.ArgumentData m_iTweenArgsButtonScaleDown;

		protected virtual void Awake()
		{
			// Create iTween arguments.
			this.m_iTweenArgsHumanFadeOn = new iTween.ArgumentData();
			this.m_iTweenArgsHumanFadeOn.Set("includechildren", false);
			this.m_iTweenArgsHumanFadeOn.Set("a", 1f);
			this.m_iTweenArgsHumanFadeOn.Set("duration", RangeOfMotionProgressManager.FADE_TIME / 2);
			this.m_iTweenArgsHumanFadeOn.Set("easetype", iTween.EaseType.linear);
			this.m_iTweenArgsHumanFadeOn.Set("ignoretimescale", true);
			this.m_iTweenArgsHumanFadeOn.Set("tags", new List<string> { "colorto_alpha" });

			this.m_iTweenArgsHumanAnimReplay = new iTween.ArgumentData();
			this.m_iTweenArgsHumanAnimReplay.Set("allowondisabled", true);
			this.m_iTweenArgsHumanAnimReplay.Set("includechildren", false);
			this.m_iTweenArgsHumanAnimReplay.Set("a", 0f);
			this.m_iTweenArgsHumanAnimReplay.Set("duration", RangeOfMotionProgressManager.FADE_TIME / 2);
			this.m_iTweenArgsHumanAnimReplay.Set("easetype", iTween.EaseType.linear);
			this.m_iTweenArgsHumanAnimReplay.Set("ignoretimescale", true);
			// After 5.5 s the overlay fades to alpha 0. The oncomplete then restarts the clip and
			// fades it back in.
			this.m_iTweenArgsHumanAnimReplay.Set("delay", 5.5f);
			this.m_iTweenArgsHumanAnimReplay.Set("tags", new List<string> { "colorto_alpha" });
			this.m_iTweenArgsHumanAnimReplay.Set("oncomplete", (Action)delegate
			{
				// Immediately reset human animation and fade the avatar back in.
				SetAnimation();
				iTween.ColorTo(this.m_humanAvatarOverlay.gameObject, this.m_iTweenArgsHumanFadeOn);
			});

			this.m_iTweenArgsROMFadeOff = new iTween.ArgumentData();
			this.m_iTweenArgsROMFadeOff.Set("includechildren", false);
			this.m_iTweenArgsROMFadeOff.Set("a", 0f);
			this.m_iTweenArgsROMFadeOff.Set("duration", RangeOfMotionProgressManager.FADE_TIME / 2);
			this.m_iTweenArgsROMFadeOff.Set("easetype", iTween.EaseType.linear);
			this.m_iTweenArgsROMFadeOff.Set("ignoretimescale", true);
			this.m_iTweenArgsROMFadeOff.Set("tags", new List<string> { "colorto_alpha" });

			this.m_iTweenArgsROMFadeOn = new iTween.ArgumentData();
			this.m_iTweenArgsROMFadeOn.Set("includechildren", false);
			this.m_iTweenArgsROMFadeOn.Set("a", 1f);
			this.m_iTweenArgsROMFadeOn.Set("duration", RangeOfMotionProgressManager.FADE_TIME / 2);
			this.m_iTweenArgsROMFadeOn.Set("easetype", iTween.EaseType.linear);
			this.m_iTweenArgsROMFadeOn.Set("ignoretimescale", true);
			this.m_iTweenArgsROMFadeOn.Set("tags", new List<string> { "colorto_alpha" });

			this.m_iTweenArgsButtonScaleDown = new iTween.ArgumentData();
			this.m_iTweenArgsButtonScaleDown.Set("scale", new Vector3(1.0f, 1.0f, 1.0f));
			this.m_iTweenArgsButtonScaleDown.Set("duration", 0.5f);
			this.m_iTweenArgsButtonScaleDown.Set("easetype", iTween.EaseType.easeInBack);
			this.m_iTweenArgsButtonScaleDown.Set("ignoretimescale", true);
			this.m_iTweenArgsButtonScaleDown.Set("islocal", true);
		}
		/// <summary>
		/// First, reset the progress bar, begin animations.
		/// </summary>
		protected virtual void OnEnable()
		{
			this.ResetProgress();
		}

		private void SetAnimation()
		{
			// Clearing the fading flag lets Update detect the end of the restarted clip again.
			this.m_humanAvatarAnimation.Play(this.m_humanAnimationPlaying);
			this.m_humanAnimationFading = false;
		}

		protected virtual void Update()
		{
			// First, detect if the human animation has finished playing, and that we aren't fading the animation.
			if (!String.IsNullOrEmpty(m_humanAnimationPlaying))
			{
				// m_humanAnimationFading stops Update from starting a new replay every frame while
				// one is already pending.
				if (!m_humanAnimationFading && !this.m_humanAvatarAnimation.IsPlaying(this.m_humanAnimationPlaying))
				{
					if (this.m_humanAvatarOverlay != null && this.m_fadeOnAnimationRestart)
					{
						// Rather than replaying animation immediately, we lerp the texture up (instantly), wait, lerp back down,
						// and then finally lerp back up. This is done so we can mask the greyscale nature of the animation at the
						// end of every clip, because otherwise the animation switches from color to greyscale, which is abrupt and jarring.
						// When the texture fades back from grey to color, the greyscale nature is masked, providing minimal harsh visual transition.
						this.m_humanAnimationFading = true;
						ActionListManager.Execute(m_exampleDelayStartActionList, false);
						iTween.StopByTag(this.m_humanAvatarOverlay.gameObject, "colorto_alpha");
						iTween.ColorTo(this.m_humanAvatarOverlay.gameObject, this.m_iTweenArgsHumanAnimReplay);
					}
					else
					{
						// Otherwise just play the animation again.
						SetAnimation();
					}
				}
			}

			// Then, compare current angle to the minimum required angle for the current stage. If the required angle is positive,
			// the capture button is enabled once the angle reaches it. If it is negative, the angle must be at or below it.
			float currentAngle = this.m_ROMAvatar.GetCurrentAngle();
			// m_currentStage is valid here because OnEnable's ResetProgress has already chosen a
			// stage.
			float requiredAngle = this.m_progressStages[this.m_currentStage].m_substage[this.m_currentSubStage].m_minRequiredAngle;
			// The final value is exempted from the angle check always.
			bool finalValue = this.m_currentSubStage + 1 == this.m_progressStages[this.m_currentStage].m_substage.Length
				&& this.m_currentStage == m_progressStages.Length - 1;
			// If the required angle is negative, and the angle is lower than or equal to it, the condition is valid.
			// If the required angle is positive, and the angle is higher than or equal to it, it is also valid.
			bool angleCondition = finalValue || (requiredAngle < 0.0f && currentAngle <= requiredAngle)
				|| (requiredAngle > 0.0f && currentAngle >= requiredAngle);
			this.m_ROMAvatar.CurrentAngleValid = angleCondition;
			if (m_captureButton != null)
			{
				this.m_captureButton.SetActive(angleCondition);
			}

			if (m_debugAngleDisplay != null)
			{
				if (Global.ms_allowDebugFeatures)
				{
					this.m_debugAngleDisplay.text = this.m_ROMAvatar.GetCurrentAngle().ToString();
					this.m_debugAngleDisplay.gameObject.SetActive(true);
				}
				else
				{
					this.m_debugAngleDisplay.gameObject.SetActive(false);
				}
			}

			if (m_debugSkipButton != null)
			{
				if (Global.ms_allowDebugFeatures)
				{
					this.m_debugSkipButton.gameObject.SetActive(true);
				}
				else
				{
					this.m_debugSkipButton.gameObject.SetActive(false);
				}
			}
		}
		/// <summary>
		/// Enables a stage's elements, and at the same time calls a number of methods on the ROM avatar to change its settings.
		/// </summary>
		/// <param name="stage">Stage.</param>
		/// <param name="substage">Substage.</param>
		/// <param name="immediate">If set to <c>true</c> immediate.</param>
		/// <param name="viaStageButton">If set to <c>true</c> the stage was selected via its stage button.</param>
		private void EnableStage(int stage, int substage, bool immediate, bool viaStageButton)
		{
			// stage and substage are captured by the oncomplete delegates, so they must stay valid
			// until the fades finish.
			bool lastStage = stage == this.m_progressStages.Length - 1;
			// Only fade the animation if we are switching stages.
			bool switchingStages = stage != this.m_currentStage || substage != this.m_currentSubStage;
			// Clear the human animation until this stage becomes active.
			this.m_humanAnimationPlaying = String.Empty;
			this.m_fadeOnAnimationRestart = false;

			// Disable ROM avatar updating, otherwise calibration could trigger and override our new settings.
			this.m_ROMAvatar.SetROMUpdateEnabled(false);
			// Re-localize the capture label based on whether this is the last stage or not.
			if (this.m_captureLabel != null)
			{
				this.m_captureLabel.key = (lastStage == false) ? "CAPTURE" : "DONE";
				this.m_captureLabel.Localize();
			}

			// Disable additional info on the previously active display.
			if (switchingStages && this.m_showAdditionalInfo)
			{
				// Runs before the indices are updated at the end, so it hides info on the
				// previously active display.
				this.m_progressStages[m_currentStage].m_substage[m_currentSubStage].m_ROMDisplay.ShowAdditionalInfo(false);
			}

			// Disable everything else first.
			for (int i = 0; i < this.m_progressStages.Length; ++i)
			{
				if (m_progressStages[i].m_cover != null)
				{
					// Only the selected stage's cover stays visible.
					m_progressStages[i].m_cover.gameObject.SetActive(i == stage);
				}
				for (int j = 0; j < this.m_progressStages[i].m_substage.Length; ++j)
				{
					if (this.m_progressStages[i].m_substage[j].m_ROMDisplay != null)
					{
						bool activate = i == stage && j == substage;
						this.m_progressStages[i].m_substage[j].m_ROMDisplay.gameObject.SetActive(activate);
					}
				}
			}

			// Enable additional info on the newly active display.
			if (switchingStages && this.m_showAdditionalInfo)
			{
				this.m_progressStages[stage].m_substage[substage].m_ROMDisplay.ShowAdditionalInfo(true);
			}
			this.m_progressStages[stage].m_substage[substage].m_ROMDisplay.ActivateDisplay(viaStageButton);

			// Now set everything relevant to the active, currently visible stage.
			// First, bounce the cover of the newly selected stage.
			if (stage != m_currentStage && m_progressStages[stage].m_cover != null)
			{
				// Cancels a running scale tween, snaps the cover to 1.1, then eases it back to 1.
				// After ResetProgress m_currentStage is -1, so the first stage bounces too.
				iTween.StopByType(m_progressStages[stage].m_cover.gameObject, "Scale");
				m_progressStages[stage].m_cover.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
				iTween.ScaleTo(m_progressStages[stage].m_cover.gameObject, this.m_iTweenArgsButtonScaleDown);
			}

			// If fading isn't enabled right now, instantly change the human animation, otherwise
			// wait for the current animation to finish and then apply the new one.
			if (this.m_humanAvatarAnimation != null)
			{
				if (this.m_humanAvatarOverlay != null && !immediate)
				{
					// While this flag is set, Update does not replay the clip. The new stage data
					// is applied only after the overlay has faded out.
					this.m_humanAnimationFading = true;
					iTween.ColorTo(this.m_ROMAvatar.gameObject, this.m_iTweenArgsROMFadeOff);
					iTween.StopByTag(this.m_humanAvatarOverlay.gameObject, "colorto_alpha");
					iTween.ColorTo(this.m_humanAvatarOverlay.gameObject, new iTween.ArgumentData(new object[] {
							"allowondisabled", true,
							"includechildren", false,
							"a", 0f,
							"duration", RangeOfMotionProgressManager.FADE_TIME / 2,
							"easetype", iTween.EaseType.linear,
							"ignoretimescale", true,
							"tags", new List<string>{ "colorto_alpha" },
							"oncomplete", (Action)delegate
							{
								// Set the ROM avatar data.
								this.m_ROMAvatar.SetStageData(this.m_progressStages[stage].m_substage[substage].m_ROMAvatarData);
								// ROM updating stays disabled on the last stage.
								if (!lastStage) { this.m_ROMAvatar.SetROMUpdateEnabled(true); }
								// Adjust the visibility/scale of the hip bar.
								if (this.m_ROMAvatarHipBar != null)
								{
									this.m_ROMAvatarHipBar.SetActive(this.m_progressStages[stage].m_substage[substage].m_hasHipBar);
									this.m_ROMAvatarHipBar.transform.localScale = this.m_progressStages[stage].m_substage[substage].m_hipBarScale;
								}
								// Set the angle of human avatar.
								Vector3 angle = this.m_humanAvatarAnimation.transform.localEulerAngles;
								angle.y = this.m_progressStages[stage].m_substage[substage].m_humanAngle;
								this.m_humanAvatarAnimation.transform.localEulerAngles = angle;

								// Then replace the animation and get everything playing again.
								if (this.m_progressStages[stage].m_substage[substage].m_exampleClip != null)
								{
									this.m_humanAnimationPlaying = this.m_progressStages[stage].m_substage[substage].m_exampleClip.name;
										this.m_fadeOnAnimationRestart = this.m_progressStages[stage].m_substage[substage].m_fadeOnAnimationRestart;
									SetAnimation();
									iTween.ColorTo(m_ROMAvatar.gameObject, m_iTweenArgsROMFadeOn);
									iTween.ColorTo(m_humanAvatarOverlay.gameObject, m_iTweenArgsHumanFadeOn);
								}
								else
								{
									this.m_humanAvatarAnimation.Stop();
									iTween.ColorTo(m_ROMAvatar.gameObject, m_iTweenArgsROMFadeOn);
									iTween.ColorTo(m_humanAvatarOverlay.gameObject, m_iTweenArgsHumanFadeOn);
								}
							}
						}));
				}
				else
				{
					this.m_humanAnimationFading = false;
					// If the substage has an example animation, play it.
					if (this.m_progressStages[stage].m_substage[substage].m_exampleClip != null)
					{
						this.m_humanAnimationPlaying = this.m_progressStages[stage].m_substage[substage].m_exampleClip.name;
						this.m_fadeOnAnimationRestart = this.m_progressStages[stage].m_substage[substage].m_fadeOnAnimationRestart;
						SetAnimation();
					}
					else
					{
						this.m_humanAvatarAnimation.Stop();
					}
					// Set the ROM avatar data.
					this.m_ROMAvatar.SetStageData(this.m_progressStages[stage].m_substage[substage].m_ROMAvatarData);
					if (!lastStage) { this.m_ROMAvatar.SetROMUpdateEnabled(true); }
					Vector3 angle = this.m_humanAvatarAnimation.transform.localEulerAngles;
					angle.y = this.m_progressStages[stage].m_substage[substage].m_humanAngle;
					this.m_humanAvatarAnimation.transform.localEulerAngles = angle;
					// Adjust the visibility/scale of the hip bar.
					if (this.m_ROMAvatarHipBar != null)
					{
						this.m_ROMAvatarHipBar.SetActive(this.m_progressStages[stage].m_substage[substage].m_hasHipBar);
						this.m_ROMAvatarHipBar.transform.localScale = this.m_progressStages[stage].m_substage[substage].m_hipBarScale;
					}
				}
			}
			// Now set the description/body text.
			if (this.m_descriptionLabel != null)
			{
				if (!immediate)
				{
					iTween.ColorTo(this.m_descriptionLabel.gameObject, new iTween.ArgumentData(new object[] {
							"a", 0f,
							"duration", 0.2f,
							"easetype", iTween.EaseType.linear,
							"ignoretimescale", true,
							"tags", new List<string>{ "colorto_alpha" },
							"oncomplete", (Action)delegate
							{
								// If the new key is empty, the label stays faded at alpha 0.
								if (!String.IsNullOrEmpty(m_progressStages[stage].m_substage[substage].m_string))
								{
									this.m_descriptionLabel.key = this.m_progressStages[stage].m_substage[substage].m_string;
									this.m_descriptionLabel.Localize();
									iTween.ColorTo(this.m_descriptionLabel.gameObject, new iTween.ArgumentData(new object[] {
											"a", 1f,
											"duration", 0.2f,
											"easetype", iTween.EaseType.linear,
											"ignoretimescale", true,
											"tags", new List<string>{ "colorto_alpha" } }));
								}
							} }));
				}
				else
				{
					this.m_descriptionLabel.key = this.m_progressStages[stage].m_substage[substage].m_string;
					this.m_descriptionLabel.Localize();
				}
			}
			// Finally, keep track of the highest stage and also the currently enabled indices.
			this.m_currentStage = stage;
			this.m_currentSubStage = substage;
			this.m_highestStage = Mathf.Max(this.m_highestStage, stage);
		}
		/// <summary>
		/// Resets the progress on the screen to the very first stage.
		/// </summary>
		public void ResetProgress()
		{
			this.m_showAdditionalInfo = false;
			// Enable the first element.
			this.m_currentStage = -1;
			this.m_currentSubStage = 0;
			this.m_highestStage = 0;

			int stage = SaveGameManager.Instance.ActiveSaveProfile.m_basicInfo.m_validated ? 1 : 0;
			this.EnableStage(stage, 0, true, false);

			// Also disable all progress dots.
			for (int i = 0; i < this.m_progressStages.Length; ++i)
			{
				if (m_progressStages[i].m_button != null)
				{
					// Buttons are shown for every stage up to the current one.
					this.m_progressStages[i].m_button.SetActive(i <= m_currentStage);
				}
			}
		}
		/// <summary>
		/// Sets the open state of the ROM screen, used for switching avatars.
		/// </summary>
		/// <param name="open">If set to <c>true</c> open.</param>
		public void SetOpenState(bool open)
		{
			Global.BroadcastMessage("OnRangeOfMotionScreenChangeState", open);
		}
		/// <summary>
		/// Used to switch to a different stage - defaults to the highest completed substage.
		/// </summary>
		public void SwitchStage()
		{
			// The stage is identified by the button that sent the click, not by a parameter.
			UIInteractable input = UIClick.current != null ? UIClick.current.GetComponent<UIInteractable>() : null;
			int stage = -1;
			// First, find the index of the passed UIInteractable through the UIClick's, passed as a parameter in the UI.
			for (int i = 0; i < this.m_progressStages.Length; ++i)
			{
				if (m_progressStages[i].m_button == input)
				{
					stage = i;
					break;
				}
			}
			// If the stage wasn't found, return.
			if (stage == -1) { return; }
			// If the stage is the same as the current, and the selected substage is the first substage, return.
			if (stage == m_currentStage && m_currentSubStage == 0) { return; }
			// Otherwise, enable the new stage and its first substage.
			this.EnableStage(stage, 0, false, true);
		}
		/// <summary>
		/// Progresses the ROM sequence in some way - currently only sets a new stage immediately, but others could be implemented.
		/// </summary>
		public void Capture()
		{
			// First, check if this is the final default stage, and if so, return to the ROM screen.
			if (m_currentStage == m_progressStages.Length - 1) 
			{
				ActivateNextOrLatestStage();
				return;
			}

			// First, attempt to capture the current range of motion.
			ROMAvatar.ROMStageData currentROMAvatarData = null;
			if (this.m_currentStage >= 0 && this.m_currentStage < this.m_progressStages.Length
				&& this.m_currentSubStage >= 0 && this.m_currentSubStage < this.m_progressStages[m_currentStage].m_substage.Length)
			{
				currentROMAvatarData = this.m_progressStages[m_currentStage].m_substage[m_currentSubStage].m_ROMAvatarData;
			}
			if (currentROMAvatarData != null)
			{
				Debug.Log("We just captured the range of motion for " + currentROMAvatarData.m_sensorInput.m_sensorType + " " + currentROMAvatarData.m_sensorInput.m_sensorAxis + " " + currentROMAvatarData.m_sensorInput.m_invert + ", there should be a new API call for that.");
				SensorManager.Instance.CaptureROM(currentROMAvatarData.m_sensorInput, currentROMAvatarData.m_positive);
			}
			else
			{
				Debug.LogError("Pressed capture button but found no valid ROM stage at indices " + this.m_currentStage + ", " + this.m_currentSubStage);
			}

			ActivateNextOrLatestStage();
		}

		/// <summary>
		/// Used to move onto the next stage, or close if currently on the final stage.
		/// </summary>
		public void ActivateNextOrLatestStage()
		{
			// Then determine which stage to enable, capping at the last stage (the results stage.)
			if (m_currentSubStage + 1 == m_progressStages[m_currentStage].m_substage.Length)
			{
				if (m_currentStage == m_progressStages.Length - 1)
				{
					// Execute all ROM saving and disable ROM updates.
					this.m_ROMAvatar.SetROMUpdateEnabled(false);
					if (this.m_ROMAvatar != null)
					{
						this.m_ROMAvatar.SaveROM();
					}
					ActionListManager.Execute(m_finishedActionList, false);
				}
				else
				{
					// After revisiting an earlier stage this returns to the highest stage reached;
					// otherwise it advances by one, capped at the last stage. For example, highest
					// 3 and current 1 gives 3, while current 3 gives 4.
					int stage = Mathf.Min(m_currentStage != m_highestStage ? m_highestStage : m_currentStage + 1, m_progressStages.Length - 1);

					// SwitchStage reads UIClick.current, so it is swapped for the target button's
					// click and then restored.
					UIClick temp = UIClick.current;
					UIClick.current = m_progressStages[stage].m_button != null ? m_progressStages[stage].m_button.GetComponent<UIClick>() : null;
					SwitchStage();
					UIClick.current = temp;
					if (this.m_progressStages[stage].m_button != null)
					{
						this.m_progressStages[stage].m_button.SetActive(true);
					}
				}
			}
			else
			{
				// Otherwise, simply start with the next substage.
				EnableStage(this.m_currentStage, this.m_currentSubStage + 1, false, false);
			}
		}

		public void SkipROM()
		{
			if (this.m_ROMAvatar == null) { return; }

			// Dummy data is set before updates are disabled and the ROM is saved.
			this.m_ROMAvatar.UseDummyData();
			this.m_ROMAvatar.SetROMUpdateEnabled(false);
			this.m_ROMAvatar.SaveROM();

			ActionListManager.Execute(m_finishedActionList, false);
		}
		/// <summary>
		/// Toggles the visibility of the additional info for the currently active stage.
		/// </summary>
		/// <param name="show">If set to <c>true</c> show.</param>
		public void DisplayAdditionalInfo(bool show)
		{
			// Prevent spam-toggling.
			if (this.m_showAdditionalInfo == show) { return; }

			this.m_showAdditionalInfo = show;
			// Indexes the current stage's display, so it requires a stage to be active.
			this.m_progressStages[this.m_currentStage].m_substage[this.m_currentSubStage].m_ROMDisplay.ShowAdditionalInfo(show);

			if (show)
			{
				AnalyticsManager.Instance.LogROMViewHistoryEvent();
			}
		}
		/// <summary>
		/// Recalibrates all sensors.
		/// </summary>
		public void Recalibrate()
		{
			SensorManager.Instance.RecalibrateFromRangeOfMotion();
		}
	}
}
