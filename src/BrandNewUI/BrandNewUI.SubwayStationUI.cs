/*
 * Drives one station entry on the transit map. The owning window calls one of four display modes.
 * Each mode sets which of the selector, border, subtext and mark are shown, the background colour,
 * and whether the entry can be selected. Submitting the entry raises StationSubmited with this
 * entry's station.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class SubwayStationUI : MonoBehaviour
	{
		[SerializeField]
		[Header("References")]
		private Image m_StationSelector;
		[SerializeField]
		private Image m_StationInfoBorder;
		[SerializeField]
		private Image m_InfoBackground;
		[SerializeField]
		private Text m_StationSubText;
		[SerializeField]
		private Image m_SelectedMark;
		[SerializeField]
		private OutlineSelectable m_Selectable;

		[SerializeField]
		[Header("Data")]
		private TransitStation m_Station;
		[SerializeField]
		private Color m_OfflineColor;
		[SerializeField]
		private Color m_DefaultBackColor;
		[SerializeField]
		private Color m_SelectorPlayerIsHereColor;
		[SerializeField]
		private Color m_SelectorCurrentDestinationColor;

		/// <summary>
		/// Starts with an empty handler, so raising the event without subscribers does not throw.
		/// </summary>
		public event Action<TransitStation> StationSubmited = delegate (TransitStation a)
		{
		};

		public TransitStation Station
		{
			get
			{
				return this.m_Station;
			}
		}

		private void Start()
		{
			// Subscribed in Start and removed in OnDestroy, so submits are forwarded for the
			// lifetime of the object.
			this.m_Selectable.Submited += new Action<CustomSelectable>(this.OnSubmited);
		}

		private void OnDestroy()
		{
			this.m_Selectable.Submited -= new Action<CustomSelectable>(this.OnSubmited);
		}

		private void OnSubmited(CustomSelectable a)
		{
			this.StationSubmited(this.m_Station);
		}

		/// <summary>
		/// An offline station shows only the localized upper-case offline text on the offline
		/// background, and it cannot be selected.
		/// </summary>
		public void SetOffline()
		{
			this.m_StationInfoBorder.enabled = false;
			this.m_StationSubText.enabled = true;
			this.m_StationSelector.enabled = false;
			this.m_SelectedMark.enabled = false;
			this.m_StationSubText.text = "Interface:Offline".T().ToUpper();
			this.m_InfoBackground.color = this.m_OfflineColor;
			this.m_Selectable.Interactable = false;
		}

		/// <summary>
		/// The default mode shows just the info border and leaves the entry selectable.
		/// </summary>
		public void SetDefault()
		{
			this.m_StationSubText.enabled = false;
			this.m_StationSelector.enabled = false;
			this.m_StationInfoBorder.enabled = true;
			this.m_SelectedMark.enabled = false;
			this.m_Selectable.Interactable = true;
			this.m_InfoBackground.color = this.m_DefaultBackColor;
		}

		/// <summary>
		/// The player's own station shows the selector in the "here" colour with localized text,
		/// and it is made non-selectable so it cannot be picked as a destination.
		/// </summary>
		public void SetAsPlayerIsHere()
		{
			this.m_StationSubText.enabled = true;
			this.m_StationSelector.enabled = true;
			this.m_StationInfoBorder.enabled = false;
			this.m_SelectedMark.enabled = false;
			this.m_Selectable.Interactable = false;
			this.m_InfoBackground.color = this.m_DefaultBackColor;
			this.m_StationSelector.color = this.m_SelectorPlayerIsHereColor;
			this.m_StationSubText.text = "Interface:YouAreHere".T().ToUpper();
		}

		/// <summary>
		/// The chosen destination shows the selector, border and mark and stays selectable, so
		/// submitting it again raises the event again.
		/// </summary>
		public void SetSelectedAsCurrent()
		{
			this.m_StationSubText.enabled = false;
			this.m_StationSelector.enabled = true;
			this.m_StationInfoBorder.enabled = true;
			this.m_SelectedMark.enabled = true;
			this.m_Selectable.Interactable = true;
			this.m_InfoBackground.color = this.m_DefaultBackColor;
			this.m_StationSelector.color = this.m_SelectorCurrentDestinationColor;
		}
	}
}
