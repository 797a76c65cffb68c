/*
 * Handles right clicks on the map, converting the click into a point in the first child's rect and
 * marking the event used.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace WildMap
{
	public class MarkerPlacer : MonoBehaviour, IPointerClickHandler
	{
		RectTransform content;

		public void Start()
		{
			content = transform.GetChild(0) as RectTransform;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Right)
			{
				Vector2 localPos = Vector2.zero;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(content, eventData.position, content.GetComponentInParent<Camera>(), out localPos);
				// Local points are relative to the pivot; this makes them relative to the center,
				// so pivot (0, 0) and size (100, 100) turn (50, 50) into (0, 0).
				localPos = localPos - Vector2.Scale((new Vector2(0.5f, 0.5f) - content.pivot), content.sizeDelta);

				eventData.Use();
			}
		}
	}
}
