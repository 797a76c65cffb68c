using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Marker;

namespace WildMap
{
	public class MarkerButton : MonoBehaviour, IPointerClickHandler
	{
		/// <summary>
		/// Uid of the object this marker belongs to.
		/// </summary>
		public uint OwnerUid;

		public void OnPointerClick(PointerEventData eventData)
		{
		}
	}
}
