/*
 * Toggles a rim-light glow on this object's renderer. The first Play swaps every material to the
 * rim shader, and each call applies a prepared property block with the colour, frequency 2 and
 * brightness 5. Stop clears the block but leaves the shader swapped. Reading renderer.materials
 * gives this renderer its own material copies, which OnDestroy destroys.
 */
using UnityEngine;

public class RimLightShining : MonoBehaviour
{
    public Color color = new Color(231 / 255f, 166 / 255f, 63 / 255f, 0);

    private Shader m_Shader;
    private Renderer m_Renderer;
    private MaterialPropertyBlock m_MaterialPropertyBlock;
    private Material[] m_Materials;

    private void Awake()
    {
        m_Shader = Resources.Load<Shader>("Shader/RimLightShader2");
        m_Renderer = GetComponent<Renderer>();
        m_MaterialPropertyBlock = new MaterialPropertyBlock();
        m_MaterialPropertyBlock.SetColor("_RimColor", color);
        m_MaterialPropertyBlock.SetFloat("_Frequency", 2);
        m_MaterialPropertyBlock.SetFloat("_Brightness", 5);
    }

    public void Play()
    {
        if(m_Materials == null)
        {
            m_Materials = m_Renderer.materials;
            for( var i = 0; i < m_Materials.Length; ++i)
            {
                m_Materials[i].shader = m_Shader; 
            }
        }
        m_Renderer.SetPropertyBlock(m_MaterialPropertyBlock);
    }

    public void Stop()
    {
        m_Renderer.SetPropertyBlock(null);
    }

    private void OnDestroy()
    {
        if(m_Materials != null)
        {
            for(var i = 0; i < m_Materials.Length; ++i)
            {
                Destroy(m_Materials[i]);
            }
        }
    }

 }
