/*
 * Drives emissive blinking on materials. While enabled, MainFlick alternates mainMat between
 * mainColor for periodTime and black for blackTime. Each perform RPC starts Flicker, which blacks
 * out a random entry of Materials and then restores that entry's MatColors color, and also starts
 * the Lights.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EmissionMaterialBlink : UsableCmdRpc
{
    [SerializeField]
    private Material mainMat;
    [SerializeField]
    private Color mainColor;
    [SerializeField]
    private List<Light> Lights;
    [SerializeField]
    private List<Color> MatColors;
    [SerializeField]
    private List<Material> Materials;
    [SerializeField]
    private float blackTime = 1f;
    [SerializeField]
    private float periodTime = 1f;

    private Color m_LastMainColor;
    private Color m_LastColor;
    private Sound m_MSound;
    private Dictionary<string, Color> m_DefColors = new Dictionary<string, Color>();
    private void Start()
    {
        // The emission is set on the referenced material objects themselves, so every renderer
        // sharing them goes dark.
        for (int i = 0; i < Materials.Count; i++)
            Materials[i].SetColor("_EmissionColor", Color.black);      
    }

    private IEnumerator p_MainFlick; 
    
    private void OnEnable()
    {
        // The enumerator is stored so that OnDisable stops this exact MainFlick; a new one starts
        // on each enable.
        p_MainFlick = MainFlick();
        StartCoroutine(p_MainFlick);
    }
    
    private void OnDisable()
    {
        StopCoroutine(p_MainFlick);
    }

    protected override void ReceivePerformRpc(Transport.UsablePerformRpc rpc)
    {
        // Every RPC starts one more Flicker loop, and none of these loops ends on its own.
        StartCoroutine(Flicker());
        StartLight();
    }


    private IEnumerator EpicEnding()
    {
        yield return new WaitForSeconds(1f);
        yield return new WaitForSeconds(1f);
    }

    void StartLight()
    {
        for (int i = 0; i < Lights.Count; i++)
        {
            Animation anim = Lights[i].GetComponent<Animation>();
            if (anim)
            {
                anim.Play();
            }
            else
            {
                // Lights without an Animation component are simply set to intensity 1.
                Lights[i].intensity = 1f;
            }
        }
    }

    private IEnumerator Flicker()
    {
        while (true)
        {
            // Integer Random.Range excludes the maximum, so with 3 materials it picks 0, 1 or 2.
            // MatColors needs an entry at that same index.
            int randomMat = Random.Range(0, Materials.Count);
            Materials[randomMat].SetColor("_EmissionColor", Color.black);
            yield return new WaitForSeconds(blackTime);
            Materials[randomMat].SetColor("_EmissionColor", MatColors[randomMat]);
            yield return new WaitForSeconds(periodTime);
        }
    }

    private IEnumerator MainFlick()
    {
        while (true)
        {
            mainMat.SetColor("_EmissionColor", mainColor);
            yield return new WaitForSeconds(periodTime);
            mainMat.SetColor("_EmissionColor", Color.black);
            yield return new WaitForSeconds(blackTime);
        }
    }
}
