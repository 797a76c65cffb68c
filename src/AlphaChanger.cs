/*
 * Fades this object's CanvasGroup in, then turns off every AudioSource in the scene and plays
 * background track 0 until Escape is held. After that it stops the music and unloads and shuts
 * down the InitializeScene singleton. Start must fetch the group before the coroutine reads it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AlphaChanger : MonoBehaviour
{
    [SerializeField]
    private Image blackImage;
    [SerializeField]
    private Image logoImage;

    private CanvasGroup group;

    private void Start()
    {
        group = GetComponent<CanvasGroup>();
        StartCoroutine(ChangeAlpha());
    }

    private IEnumerator ChangeAlpha()
    {
        while (group.alpha <= 1)
        {
            // Each frame alpha moves 1.2 * deltaTime of the remaining gap toward 1, for example
            // from 0 to 0.02 at 60 fps. Lerp only approaches 1, so once alpha passes 0.9 it snaps
            // to 1 and the loop ends.
            group.alpha = Mathf.Lerp(group.alpha, 1, Time.deltaTime * 1.2f);
            if (group.alpha > .9f) {
                group.alpha = 1;
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        foreach (var item in FindObjectsOfType<AudioSource>())
        {
            item.enabled = false;
        }
        
        // All sources were just disabled, so the background music source is enabled explicitly
        // before track 0 plays.
        BackgroundMusic.Instance.SetSourceEnable(true);
        BackgroundMusic.Instance.PlayMusic(0);
        while (!(Input.GetKey(KeyCode.Escape)))
        {
            yield return new WaitForEndOfFrame();
        }
        BackgroundMusic.Instance.StopMusic(false);
        
        Singleton<InitializeScene>.GetInstance().UnloadAllDataBases();
        Singleton<InitializeScene>.ShutDown();
    }
}
