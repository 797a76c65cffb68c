/*
 * Builds two lookup layers once, in the constructor, and answers lookups from them. The clips
 * table maps clip keys to AudioClips taken from AudioAssets. The XML text asset Data/AudioList
 * maps sound names to clip keys, either globally (defaultClips) or per actor id and sound type
 * (actorsClips). Callers resolve a sound in two steps, ClipId giving a key and ClipById the clip,
 * or in one step through the obsolete Clip overloads, which log which of the two layers lacks an
 * entry.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Получает и возвращает по id звуки и музыку.
/// </summary>
public class AudioSystem : Singleton<AudioSystem>
{
    public enum BackgroundSoundType
    {
        Night,
        Day,
        Battle,
        Weather
    }

    /// <summary>
    /// Clip key to AudioClip; each key is the id of an AudioAssets entry.
    /// </summary>
    Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    // Подписи для звуков для конкретных действий actor
    Dictionary<string, Dictionary<string, string>> actorsClips = new Dictionary<string, Dictionary<string, string>>();
    /// <summary>
    /// Sound name to clip key, filled from the XML elements that are not "actor".
    /// </summary>
    Dictionary<string, string> defaultClips = new Dictionary<string, string>();
    // Путь к файлу с прописыанными звуками
    const string pathFile = "Data/AudioList";

    public AudioSystem()
    {
        LoadAllClips();
        ParseActorList();
    }

    void ParseActorList()
    {
        // If the asset is missing, Resources.Load returns null and reading its text throws, so
        // construction fails.
        TextAsset txt = Resources.Load<TextAsset>(pathFile);

        XmlDocument doc = new XmlDocument();
        // A null resolver keeps the parser from fetching external DTDs or entities.
        doc.XmlResolver = null;
        doc.InnerXml = txt.text;
        // Every SoundList element is scanned. Among its element children, "actor" in any letter
        // case goes to the actor table and any other element name goes to the default table;
        // comments and text are skipped.
        XmlNodeList nodeList = doc.GetElementsByTagName("SoundList");
        for (int j = 0; j < nodeList.Count; j++)
        {
            XmlNode actor_node = nodeList[j];
            XmlNodeList childNodes = actor_node.ChildNodes;
            for (int i = 0; i < childNodes.Count; i++)
            {
                var childNode = childNodes[i];
                if (childNode.NodeType != XmlNodeType.Element)
                    continue;
                string nodeName = childNode.Name.ToLower();
                switch (nodeName)
                {
                    case "actor":
                        ParseActorSounds(childNode);
                        break;
                    default:
                        ParseDefaulSounds(childNode);
                        break;
                }
            }
        }
    }

    void LoadAllClips()
    {
        clips = new Dictionary<string, AudioClip>();
        // Dictionary.Add throws on a duplicate clip id, which stops the load.
        foreach (var clip in AudioAssets.instance.clips)
            clips.Add(clip.id, clip.clip);
        Debug.LogWarning(ToString() + " located " + clips.Count + " clips");
    }

    /// <summary>
    /// Стандартные звуки
    /// </summary>
    void ParseDefaulSounds(XmlNode sound)
    {
        string id = "";
        string clip = "";

        XmlAttributeCollection attributes = sound.Attributes;
        for (int i = 0; i < attributes.Count; i++)
        {
            XmlAttribute attribute = attributes[i];
            // Attribute names here are matched exactly, so "ID" is ignored, unlike the element
            // name.
            switch (attribute.Name)
            {
                case "id":
                    id = attribute.Value;
                    break;
                case "file":
                    clip = attribute.Value;
                    break;
            }
        }
        // For <Sound id="Hit" file="hit_01"/> this stores "Hit" → "hit_01"; a repeated id throws
        // and stops parsing.
        defaultClips.Add(id, clip);
    }

    /// <summary>
    /// Заполняем xml файл с звуками для конкретного actor
    /// </summary>
    void ParseActorSounds(XmlNode actor)
    {
        string actor_id = "";
        XmlAttributeCollection attributes = actor.Attributes;
        for (int i = 0; i < attributes.Count; i++)
        {
            XmlAttribute attribute = attributes[i];
            // Here the attribute name is lowercased, so "ID" also sets the actor id. A second
            // actor with the same id throws at the Add below rather than merging.
            string attributeName = attribute.Name.ToLower();
            switch (attributeName)
            {
                case "id":
                    actor_id = attribute.Value;
                    break;
            }
        }
        actorsClips.Add(actor_id, new Dictionary<string, string>());
        // Every child element is taken as a sound entry; comments and text nodes, whose
        // attribute collection is null, are skipped.
        foreach (XmlNode sound in actor)
        {
            if (sound.NodeType != XmlNodeType.Element)
                continue;
            var id = "";
            var file = "";
            XmlAttributeCollection attrs = sound.Attributes;
            for (int i = 0; i < attrs.Count; i++)
            {
                XmlAttribute attribute = attrs[i];
                // "type" is the key; Sound.CmdPlay looks it up with a SoundType name, so values
                // must match those enum names exactly.
                switch (attribute.Name)
                {
                    case "type":
                        id = attribute.Value;
                        break;
                    case "file":
                        file = attribute.Value;
                        break;
                }
            }
            // A repeated type within one actor throws.
            actorsClips[actor_id].Add(id, file);
        }
    }

    AudioClip[] LoadAllAudio(string directoryPath)
    {
        return Resources.LoadAll<AudioClip>(directoryPath);
    }

    public void PlayOverlaySound(string id, bool isRandomPitch = true)
    {
        // id is a clip key, not an XML sound name.
        var clip = AudioSystem.GetInstance().ClipById(id);
        if (clip != null)
        {
            var overlaySound = Pool.Pop<OverlaySound>("OverlaySound");
            if (overlaySound != null)
            {
                // maxDistance 1 and spatialBlend 0 make the sound fully 2D, so the origin position
                // does not change its loudness; nothing plays if the clip is missing or the pool
                // yields nothing.
                overlaySound.Play(clip, Vector3.zero, 1, 0, isRandomPitch);
            }
        }
    }

    public string ClipId(string sound)
    {
        if (sound == null)
            return null;

        string clip = null;
        // An unknown name leaves clip null, so both null and unknown input return null without
        // logging.
        defaultClips.TryGetValue(sound, out clip);
        return clip;
    }

    [System.Obsolete]
    public AudioClip Clip(string sound)
    {
        if (string.IsNullOrEmpty(sound))
        {
            Debug.LogWarning("Empty sound id");
            return null;
        }

        // A name absent from the XML but present as a clip key means the caller passed a key; that
        // case is logged, and null is returned either way.
        if (!defaultClips.ContainsKey(sound))
        {
            if (clips.ContainsKey(sound))
            {
                Debug.LogError("Clip is set in Audios and not set in xml. Clip: " + sound);
            }
            return null;
        }

        var clipName = defaultClips[sound];
        AudioClip clip;
        // TryGetValue leaves clip null on a miss, so the method still returns null after logging.
        if (!clips.TryGetValue(clipName, out clip))
        {
            Debug.LogErrorFormat("Clip is set in xml and not set in Audios. Clip: {0} Key: {1}", sound, clipName);
        }
        else if (clip == null)
            Debug.LogErrorFormat("Clip with key {0} is null", clipName);

        return clip;
    }

    public string ClipId(string id, string sound)
    {
        if (id == null)
        {
            Debug.LogError("Can't get null id");
            return null;
        }
        if (sound == null)
        {
            Debug.LogError("Can't get null sound");
            return null;
        }
        // An unknown actor or sound type returns null silently, unlike the null checks above.
        if (!actorsClips.ContainsKey(id) || !actorsClips[id].ContainsKey(sound))
            return null;

        return actorsClips[id][sound];
    }

    /// <summary>
    /// Возвращаем звук
    /// </summary>
    [System.Obsolete]
    public AudioClip Clip(string id, string sound)
    {
        if (string.IsNullOrEmpty(sound))
        {
            Debug.LogWarning("Empty sound id");
            return null;
        }

        if (!actorsClips.ContainsKey(id)) return null;
        if (!actorsClips[id].ContainsKey(sound)) return null;
        var key = actorsClips[id][sound];
        AudioClip clip;
        if (!clips.TryGetValue(key, out clip))
        {
            Debug.LogErrorFormat("Can't find audio clip {0}", key);
        }
        else if (clip == null)
        {
            Debug.LogErrorFormat("Clip with key {0} is null", key);
        }

        return clip;
    }

    public AudioClip ClipById(string id)
    {
        // Empty or null ids return null silently; an unknown id is logged and also returns null.
        if (string.IsNullOrEmpty(id))
            return null;

        AudioClip clip = null;
        if (!clips.TryGetValue(id, out clip))
            Debug.LogError("Can't find audio clip by id " + id);

        return clip;
    }
}
