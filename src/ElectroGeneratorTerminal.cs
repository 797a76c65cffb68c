/*
 * Runs a generator terminal through its states. Going active shows an electricity effect and loops
 * a working sound. Going non-active does two things: on the authority it stores the day-night time
 * in the synced data, and on every peer it runs a coroutine that calms the electricity, hides it
 * and then plays an explosion. OnUpdate, on the authority only, compares that stored time with the
 * current DayNightControl time. Once more than 5 has passed, it sets the terminal to Broken, whose
 * visual swaps in the broken mesh.
 */
using System.Collections;
using System.Collections.Generic;
using KeyValueStorage;
using Transport;
using UnityEngine;

public class ElectroGeneratorTerminal : Terminal<ElectroGeneratorTerminalData>
{
    [SerializeField]
    private Mesh brokenmesh;

    [SerializeField]
    private ParticleSystem electricity;

    [SerializeField]
    private ParticleSystem explosion;

    protected override void VisualPerformBroken(UID sender)
    {
        base.VisualPerformBroken(sender);
        GetComponent<MeshFilter>().mesh = brokenmesh;
        // The broken mesh gets a fixed rotation and unit scale, replacing whatever transform the
        // intact model had.
        base.transform.rotation = Quaternion.Euler(-90f, 0f, -180f);
        base.transform.localScale = new Vector3(1f, 1f, 1f);
    }

    protected override void VisualPerformActive(UID sender)
    {
        base.VisualPerformActive(sender);
        electricity.gameObject.SetActive(value: true);
        Sound.CmdLoop("GeneratorSmallWork", 25f);
    }

    protected override void VisualPerformNonActive(UID sender)
    {
        base.VisualPerformNonActive(sender);
        StartCoroutine(TurnOffElectricity());
    }

    protected override void AuthPerformNonActive(UID sender)
    {
        base.AuthPerformNonActive(sender);
        // Storing the time here arms the Broken timeout that OnUpdate checks, and SetDirty sends
        // the value to peers.
        Data.ActivateTime = Locator.ObjectCreator.DayNightControl.Time;
        SetDirty();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // ActivateTime starts at -1, so the > 0 test keeps an unarmed terminal from breaking. Only
        // the authority may change the state.
        if (HasAuthority && State == TerminalState.NonActive && Data.ActivateTime > 0f && Locator.ObjectCreator.DayNightControl.Time - Data.ActivateTime > 5f)
        {
            AuthSetState(TerminalState.Broken);
            AuthPerform();
        }
    }

    private IEnumerator TurnOffElectricity()
    {
        Sound.CmdStop();
        Sound.CmdLoop("molniya", 10f);
        float time = 0f;
        while (time < 1f)
        {
            ParticleSystem.NoiseModule noise = electricity.noise;
            // time grows by deltaTime/4 each frame, so the noise strength fades linearly from 20
            // to 0 over about four seconds. For example, at time 0.5 the strength is 20 - 10 = 10.
            noise.strength = new ParticleSystem.MinMaxCurve(20f - time * 20f);
            time += Time.deltaTime / 4f;
            yield return new WaitForEndOfFrame();
        }
        ParticleSystem.EmissionModule emission = electricity.emission;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
        yield return new WaitForEndOfFrame();
        electricity.gameObject.SetActive(value: false);
        yield return new WaitForSeconds(1f);
        Sound.CmdStop();
        Sound.CmdPlay("TowerFallOnSentinel", 25f, loop: true);
        explosion.Play();
    }
}
