/*
 * Drives a single music AudioSource. It plays tracks from the on-ground or underground lists, or
 * by name through AudioSystem, and switches tracks through a fade-out coroutine. A static volume
 * survives instance changes and is applied again in Awake and after each fade. PlayBattle fades
 * the current track and then loops the fight track through callbackAfterStop; StopBattle fades out
 * and asks SetRandomMusic for the next track.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class BackgroundMusic : MonoBehaviour
{
    public AudioSource source;
    public List<AudioClip> audioClipsOnground;
    public List<AudioClip> audioClipsUnderground;

    /// <summary>
    /// Static, so a value set while no instance exists is applied at the next Awake.
    /// </summary>
    private static float volume = 1f;
    IEnumerator stopSmooth;

    bool firstPlayed = false;

    public static BackgroundMusic Instance
    {
        get; private set;
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        source.volume = volume;
    }

    public static float Volume
    {
        get
        {
            return volume;
        }
        set
        {
            volume = value;
            if (Instance != null)
            {
                Instance.source.volume = value;
            }
        }
    }



    public void SetSourceEnable(bool state)
    {
        source.enabled = state;
    }

    public bool IsPlaying
    {
        get
        {
            return source.isPlaying;
        }
    }

    public bool Block { get; set; }


    /// <summary>
    /// Returns while a track plays or Block is set. The first call always plays index 0. After
    /// that, each call has about an 80% chance of picking a random on-ground index and otherwise
    /// plays nothing.
    /// </summary>
    public void SetRandomMusic()
    {
        if (source.isPlaying || Block) return;
        if (!firstPlayed)
        {
            firstPlayed = true;
            source.clip = audioClipsOnground[0];
            source.PlayWithLog(); return;
        }
        if (UnityEngine.Random.Range(0f, 1f) > 0.2f)
        {
            var musicId = UnityEngine.Random.Range(0, audioClipsOnground.Count);
            // A repeat of the last index retries: with lastPlayed 2, a roll of 2 recurses and a
            // roll of 0 plays index 0. Because lastPlayed starts at 0, the first random pick is
            // never index 0.
            if (lastPlayed == musicId)
            {
                SetRandomMusic();
                return;
            }

            lastPlayed = musicId;

            source.clip = audioClipsOnground[musicId];
            source.PlayWithLog();
        }
    }

    public void PlayRandomMusic()
    {

        var musicId = UnityEngine.Random.Range(0, audioClipsOnground.Count);
        // On a repeat this falls back to SetRandomMusic, which does check isPlaying and Block.
        if (lastPlayed == musicId)
        {
            SetRandomMusic();
            return;
        }

        lastPlayed = musicId;

        source.clip = audioClipsOnground[musicId];
        source.PlayWithLog();
    }

    public void PlayMusic(int id = 0)
    {
        // The index must be within the list, or the List indexer throws.
        source.clip = audioClipsOnground[id];
        source.loop = false;
        source.PlayWithLog();
    }

    public void PlayEndingMusic(string soundId)
    {
        // soundId is an XML sound name, resolved through the obsolete name lookup.
        source.clip = AudioSystem.GetInstance().Clip(soundId);
        source.loop = false;
        source.PlayWithLog();
    }

    public void PlayBunkerMusic(int id = 0)
    {
        source.clip = audioClipsUnderground[id];
        source.loop = true;
        source.PlayWithLog();
    }

    public void PlaySummerMusic()
    {
        source.clip = AudioSystem.GetInstance().Clip("SummerMusic");
        source.loop = true;
        source.PlayWithLog();
    }

    /// <summary>
    /// Keeps repeated PlayBattle calls from restarting the fade.
    /// </summary>
    bool isBattle = false;
    public void PlayBattle(FightMusicType type = FightMusicType.Classic)
    {
        if (!isBattle)
        {
            isBattle = true;
            string soundName;
            switch (type)
            {
                case FightMusicType.Classic:
                    soundName = "Fight";
                    break;
                case FightMusicType.WendigoSuspence:
                    soundName = "WendigoSuspence";
                    break;
                default:
                    soundName = "Fight";
                    break;
            }
            // The current track fades out first; only then does callbackAfterStop loop the chosen
            // fight track.
            RunSmoothStop(false, soundName, callbackAfterStop);
        }
    }
    /// <summary>
    /// Music to set after fading in battle,
    /// </summary>
    /// <param name="soundId">id previously stored sound</param>
    void callbackAfterStop(string soundId)
    {
        source.clip = AudioSystem.GetInstance().Clip(soundId);
        source.loop = true;
        source.PlayWithLog();

    }
    public void StopBattle()
    {
        if (isBattle)
        {
            isBattle = false;
            // After the fade, SetRandomMusic picks the next track unless Block is set.
            RunSmoothStop(true);
        }
    }

    public void StopMusic(bool randomAfterStop = false)
    {
        // When nothing plays there is no fade, so randomAfterStop has no effect.
        if (!IsPlaying)
        {
            return;
        }
        RunSmoothStop(randomAfterStop);
    }

    void RunSmoothStop(bool randomAfterStop = false, string soundid = "", PlaySound callback = null)
    {
        if (stopSmooth != null)
        {
            // Only one fade may drive the source. A cancelled fade never runs its callback, so
            // StopBattle during PlayBattle's fade drops the fight track, and the new fade starts
            // from the partly lowered volume.
            StopCoroutine(stopSmooth);
        }
        stopSmooth = StopSmootly(randomAfterStop, soundid, callback);
        StartCoroutine(stopSmooth);
    }

    /// <summary>
    /// Fading background music
    /// </summary>
    /// <param name="randomAfterStop"> start random track</param>
    /// <param name="soundid">Id previously saved sound</param>
    /// <param name="callback">Callback to set after fading</param>
    IEnumerator StopSmootly(bool randomAfterStop = false, string soundid = "", PlaySound callback = null)
    {
        var volume = source.volume;

        while (volume > 0)
        {
            volume -= Time.deltaTime;
            source.volume = volume;
            yield return new WaitForEndOfFrame();
        }

        source.Stop();
        source.clip = null;
        source.volume = Volume;

        if (randomAfterStop)
        {
            SetRandomMusic();
        }
        if (callback != null)
        {
            callback(soundid);
        }
        stopSmooth = null;
    }

    /// <summary>
    /// Plays every on-ground clip in order, waiting each clip's length, then wraps: with three
    /// clips the order is 0, 1, 2, 0, and so on.
    /// </summary>
    IEnumerator MusicQueue()
    {
        var musicIndex = 0;
        while (true)
        {
            source.clip = audioClipsOnground[musicIndex];
            source.PlayWithLog();

            yield return new WaitForSeconds(source.clip.length);
            musicIndex++;
            if (musicIndex > audioClipsOnground.Count - 1)
            {
                musicIndex = 0;
            }
        }
    }
    int lastPlayed = 0;

    // Запустить звук после выключения музыки
    public delegate void PlaySound(string id);
}
