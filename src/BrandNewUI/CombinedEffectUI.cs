/*
 * Shows one icon for several effects grouped under a configured combined ID. A filled progress
 * image shows the eased average progress of the grouped effects, and a description panel opens on
 * Init and collapses after a set time. Init starts a fade-in coroutine and registers the first
 * effect, UpdateEffect replaces or adds effects by Id, and Update recomputes the fill every frame.
 * Delete fades the canvas group out and then destroys the object. The close, fade-in and fade-out
 * coroutines step by fixed amounts per frame, so how long they take depends on frame rate.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace BrandNewUI
{
    public class CombinedEffectUI : MonoBehaviour, IEffectUI
    {
        #region Serialize Fields
        [SerializeField] private string m_CombinedID;
        [SerializeField] private Sprite m_CombinedIcon;
        [Header("Data")]
        [SerializeField] private float m_ShowDescriptionTime = 5f;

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
        #endregion

        /// <summary>
        /// UpdateEffect keeps one entry per Id by replacing a match; Init appends without checking.
        /// </summary>
        List<Effect> m_Effects = new List<Effect>();
        float m_ShowDescriptionTimeLeft = default(float);
        float m_CurrentPercent;
        UnityEngine.UI.LayoutElement m_LayoutElementDesc;
        UnityEngine.UI.LayoutElement LayoutElementDesc
        {
            get
            {
                if (m_LayoutElementDesc == null)
                {
                    m_LayoutElementDesc = m_EffectDescription.GetComponent<UnityEngine.UI.LayoutElement>();
                }
                return m_LayoutElementDesc;
            }
        }

        private CanvasGroup m_CanvasGroup;
        CanvasGroup CanvasGroup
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

        public float Progress
        {
            get
            {
                return m_ProgressImage.fillAmount;
            }
        }

        /// <summary>
        /// Resets the fill to full and opens the description. Effect types the switch does not
        /// handle keep the progress image's current color.
        /// </summary>
        public void Init(Effect effect, EffectType type)
        {
            StartCoroutine(Show());
            m_Effects.Add(effect);
            m_EffectIcon.sprite = m_CombinedIcon;
            m_ProgressImage.fillAmount = 1f;
            m_CurrentPercent = 1f;

            // The text is looked up with StringExtention.T using the key "Effect:" followed by the
            // combined ID.
            m_EffectDescriptionText.text = StringExtention.T("Effect:" + ID);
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

        void Update()
        {
            // Averages only over effects with a nonzero Percent; zeros add nothing to the sum
            // anyway. Percents 0.8, 0.4 and 0 give n = 2 and an average of 0.6. With no nonzero
            // effect the target is 0.
            int n = m_Effects.Count(e => e.Percent != 0f);
            float summ = 0;

            foreach (var effect in m_Effects)
            {
                summ += effect.Percent;
            }

            if (n == 0)
                summ = 0;
            else
                summ /= n;

            // Each frame closes a fraction of 4 × deltaTime of the gap, so the fill eases toward
            // the target. At 60 frames per second that is about 6.7% per frame, and MoveTowards
            // prevents overshooting.
            m_CurrentPercent = Mathf.MoveTowards(m_CurrentPercent, summ, Mathf.Abs(summ - m_CurrentPercent) * Time.deltaTime * 4);
            m_ProgressImage.fillAmount = m_CurrentPercent;

            // Show & Hide Description.
            if (m_ShowDescriptionTimeLeft <= 0f)
                return;

            // Once the timer expires, the early return above keeps it at or below zero, so
            // CloseDescription starts only once per Init.
            m_ShowDescriptionTimeLeft -= Time.deltaTime;
            if (m_ShowDescriptionTimeLeft <= 0f)
            {
                StartCoroutine(CloseDescription());
            }
        }

        public string ID
        {
            get
            {
                return m_CombinedID;
            }
        }

        public void UpdateEffect(Effect effect)
        {
            // Matches by Id. The index is used only when a match exists.
            var otherEffect = m_Effects.FirstOrDefault(e => e.Id == effect.Id);
            var index = m_Effects.IndexOf(otherEffect);
            if (otherEffect != null)
            {
                m_Effects[index] = effect;
            }
            else
            {
                m_Effects.Add(effect);
            }
        }

        public void Delete()
        {
            StartCoroutine(Destroy());
        }

        /// <summary>
        /// First narrows the layout's preferred width by 5 units per frame, starting from the
        /// panel's current width; a 100 unit panel takes 20 frames. Then it shrinks the horizontal
        /// scale by 0.4 per frame, from 1 through 0.6 and 0.2 to below zero. Finally it switches to
        /// the background sprite without description and hides the panel.
        /// </summary>
        IEnumerator CloseDescription()
        {
            float width = m_EffectDescription.sizeDelta.x;
            while (width > 0f)
            {
                width -= 5f;
                LayoutElementDesc.preferredWidth = width;
                if (LayoutElementDesc.preferredWidth <= 0f)
                    LayoutElementDesc.preferredWidth = 0f;
                yield return null;
            }

            float scaleX = m_EffectDescription.localScale.x;
            while (scaleX > 0f)
            {
                scaleX -= 0.4f;
                m_EffectDescription.localScale = Vector3.one.WithX(scaleX);
                yield return null;
            }

            m_EffectIconBack.sprite = m_BackWithoutDescrSprite;
            m_EffectDescription.gameObject.SetActive(false);
        }

        /// <summary>
        /// Lowers the canvas group alpha by 0.1 per frame, about ten frames from fully opaque, then
        /// destroys the object. The Destroy call here takes an argument, so it resolves to Unity's
        /// object destruction rather than to this coroutine.
        /// </summary>
        IEnumerator Destroy()
        {
            float a = CanvasGroup.alpha;
            while (a > 0)
            {
                a -= 0.1f;
                CanvasGroup.alpha = a;
                yield return null;
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// Raises alpha by 0.01 per frame, about 100 frames from zero. It then sets alpha to
        /// exactly 1, because the last step can pass it.
        /// </summary>
        IEnumerator Show()
        {
            float a = CanvasGroup.alpha;
            while (a < 1)
            {
                a += 0.01f;
                CanvasGroup.alpha = a;
                yield return null;
            }

            CanvasGroup.alpha = 1;
        }
    }

}
