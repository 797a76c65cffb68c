/*
 * Runs the fourth ending once this networked object is enabled and initialised. It starts the
 * ending music and three coroutines: one fades a Gaussian blur out and back in before ending the
 * game, and two blink light arrays while the component stays enabled. A separate path starts when
 * the local authoritative player enters the trigger. That path waits for the local client, then
 * locks the player and moves them to a seat chosen by client id. The blur coroutine reads the
 * player that this path stores.
 */
using System.Collections;
using System.Collections.Generic;
using Colorful;
using NetObjects;
using UnityEngine;

public class EndingFour : NetBehaviourWithoutData
{
    public List<Transform> places;
    public GaussianBlur blur;
    public Light[] RoofLights;
    public Light[] Signalka;

    private Player m_Player;

    protected override void OnEnabledAndInitialized(bool hasAuthority)
    {
        base.OnEnabledAndInitialized(hasAuthority);

        BackgroundMusic.Instance.PlayEndingMusic("Ending");
        StartCoroutine(BlurController());
        StartCoroutine(pikapLightsBlink());
        StartCoroutine(SignalkaBlink());
    }

    /// <summary>
    /// Timeline, assuming Amount starts at 1: first 16 s of lowering Downscaling by 1 per second,
    /// so a value of 16 reaches the floor of 1 after 15 s. Then about 1 s fades Amount to 0,
    /// followed by an 8 s hold. Last, about 2 s raise Amount at 0.5 per second while Downscaling
    /// climbs 8 per second back to 16.
    /// </summary>
    IEnumerator BlurController()
    {
        float t = 0;

        while (t < 16)
        {
            t += Time.deltaTime;
            blur.Downscaling = Mathf.Clamp(blur.Downscaling - Time.deltaTime, 1, 16);
            yield return null;
        }

        while (blur.Amount > 0)
        {
            blur.Amount = Mathf.Clamp01(blur.Amount - Time.deltaTime);
            yield return null;
        }
        yield return new WaitForSeconds(8.0f);

        while (blur.Amount < 1)
        {
            blur.Amount = Mathf.Clamp01(blur.Amount + Time.deltaTime / 2);
            blur.Downscaling = Mathf.Clamp(blur.Downscaling + Time.deltaTime * 8, 1, 16);
            yield return null;
        }

        // Only the client whose player has authority ends the game, and m_Player must have been
        // set by WaitForInit by this point.
        if (m_Player.HasAuthority)
            Locator.ObjectCreator.FinalLaboratorySystem.TriggerEndGameLocal();
    }

    IEnumerator pikapLightsBlink()
    {
        yield return new WaitForSeconds(1.5f);

        GetComponent<Animator>().SetTrigger("Action");

        foreach (var i in RoofLights)
            i.intensity = 0;

        while (enabled)
        {
            // The two indices may coincide and light just one lamp. Switch-off and the next
            // switch-on happen in the same frame, so a lamp picked again simply stays lit.
            int rnd = Random.Range(0, RoofLights.Length);
            int rnd2 = Random.Range(0, RoofLights.Length);

            RoofLights[rnd].intensity = 1;
            RoofLights[rnd2].intensity = 1;
            yield return new WaitForSeconds(0.1f);

            RoofLights[rnd].intensity = 0;
            RoofLights[rnd2].intensity = 0;
        }
    }

    /// <summary>
    /// Needs at least five lights. Each 0.8 s cycle flashes lights 0-2 twice and then lights 2-4
    /// twice, with every on or off step lasting 0.1 s; light 2 belongs to both groups.
    /// </summary>
    IEnumerator SignalkaBlink()
    {
        foreach (var i in Signalka)
            i.intensity = 0;

        while(enabled)
        {
            Signalka[0].intensity = 1;
            Signalka[1].intensity = 1;
            Signalka[2].intensity = 1;
            yield return new WaitForSeconds(0.1f);

            Signalka[0].intensity = 0;
            Signalka[1].intensity = 0;
            Signalka[2].intensity = 0;
            yield return new WaitForSeconds(0.1f);

            Signalka[0].intensity = 1;
            Signalka[1].intensity = 1;
            Signalka[2].intensity = 1;
            yield return new WaitForSeconds(0.1f);

            Signalka[0].intensity = 0;
            Signalka[1].intensity = 0;
            Signalka[2].intensity = 0;
            yield return new WaitForSeconds(0.1f);

            Signalka[2].intensity = 1;
            Signalka[3].intensity = 1;
            Signalka[4].intensity = 1;
            yield return new WaitForSeconds(0.1f);

            Signalka[2].intensity = 0;
            Signalka[3].intensity = 0;
            Signalka[4].intensity = 0;
            yield return new WaitForSeconds(0.1f);

            Signalka[2].intensity = 1;
            Signalka[3].intensity = 1;
            Signalka[4].intensity = 1;
            yield return new WaitForSeconds(0.1f);

            Signalka[2].intensity = 0;
            Signalka[3].intensity = 0;
            Signalka[4].intensity = 0;
            yield return new WaitForSeconds(0.1f);
        }

    }

    private void OnTriggerEnter(Collider other)
    {
        Player p = other.GetComponent<Player>();
        // Only the local player's own collision starts the sequence, so each client seats only its
        // own player.
        if (p == null || !p.HasAuthority)
            return;

        StartCoroutine(WaitForInit(p));
    }

    IEnumerator WaitForInit(Player p)
    {
        // The seat index comes from LocalClient, so placement waits until it exists.
        while (LocalClient == null)
            yield return null;

        m_Player = p;
        m_Player.SetGodMode(true);
        m_Player.SteamAchievements.UpdateCounter(AchievementType.ENDING4, 1, AchievementUpdateType.Increase);

        m_Player.Control.AuthSetCanMove(MoveBlocker.Ending, false);
        m_Player.Control.AuthSetBlockRotation(true);
        m_Player.Control.AuthEndingFour();
        // places needs an entry for every client id that can reach this ending.
        m_Player.transform.position = places[LocalClient.MyId.Value].position;
        m_Player.transform.rotation = places[LocalClient.MyId.Value].rotation;
    }
}
