/*
 * Animates a day/night indicator. A background fill tracks progress through the current half of
 * the cycle, and sun and moon icons cross-fade when the phase flips. The first half of
 * DayCycleLength counts as Sun and the second as Moon. OnInit and OnEnable start a fast fade to
 * the current phase, and OnUpdate starts a slower one when the phase differs from the previous
 * frame's. Only one fade coroutine runs at a time, and it is held in m_ChangePhaseCoroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class DayPhaseView : PlayerUIBehaviour
	{
		private enum DayPhase
		{
			Sun,
			Moon
		}

		[SerializeField]
		private Image m_BackgroundFill;

		[SerializeField]
		private Image m_SunIcon;

		[SerializeField]
		private Image m_MoonIcon;

		private DayNightControl m_DayNightControl;

		/// <summary>
		/// Defaults to Sun, so at night the first OnUpdate sees a change and restarts the fade at
		/// the slow speed.
		/// </summary>
		private DayPhase m_LastPhase;

		private IEnumerator m_ChangePhaseCoroutine;

		protected override void OnInit()
		{
			m_DayNightControl = Locator.DayNightControl;
			DayPhase phase = DayPhase.Sun;
			if (m_DayNightControl.CurrentCycleTime > m_DayNightControl.DayCycleLength / 2f)
			{
				phase = DayPhase.Moon;
			}
			if (m_ChangePhaseCoroutine != null)
			{
				StopCoroutine(m_ChangePhaseCoroutine);
				m_ChangePhaseCoroutine = null;
			}
			// A speed of 500 per second moves alpha across its whole 0 to 1 range in about a
			// frame, so the icons snap to the current phase.
			m_ChangePhaseCoroutine = ChangePhase(phase, 500f);
			StartCoroutine(m_ChangePhaseCoroutine);
		}

		private void OnEnable()
		{
			// Skipped until OnInit has cached the controller, because enabling can happen before
			// it.
			if (!(m_DayNightControl == null))
			{
				DayPhase phase = DayPhase.Sun;
				if (m_DayNightControl.CurrentCycleTime > m_DayNightControl.DayCycleLength / 2f)
				{
					phase = DayPhase.Moon;
				}
				if (m_ChangePhaseCoroutine != null)
				{
					StopCoroutine(m_ChangePhaseCoroutine);
					m_ChangePhaseCoroutine = null;
				}
				m_ChangePhaseCoroutine = ChangePhase(phase, 500f);
				StartCoroutine(m_ChangePhaseCoroutine);
			}
		}

		protected override void OnUninit()
		{
		}

		protected override void OnUpdate()
		{
			DayPhase dayPhase = DayPhase.Sun;
			if (m_DayNightControl.CurrentCycleTime > m_DayNightControl.DayCycleLength / 2f)
			{
				dayPhase = DayPhase.Moon;
			}
			// Example: with a length of 24 and a time of 18, 18/12 = 1.5, and subtracting 1 leaves
			// 0.5, so the fill is halfway through the night.
			float f = m_DayNightControl.CurrentCycleTime / (m_DayNightControl.DayCycleLength / 2f);
			if (f > 1f)
			{
				f -= 1f;
			}
			m_BackgroundFill.fillAmount = f;
			if (dayPhase != m_LastPhase)
			{
				if (m_ChangePhaseCoroutine != null)
				{
					StopCoroutine(m_ChangePhaseCoroutine);
					m_ChangePhaseCoroutine = null;
				}
				m_ChangePhaseCoroutine = ChangePhase(dayPhase, 5f);
				StartCoroutine(m_ChangePhaseCoroutine);
			}
			m_LastPhase = dayPhase;
		}

		private IEnumerator ChangePhase(DayPhase phase, float speed)
		{
			switch (phase)
			{
			case DayPhase.Sun:
			{
				Color moonColor3 = m_MoonIcon.color;
				// The visible icon fades out first, is deactivated, and then the other fades in;
				// unscaled time keeps the fade running even when the time scale is zero.
				while (moonColor3.a != 0f)
				{
					float alpha3 = Mathf.MoveTowards(moonColor3.a, 0f, Time.unscaledDeltaTime * speed);
					moonColor3 = new Color(moonColor3.r, moonColor3.g, moonColor3.b, alpha3);
					m_MoonIcon.color = moonColor3;
					yield return null;
				}
				m_MoonIcon.gameObject.SetActive(false);
				m_SunIcon.gameObject.SetActive(true);
				Color sunColor = m_SunIcon.color;
				while (sunColor.a != 1f)
				{
					float alpha4 = Mathf.MoveTowards(sunColor.a, 1f, Time.unscaledDeltaTime * speed);
					sunColor = new Color(sunColor.r, sunColor.g, sunColor.b, alpha4);
					m_SunIcon.color = sunColor;
					yield return null;
				}
				break;
			}
			case DayPhase.Moon:
			{
				Color sunColor = m_SunIcon.color;
				while (sunColor.a != 0f)
				{
					float alpha = Mathf.MoveTowards(sunColor.a, 0f, Time.unscaledDeltaTime * speed);
					sunColor = new Color(sunColor.r, sunColor.g, sunColor.b, alpha);
					m_SunIcon.color = sunColor;
					yield return null;
				}
				m_SunIcon.gameObject.SetActive(false);
				m_MoonIcon.gameObject.SetActive(true);
				Color moonColor = m_MoonIcon.color;
				while (moonColor.a != 1f)
				{
					float alpha2 = Mathf.MoveTowards(moonColor.a, 1f, Time.unscaledDeltaTime * speed);
					moonColor = new Color(moonColor.r, moonColor.g, moonColor.b, alpha2);
					m_MoonIcon.color = moonColor;
					yield return null;
				}
				break;
			}
			}
		}
	}
}
