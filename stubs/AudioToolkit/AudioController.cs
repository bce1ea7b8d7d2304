// Stands in for ClockStone Audio Toolkit's AudioController: plays sounds by audio ID (silently), applies the category volumes to them and keeps the music.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : SingletonMonoBehaviour<AudioController>
{
	public bool PlayWithZeroVolume;
	public float musicCrossFadeTime;

	readonly Dictionary<string, float> m_categoryVolumes = new Dictionary<string, float>();
	AudioObject m_music;

	public static AudioObject Play(string audioID, float volume = 1f, float delay = 0f, float startTime = 0f)
	{
		return Instance.Spawn(audioID, Instance.transform.position, null, volume, delay, startTime);
	}

	public static AudioObject Play(string audioID, Vector3 worldPosition, Transform parentObj = null, float volume = 1f, float delay = 0f, float startTime = 0f)
	{
		return Instance.Spawn(audioID, worldPosition, parentObj, volume, delay, startTime);
	}

	public static AudioObject Play(string audioID, Transform parentObj)
	{
		return Instance.Spawn(audioID, parentObj.position, parentObj, 1f, 0f, 0f);
	}

	public static AudioObject PlayMusic(string audioID)
	{
		AudioController controller = Instance;
		// Audio Toolkit cross-fades to the new music over musicCrossFadeTime, but this stub stops
		// the old music at once.
		StopMusic(controller.musicCrossFadeTime);
		controller.m_music = controller.Spawn(audioID, controller.transform.position, null, 1f, 0f, 0f, "Music");
		if (controller.m_music != null) controller.m_music.GetComponent<AudioSource>().loop = true;
		return controller.m_music;
	}

	public static bool StopMusic(float fadeOut)
	{
		AudioObject music = Instance.m_music;
		Instance.m_music = null;
		if (music == null) return false;
		// The fadeOut argument is ignored here, so the music stops and is destroyed at once, where
		// Audio Toolkit fades it out over fadeOut seconds.
		music.Stop();
		return true;
	}

	public static void SetCategoryVolume(string name, float volume)
	{
		Instance.m_categoryVolumes[name] = volume;
		foreach (AudioObject sound in FindObjectsOfType<AudioObject>())
			if (sound.m_category == name) sound.GetComponent<AudioSource>().volume = sound.m_volume * volume;
	}

	float CategoryVolume(string name)
	{
		float volume;
		return m_categoryVolumes.TryGetValue(name, out volume) ? volume : 1f;
	}

	// Music is in the category "Music", every other sound in "SFX" (the game's two categories).
	AudioObject Spawn(string audioID, Vector3 position, Transform parent, float volume, float delay, float startTime, string category = "SFX")
	{
		if (volume * CategoryVolume(category) <= 0f && !PlayWithZeroVolume) return null;
		GameObject go = new GameObject("AudioObject:" + audioID);
		go.transform.position = position;
		if (parent != null) go.transform.parent = parent;
		go.AddComponent<AudioSource>();
		AudioObject audioObject = go.AddComponent<AudioObject>();
		audioObject.m_category = category;
		audioObject.Begin(volume, CategoryVolume(category), delay, startTime);
		return audioObject;
	}
}
