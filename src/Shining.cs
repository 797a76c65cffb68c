/*
 * Makes every MeshRenderer under this object pulse by swapping its material instances to a
 * rim-light shader and animating "_RimPower" from a coroutine. The coroutine rebuilds the material
 * setup whenever some renderer is inactive. Original colors and shaders are saved per material
 * index and restored on deactivation or before the next rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Shining : MonoBehaviour
{
    MeshRenderer[] renderers;
    Shader rimLight;
    Shader[] defaultShaders;
    Color[] defaultColors;
    /// <summary>
    /// Entries are base material names. They are compared against Unity's instanced material names,
    /// which end in " (Instance)".
    /// </summary>
    public string[] ignore = new string[] { "TerminalRed" };
    
    public Color color = new Color(231/255f, 166/255f, 63/255f, 0f);
    List<Material> shadedMaterials = new List<Material>();
    List<Material> allMaterials = new List<Material>();

    public float frequency = 2f;
    public float brightness = 5f;
    public bool isActivateOnInit;

    bool isShiningActiveNow;

    IEnumerator ShiningRoutine;
    


    public void Start()
    {
        if (isActivateOnInit)
        {
            ActivateShining(true);
        }
    }

    /// <summary>
    /// False until renderers have been collected, and false again whenever any collected renderer
    /// is inactive in the hierarchy.
    /// </summary>
    bool RenderersReady
    {
        get
        {
            return renderers != null && !renderers.Any(ren => !ren.gameObject.activeInHierarchy);
        }
    }

    Building LocalBuilding => GetComponent<Building>();
    bool IsBuilding => LocalBuilding != null;
    
    /// <summary>
    /// Restores saved defaults first, so that defaultColors and defaultShaders still line up index
    /// for index with allMaterials. Then it destroys any tracked material no longer referenced by a
    /// child renderer, even an inactive one.
    /// </summary>
    void SetRimShadersNew()
    {
        #region Delete default materials
        if (allMaterials != null && allMaterials.Count > 0)
        {
            for (int i = 0; i < allMaterials.Count; i++)
            {
                allMaterials[i].color = defaultColors[i];
                allMaterials[i].shader = defaultShaders[i];
            }
        }
        var inUse = new HashSet<Material>(GetComponentsInChildren<MeshRenderer>(true).SelectMany(r => r.sharedMaterials));
        foreach (var item in shadedMaterials)
        {
            if (!inUse.Contains(item)) Destroy(item);
        }
        foreach (var item in allMaterials)
        {
            if (!inUse.Contains(item)) Destroy(item);
        }
        shadedMaterials.Clear();
        allMaterials.Clear();
        #endregion

        // Only active renderers are collected here. Reading renderer.materials gives this object
        // its own material instances to modify.
        renderers = GetComponentsInChildren<MeshRenderer>();
        if(renderers == null)
        {
            return;
        }

        foreach (var renderer in renderers)
        {
            foreach (var material in renderer.materials)
            {
                allMaterials.Add(material);
            }
        }

        defaultColors = new Color[allMaterials.Count];
        defaultShaders = new Shader[allMaterials.Count];

        rimLight = Resources.Load<Shader>("Shader/RimLightShader2");

        for (int i = 0; i < allMaterials.Count; i++)
        {
            defaultColors[i] = allMaterials[i].color;
            defaultShaders[i] = allMaterials[i].shader;
        }
        
        foreach (var item in allMaterials)
        {
            bool isIgnore = false;
            for (int i = 0; i < ignore.Length; i++)
            {
                string str = ignore[i] + " (Instance)";
                if (item.name == str)
                {
                    isIgnore = true;
                }
            }
            if (!isIgnore)
            {
                item.shader = rimLight;

                item.SetColor("_RimColor", color);
                item.renderQueue = 2000;
                item.SetFloat("_Frequency", frequency);
                item.SetFloat("_Brightness", brightness);
                shadedMaterials.Add(item);
            }
        }
    }

    /// <summary>
    /// Repeated calls with the same value do nothing. Setting renderers to null makes the new
    /// coroutine rebuild the materials first.
    /// </summary>
    public void ActivateShining(bool activate)
    {
        if (activate == isShiningActiveNow)
        {
            return;
        }
        
        if (activate)
        {
            isShiningActiveNow = true;
            renderers = null;
            ShiningRoutine = Shine();
            StartCoroutine(ShiningRoutine);
        }
        else
        {
            isShiningActiveNow = false;
            SetDefault();
        }
    }

    IEnumerator Shine()
    {
        // Gives an animated building time to build before shading starts.
        if (IsBuilding && LocalBuilding.AnimateBuild)
        {
            yield return new WaitForSeconds(1f);
        }

        while (true)
        {
            if (!RenderersReady)
            {
                SetRimShadersNew();
                yield return new WaitForFixedUpdate();
                continue;
            }

            // Updates one material per fixed step. With brightness 5 the value ranges from 0 to
            // 10, and with brightness 8 it ranges from 6 to 10.
            while (RenderersReady)
            {
                foreach (var item in shadedMaterials)
                {
                    float val = (Mathf.Sin(Time.time * frequency)
                        * (10 - brightness)) + brightness;

                    item.SetFloat("_RimPower", val);
                    yield return new WaitForFixedUpdate();
                }

                // Yields so that an empty material list does not make this loop spin within a
                // single frame.
                if (shadedMaterials.Count == 0)
                {
                    yield return new WaitForFixedUpdate();
                }
            }
        }
    }

    /// <summary>
    /// Stops the pulse and puts back the colors and shaders that were saved by index.
    /// </summary>
    public void SetDefault()
    {
        StopCoroutine(ShiningRoutine);

        for (int i = 0; i < allMaterials.Count; i++)
        {
            allMaterials[i].color = defaultColors[i];
            allMaterials[i].shader = defaultShaders[i];
        }
    }
}
