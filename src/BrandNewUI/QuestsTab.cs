/*
 * Shows a list of quest lines, active quests first and then completed ones, next to a detail pane
 * for the current quest. The pane holds the name, the primary or secondary label, the description,
 * a per-quest background, the objective rows and the track button. The line and objective objects
 * are pooled: they are instantiated only when more are needed, and extras are deactivated rather
 * than destroyed. OnInit adds an Accept binding that clicks the track button. OnEnable picks the
 * tracked quest, or else the first active one, rebuilds the list, selects the matching line and
 * subscribes to quest events. Selecting a line makes its quest current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrandNewUI;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class QuestsTab : SelectableRootPlayerUIBehaviour
	{
		/// <summary>
		/// Links a quest ID to a background sprite, set in the inspector.
		/// </summary>
		[Serializable]
		private class BGEntry
		{
			public string m_QuestID;
			public Sprite m_Background;
		}

		[Header("Resources")]
		[SerializeField] private Sprite m_DefaultBackground;
		[SerializeField] private BGEntry[] m_QuestBackgrounds;

		[Header("Prefabs")]
		[SerializeField] private QuestLine m_QuestLinePrefab;
		[SerializeField] private QuestObjective m_QuestObjectivePrefab;

		[Header("References")]
		[SerializeField] private RectTransform m_QuestLinesRoot;
		[SerializeField] private RectTransform m_QuestObjectivesRoot;
		[SerializeField] private Text m_QuestName;
		[SerializeField] private Text m_QuestStatus;
		[SerializeField] private Text m_QuestDescription;
		[SerializeField] private Image m_QuestDescriptionBackground;
		[SerializeField] private TrackQuestButton m_TrackQuest;

		private List<QuestLine> m_QuestLines;
		private List<QuestObjective> m_QuestObjectives;

		private string m_CurrentQuestID;

		private QuestSystem QuestSystem
		{
			get { return Locator.QuestSystem; }
		}

		protected override void OnInit()
		{
			base.OnInit();
			// Unregisters right after base init so the tab takes input only while enabled.
			Root.UnregisterMapping();
			m_TrackQuest.Init(QuestSystem);

			Action<InputKeyActionType> trackAction = type =>
			{
				if (type == InputKeyActionType.Down)
				{
					m_TrackQuest.Click();
				}
			};
			// Accept on Down toggles tracking of the current quest while the tab's mappings are
			// registered.
			Root.MainMappings = Root.MainMappings.Add(new MappingSet("QuestTab",
				new Dictionary<InputAction, Action<InputKeyActionType>>()
				{
					{
						InputAction.Accept, trackAction
					}
				}));
		}

		private void OnEnable()
		{
			// Skips setup when the tab is enabled before OnInit has run.
			if (!Initialized)
			{
				return;
			}

			// With no tracked quest and no active quests, m_CurrentQuestID keeps its earlier
			// value, which is null the first time, so no line matches below.
			if (QuestSystem.TrackedQuest != null)
			{
				SetCurrentQuest(QuestSystem.TrackedQuest);
			}
			else if (QuestSystem.ActiveQuests.Any())
			{
				SetCurrentQuest(QuestSystem.ActiveQuests.First());
			}

			PopulateQuestLines();
			var q = m_QuestLines.Find(x => x.QuestID == m_CurrentQuestID);
			if (q != null)
			{
				q.Select(false);
			}

			QuestSystem.OnQuestStepComplete += OnQuestStepComplete;
			QuestSystem.OnTrackQuest += OnQuestTracked;
			Root.RegisterMapping();
		}

		private void OnDisable()
		{
			QuestSystem.OnQuestStepComplete -= OnQuestStepComplete;
			QuestSystem.OnTrackQuest -= OnQuestTracked;
			Root.UnregisterMapping();
		}

		private void OnQuestStepComplete(string questId, string stepId)
		{
			// Rebuilds the detail pane for the same quest so that newly completed steps show their
			// icons.
			SetCurrentQuest(QuestSystem.GetQuestById(m_CurrentQuestID));
			PopulateQuestLines();
		}

		private void OnQuestTracked(string questId)
		{
			// Refreshes only the lines' tracking dots; the button label is updated by
			// TrackQuestButton.Click itself.
			PopulateQuestLines();
		}

		private void PopulateQuestLines()
		{
			// Active quests come before completed ones, and line i always shows qq[i].
			var qq = QuestSystem.ActiveQuests.Concat(QuestSystem.CompletedQuests).ToArray();
			if (m_QuestLines == null)
				m_QuestLines = new List<QuestLine>();

			for (int i = m_QuestLines.Count; i < qq.Length; i++)
			{
				m_QuestLines.Add(Instantiate(m_QuestLinePrefab, m_QuestLinesRoot));
			}

			for (int i = qq.Length; i < m_QuestLines.Count; i++)
			{
				m_QuestLines[i].gameObject.SetActive(false);
			}

			for (int i = 0; i < qq.Length; i++)
			{
				m_QuestLines[i].gameObject.SetActive(true);
				m_QuestLines[i].SetQuest(qq[i]);
				// Only the line whose ID matches TrackedQuestID gets the tracked colour.
				m_QuestLines[i].Tracked = (qq[i].ID == QuestSystem.TrackedQuestID);
			}
		}

		private void SetCurrentQuest(Quest quest)
		{
			m_CurrentQuestID = quest.ID;

			m_QuestName.text = string.Format("Quest:{0}_title", m_CurrentQuestID).T();
			m_QuestStatus.text = quest.IsSideQuest
				? "Interface:Journal:SecondaryQuest".T()
				: "Interface:Journal:PrimaryQuest".T();
			m_QuestDescription.text = string.Format("Quest:{0}_info", m_CurrentQuestID).T();

			var bg = m_QuestBackgrounds.FirstOrDefault(x => x.m_QuestID == m_CurrentQuestID);
			// The first entry with a matching ID wins; the default background is used when none
			// matches.
			m_QuestDescriptionBackground.sprite = bg == null ? m_DefaultBackground : bg.m_Background;

			var progress = quest.GetProgress(null).ToArray();
			if (m_QuestObjectives == null)
				m_QuestObjectives = new List<QuestObjective>();

			// Objective rows are pooled in the same way as the quest lines.
			for (int i = m_QuestObjectives.Count; i < progress.Length; i++)
			{
				m_QuestObjectives.Add(Instantiate(m_QuestObjectivePrefab, m_QuestObjectivesRoot));
			}

			for (int i = progress.Length; i < m_QuestObjectives.Count; i++)
			{
				m_QuestObjectives[i].gameObject.SetActive(false);
			}

			for (int i = 0; i < progress.Length; i++)
			{
				m_QuestObjectives[i].gameObject.SetActive(true);
				// Passes the quest's completion so that every row shows as done once the whole
				// quest is completed.
				m_QuestObjectives[i].SetObjective(m_CurrentQuestID, progress[i], quest.QuestState == CompletionState.Completed);
			}

			// Updated last so the button reflects this quest's state and tracking.
			m_TrackQuest.SetCurrentQuest(quest);
		}

		protected override void WasSelected(CustomSelectable s)
		{
			var ql = s as QuestLine;
			if (ql != null)
			{
				// Only QuestLine selections change the current quest; other selectables are
				// ignored.
				SetCurrentQuest(QuestSystem.GetQuestById(ql.QuestID));
			}
		}

		protected override void OnUpdate()
		{
		}
	}
}
