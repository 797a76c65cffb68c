/*
 * A notice shown while another player connects. Init spins the optional icon, writes the player's
 * name followed by the text T() returns for a fixed key, and turns on the main camera's
 * BlurOptimized effect. OnDestroy turns that blur off again on the camera captured in Init.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class OtherPlayerConnectingMessage : MonoBehaviour
{
    [SerializeField] private Text _text;
    [SerializeField] private Image _image;

    private Camera _mainCamera;
    /// <summary>
    /// Created once in Init and reused by every iteration of the rotator.
    /// </summary>
    private WaitForSecondsRealtime _rotatorDelay;

    public void Init(string connectedPlayerName)
    {
        _rotatorDelay = new WaitForSecondsRealtime(0.1f);

        if (_image != null)
        {
            StartCoroutine(IconRotator());
        }
        if (_text != null)
        {
            _text.text = $"{connectedPlayerName} {"MainMenu:Multiplayer:Message:Connecting".T()}";
        }

        // The camera is stored so that OnDestroy disables blur on the same camera. If Init never
        // ran, the field stays null and OnDestroy skips the blur.
        _mainCamera = Camera.main;
        if (_mainCamera != null)
        {
            BlurOptimized blur = _mainCamera.GetComponent<BlurOptimized>();
            if (blur != null)
            {
                blur.enabled = true;
            }
        }
    }

    private void OnDestroy()
    {
        if (_mainCamera != null)
        {
            BlurOptimized blur = _mainCamera.GetComponent<BlurOptimized>();
            if (blur != null)
            {
                blur.enabled = false;
            }
        }
    }

    /// <summary>
    /// Rotates by -15 degrees every 0.1 real seconds, so a full turn takes 24 steps, or 2.4
    /// seconds, whatever the time scale. The do-while rotates at least once before checking whether
    /// the object is still active.
    /// </summary>
    IEnumerator IconRotator()
    {
        RectTransform iconRect = _image.GetComponent<RectTransform>();
        do
        {
            iconRect.Rotate(0, 0, -15);
            yield return _rotatorDelay;
        } while (gameObject.activeInHierarchy);
    }
}
