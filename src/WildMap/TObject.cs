/*
 * Base for map entries. The constructor stores the name as id and creates a GameObject of the same
 * name with a RectTransform, placed at the given local position under the parent at 100 by 100.
 * UpdateTransfrom moves it and SetActive shows or hides it.
 */
using UnityEngine;

namespace WildMap
{
	public class TObject
	{
		public string id;

		protected GameObject m_MapObject;
		public GameObject mapObject { get { return m_MapObject; } }

		public TObject(string name, Vector2 position, Transform p_ParentTransform)
		{
			id = name;

			m_MapObject = new GameObject(name);
			m_MapObject.AddComponent<RectTransform>();

			CreateRectangle(position, p_ParentTransform);

		}

		private void CreateRectangle(Vector2 position, Transform p_ParentTransform)
		{
			var RTF = m_MapObject.GetComponent<RectTransform>();
			RTF.transform.SetParent(p_ParentTransform);
			RTF.transform.localPosition = position;
			RTF.localScale = Vector3.one;
			RTF.sizeDelta = new Vector2(100, 100);
			// Made the first sibling, so it draws behind siblings added earlier.
			RTF.SetAsFirstSibling();
		}

		public void UpdateTransfrom(Vector2 localPosition, float localRotation)
		{
			mapObject.transform.localPosition = localPosition;
		}

		public void SetActive(bool value)
		{
			mapObject.SetActive(value);
		}
	}
}
