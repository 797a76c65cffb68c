/*
 * Spinner shown while saving. The icon turns -20 degrees per step on unscaled time, so it keeps
 * moving at time scale 0. Cancel sets time scale back to 1 and destroys the object.
 */
using System.Collections;
using UnityEngine;

public class SavingMessage : MonoBehaviour
{
    [SerializeField] private RectTransform _iconRect;

    void Start()
    {
        StartCoroutine(IconRotator());
    }

    IEnumerator IconRotator()
    {
        do
        {
            _iconRect.Rotate(0, 0, -20);
            // A coroutine resumes at most once per frame, so below 100 fps each frame advances one
            // step and the spin speed follows the frame rate.
            yield return new WaitForSecondsRealtime(0.01f);
        } while (gameObject.activeInHierarchy);
    }

    /// <summary>
    /// The id is not checked, unlike the same method in SaveExceptionMessage.
    /// </summary>
    private void Cancel(string id)
    {
        Time.timeScale = 1;
        Destroy(gameObject);
    }

    public void OnCloseButton()
    {
    }
}
