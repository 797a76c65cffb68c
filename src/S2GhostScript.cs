/*
 * Briefly shows a translucent ghost. On enable it caches the child renderers, starts a clock and
 * schedules its own destruction after 2 seconds. Meanwhile, Update tints every renderer with a
 * pulsing alpha.
 */
using UnityEngine;

public class S2GhostScript : MonoBehaviour
{
    private Renderer[] rend;
    private float alpha;
    private float startTime;

    private void OnEnable()
    {
        rend = GetComponentsInChildren<Renderer>();
        startTime = Time.time;
        alpha = 0.0f;
        Destroy(gameObject, 2f);
    }

    private void Update()
    {
        // At 1.5 s, PingPong(0.15, 0.1) gives 0.05, so alpha peaks at 0.1 at one second and falls
        // back toward 0 by two seconds.
        alpha = Mathf.PingPong((Time.time - startTime) / 10f, 0.1f);
        foreach (Renderer renderer in rend)
        {
            renderer.material.SetColor("_Color", new Color(0.6f, 0.8f, 0.8f, alpha));
        }
    }
}
