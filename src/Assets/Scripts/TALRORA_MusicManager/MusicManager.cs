/*
 * Static music player. Awake creates a looping 2D AudioSource child and starts the main menu music
 * at once. CrossfadeMusic only stores the next clip; the caller drives FadeOut(t) and then
 * FadeIn(t) with t from 0 to 1. The first FadeIn call swaps in the stored clip, because PlayMusic
 * clears nextMusic afterwards.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{

    private static AudioClip mainMenuMusic;

    private static AudioClip currentMusic;
    private static AudioClip nextMusic;

    private static AudioSource musicSource;

    public static bool musicActive = true;

    // Use this for initialization
    void Awake()
    {
        GameObject audioGO = new GameObject("MUSIC_SOURCE");
        audioGO.transform.SetParent(gameObject.transform);
        musicSource = audioGO.AddComponent<AudioSource>();
        // A blend of 0 makes the source fully 2D, so its volume does not depend on position.
        musicSource.spatialBlend = 0;
        musicSource.loop = true;

        mainMenuMusic = Resources.Load<AudioClip>("Audio/Music/music_main_menu");

        PlayMainMenuMusic(false);
    }



    public static void PlayMusic(AudioClip clip)
    {
        if(musicSource == null)
            return;
        
        currentMusic = clip;

        musicSource.clip = currentMusic;
        musicSource.Play();

        nextMusic = null;

    }

    public static void StopMusic()
    {
        if (musicSource != null) musicSource.Stop();
    }

    /// <summary>
    /// Volume falls linearly: t of 0.25 gives 0.75.
    /// </summary>
    public static void FadeOut(float t)
    {
        musicSource.volume = 1f - t;
    }

    public static void FadeIn(float t)
    {
        if (nextMusic != null)
            PlayMusic(nextMusic);

        musicSource.volume = t;
    }

    public static void ForceCrossfadeEnd()
    {
        musicSource.volume = 1f;
    }

    public static void CrossfadeMusic(AudioClip music)
    {
        nextMusic = music;
    }

    public static void PlayMainMenuMusic(bool crossfade = true) {
        if(crossfade)
            CrossfadeMusic(mainMenuMusic);
        else
            PlayMusic(mainMenuMusic);
    }


    /// <summary>
    /// Mutes instead of stopping, so playback position is kept; returns the previous setting so the
    /// caller can restore it.
    /// </summary>
    public static bool SetMusicActive(bool active)
    {
        bool previous = musicActive;
        musicActive = active;

        musicSource.mute = !musicActive;
        return previous;
    }

}
