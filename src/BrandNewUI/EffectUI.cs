/*
 * Shows one status effect as an icon with a smoothed progress fill and a description panel that
 * opens on Init and collapses by itself after a timer. Update drives every animation from
 * per-frame flags: it eases the fill toward the effect's percent, then runs the description
 * collapse, the fade-out that destroys the object, and the fade-in. The owner calls Init once,
 * then UpdateEffect to feed fresh effect data, and Delete to start the fade-out.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class EffectUI : MonoBehaviour, IEffectUI
	{
		[Header("UI Fields")]
		[SerializeField] private Image m_EffectIconBack;
		[SerializeField] private Image m_ProgressImage;
		[SerializeField] private Image m_EffectIcon;
		[SerializeField] private Text m_EffectDescriptionText;
		[SerializeField] private RectTransform m_EffectDescription;

		[Header("Resources")]
		[SerializeField] private Sprite m_BackWithDescrSprite;
		[SerializeField] private Sprite m_BackWithoutDescrSprite;

		[Header("Buffs/Debuffs")]
		[SerializeField] private Color m_BuffColor;
		[SerializeField] private Color m_DebuffColor;
		/// <summary>
		/// Seconds the description stays open after Init before the collapse animation begins.
		/// </summary>
		[SerializeField] private float m_ShowDescriptionTime = 5f;

		private float m_ShowDescriptionTimeLeft;
		/// <summary>
		/// Smoothed fill value that eases toward the effect's percent. Progress exposes it through
		/// the image fill.
		/// </summary>
		private float m_CurrentPercent;

		private LayoutElement m_LayoutElementDesc;
		/// <summary>
		/// Fetched lazily from the description object and cached.
		/// </summary>
		private LayoutElement LayoutElementDesc
		{
			get
			{
				if (m_LayoutElementDesc == null)
				{
					m_LayoutElementDesc = m_EffectDescription.GetComponent<LayoutElement>();
				}
				
				return m_LayoutElementDesc;
			}
		}

		private CanvasGroup m_CanvasGroup;
		private CanvasGroup CanvasGroup
		{
			get
			{
				if (m_CanvasGroup == null)
				{
					m_CanvasGroup = GetComponent<CanvasGroup>();
				}

				return m_CanvasGroup;
			}
		}

		private Effect m_Effect;

		private bool m_CloseDescription;
		private bool m_NeedToDestroy;
		private bool m_Showing;
		/// <summary>
		/// Reads the displayed fill, so it lags behind the raw effect percent. EffectsRoot removes
		/// this UI once it drops to 0.01 or below.
		/// </summary>
		public float Progress => m_ProgressImage.fillAmount;
		public bool Initialized { get; private set; }

		public void Init(Effect effect, EffectType type)
		{
			Initialized = true;
			m_Showing = true;
			m_Effect = effect;
			m_EffectIcon.sprite = Resources.Load<Sprite>(effect.Icon);
			m_ProgressImage.fillAmount = 1f;
			m_CurrentPercent = 1f;
			// ID reads m_Effect, so the assignment of m_Effect above must come first.
			m_EffectDescriptionText.text = ("Effect:" + ID).T();

			switch (type)
			{
				case EffectType.Unknown:
					m_ProgressImage.color = Color.yellow;
					break;
				case EffectType.Buff:
					m_ProgressImage.color = m_BuffColor;
					break;
				case EffectType.Debuff:
					m_ProgressImage.color = m_DebuffColor;
					break;
			}

			m_EffectDescription.localScale = Vector3.one;
			m_EffectIconBack.sprite = m_BackWithDescrSprite;
			m_EffectDescription.gameObject.SetActive(true);
			m_ShowDescriptionTimeLeft = m_ShowDescriptionTime;
		}

		/// <summary>
		/// Re-enabling after Init restarts the fade-in from the current alpha.
		/// </summary>
		private void OnEnable()
		{
			if (Initialized)
			{
				m_Showing = true;
			}
		}

		private void Update()
		{
			// The step is proportional to the remaining gap, so the fill closes in roughly
			// exponentially. For example, current 1, target 0.5 and a 0.02 s frame give a step of
			// 0.5×0.02×4 = 0.04, so the fill becomes 0.96.
			m_CurrentPercent = Mathf.MoveTowards(m_CurrentPercent, m_Effect.Percent, Mathf.Abs(m_Effect.Percent - m_CurrentPercent) * Time.deltaTime * 4f);
			m_ProgressImage.fillAmount = m_CurrentPercent;
			if (m_ShowDescriptionTimeLeft > 0f)
			{
				m_ShowDescriptionTimeLeft -= Time.deltaTime;
				if (m_ShowDescriptionTimeLeft <= 0f)
				{
					m_CloseDescription = true;
				}
			}

			// The collapse first narrows the panel by 5 per frame while its width is above 22. It
			// then shrinks the x scale, then swaps the background sprite and hides the panel.
			if (m_CloseDescription)
			{
				var width = m_EffectDescription.sizeDelta.x;
				if (width > 22f)
				{
					width -= 5f;
					LayoutElementDesc.preferredWidth = width;
					if (LayoutElementDesc.preferredWidth <= 0f)
					{
						LayoutElementDesc.preferredWidth = 0f;
					}
				}
				else
				{
					// The x scale runs from 1 to 0.6, 0.2 and -0.2 over three frames. On the
					// fourth frame the scale is no longer positive, so the panel is hidden.
					var scale = m_EffectDescription.localScale.x;
					if (scale > 0f)
					{
						scale -= 0.4f;
						m_EffectDescription.localScale = Vector3.one.WithX(scale);
					}
					else
					{
						m_EffectIconBack.sprite = m_BackWithoutDescrSprite;
						m_EffectDescription.gameObject.SetActive(false);
						m_CloseDescription = false;
					}
				}
			}

			// The fade-out drops alpha by 0.1 per frame and destroys the object once alpha is 0.05
			// or less.
			if (m_NeedToDestroy)
			{
				var alpha = CanvasGroup.alpha;
				if (alpha > 0.05f)
				{
					alpha -= 0.1f;
					CanvasGroup.alpha = alpha;
				}
				else
				{
					m_NeedToDestroy = false;
					Destroy(gameObject);
				}
			}

			// The fade-in raises alpha by 0.01 per frame and clamps it to exactly 1 when done.
			if (m_Showing)
			{
				var alpha = CanvasGroup.alpha;
				if (alpha < 1f)
				{
					alpha += 0.01f;
					CanvasGroup.alpha = alpha;
				}
				else
				{
					CanvasGroup.alpha = 1f;
					m_Showing = false;
				}
			}
		}

		public string ID => m_Effect.Id;

		public void UpdateEffect(Effect effect)
		{
			m_Effect = effect;
		}

		public void Delete()
		{
			m_NeedToDestroy = true;
		}
	}
}
