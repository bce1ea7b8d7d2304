/*
 * Plays a UI sound when a chosen interaction happens on its object. Hover, press and click
 * callbacks each turn into a Trigger. PlayTrigger plays the sound for the configured AudioType
 * only when that trigger matches and the component is enabled.
 */
using System;
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Audio/NGUIAudioEvent")]
    public class NGUIAudioEvent : MonoBehaviour
    {
        public enum AudioType
        {
            Select,
            Back,
            Cancel,
            Pause,
            Start,
            Play,
            ChangeValue,
        }

        public AudioType m_type;

        public enum Trigger
        {
            OnClick,
            OnMouseOver,
            OnMouseOut,
            OnPress,
            OnRelease,
        }

        public Trigger m_trigger;

        /// <summary>
        /// This value is passed straight to AudioController.Play.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float m_volume = 1.0f;

        protected virtual void OnEnable()
        {
        }

        /// <summary>
        /// Start has its own sound, and every other type shares one click sound. An unknown value
        /// yields an empty string, which PlayTrigger treats as silence.
        /// </summary>
        public static string GetSoundOfType(AudioType type)
        {
            switch (type)
            {
                case AudioType.Select:
                    return "gen_menu_click";
                case AudioType.Back:
                    return "gen_menu_click";
                case AudioType.Cancel:
                    return "gen_menu_click";
                case AudioType.Pause:
                    return "gen_menu_click";
                case AudioType.Start:
                    return "ui_start_button";
                case AudioType.Play:
                    return "gen_menu_click";
                case AudioType.ChangeValue:
                    return "gen_menu_click";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// For example, with m_trigger set to OnRelease, a press passes OnPress and is ignored, and
        /// the release plays the sound at m_volume.
        /// </summary>
        public void PlayTrigger(Trigger trigger)
        {
            if (!enabled)
                return;

            if (trigger != m_trigger)
                return;

            string sound = GetSoundOfType(m_type);

            if (!string.IsNullOrEmpty(sound))
            {
                AudioController.Play(sound, m_volume, 0f, 0f);
            }
        }

        protected virtual void OnHover(bool isOver) { PlayTrigger(isOver ? Trigger.OnMouseOver : Trigger.OnMouseOut); }
        protected virtual void OnPress(bool isPressed) { PlayTrigger(isPressed ? Trigger.OnPress : Trigger.OnRelease); }
        protected virtual void OnClick() { PlayTrigger(Trigger.OnClick); }
    }
}
