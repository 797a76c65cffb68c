/*
 * Remembers the last AudioClip seen for each AudioSource in a static map and writes a debug log
 * line when a source's clip changes. StorePlayClipData updates the map and then calls
 * StoreAndLogUpdatedDataIfNeeded. That method calls StorePlayClipData again to get the source's
 * index for the log line. The second call finds the same clip already stored, so it returns
 * without recursing further. The public play methods pass straight through to AudioSource.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

public static class AudioSourceExtensions {

    /// <summary>
    /// Static, so one map is shared by every caller for the life of the domain.
    /// </summary>
    static Dictionary<AudioSource, AudioClip> SourceClipLastDictionary = new Dictionary<AudioSource, AudioClip>();

    static void CleanNullAudioSources() {
        // Destroyed sources compare equal to null through Unity's overloaded ==, so this removes
        // their entries, and it only rebuilds when at least one exists.
        var count = SourceClipLastDictionary.Count(sc => sc.Key == null);
        if (count > 0) {
            SourceClipLastDictionary = SourceClipLastDictionary.Where(sc => sc.Key != null)
                                        .ToDictionary(sc => sc.Key, sc => sc.Value);
        }
    }


    static int StorePlayClipData(AudioSource source, AudioClip clip) {
        // A null clip returns -1 and leaves the map untouched.
        if (clip == null) return -1;
        if (SourceClipLastDictionary.ContainsKey(source)) {
            if (SourceClipLastDictionary[source] != clip) {
                SourceClipLastDictionary[source] = clip;
                StoreAndLogUpdatedDataIfNeeded(source, clip);
            }
        }
        else {
            SourceClipLastDictionary.Add(source, clip);
            StoreAndLogUpdatedDataIfNeeded(source, clip);
        }
        // The index is the source's position in the map's enumeration, so with A then B stored,
        // source B gives 1.
        var index = -1;
        foreach (var item in SourceClipLastDictionary) {
            index++;
            if (item.Key == source) return index;
        }
        return index;
    }

    static bool ShouldStoreAndLog(AudioSource source, AudioClip clip)
    {
        return true;
    }

    static void StoreAndLogUpdatedDataIfNeeded(AudioSource source, AudioClip clip, string prefix = "")
    {
        
        if (!ShouldStoreAndLog(source, clip)) return;
        var index = StorePlayClipData(source, clip);
        Debug.Log($"{prefix} AudioSource: {source.name}:{index}" + $" and AudioClip: {clip.name}");
    }

    public static void PlayWithLog(this AudioSource source) {
        source.Play();
    }

    public static void PlayOneShotWithLog(this AudioSource source, AudioClip clip) {
        source.PlayOneShot(clip);
    }

}
