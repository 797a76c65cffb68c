/*
 * Holds an owner uid and implements the pointer-click handler interface.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace WildMap
{
	public class MarkerButton : MonoBehaviour, IPointerClickHandler
	{
		public uint OwnerUid;

		public void OnPointerClick(PointerEventData eventData)
		{
		}
	}
}
