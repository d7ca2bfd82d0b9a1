/*
 * Keeps a fixed pool of eight non-spatial AudioSources and hands out the next idle one for each
 * sound. Loops are played with Play and single sounds with PlayOneShot. Static methods mute, stop
 * or pause the whole pool. Pausing remembers which loops were playing so that resuming can start
 * them again.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour {

	static int maxSources = 8;

	static AudioSource[] audioSources;
	static int currentSource;
	static HashSet<AudioSource> pausedLoops = new HashSet<AudioSource>();

	public static bool sfxActive = true;

	void Awake()
	{
		audioSources = new AudioSource[maxSources];

		GameObject empty = new GameObject("SFX_SOURCES");
		empty.transform.SetParent( gameObject.transform );

		for(int i = 0 ; i < maxSources ; ++i)
		{
			audioSources[i] = empty.AddComponent<AudioSource>();
			audioSources[i].spatialBlend = 0f;
		}
	}

	/// <summary>
	/// Searches round-robin from the last used index for a source that isn't playing, wrapping at
	/// the end, and returns null once a full cycle finds every source busy. With eight sources and
	/// currentSource at 3, it checks 3 to 7 and then 0 to 2. After index 2 the counter is back at
	/// 3, which ends the search.
	/// </summary>
	static AudioSource Source()
	{
		int start = currentSource;

		while(true)
		{
			if (currentSource == audioSources.Length)
				currentSource = 0;
			AudioSource source = audioSources[currentSource++];

			if(!source.isPlaying)
				return source;

			if (currentSource % audioSources.Length == start % audioSources.Length)
				return null;
		}
	}

	/// <summary>
	/// Returns null when the clip is null or no source is free, so callers must check the result.
	/// </summary>
	public static AudioSource Play(AudioClip clip, float volume = 1f, bool loop = false)
	{
		if (clip == null)
			return null;

		AudioSource source = Source();
		if (source == null)
			return source;

		source.volume = volume;
		source.clip = clip;
		source.pitch = 1f;
		source.loop = loop;
		source.playOnAwake = false;

		if(loop)
			source.Play();
		else
			source.PlayOneShot(clip);
		return source;
	}

	public static void StopAll()
	{
		if (audioSources == null)
			return;

		for (int i = 0 ; i < maxSources ; ++i)
			audioSources[i].Stop();
	}

	/// <summary>
	/// Because Source reuses sources, a caller holding one can check here that it is still playing
	/// this clip.
	/// </summary>
	public static bool isMine(AudioSource source, AudioClip clip)
	{
		return	
			source != null &&
			source.isPlaying &&
			source.clip != null &&
			source.clip == clip;
	}

	/// <summary>
	/// Applies the mute to every pooled source and returns the setting that was in force before.
	/// </summary>
	public static bool SetSfxActive(bool active)
	{
		bool res = sfxActive;
		sfxActive = active;

		foreach (AudioSource a in audioSources)
			a.mute = !sfxActive;

		return res;
	}

	public static void PauseSfx(bool pause)
	{
		bool active = !pause;
		foreach (AudioSource a in audioSources)
        {
			// When pausing, playing loops are recorded before every source is disabled. On resume,
			// only the recorded sources are re-enabled and restarted with Play, and each is
			// removed from the set.
			if(pause && a.loop && a.isPlaying)
				pausedLoops.Add(a);
			a.enabled = active;
			if(active && pausedLoops.Remove(a))
				a.Play();
		}
	}
}
