/*
 * Shows the hint for the current tutorial step as rows of text labels and icons, built at runtime
 * from a localized string. OnInit subscribes to tutorial step changes and input device changes. A
 * new step is shown either at once or, after its AppearingDelay, from a coroutine on a JobMaker
 * that is created on first use. Refresh chooses the keyboard or gamepad localization key by the
 * current device. RefreshWithKey then destroys the previous rows, splits the text into rows on
 * "|enter|", turns "|color|" markers into rich text, and turns each bracketed token such as
 * "[Use]" into an icon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class HintWindowController : PlayerUIBehaviour
    {
        /// <summary>
        /// Pairs a CustomIconType with a sprite in the inspector; GetIcon returns the sprite of the
        /// first entry whose Type matches.
        /// </summary>
        [Serializable]
        private class CustomIcon
        {
            public CustomIconType Type;

            public Sprite Icon;
        }

        /// <summary>
        /// Member names are compared as strings with the bracketed tokens in hint text, so renaming
        /// a member stops the matching tokens from resolving. None is the fallback when no name
        /// matches, so a list entry typed None would be used for every unmatched token.
        /// </summary>
        private enum CustomIconType
        {
            None = -1,
            Shelter,
            Workshop,
            JournalIcon,
            BuildingIcon,
            MapIcon,
            EquipmentIcon,
            SprintIcon,
            Wood,
            Stone,
            Weapon,
            Campfire,
            Stick,
            Torch,
            TameIcon,
            MapMarkerIcon,
            MapAsObject,
            GamePadMovement,
            Dpad,
            WASD,
            EnergyBar
        }

        [Header("References")]
        [SerializeField]
        private RectTransform m_TextRoot;

        [Header("Data")]
        [SerializeField]
        private Font m_Font;

        [SerializeField]
        private int m_FontSize;

        [SerializeField]
        private int m_RowSpacing;

        [SerializeField]
        private Vector2 m_IconSize;

        [SerializeField]
        private Color m_HighlightColor;

        [SerializeField]
        private List<CustomIcon> m_CustomIcons;

        /// <summary>
        /// Holds the row objects made by the last RefreshWithKey; destroying a row also destroys
        /// the icon and text children under it.
        /// </summary>
        private List<GameObject> m_CreatedObjects = new List<GameObject>();

        /// <summary>
        /// This key and the keyboard key are set together in SetKey and stay null until the first
        /// step arrives, so Refresh does nothing before that.
        /// </summary>
        private string m_GamePadLocalizationKey;

        private string m_KeyboardLocalizationKey;

        /// <summary>
        /// True while ShowHintRoutine is waiting, so a newer step knows it must cancel the pending
        /// show.
        /// </summary>
        private bool m_IsHintDelayed;

        /// <summary>
        /// Created only when the first delayed step arrives.
        /// </summary>
        private JobMaker m_JobMaker;

        /// <summary>
        /// For key "Build", the gamepad key is "Tutorial:GamePad:Build" and the keyboard key is
        /// "Tutorial:Build"; Refresh then redraws with the one that fits the device.
        /// </summary>
        private void SetKey(string key)
        {
            m_GamePadLocalizationKey = "Tutorial:GamePad:" + key;
            m_KeyboardLocalizationKey = "Tutorial:" + key;
            Refresh();
        }

        private void Awake()
        {
            // The window starts hidden together with its parent until a step arrives.
            HideHint();
        }

        private IEnumerator ShowHintRoutine(NetObjects.NewTutorial.TutorialStep step, float time)
        {
            m_IsHintDelayed = true;
            yield return new WaitForSeconds(time);
            ShowHint(step);
            // Cleared only after the hint is shown; if the routine is stopped earlier,
            // OnNewTutorialStepChanged clears the flag itself.
            m_IsHintDelayed = false;
        }

        private void ShowHint(NetObjects.NewTutorial.TutorialStep step)
        {
            if (step == null)
            {
                HideHint();
                return;
            }
            // Every AbstractTutorial component on this object is enabled again before the hint is
            // shown.
            AbstractTutorial[] components = GetComponents<AbstractTutorial>();
            foreach (AbstractTutorial abstractTutorial in components)
            {
                abstractTutorial.enabled = true;
            }
            // The parent is activated first, because this object cannot be active in the hierarchy
            // while its parent is inactive.
            base.transform.parent.gameObject.SetActive(true);
            base.gameObject.SetActive(true);
            SetKey(step.LocalizationKey);
        }

        private void HideHint()
        {
            base.transform.parent.gameObject.SetActive(false);
            base.gameObject.SetActive(false);
        }

        protected override void OnInit()
        {
            Player.NewTutorial.CurrentStepChanged += OnNewTutorialStepChanged;
            MappingController.CurrentInputDeviceChanged += OnInputDeviceChanged;
        }

        /// <summary>
        /// Removes the same two handlers that OnInit added.
        /// </summary>
        protected override void OnUninit()
        {
            MappingController.CurrentInputDeviceChanged -= OnInputDeviceChanged;
            Player.NewTutorial.CurrentStepChanged -= OnNewTutorialStepChanged;
        }

        protected override void OnUpdate()
        {
        }

        private void OnInputDeviceChanged()
        {
            Refresh();
        }

        /// <summary>
        /// A new step, or a null step, first cancels any delayed show that is still pending, so
        /// only the latest step is ever shown. StopAllCoroutines stops every coroutine on
        /// m_JobMaker, and this class uses that JobMaker only for ShowHintRoutine.
        /// </summary>
        private void OnNewTutorialStepChanged(NetObjects.NewTutorial.TutorialStep step)
        {
            if (step == null)
            {
                if (m_IsHintDelayed)
                {
                    m_JobMaker.StopAllCoroutines();
                    m_IsHintDelayed = false;
                }
                HideHint();
                return;
            }
            if (m_IsHintDelayed)
            {
                m_JobMaker.StopAllCoroutines();
                m_IsHintDelayed = false;
            }
            // A delay of zero or less shows the hint at once.
            if (step.AppearingDelay > 0f)
            {
                if (m_JobMaker == null)
                {
                    m_JobMaker = JobMaker.CreateJobMakerWithOwner(base.gameObject.name);
                }
                IEnumerator routine = ShowHintRoutine(step, step.AppearingDelay);
                m_JobMaker.StartCoroutine(routine);
            }
            else
            {
                ShowHint(step);
            }
        }

        /// <summary>
        /// Resolves a token name to a sprite. It first looks for an InputAction with that exact
        /// name and asks MappingController for the icon bound on the current device, for example
        /// "Sprint" matches InputAction.Sprint. Otherwise it looks for a CustomIconType with that
        /// name and uses the matching inspector entry. It returns null when neither matches.
        /// </summary>
        private Sprite GetIcon(string iconID)
        {
            InputAction inputAction = InputAction.None;
            InputAction[] inputActions = (InputAction[])Enum.GetValues(typeof(InputAction));
            foreach (InputAction obj in inputActions)
            {
                if (obj.ToString() == iconID)
                {
                    inputAction = obj;
                    break;
                }
            }
            if (inputAction != 0)
            {
                return MappingController.GetHintIcon(inputAction);
            }
            CustomIconType customType = CustomIconType.None;
            CustomIconType[] customIconTypes = (CustomIconType[])Enum.GetValues(typeof(CustomIconType));
            foreach (CustomIconType customIconType in customIconTypes)
            {
                if (customIconType.ToString() == iconID)
                {
                    customType = customIconType;
                    break;
                }
            }
            CustomIcon customIcon = m_CustomIcons.FirstOrDefault((CustomIcon i) => i.Type == customType);
            if (customIcon != null)
            {
                return customIcon.Icon;
            }
            return null;
        }

        private void Refresh()
        {
            // Any device other than Keyboard uses the gamepad key.
            if (MappingController.CurrentInputDevice == InputDeviceType.Keyboard)
            {
                RefreshWithKey(m_KeyboardLocalizationKey);
            }
            else
            {
                RefreshWithKey(m_GamePadLocalizationKey);
            }
        }

        private void RefreshWithKey(string localizationKey)
        {
            // Before any step has been set, nothing is rebuilt and the old rows stay as they are.
            if (string.IsNullOrEmpty(localizationKey))
            {
                return;
            }
            foreach (GameObject createdObject in m_CreatedObjects)
            {
                UnityEngine.Object.Destroy(createdObject);
            }
            m_CreatedObjects.Clear();
            // For example, "Press [Use]|enter|to open" gives two rows, "Press [Use]" and "to
            // open".
            string[] rowTexts = StringExtention.Split(StringExtention.T(localizationKey), "|enter|");
            for (int j = 0; j < rowTexts.Length; j++)
            {
                // Rows are parented under m_TextRoot and named Row1, Row2 and so on, in text
                // order.
                GameObject row = UnityEngine.Object.Instantiate(new GameObject
                {
                    name = "Row" + (j + 1)
                }, m_TextRoot);
                RectTransform rectTransform = row.AddComponent<RectTransform>();
                // With control on and force-expand off, each label and icon takes its preferred
                // size and sits left to right, centred vertically, with m_RowSpacing between them.
                HorizontalLayoutGroup horizontalLayoutGroup = row.AddComponent<HorizontalLayoutGroup>();
                horizontalLayoutGroup.spacing = m_RowSpacing;
                horizontalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
                horizontalLayoutGroup.childForceExpandWidth = false;
                horizontalLayoutGroup.childForceExpandHeight = false;
                horizontalLayoutGroup.childControlHeight = true;
                horizontalLayoutGroup.childControlWidth = true;
                m_CreatedObjects.Add(row);
                // Highlighted spans become bold, coloured rich text, with m_HighlightColor written
                // as an RGBA hex string.
                rowTexts[j] = rowTexts[j].Replace("|color|", $"<b><color=#{m_HighlightColor.ToStringRGBA()}>").Replace("|/color|", "</color></b>");
                // The capturing group keeps the tokens in the result, so "Press [Use] now" splits
                // into "Press ", "[Use]" and " now". A token at the start or end of a row yields
                // an empty string, which the loop skips.
                string[] parts = Regex.Split(rowTexts[j], "(\\[[a-zA-Z]*\\])");
                foreach (string part in parts)
                {
                    if (string.IsNullOrEmpty(part))
                    {
                        continue;
                    }
                    // Any part containing "[" is treated as an icon, so a lone "[" in ordinary
                    // text would also go down this branch.
                    if (part.Contains("["))
                    {
                        GameObject icon = UnityEngine.Object.Instantiate(new GameObject
                        {
                            name = "Icon"
                        }, rectTransform);
                        Image image = icon.AddComponent<Image>();
                        LayoutElement layoutElement = icon.AddComponent<LayoutElement>();
                        // Minimum and preferred sizes are both set to m_IconSize, so the layout
                        // group keeps every icon at that size.
                        layoutElement.minWidth = m_IconSize.x;
                        layoutElement.minHeight = m_IconSize.y;
                        layoutElement.preferredWidth = m_IconSize.x;
                        layoutElement.preferredHeight = m_IconSize.y;
                        // Strips the brackets, so "[Use]" becomes "Use".
                        string iconID = part.Substring(1, part.Length - 2);
                        image.sprite = GetIcon(iconID);
                    }
                    else
                    {
                        Text label = UnityEngine.Object.Instantiate(new GameObject
                        {
                            name = "Text"
                        }, rectTransform).AddComponent<Text>();
                        label.font = m_Font;
                        label.fontSize = m_FontSize;
                        label.alignment = TextAnchor.MiddleLeft;
                        label.text = part.ToUpper();
                    }
                }
            }
        }
    }
}
