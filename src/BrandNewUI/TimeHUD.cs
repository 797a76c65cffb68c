/*
 * Shows the in-game hour in 12-hour form with an AM/PM label, plus the day counter. OnUpdate
 * drives a PeriodicUpdater that rebuilds the hour text every m_UpdateInterval seconds. The day
 * count refreshes on the controller's DayCounted event. The object stays hidden from Awake until
 * OnInit, which also initializes the nested DayPhaseView.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class TimeHUD : PlayerUIBehaviour
	{
		[SerializeField]
		private float m_UpdateInterval = 0.5f;

		[SerializeField]
		private Text m_TimeText;

		[SerializeField]
		private Text m_TimeDayPhasesText;

		[SerializeField]
		private Text m_DaySurvivedText;

		[SerializeField]
		private DayPhaseView m_DayPhaseView;

		private StringBuilder m_StringBuilder = new StringBuilder();

		private DayNightControl m_DayNightControl;

		private PeriodicUpdater m_Updater;

		protected void Awake()
		{
			base.gameObject.SetActive(false);
		}

		protected override void OnInit()
		{
			base.gameObject.SetActive(true);
			m_DayPhaseView.Init(Player, MappingController, Locator, PlayerUIRoot);
			m_DayNightControl = Locator.DayNightControl;
			m_DayNightControl.DayCounted += OnDayCounted;
			m_Updater = new PeriodicUpdater(UpdateTextTime, m_UpdateInterval);
			// Called once directly so the counter shows the current day before any event fires;
			// the argument is ignored.
			OnDayCounted(0);
		}

		protected override void OnUninit()
		{
			m_DayNightControl.DayCounted -= OnDayCounted;
		}

		protected override void OnUpdate()
		{
			m_Updater.Update();
		}

		private void UpdateTextTime()
		{
			int worldTimeHour = m_DayNightControl.WorldTimeHour;
			m_StringBuilder.Length = 0;
			// Examples: hour 0 gives "12" AM, 9 gives "09" AM, 12 gives "12" PM, and 15 gives "03"
			// PM.
			if (worldTimeHour == 0)
			{
				m_StringBuilder.Append(worldTimeHour + 12);
			}
			else if (worldTimeHour <= 12)
			{
				if (worldTimeHour <= 9)
				{
					m_StringBuilder.Append("0");
				}
				m_StringBuilder.Append(worldTimeHour);
			}
			else
			{
				if (worldTimeHour <= 21)
				{
					m_StringBuilder.Append("0");
				}
				m_StringBuilder.Append(worldTimeHour - 12);
			}
			if (worldTimeHour < 12 || worldTimeHour == 24)
			{
				m_TimeDayPhasesText.text = "AM";
			}
			else
			{
				m_TimeDayPhasesText.text = "PM";
			}
			m_TimeText.text = m_StringBuilder.ToString();
		}

		private void OnDayCounted(int dayCount)
		{
			m_DaySurvivedText.text = m_DayNightControl.DayCount.ToString();
		}
	}
}
