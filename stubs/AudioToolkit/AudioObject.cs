// Stands in for ClockStone Audio Toolkit's AudioObject: one playing sound on its own GameObject (silent here), gone when it ends or is stopped.
using UnityEngine;

public class AudioObject : MonoBehaviour
{
	float m_endTime;
	internal float m_volume;	// played with, before its category's volume
	internal string m_category;

	public float volumeItem { get; set; }

	public float pitch
	{
		get { return GetComponent<AudioSource>().pitch; }
		set { GetComponent<AudioSource>().pitch = value; }
	}

	public static float TransformPitch(float semitones)
	{
		return Mathf.Pow(2f, semitones / 12f);
	}

	// The clips are not shipped, so a sound lasts its clip's length (none: it ends at once) unless it loops.
	internal void Begin(float volume, float categoryVolume, float delay, float startTime)
	{
		volumeItem = 1f;
		m_volume = volume;
		AudioSource source = GetComponent<AudioSource>();
		source.volume = volume * categoryVolume;
		source.Play();
		m_endTime = Time.time + delay + (source.clip != null ? source.clip.length - startTime : 0f);
	}

	public void Stop()
	{
		GetComponent<AudioSource>().Stop();
		Destroy(gameObject);
	}

	void Update()
	{
		if (!GetComponent<AudioSource>().loop && Time.time >= m_endTime) Stop();
	}
}
