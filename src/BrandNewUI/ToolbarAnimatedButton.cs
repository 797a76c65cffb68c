/*
 * Animates a toolbar button's width and background colour as it is hovered, selected, deselected
 * or submitted. Each animation first stops every coroutine running on the button's JobMaker, sets
 * the layout's child alignment, then starts width and colour coroutines that step toward their
 * targets on unscaled time. Submitting widens the button and tints it. Once the width reaches its
 * target, it fades in an optional title. It also plays a sound, sets BlockAnimation so later hover
 * and select changes are ignored, and reports a toolbar click to the tutorial.
 */
using System.Collections;
using NetObjects;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class ToolbarAnimatedButton : SelectablePlayerUIBehaviour
	{
		[SerializeField]
		private float m_EnabledSize;

		[SerializeField]
		private float m_DisabledSize;

		[SerializeField]
		private float m_SubmittedSize;

		/// <summary>
		/// Created lazily by Jober and named after this GameObject; every animation coroutine runs
		/// on it, so StopCurrentAnimation can cancel them all at once.
		/// </summary>
		private JobMaker m_Jober;

		private bool m_Submited;

		[SerializeField]
		private Color m_SubmitedColor;

		[SerializeField]
		private Text m_SubmitedTitle;

		[SerializeField]
		private ToolBarHint m_Hint;

		/// <summary>
		/// Captured in Awake from the background; enable and disable animations fade back to it.
		/// </summary>
		private Color m_DefaultColor;

		private LayoutElement m_Layout;

		private HorizontalLayoutGroup m_HLayout;

		private Image m_Image;

		/// <summary>
		/// While true, AnimateEnable, AnimateDisable and AnimateSubmit return at once, and the
		/// background stops taking raycasts.
		/// </summary>
		private bool m_BlockAnim;

		private Highlighter m_Highlighter;

		private JobMaker Jober => m_Jober ?? (m_Jober = JobMaker.CreateJobMakerWithOwner(base.name));

		private LayoutElement Layout
		{
			get
			{
				if (m_Layout == null)
				{
					m_Layout = GetComponent<LayoutElement>();
				}
				return m_Layout;
			}
		}

		private HorizontalLayoutGroup HorizontalLayout
		{
			get
			{
				if (m_HLayout == null)
				{
					m_HLayout = GetComponent<HorizontalLayoutGroup>();
				}
				return m_HLayout;
			}
		}

		private Image Background
		{
			get
			{
				if (m_Image == null)
				{
					m_Image = GetComponent<Image>();
				}
				return m_Image;
			}
		}

		public bool BlockAnimation
		{
			get
			{
				return m_BlockAnim;
			}
			set
			{
				m_BlockAnim = value;
				Background.raycastTarget = !value;
			}
		}

		private Highlighter Highlighter => m_Highlighter != null ? m_Highlighter : (m_Highlighter = GetComponent<Highlighter>());

		private void Awake()
		{
			m_DefaultColor = Background.color;
		}

		private void OnEnable()
		{
			// Each enable snaps the width to the collapsed size with no animation.
			Layout.minWidth = m_DisabledSize;
		}

		protected override void OnInit()
		{
			base.OnInit();
			m_Hint.Init(base.MappingController);
			// The selectable's own submit sound is turned off; OnSubmit plays the ToolbarSubmit
			// overlay sound instead.
			Selectable.PlaySoundOnSubmit = false;
		}

		private void StopCurrentAnimation()
		{
			Jober.StopAllCoroutines();
		}

		private void AnimateSubmit()
		{
			// No animation starts while the button is hidden in the hierarchy or animations are
			// blocked.
			if (!base.gameObject.activeInHierarchy || BlockAnimation)
			{
				return;
			}
			StopCurrentAnimation();
			HorizontalLayout.childAlignment = TextAnchor.MiddleLeft;
			// Width moves 1500 units per second, so growing from 100 to 400 takes 0.2 s; the title
			// callback runs only when the width has reached m_SubmittedSize.
			Jober.StartCoroutine(AnimateWidth(m_SubmittedSize, 1500f, delegate
			{
				if (m_SubmitedTitle != null)
				{
					// The title starts as fully transparent white and fades to opaque at 2 per
					// second, i.e. in 0.5 s.
					m_SubmitedTitle.gameObject.SetActive(true);
					Color color = Color.white;
					color.a = 0f;
					m_SubmitedTitle.color = color;
					Jober.StartCoroutine(AnimateColor(m_SubmitedTitle, Color.white, 2f));
				}
			}));
			// Runs alongside the width coroutine; each colour channel moves 4 per second, so a
			// full 0 to 1 change takes 0.25 s.
			Jober.StartCoroutine(AnimateColor(Background, m_SubmitedColor, 4f));
		}

		private void AnimateEnable()
		{
			if (!base.gameObject.activeInHierarchy || BlockAnimation)
			{
				return;
			}
			StopCurrentAnimation();
			HorizontalLayout.childAlignment = TextAnchor.MiddleRight;
			Jober.StartCoroutine(AnimateWidth(m_EnabledSize, 500f));
			Jober.StartCoroutine(AnimateColor(Background, m_DefaultColor, 4f));
		}

		private void AnimateDisable()
		{
			if (BlockAnimation)
			{
				return;
			}
			StopCurrentAnimation();
			HorizontalLayout.childAlignment = TextAnchor.MiddleRight;
			if (m_SubmitedTitle != null)
			{
				// The submitted title is hidden at once on collapse instead of fading.
				m_SubmitedTitle.gameObject.SetActive(false);
			}
			Jober.StartCoroutine(AnimateWidth(m_DisabledSize, 1500f));
			Jober.StartCoroutine(AnimateColor(Background, m_DefaultColor, 4f));
		}

		private IEnumerator AnimateWidth(float widthTo, float speed, System.Action callback = null)
		{
			// MoveTowards returns the target exactly once it is within one step, so the exact
			// comparison does end the loop.
			while (Layout.minWidth != widthTo)
			{
				Layout.minWidth = Mathf.MoveTowards(Layout.minWidth, widthTo, Time.unscaledDeltaTime * speed);
				yield return null;
			}
			callback?.Invoke();
		}

		private IEnumerator AnimateColor(Graphic source, Color to, float speed)
		{
			// Each channel steps on its own at the same rate; the loop ends only when all four
			// match the target.
			while (source.color != to)
			{
				float r = Mathf.MoveTowards(source.color.r, to.r, Time.unscaledDeltaTime * speed);
				float g = Mathf.MoveTowards(source.color.g, to.g, Time.unscaledDeltaTime * speed);
				float b = Mathf.MoveTowards(source.color.b, to.b, Time.unscaledDeltaTime * speed);
				float a = Mathf.MoveTowards(source.color.a, to.a, Time.unscaledDeltaTime * speed);
				source.color = new Color(r, g, b, a);
				yield return null;
			}
		}

		public override void OnCursorEnter()
		{
			// Cursor enter and exit have no effect while the button is not interactable.
			if (Interactable)
			{
				AnimateEnable();
			}
		}

		public override void OnCursorExit()
		{
			if (Interactable)
			{
				AnimateDisable();
			}
		}

		protected override void OnInteractableStateChanged(CustomSelectable selectable, bool interactable)
		{
			base.OnInteractableStateChanged(selectable, interactable);
			// Losing interactability collapses the button; regaining it does not expand it.
			if (!interactable)
			{
				AnimateDisable();
			}
		}

		public override void OnSelect()
		{
			AnimateEnable();
		}

		public override void OnDeselect()
		{
			AnimateDisable();
		}

		public override void OnSubmit()
		{
			AnimateSubmit();
			Singleton<AudioSystem>.GetInstance().PlayOverlaySound("ToolbarSubmit", false);
			// Set after AnimateSubmit so the submit animation can still start; this class never
			// clears it, but the setter is public.
			BlockAnimation = true;
			// The event name is "Toolbar:" plus the GameObject name, so renaming the object
			// changes what the tutorial receives.
			Player.NewTutorial.AuthNotifyEvent(new TutorialEvent(TutorialEventType.ButtonClick, "Toolbar:" + base.gameObject.name));
		}
	}
}
