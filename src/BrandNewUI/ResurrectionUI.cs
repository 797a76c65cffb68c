/*
 * Shows a revive widget for RemotePlayer while that player is near death and the local player is
 * in the Normal state. A fill image tracks the near-death NormalizedTime. Submitting the widget,
 * by its button or by a keyboard-device click, sends a usable command carrying the local player's
 * UID. Visibility is recomputed when the remote player's state changes and when the local player
 * finishes custom tinkering. OnUpdate eases the fill toward its target and hides the widget once
 * the fill drops to 0.01 or below. RemotePlayer must be assigned before Init, because OnInit
 * subscribes to its state events.
 */
using static PlayerStateController;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class ResurrectionUI : PlayerUIBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// Compared in squared form: the default of 10 means a squared distance below 100.
		/// </summary>
		[SerializeField]
		[Range(1f, 100f)]
		private int m_InteractionDistance = 10;
		[SerializeField]
		private Image m_TimeFillerImage;
		[SerializeField]
		private Image m_Outline;
		[SerializeField]
		private Button m_Button;
		private CanvasGroup m_Group;
		private CanvasGroup Group
		{
			get
			{
				if (!(m_Group == null))
				{
					return m_Group;
				}
				// Looked up once and cached; Unity's null check triggers a fresh lookup if the
				// cached CanvasGroup is destroyed.
				return m_Group = GetComponent<CanvasGroup>();
			}
		}

		public Player RemotePlayer { get; set; }

		private void Awake()
		{
			// The widget starts hidden; the UpdateVisibility call in OnInit decides whether it
			// appears.
			base.gameObject.SetActive(false);
			m_Outline.enabled = false;
		}

		protected override void OnInit()
		{
			m_Button.onClick.AddListener(Submit);
			RemotePlayer.States.StateChanged += OnPlayerStateChnaged;
			base.Player.TinkeringController.CustomTinkeringFinished += OnPlayerTinkeringStateChanged;
			UpdateVisibility();
		}

		protected override void OnUpdate()
		{
			UpdateAlpha();
			float fill = m_TimeFillerImage.fillAmount;
			float targetFill = 0f;
			float a = 0f;
			NearDeathState nearDeathState = RemotePlayer.States.CurrentState as NearDeathState;
			if (nearDeathState != null && nearDeathState.NormalizedTime > 0f)
			{
				targetFill = nearDeathState.NormalizedTime;
			}
			// The step is proportional to the remaining gap. For example, with fill 0.8, target
			// 0.5 and deltaTime 0.02, the step is 0.3 × 0.02 × 2 = 0.012, giving 0.788. A target
			// of 0 therefore only approaches zero, and the 0.01 cutoff is what hides the widget.
			a = Mathf.Abs(targetFill - fill) * Time.deltaTime * 2f;
			fill = Mathf.MoveTowards(fill, targetFill, a);
			m_TimeFillerImage.fillAmount = fill;
			if (fill <= 0.01f)
			{
				SetActive(value: false);
			}
		}

		protected override void OnUninit()
		{
			m_Button.onClick.RemoveAllListeners();
			RemotePlayer.States.StateChanged -= OnPlayerStateChnaged;
			base.Player.TinkeringController.CustomTinkeringFinished -= OnPlayerTinkeringStateChanged;
		}

		private void OnDisable()
		{
			m_Outline.enabled = false;
		}

		private void OnPlayerStateChnaged(State from, State to)
		{
			UpdateVisibility();
		}

		private void OnPlayerTinkeringStateChanged()
		{
			UpdateVisibility();
		}

		private void UpdateVisibility()
		{
			NearDeathState nearDeathState = RemotePlayer.States.CurrentState as NearDeathState;
			// The remote state must be a NearDeathState whose state code is NearDeath and whose
			// time is still positive, and the local player must be Normal.
			SetActive(nearDeathState != null && (StateCode)nearDeathState == StateCode.NearDeath && nearDeathState.NormalizedTime > 0f && (StateCode)base.Player.States.CurrentState == StateCode.Normal);
		}

		private void UpdateAlpha()
		{
			Group.SetAlpha(CanBeSubmitted() ? 1f : 0.25f);
		}

		private void SetActive(bool value)
		{
			// The no-op guard avoids repeated SetActive calls on unchanged state.
			if (value == base.gameObject.activeSelf)
			{
				return;
			}
			base.gameObject.SetActive(value);
			NearDeathState nearDeathState = RemotePlayer.States.CurrentState as NearDeathState;
			if (nearDeathState == null || nearDeathState.NormalizedTime <= 0f)
			{
				if (!value)
				{
					return;
				}
			}
			// When a positive near-death time exists, the fill jumps straight to it instead of
			// easing from a stale value.
			m_TimeFillerImage.fillAmount = nearDeathState.NormalizedTime;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// Outside the keyboard device, clicks reach Submit only through the button's onClick
			// listener.
			if (base.MappingController.CurrentInputDevice == InputDeviceType.Keyboard)
			{
				Submit();
			}
		}

		private void Submit()
		{
			if (CanBeSubmitted())
			{
				RemotePlayer.PlayerCmdUsable.Perform(base.Player.UID);
				SetActive(value: false);
			}
		}

		private bool CanBeSubmitted()
		{
			// Example with the default distance of 10: players 8 apart give 64 < 100 and can
			// submit, while players 12 apart give 144 and cannot.
			return (RemotePlayer.Position - base.Player.Position).sqrMagnitude < (m_InteractionDistance * m_InteractionDistance) && (StateCode)base.Player.States.CurrentState == StateCode.Normal;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// The outline appears only if submission is possible at the moment the pointer enters;
			// it is not re-evaluated while the pointer stays over the widget.
			if (CanBeSubmitted())
			{
				m_Outline.enabled = true;
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			m_Outline.enabled = false;
		}
	}
}
