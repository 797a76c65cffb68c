/*
 * An on/off switch built on OutlineSelectable. Submit flips IsOn, raises Switched and slides the
 * selector at SwitchSpeed units per second of unscaled time, restarting any slide already running.
 * SetState places the selector instantly and raises no event. On sits at +width/2 and off at
 * -width/2 on the local x axis.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class Toggle : OutlineSelectable
	{
		public event Action<bool> Switched = a => { };

		[SerializeField] private Image m_Selector;

		public bool IsOn { get; private set; }

		private const float SwitchSpeed = 500;

		private Coroutine m_SwitchCoroutine;

		private RectTransform m_RectSelector;

		private RectTransform RectSelector
		{
			get
			{
				if (m_RectSelector == null)
					m_RectSelector = m_Selector.GetComponent<RectTransform>();

				return m_RectSelector;
			}
		}

		public override void Submit()
		{
			base.Submit();

			IsOn = !IsOn;
			Switched(IsOn);

			if (m_SwitchCoroutine != null)
				StopCoroutine(m_SwitchCoroutine);

			m_SwitchCoroutine = StartCoroutine(Switch());
		}

		public void SetState(bool isOn)
		{
			IsOn = isOn;
			float width = RectSelector.rect.width;
			// For example, a selector 40 wide is placed at x = 20 when on and at x = -20 when off.
			float targetPosition = IsOn ? width / 2f : -width / 2f;
			RectSelector.localPosition = RectSelector.localPosition.WithX(targetPosition);
		}

		private IEnumerator Switch()
		{
			float width = RectSelector.rect.width;
			float targetPosition = IsOn ? width / 2f : -width / 2f;
			// The exact comparison ends the loop because MoveTowards returns the target once it is
			// within one step. Unscaled time keeps the slide moving while the game is paused.
			while (RectSelector.localPosition.x != targetPosition)
			{
				float newX = Mathf.MoveTowards(RectSelector.localPosition.x, targetPosition, Time.unscaledDeltaTime * SwitchSpeed);
				RectSelector.localPosition = RectSelector.localPosition.WithX(newX);
				yield return null;
			}
		}
	}

}
