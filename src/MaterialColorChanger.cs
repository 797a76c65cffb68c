/*
 * Finds the renderer materials whose instance name matches a configured material name and changes
 * their main and emission colors. The matching runs lazily on first access and is then cached.
 * Setters write to every match, and getters read from the first match. Getters fall back to white
 * when nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialColorChanger : MonoBehaviour, IMaterialColorChanger
{
	[SerializeField]
	private string m_ChangableMaterialName = "TerminalRed";

	/// <summary>
	/// Each flag makes its getter log the missing-material error only once, not on every read.
	/// </summary>
	private bool m_MaterialMainColorErrorLogged;

	private bool m_MaterialEmissionColorErrorLogged;

	private Material[] m_RendererMaterials;

	private readonly List<Material> m_ChangableMaterials = new List<Material>();

	private bool m_ChangableMaterialFound;

	public Color MaterialMainColor
	{
		get
		{
			if (ChangableMaterials == null || ChangableMaterials.Count == 0)
			{
				if (!m_MaterialMainColorErrorLogged)
				{
					m_MaterialMainColorErrorLogged = true;
					Debug.LogError("No material found by name: " + m_ChangableMaterialName);
				}
				// White is returned as a neutral color when no material matched.
				return Color.white;
			}
			return ChangableMaterials[0].GetColor("_MainColor");
		}
		set
		{
			SetMainColor(value);
		}
	}

	public Color MaterialEmissionColor
	{
		get
		{
			if (ChangableMaterials == null || ChangableMaterials.Count == 0)
			{
				if (!m_MaterialEmissionColorErrorLogged)
				{
					m_MaterialEmissionColorErrorLogged = true;
					Debug.LogError("No material found by name: " + m_ChangableMaterialName);
				}
				return Color.white;
			}
			return ChangableMaterials[0].GetColor("_EmissionColor");
		}
		set
		{
			SetEmissionColor(value);
		}
	}

	private Material[] RendererMaterials
	{
		get
		{
			if (m_RendererMaterials == null)
			{
				// Renderer.materials gives per-renderer material instances. Caching the array
				// means they are fetched only once, and later color changes hit the same
				// instances.
				return m_RendererMaterials = GetComponent<Renderer>().materials;
			}
			return m_RendererMaterials;
		}
	}

	private List<Material> ChangableMaterials
	{
		get
		{
			// The flag is set even when nothing matched, so a failed search is not repeated and
			// the list stays empty.
			if (m_ChangableMaterialFound)
			{
				return m_ChangableMaterials;
			}
			Material[] rendererMaterials = RendererMaterials;
			foreach (Material material in rendererMaterials)
			{
				// Instanced materials carry a " (Instance)" suffix. With the default name, a
				// material named "TerminalRed (Instance)" matches here.
				if (material.name == m_ChangableMaterialName + " (Instance)")
				{
					m_ChangableMaterials.Add(material);
				}
			}
			m_ChangableMaterialFound = true;
			return m_ChangableMaterials;
		}
	}

	public void SetMainColor(Color color)
	{
		if (ChangableMaterials != null)
		{
			foreach (Material changableMaterial in ChangableMaterials)
			{
				// Every matching material gets the color, not just the first.
				changableMaterial.color = color;
			}
		}
	}

	public void SetEmissionColor(Color color)
	{
		if (ChangableMaterials != null)
		{
			foreach (Material changableMaterial in ChangableMaterials)
			{
				// Emission is set through the "_EmissionColor" shader property on each match. The
				// getter reads the same property.
				changableMaterial.SetColor("_EmissionColor", color);
			}
		}
	}
}
