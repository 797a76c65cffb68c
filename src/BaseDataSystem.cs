/*
 * Singleton base that loads a JSON text asset from Resources and keeps the parsed result in data.
 */
using UnityEngine;

public class BaseDataSystem<T> : Singleton<T> where T : new()
{
    public JSONObject data { get; private set; }

    protected virtual void Parse(string path)
    {
        string text = Resources.Load<TextAsset>(path).text;
        data = new JSONObject(text);
    }
}
