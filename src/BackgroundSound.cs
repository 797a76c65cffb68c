/*
 * Plays 2D effects on one AudioSource, either as one-shots with per-name de-duplication or looped.
 * It also keeps named ambient child objects created from a prefab. It forwards battle start and
 * stop to BackgroundMusic and blocks that component's random track choice during a battle. The
 * first instance to wake becomes instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class BackgroundSound : MonoBehaviour
{

    public static bool HasInstance => (instance != null);

    public bool Block { get; set; }

    /// <summary>
    /// Sound name to ambient object; an entry can hold a destroyed object, which the accumulation
    /// path replaces.
    /// </summary>
    Dictionary<string, GameObject> ambients = new Dictionary<string, GameObject>();

    /// <summary>
    /// Names of sounds currently playing through PlaySound; PlaySoundLooped adds names here too.
    /// </summary>
    HashSet<string> playingSounds = new HashSet<string>();


    public static BackgroundSound instance;
    AudioSource m_AudioSource;

    public AudioSource Audio
    {
        get
        {
            if (m_AudioSource == null)
            {
                m_AudioSource = GetComponent<AudioSource>();
            }
            return m_AudioSource;
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        m_AudioSource = Audio;
    }

    GameObject ambientPrefab;

    public void PlayBattle(FightMusicType type = FightMusicType.Classic)
    {
        if (!Block)
        {
            // Blocking BackgroundMusic keeps SetRandomMusic from replacing the fight track;
            // StopBattle clears the block even when PlayBattle was skipped.
            BackgroundMusic.Instance.PlayBattle(type);
            BackgroundMusic.Instance.Block = true;
        }
    }

    public void StopBattle()
    {
        BackgroundMusic.Instance.StopBattle();
        BackgroundMusic.Instance.Block = false;
    }

    public void PlayAmbient(string soundName, bool withAppearing = false, float time = 1.5f, bool withAccumulation = false)
    {

        if (ambientPrefab == null)
        {
            // The prefab is loaded once, on first use.
            ambientPrefab = Resources.Load("Prefabs/AmbientPrefab") as GameObject;
        }

        // With accumulation, a live ambient only has AccumulationTime reset to 5, a destroyed one
        // is recreated, and a new name gets a new object. Without accumulation, any existing
        // entry, even a destroyed one, makes the call do nothing.
        if (withAccumulation)
        {
            if (ambients.ContainsKey(soundName))
            {
                if (ambients[soundName] == null)
                {
                    var ambient = CreateAmbient();
                    ambient.GetComponent<Ambient>().AccumulationTime = 5;
                    ambient.GetComponent<Ambient>().PlaySound(soundName, withAppearing, time, withAccumulation);
                    ambients[soundName] = ambient;
                }
                else
                {
                    ambients[soundName].GetComponent<Ambient>().AccumulationTime = 5;
                }
            }
            else
            {
                var ambient = CreateAmbient();
                ambient.GetComponent<Ambient>().AccumulationTime = 5;
                ambient.GetComponent<Ambient>().PlaySound(soundName, withAppearing, time, withAccumulation);
                ambients.Add(soundName, ambient);
            }
        }
        else
        {
            if (ambients.ContainsKey(soundName))
            {
                return;
            }

            var go = CreateAmbient();

            ambients.Add(soundName, go);
            go.GetComponent<Ambient>().PlaySound(soundName, withAppearing, time, withAccumulation);
        }
    }

    GameObject CreateAmbient()
    {
        GameObject go = Instantiate(ambientPrefab);
        go.transform.parent = transform;

        return go;
    }

    public void StopAmbient(string soundName, bool withDamping = false, float time = 1.5f)
    {
        if (!ambients.ContainsKey(soundName))
        {
            return;
        }
        ambients[soundName].GetComponent<Ambient>().StopSound(withDamping, time);

        // With damping, the Ambient runs its own fade and the object is not destroyed here. The
        // entry is dropped either way, so a later PlayAmbient creates a fresh object.
        if (!withDamping)
        {
            Destroy(ambients[soundName]);
        }
        ambients.Remove(soundName);
    }

    public void PlaySoundIgnoringListener(string p_SoundName)
    {
        // This flag stays set for every later sound on this source.
        Audio.ignoreListenerPause = true;
        var clip = AudioSystem.GetInstance().Clip(p_SoundName);
        Audio.PlayOneShotWithLog(clip);
    }

    public void PlaySound(string p_SoundName, float p_WaitTime = 0f)
    {
        if (!playingSounds.Contains(p_SoundName))
        {
            StartCoroutine(PlaySoundProcess(p_SoundName, p_WaitTime));
        }
    }

    public void PlaySoundLooped(string p_SoundName)
    {
        var clip = AudioSystem.GetInstance().Clip(p_SoundName);
        Audio.clip = clip;
        Audio.loop = true;
        Audio.Play();
        playingSounds.Add(p_SoundName);
    }

    public void StopSoundLooped()
    {
        Audio.Stop();
        Audio.loop = false;
        Audio.clip = null;
    }


    IEnumerator PlaySoundProcess(string soundName, float waitTime)
    {
        // Delays of 0.01 seconds or less skip the wait, which runs in scaled time.
        if (waitTime > 0.01f)
        {
            yield return new WaitForSeconds(waitTime);
        }
        playingSounds.Add(soundName);
        var clip = AudioSystem.GetInstance().Clip(soundName);
        Audio.PlayOneShotWithLog(clip);
        // This wait uses real time, so a time scale of 0 does not keep the name blocked past the
        // clip's length.
        yield return new WaitForSecondsRealtime(clip.length);
        playingSounds.Remove(soundName);
    }
}
