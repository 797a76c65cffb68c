/*
 * Declares a MapController field, plus Start and FixedUpdate callbacks with no body.
 */
using UnityEngine;

namespace WildMap
{
	public class PositionIcons : MonoBehaviour
	{
		private MapController m_MapController;

		void Start()
		{

		}

		void FixedUpdate()
		{
		}
	}
}
