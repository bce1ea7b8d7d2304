// Part of the stand-in for the Unity engine: AudioSource and AudioClip, data holders that play nothing but keep play state.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// The clips are assets that are not here: whoever builds the scene gives the length.
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		float m_startTime, m_time;
		bool m_playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }

		public void Play() { m_playing = true; m_startTime = Time.time - m_time / Mathf.Max(pitch, 0.0001f); }
		public void Pause() { m_time = time; m_playing = false; }
		public void Stop() { m_playing = false; m_time = 0f; }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }

		// Position in the clip: runs with time at the pitch while playing, wraps when looping, ends the play at the clip's end.
		public float time
		{
			get
			{
				if (!m_playing) return m_time;
				float t = (Time.time - m_startTime) * pitch, len = clip != null ? clip.length : 0f;
				if (len <= 0f) return 0f;
				return loop ? t % len : Mathf.Min(t, len);
			}
			set { m_time = value; if (m_playing) Play(); }
		}
		public bool isPlaying { get { return m_playing && clip != null && (loop || (Time.time - m_startTime) * pitch < clip.length); } }
	}
}
