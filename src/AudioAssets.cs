/*
 * ScriptableObject asset listing audio clips by string id. It is loaded from Resources at
 * Data/Audios on first access unless the setter assigned one.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Audios", menuName = "Data/Audios", order = 3)]
public class AudioAssets : ScriptableObject
{
    private static AudioAssets _instance;

    public static AudioAssets instance
    {
        get
        {
            if (_instance == null)
                _instance = Resources.Load<AudioAssets>("Data/Audios");
            return _instance;
        }
        set { _instance = value; }
    }

    public List<AudioItem> clips;
}

[System.Serializable]
public class AudioItem
{
    public string id;
    public AudioClip clip;
}
