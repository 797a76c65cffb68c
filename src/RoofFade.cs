/*
 * Fades a roof when the local player walks under it. Entering the trigger shows the fade roofs,
 * hides the opaque ones and lowers their alpha to 0. Leaving raises the alpha back to 1 and then
 * swaps the opaque roofs back in. Alpha lives in a per-renderer property block seeded from each
 * renderer's first shared material colour. Only one fade coroutine runs per object, and starting
 * one also stops the coroutines of the linked siblings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoofFade : MonoBehaviour
{
    public RoofFade[] siblings;

    public GameObject[] opaqueRoofs;

    public GameObject[] fadeRoofs;

    public bool triggerEnter = true;

    public bool triggerExit = true;

    private List<Renderer> fadeRoofRenderers = new List<Renderer>();

    private MaterialPropertyBlock m_MaterialPropertyBlock;

    private int m_ColorId;

    private IEnumerator m_Routine;

    private void Start()
    {
        m_MaterialPropertyBlock = new MaterialPropertyBlock();

        m_ColorId = Shader.PropertyToID("_Color");

        for(int i = 0; i < fadeRoofs.Length; i++)
        {
            var renderer = fadeRoofs[i].GetComponent<Renderer>();
            m_MaterialPropertyBlock.SetColor(m_ColorId, renderer.sharedMaterials[0].color);
            renderer.SetPropertyBlock(m_MaterialPropertyBlock);
            fadeRoofRenderers.Add(renderer);
        }

        // A fade to 1 at start ends by showing the opaque roofs and hiding the fade roofs.
        m_Routine = Fade(1);
        StartCoroutine(m_Routine);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!triggerEnter)
        {
            return;
        }

        var player = other.GetComponent<Player>();

        // Only the player this peer has authority over triggers a fade.
        if(player == null || !player.HasAuthority)
        {
            return;
        }

        DoFade(0);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!triggerExit)
        {
            return;
        }

        var player = other.GetComponent<Player>();

        if (player == null || !player.HasAuthority)
        {
            return;
        }

        DoFade(1);
    }

    public void StopFade()
    {
        if(m_Routine != null)
        {
            StopCoroutine(m_Routine);
            m_Routine = null;
        }
    }

    private void DoFade(float fade)
    {
        StopFade();

        // Siblings are stopped where they are, so their alpha stays at whatever value it had
        // reached.
        foreach (var sibling in siblings)
        {
            sibling.StopFade();
        }

        m_Routine = Fade(fade);
        StartCoroutine(m_Routine);
    }

    private IEnumerator Fade(float target)
    {
        if (target == 0)
        {
            SwitchRoof(true);
        }

        // Renderers fade one after another: at 2 alpha units per second a full fade takes 0.5 s
        // each, so three roofs take up to 1.5 s.
        foreach (var rend in fadeRoofRenderers)
        {
            rend.GetPropertyBlock(m_MaterialPropertyBlock);
            var color = m_MaterialPropertyBlock.GetColor(m_ColorId);
            // MoveTowards lands exactly on the target, so this exact comparison ends the loop.
            while (color.a != target)
            {
                color.a = Mathf.MoveTowards(color.a, target, Time.deltaTime * 2);
                m_MaterialPropertyBlock.SetColor(m_ColorId, color);
                rend.SetPropertyBlock(m_MaterialPropertyBlock);
                yield return null;
            }
        }

        if (target == 1)
        {
            SwitchRoof(false);
        }
    }

    private void SwitchRoof(bool flag)
    {
        if (flag)
        {
            foreach (var roof in opaqueRoofs)
            {
                roof.SetActive(false);
            }
            foreach (var fade in fadeRoofs)
            {
                fade.SetActive(true);
            }
        }
        else
        {
            foreach (var roof in opaqueRoofs)
            {
                roof.SetActive(true);
            }
            foreach (var fade in fadeRoofs)
            {
                fade.SetActive(false);
            }
        }
    }
}
