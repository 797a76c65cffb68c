/*
 * Starts a coroutine when the component starts, and it waits one frame and ends. World is fetched
 * lazily from the same GameObject, which RequireComponent guarantees has one. Fading waits for the
 * next physics step.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(World))]
internal class TileTeleportChecker : MonoBehaviour
{
    [SerializeField]
    private float checkPeriod = 0.5f;
    [SerializeField]
    private int consecutiveChecksRequired = 2;
    [SerializeField]
    private float boundSizeGap = 3f;

    private World _world;
    private World World
    {
        get
        {
            return _world ?? (_world = GetComponent<World>());
        }
    }

    private void Start()
    {
        StartCoroutine(TeleportCheck());
    }

    private int consecutiveChecks = 0;
    private IEnumerator TeleportCheck()
    {
        yield return null;
    }

    private IEnumerator Fading(float targetAlpha)
    {
        yield return new WaitForFixedUpdate();
    }
}
