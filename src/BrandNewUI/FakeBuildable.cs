/*
 * Shows a buildable object with a correct or incorrect icon and one of several level models, and
 * exposes its capsule collider as the area it covers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI
{
    [RequireComponent(typeof(CapsuleCollider))]
    public class FakeBuildable : MonoBehaviour
    {
        [SerializeField]
        private Sprite m_CorrectSprite = null;
        [SerializeField]
        private Sprite m_IncorrectSprite = null;
        [SerializeField]
        private SpriteRenderer m_CorrectIcon = null;
        [SerializeField]
        private List<GameObject> m_Levels = null;

        private CapsuleCollider m_Area;
        public CapsuleCollider Area
        {
            get
            {
                // The collider is fetched on first access and then cached. RequireComponent makes
                // sure it is present.
                if (m_Area == null)
                {
                    m_Area = GetComponent<CapsuleCollider>();
                }
                return m_Area;
            }
        }

        private bool m_IsCorrect;
        public bool IsCorrect
        {
            get
            {
                return m_IsCorrect;
            }
            // The icon sprite is swapped on every set, even when the value does not change.
            set
            {
                if (value)
                {
                    m_CorrectIcon.sprite = m_CorrectSprite;
                }
                else
                {
                    m_CorrectIcon.sprite = m_IncorrectSprite;
                }

                m_IsCorrect = value;
            }
        }

        public void PrepareView(int level)
        {
            // Valid levels run from 0 to Count - 1. With three models, 2 shows the third model,
            // while 3 logs an error and leaves the current model visible.
            if (level >= m_Levels.Count || level < 0)
            {
                Debug.LogErrorFormat("{0} buildable haven't got level {1}", name, level);
                return;
            }
            // All models are hidden first so that only the chosen one stays visible.
            foreach (var building in m_Levels)
            {
                building.SetActive(false);
            }
            m_Levels[level].SetActive(true);
        }
    }
}
