/*
 * Builds a tutorial hint at runtime from a localization key and slides it in from the left. The
 * localized text is split into rows at "|enter|", and each row becomes a HorizontalLayoutGroup
 * child of the animated rect. Inside a row, "|iconN|" markers become Image objects showing the Nth
 * sprite of m_Icons, and the text between markers becomes Text objects. "|color|" and "|/color|"
 * become rich-text tags in ColorSystem's orange. Click plays a sound and stops the slide.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using BrandNewUI;


public class QuestPanelTutorialHint : MonoBehaviour
{
    [SerializeField] private RectTransform m_AnimatedRect;
    [SerializeField] private string m_ShowedText;
    [SerializeField] private string m_PrefabID;
    private int m_FontSize = 14;
    [SerializeField] private Sprite[] m_Icons;
    [SerializeField] private Font m_Font;

    private Vector2 m_StartPosition;


    private void Awake()
    {
        m_AnimatedRect.anchoredPosition = m_StartPosition = new Vector2(-m_AnimatedRect.sizeDelta.x, 0);
    }

    private void Start()
    {
        // StringSplitOptions.None keeps empty rows, so "A|enter||enter|B" yields three rows, the
        // middle one with no children.
        string[] str = m_ShowedText.T().Split(new string[] { "|enter|" }, System.StringSplitOptions.None);
        for (int i = 0; i < str.Length; i++)
        {
            GameObject rowObj = new GameObject();
            rowObj.name = "Row" + (i + 1).ToString();

            RectTransform rowRect = rowObj.AddComponent<RectTransform>();
            // SetParent keeps the world position by default, which can change local scale, so the
            // scale is reset to one afterwards.
            rowRect.SetParent(m_AnimatedRect);
            rowRect.localScale = Vector3.one;

            HorizontalLayoutGroup row = rowObj.AddComponent<HorizontalLayoutGroup>();
            row.childForceExpandWidth = false;
            row.spacing = 7;
            row.childAlignment = TextAnchor.LowerLeft;
            str[i] = str[i].Replace("|color|", "<color=#" + ColorUtility.ToHtmlStringRGBA(ColorSystem.GetInstance().GetColor("orange")) + ">")
                .Replace("|/color|", "</color>");

            // The capturing group keeps markers in the result, so "Press |icon2| to open" splits
            // into "Press ", "|icon2|" and " to open". Empty pieces, such as one before a leading
            // marker, are skipped below.
            string[] values = Regex.Split(str[i], @"(\|icon\d+\|)");
            foreach (string value in values)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Contains("|icon"))
                    {
                        GameObject icon = new GameObject();
                        icon.name = "Icon";
                        RectTransform iconRect = icon.AddComponent<RectTransform>();
                        iconRect.SetParent(rowRect);
                        iconRect.localScale = Vector3.one;

                        Image image = icon.AddComponent<Image>();
                        image.preserveAspect = true;
                        int temp = 0;
                        // The first run of digits in the marker is a one-based icon number, so
                        // "|icon2|" selects m_Icons[1].
                        int.TryParse(Regex.Match(value, @"\d+").ToString(), out temp);
                        image.sprite = m_Icons[temp - 1];
                    }
                    else
                    {
                        GameObject text = new GameObject();
                        text.name = "Text";
                        RectTransform textRect = text.AddComponent<RectTransform>();
                        textRect.SetParent(rowRect);
                        textRect.localScale = Vector3.one;

                        Text textComponent = text.AddComponent<Text>();
                        textComponent.font = m_Font;
                        // Every text piece uses the serialized font at size 14 and is left-aligned
                        // and vertically centered.
                        textComponent.fontSize = m_FontSize;
                        textComponent.alignment = TextAnchor.MiddleLeft;
                        textComponent.text = value;
                        // Uppercasing runs after color tag insertion, so the tag names are set back
                        // to lowercase afterwards.
                        textComponent.text = textComponent.text.ToUpper().Replace("<COLOR=", "<color=").Replace("</COLOR>", "</color>");
                    }
                }
            }
        }

        m_AnimatedRect.anchoredPosition = m_StartPosition;
        StartCoroutine(MovePosition());
    }

    private IEnumerator MovePosition()
    {
        while (m_AnimatedRect.anchoredPosition.x < 0)
        {
            m_AnimatedRect.anchoredPosition = Vector2.Lerp(m_AnimatedRect.anchoredPosition, Vector2.zero, Time.deltaTime * 10.0f);
            yield return new WaitForEndOfFrame();
        }
    }

    public void Click()
    {
        BackgroundSound.instance.PlaySound("MouseClick");

        // Only the slide stops; nothing in this class hides or destroys the hint.
        StopAllCoroutines();
    }
}
