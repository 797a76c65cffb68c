/*
 * Swaps a ceiling between an opaque and a fading version when the watched Collapse fires
 * OnDestroy. IsDestroyed is synced through CollapseObserverData, so UpdateState on init and after
 * each deserialize shows the end state directly. Only the peer that receives the event runs the
 * fade.
 */
using System.Collections;
using NetObjects;
using UnityEngine;

namespace SideQuest1
{
	public class CollapseObserver : NetBehaviour<CollapseObserverData>
	{
		[SerializeField]
		private Collapse m_collapse;
		[SerializeField]
		private Renderer m_CeilingFade;
		[SerializeField]
		private GameObject m_CeilingOpaque;

		public override void OnInit(bool hasAuthority)
		{
			base.OnInit(hasAuthority);
			UpdateState();
			// An already destroyed observer never subscribes, so a late joiner does not replay the
			// fade.
			if (!Data.IsDestroyed)
			{
				m_collapse.OnDestroy += OnCollapseDestroy;
			}
		}

		protected override void PostDeserialize()
		{
			base.PostDeserialize();
			UpdateState();
		}

		private void OnCollapseDestroy()
		{
			if (Data.IsDestroyed)
				return;
			Data.IsDestroyed = true;
			SetDirty("Observable object was removed");
			m_collapse.OnDestroy -= OnCollapseDestroy;
			StartCoroutine(Fade(m_CeilingFade));
		}

		private void UpdateState()
		{
			if (Data.IsDestroyed)
			{
				m_CeilingOpaque.SetActive(false);
				m_CeilingFade.gameObject.SetActive(false);
			}
			else
			{
				m_CeilingOpaque.SetActive(true);
				m_CeilingFade.gameObject.SetActive(false);
			}
		}

		private IEnumerator Fade(Renderer l_Renderer)
		{
			// Loops until the first material's alpha is exactly 0, which MoveTowards reaches; for
			// example, alpha 1 falling at 2 per second takes about half a second.
			while (l_Renderer.materials[0].color.a != 0)
			{
				foreach (Material material in l_Renderer.materials)
				{
					Color l_Color = material.color;
					l_Color.a = Mathf.MoveTowards(l_Color.a, 0, 2 * Time.deltaTime);
					material.color = l_Color;
				}
				yield return new WaitForFixedUpdate();
			}
			m_CeilingOpaque.SetActive(false);
			m_CeilingFade.gameObject.SetActive(true);
		}
	}
}
