/*
 * Holds two values set in the inspector and exposes them read-only, with defaults of 0.25 and
 * 5.25.
 */
using UnityEngine;

public class MapFocusParameters : MonoBehaviour
{
	[SerializeField] private float m_resizeValue = 0.25f;
	[SerializeField] private float m_maxSpacing = 5.25f;

	public float ResizeValue { get => m_resizeValue; }
	public float MaxSpacing { get => m_maxSpacing; }
}
