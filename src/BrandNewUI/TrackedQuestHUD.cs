/*
 * Shows the tracked quest's localized title and current step in the HUD, and briefly swaps them
 * for a quest-completed banner. It listens to QuestSystem events for tracking, step completion and
 * state changes, and to language changes. On each of these it rebuilds the text from localization
 * keys formed from the quest and step IDs. A completion banner appears only for the quest whose
 * step completed most recently, and while one is showing, further banners are dropped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class TrackedQuestHUD : PlayerUIBehaviour
	{
		[SerializeField]
		private GameObject m_Task;

		[SerializeField]
		private Text m_TaskContentText;

		[SerializeField]
		private Text m_TaskTitleText;

		[SerializeField]
		[Space]
		private GameObject m_Notification;

		[SerializeField]
		private GameObject m_TaskRoot;

		[SerializeField]
		private Text m_NotificationContentText;

		[SerializeField]
		private Text m_NotificationTitleText;

		private QuestSystem m_QuestSystem;

		private JobMaker m_JobMaker;

		private bool m_IsNotificationShowing;

		/// <summary>
		/// Set on every step completion, tracked or not; OnQuestStateChanged compares against it to
		/// decide whether a completion gets a banner.
		/// </summary>
		private string m_PreviousQuestId;

		protected void Awake()
		{
			m_Task.SetActive(false);
		}

		protected override void OnInit()
		{
			m_QuestSystem = Locator.QuestSystem;
			m_QuestSystem.OnTrackQuest += OnQuestTracked;
			m_QuestSystem.OnQuestStepComplete += OnStepCompleted;
			m_QuestSystem.OnQuestStateChange += OnQuestStateChanged;
			LocalizationSystem.GetInstance().LanguageChangedEvent += UpdateTrackedQuestInfo;
			UpdateTrackedQuestInfo();
		}

		protected override void OnUninit()
		{
			m_QuestSystem.OnTrackQuest -= OnQuestTracked;
			m_QuestSystem.OnQuestStepComplete -= OnStepCompleted;
			m_QuestSystem.OnQuestStateChange -= OnQuestStateChanged;
			LocalizationSystem.GetInstance().LanguageChangedEvent -= UpdateTrackedQuestInfo;
		}

		protected override void OnUpdate()
		{
		}

		private void OnStepCompleted(string questId, string stepId)
		{
			if (questId == m_QuestSystem.TrackedQuestID)
			{
				UpdateTrackedQuestInfo();
				// The sound is skipped for the "Tutorial" quest once the player has skipped the
				// tutorial.
				if (questId != null && (questId != "Tutorial" || !Player.Tutorial.IsTutorialSkipped))
				{
					Singleton<AudioSystem>.GetInstance().PlayOverlaySound("quest_sound", false);
				}
			}
			m_PreviousQuestId = questId;
		}

		private void OnQuestTracked(string trackedQuestId)
		{
			UpdateTrackedQuestInfo();
			if (trackedQuestId != null && (trackedQuestId != "Tutorial" || !Player.Tutorial.IsTutorialSkipped))
			{
				Singleton<AudioSystem>.GetInstance().PlayOverlaySound("quest_sound", false);
			}
		}

		private void OnQuestStateChanged(string questId, CompletionState state, KeyValueStorage.UID uid)
		{
			if (!string.IsNullOrEmpty(m_PreviousQuestId) && questId == m_PreviousQuestId && state == CompletionState.Completed)
			{
				string title = ("Quest:" + questId + "_title").T().ToUpper();
				string content = "Interface:QuestCompleted".T().ToUpper();
				ShowNotification(title, content, 3f);
				Singleton<AudioSystem>.GetInstance().PlayOverlaySound("QuestCompleted(-10)", false);
			}
		}

		private void UpdateTrackedQuestInfo()
		{
			Quest trackedQuest = m_QuestSystem.TrackedQuest;
			if (trackedQuest != null)
			{
				// Toggling off and then on makes the object run its disable and enable handling
				// again even when it was already active.
				m_Task.SetActive(false);
				m_Task.SetActive(true);
				m_TaskTitleText.text = ("Quest:" + trackedQuest.ID + "_title").T().ToUpper();
				// Example: quest "A" on step "s1" reads the key "Quest:A:s1_info"; with no current
				// step the key becomes "Quest:A:_info".
				m_TaskContentText.text = string.Concat("Quest:" + trackedQuest.ID + ":", trackedQuest.GetCurrentStep()?.ID + "_info").T().ToUpper();
			}
			else
			{
				m_Task.SetActive(false);
			}
		}

		private void ShowNotification(string title, string content, float time)
		{
			if (!m_IsNotificationShowing)
			{
				if (m_JobMaker == null)
				{
					// The coroutine runs on a separate JobMaker owner, created once and then
					// reused, not on this behaviour.
					m_JobMaker = JobMaker.CreateJobMakerWithOwner(base.gameObject.name);
				}
				m_NotificationTitleText.text = title;
				m_NotificationContentText.text = content;
				IEnumerator coroutine = NotifyRoutine(time);
				m_JobMaker.StartCoroutine(coroutine);
			}
		}

		private IEnumerator NotifyRoutine(float time)
		{
			// The flag is set as soon as the routine starts, so ShowNotification ignores new calls
			// until the wait ends and the task view is restored.
			m_IsNotificationShowing = true;
			m_TaskRoot.SetActive(false);
			m_Notification.SetActive(true);
			yield return new WaitForSeconds(time);
			m_Notification.SetActive(false);
			m_TaskRoot.SetActive(true);
			m_IsNotificationShowing = false;
		}
	}
}
