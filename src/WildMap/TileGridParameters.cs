/*
 * On Start, sets this object's GridLayoutGroup constraint count to the current world's width.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WildMap
{
	public class TileGridParameters : MonoBehaviour
	{
		private GridLayoutGroup m_GridLayoutGroup = null;

		private void Start()
		{
			m_GridLayoutGroup = GetComponent<GridLayoutGroup>();
			SetSize();
		}		
		
		private void SetSize()
		{
			m_GridLayoutGroup.constraintCount = World.current.Width;
		}
	}
}
