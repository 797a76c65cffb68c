/*
 * Keeps a single JobMaker component on its own GameObject, created on first access to jobMaker and
 * kept across scene loads with DontDestroyOnLoad.
 */
using UnityEngine;

public class JobMaker : MonoBehaviour
{
    private static JobMaker jobMakerObject;

    public static JobMaker jobMaker
    {
        get
        {
            if (jobMakerObject == null)
            {
                GameObject go = new GameObject("JobMaker");
                jobMakerObject = go.AddComponent<JobMaker>();
                GameObject.DontDestroyOnLoad(go);
            }
            return jobMakerObject;
        }
    }

    /// <summary>
    /// Replaces the instance that jobMaker returns with a new one that is not marked
    /// DontDestroyOnLoad.
    /// </summary>
    public static JobMaker CreateJobMakerWithOwner(string ownerID)
    {
        GameObject go = new GameObject(ownerID + "'s JobMaker");
        jobMakerObject = go.AddComponent<JobMaker>();
        return jobMakerObject;
    }

    public void DestroyObject(Transform t)
    {
        DestroyImmediate(t.gameObject);
    }
}
