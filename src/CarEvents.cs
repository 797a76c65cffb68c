/*
 * Drives a scripted car sequence: it plays sounds, shows snow and space objects, swaps the camera
 * target from the first jeep to the second, and fades to dark grayscale with a heavy vignette,
 * then fades back and cleans up on teleport. Both fade coroutines write to the camera effects on
 * CameraMovement.instance, so Teleport stops them all before starting its quick reverse fades.
 * Objects switched on by EnableSnowPart and AnimEnd are switched off again by CameraChange and
 * TurnOffSpace.
 */
using System.Collections;
using UnityEngine;
using Colorful;
using BrandNewUI;

public class CarEvents : MonoBehaviour
{
    public ParticleSystem[] snowParticles;
    public ParticleSystem fog;
    public GameObject[] teleportEndParts;
    public GameObject space;
    
    public GameObject[] jeep1wheels;

    public GameObject jeep1;
    public GameObject jeep2;

    private void Start()
    {
        // The second jeep stays hidden until CameraChange makes it the camera target.
        jeep2.SetActive(false);
    }

    //play sounds
    private void AnimStart()
    {
        BackgroundSound.instance.PlaySound("TheCar");
        BackgroundSound.instance.PlaySound("TheCarMusic", 5f);
    }
    //turn on snow ps
    private void EnableSnowPart()
    {
        space.SetActive(true);
        foreach(var snow in snowParticles)
        {
            snow.gameObject.SetActive(true);
        }
    }

    //focus on second cam
    private void CameraChange()
    {
        jeep2.SetActive(true);
        // The first jeep is lifted 100 units instead of being deactivated, and its wheels are
        // hidden separately below.
        jeep1.transform.position += Vector3.up * 100f;
        CameraMovement.instance.targetTransform = jeep2.transform;
        foreach (var snow in snowParticles)
        {
            snow.gameObject.SetActive(false);
        }
        foreach(var wheel in jeep1wheels)
        {
            wheel.SetActive(false);
        }
    }

    private void Death()
    {
        CameraMovement.instance.vignette.Color = new Color(0, 0, 0);
        StartCoroutine(setVignette(true, 25f));
        StartCoroutine(changeGrayscale(true, 25f));
    }

    //turn on fog ps
    private void StartTeleport()
    {
        fog.gameObject.SetActive(true);
    }
    //turn parts what remove space
    private void AnimEnd()
    {
        foreach(var part in teleportEndParts)
        {
            part.gameObject.SetActive(true);
        }
    }

    private void Teleport()
    {
        // Invoke is not a coroutine, so the StopAllCoroutines call below does not cancel this
        // two-second cleanup.
        Invoke("TurnOffSpace", 2f);

        // Stops the 25-second Death fades so that they do not keep writing Amount and Darkness
        // against the 0.5-second reverse fades.
        StopAllCoroutines();
        StartCoroutine(changeGrayscale(false, 0.5f));
        StartCoroutine(setVignette(false, 0.5f));

        Grayscale gs = CameraMovement.instance.GetComponent<Grayscale>();
    }

    private void TurnOffSpace()
    {
        space.SetActive(false);
        foreach (var part in teleportEndParts)
        {
            part.gameObject.SetActive(false);
        }
    }

    private IEnumerator changeGrayscale(bool toGray, float speedOfColorChange)
    {
        Grayscale gs = CameraMovement.instance.GetComponent<Grayscale>();
        // Low luminance weights stay in place for the whole fade and are replaced only after a
        // fade back to colour.
        gs.RedLuminance = 0.05f;
        gs.GreenLuminance = 0.05f;
        gs.BlueLuminance = 0.05f;

        float time = 0f;
        float curGray = gs.Amount;

        while (time < 1)
        {
            // speedOfColorChange works as a duration in seconds: with 25 and a 0.02 s frame, each
            // frame adds 0.0008, so time reaches 1 after about 1250 frames, roughly 25 seconds.
            time += Time.deltaTime / speedOfColorChange;
            // The fade starts from the value captured at the start, so a fade begun midway
            // continues from the current amount; Mathf.Lerp clamps time, so the last step lands
            // exactly on the target.
            gs.Amount = Mathf.Lerp(curGray, (toGray ? 1f : 0f), time);

            yield return new WaitForEndOfFrame();
        }

        if (!toGray)
        {
            gs.RedLuminance = 0.3f;
            gs.GreenLuminance = 0.6f;
            gs.BlueLuminance = 0.115f;
        }
    }

    private IEnumerator setVignette(bool state, float speedOfColorChange)
    {
        float time = 0f;
        float curValue = CameraMovement.instance.vignette.Darkness;

        // Because this is a do-while, Darkness is written at least once even when the first step
        // already reaches 1.
        do
        {
            time += Time.deltaTime / speedOfColorChange;

            CameraMovement.instance.vignette.Darkness = Mathf.Lerp(curValue, state ? 70f : 0f, time);
            yield return null;
        } while (time < 1);
    }
}
