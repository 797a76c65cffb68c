/*
 * Exposes two Inspector-assigned transforms, one for hints and one for popups, as read-only
 * properties.
 */
using UnityEngine;

public class HintsWithPopupRoot : MonoBehaviour
{
	[SerializeField]
	private Transform m_HintsRoot;

	[SerializeField]
	private Transform m_PopupRoot;

	public Transform HintRoot => m_HintsRoot;

	public Transform PopupRoot => m_PopupRoot;
}
