/*
 * Presents a list of sibling color changers as one changer. Setting a color writes it to every
 * sibling, and reading returns the first sibling's value.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComplexMaterialColorChanger : MonoBehaviour, IMaterialColorChanger
{
	[SerializeField]
	private List<MaterialColorChanger> m_SiblingChangers;

	public Color MaterialMainColor
	{
		get
		{
			// The first sibling stands for the whole group. The list must hold at least one entry,
			// or this index throws.
			return m_SiblingChangers[0].MaterialMainColor;
		}
		set
		{
			foreach (MaterialColorChanger siblingChanger in m_SiblingChangers)
			{
				siblingChanger.MaterialMainColor = value;
			}
		}
	}

	public Color MaterialEmissionColor
	{
		get
		{
			return m_SiblingChangers[0].MaterialEmissionColor;
		}
		set
		{
			foreach (MaterialColorChanger siblingChanger in m_SiblingChangers)
			{
				siblingChanger.MaterialEmissionColor = value;
			}
		}
	}
}
