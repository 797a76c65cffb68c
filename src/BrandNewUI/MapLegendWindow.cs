/*
 * Map legend panel listing one toggleable row per object type that currently exists on the map.
 * Setup builds the rows from the icon storage, and UpdateView shows only the rows whose type is
 * present. Submitting a row flips its hidden state and forwards the row through Submitted. The
 * panel's key mapping is registered only while its GameObject is enabled, and the mapped legend
 * key closes the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI
{
	public class MapLegendWindow : SelectableRootPlayerUIBehaviour
	{
		/// <summary>
		/// The empty default delegate lets Submitted be raised with no subscribers.
		/// </summary>
		public event Action<MapLegendLine> Submitted = delegate
		{
		};

		[SerializeField]
		private MapLegendLine m_LegendLinePrefab;
		[SerializeField]
		private RectTransform m_ContentLayout;
		private List<MapLegendLine> m_CreatedLines = new List<MapLegendLine>();
		private bool[] m_ObjectTypeExists;

		public void Close()
		{
			base.gameObject.SetActive(value: false);
		}

		public void Open()
		{
			base.gameObject.SetActive(value: true);
			// Selecting the first row is skipped until OnInit has run.
			if (Initialized)
			{
				Root.SelectFirst();
			}
		}

		protected override void OnInit()
		{
			base.OnInit();
			MapControls();
		}

		private void MapControls()
		{
			Action<InputKeyActionType> value = delegate (InputKeyActionType type)
			{
				if (type == InputKeyActionType.Down)
				{
					Close();
				}
			};
			Root.MainMappings = Root.MainMappings.Add(new MappingSet("MapLegendWindow", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{
					InputAction.MapLegeng,
					value
				}
			}));
		}

		public void Setup(MapIconStorage iconStorage)
		{
			foreach (MapIconStorage.ObjectIconData objectIcon in iconStorage.ObjectIcons)
			{
				// HuntingCreature icons never get a legend row.
				if (objectIcon.ObjectType != MapObjectType.HuntingCreature)
				{
					GameObject gameObject = UnityEngine.Object.Instantiate(m_LegendLinePrefab).gameObject;
					gameObject.transform.SetParent(m_ContentLayout, worldPositionStays: false);
					MapLegendLine component = gameObject.GetComponent<MapLegendLine>();
					component.Init(objectIcon);
					component.Submited += OnSubmitted;
					m_CreatedLines.Add(component);
				}
			}
			UpdateView();
		}

		public void UpdateView()
		{
			if (m_ObjectTypeExists == null)
			{
				// Indexing by the byte value of a type requires every MapObjectType value to be
				// smaller than the enum's member count.
				m_ObjectTypeExists = new bool[Enum.GetValues(typeof(MapObjectType)).Length];
			}
			for (int i = 0; i < m_ObjectTypeExists.Length; i++)
			{
				m_ObjectTypeExists[i] = false;
			}
			foreach (MapObjectData item in Locator.ObjectCreator.MapController.Objects())
			{
				m_ObjectTypeExists[(byte)item.Type] = true;
			}
			for (int j = 0; j < m_CreatedLines.Count; j++)
			{
				m_CreatedLines[j].gameObject.SetActive(m_ObjectTypeExists[(byte)m_CreatedLines[j].Data.ObjectType]);
			}
		}

		private void OnSubmitted(CustomSelectable obj)
		{
			MapLegendLine mapLegendLine = obj as MapLegendLine;
			// The toggle happens before the event, so subscribers read the new Hided value.
			mapLegendLine.Hided = !mapLegendLine.Hided;
			this.Submitted(mapLegendLine);
		}

		/// <summary>
		/// Registering on enable and unregistering on disable keeps the close key bound only while
		/// the panel is visible.
		/// </summary>
		private void OnEnable()
		{
			if (Initialized)
			{
				Root.RegisterMapping();
			}
		}

		protected void OnDisable()
		{
			if (Initialized)
			{
				Root.UnregisterMapping();
			}
		}

		protected override void WasSelected(CustomSelectable s)
		{
		}

		protected override void OnUpdate()
		{
		}

		protected override void OnUninit()
		{
			base.OnUninit();
			foreach (MapLegendLine createdLine in m_CreatedLines)
			{
				createdLine.Submited -= OnSubmitted;
			}
		}
	}
}
