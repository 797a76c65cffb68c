/*
 * Hotbar slot view for the player inventory. It adds an active-slot mark and a key hint naming the
 * input bound to the slot. The owning controller sets the slot number and calls UpdateKeyHint,
 * which maps that number to a slot action. The hint's graphics fade in or out as a group, and the
 * mark is cleared at init.
 */
using UnityEngine.UI;
using UnityEngine;

namespace BrandNewUI
{
    public class PlayerInventorySlotUI : InventorySlotUI
    {
        #region Fields
        [SerializeField, Header("PlayerInventory Fields")] private GameObject m_ActiveMark;
        [SerializeField] private GameObject m_KeyHintRoot;
        [SerializeField] private KeyHint m_KeyHint;

        /// <summary>
        /// One-based position set by the controller; numbers 1 to 10 have slot actions.
        /// </summary>
        private int m_SlotNumber;
        private Graphic[] m_KeyHintGraphics;
        private Highlighter m_SlotHighlighter;
        #endregion

        #region Properties
        private Graphic[] KeyHintGraphics {
            get {
                // Collected once, on first use, from active children only, because the default
                // GetComponentsInChildren skips inactive objects. Graphics added later are not
                // faded.
                return m_KeyHintGraphics ?? (m_KeyHintGraphics = m_KeyHintRoot.GetComponentsInChildren<Graphic>());
            }
        }

        public Highlighter SlotHighlighter
        {
            get
            {
                // Looked up on first access and cached. If the component is absent, it stays null
                // and is looked up again on the next access.
                if(m_SlotHighlighter == null)
                {
                    return m_SlotHighlighter = GetComponent<Highlighter>();
                }
                return m_SlotHighlighter;
            }
        }
        #endregion

        protected override void OnInit()
        {
            base.OnInit();
            // New slots start without the active mark; the controller re-marks the active one.
            Activate(false);
            if(m_KeyHint != null)
            {
                m_KeyHint.Init(MappingController);
            }
        }

        public void SetSlotNumber(int num)
        {
            m_SlotNumber = num;
        }

        public void UpdateKeyHint()
        {
            if(m_KeyHint != null)
            {
                // Slot number 3 selects Slot3. Numbers outside 1 to 10, including the default 0,
                // clear the hint with InputAction.None.
                switch(m_SlotNumber)
                {
                    case 1:
                        m_KeyHint.SetInputAction(InputAction.Slot1);
                        break;

                    case 2:
                        m_KeyHint.SetInputAction(InputAction.Slot2);
                        break;

                    case 3:
                        m_KeyHint.SetInputAction(InputAction.Slot3);
                        break;

                    case 4:
                        m_KeyHint.SetInputAction(InputAction.Slot4);
                        break;

                    case 5:
                        m_KeyHint.SetInputAction(InputAction.Slot5);
                        break;

                    case 6:
                        m_KeyHint.SetInputAction(InputAction.Slot6);
                        break;

                    case 7:
                        m_KeyHint.SetInputAction(InputAction.Slot7);
                        break;

                    case 8:
                        m_KeyHint.SetInputAction(InputAction.Slot8);
                        break;

                    case 9:
                        m_KeyHint.SetInputAction(InputAction.Slot9);
                        break;

                    case 10:
                        m_KeyHint.SetInputAction(InputAction.Slot10);
                        break;

                    default:
                        m_KeyHint.SetInputAction(InputAction.None);
                        break;
                }
            }
        }

        public void ShowKeyHint(bool isShow)
        {
            if(KeyHintGraphics != null)
            {
                foreach(var kbg in KeyHintGraphics)
                {
                    // Fades over 0.15 s, ignoring time scale, so it still animates when time scale
                    // is zero.
                    kbg.CrossFadeAlpha(isShow ? 1f : 0f, 0.15f, true);
                }
            }
        }
        
        public void Activate(bool active)
        {
            m_ActiveMark.SetActive(active);
        }
    }
}
