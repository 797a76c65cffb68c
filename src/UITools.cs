/*
 * Builds UI elements in code. Each helper creates a new GameObject with an Image or a Text,
 * parents it, then sizes and places it from a Rect: width and height become the size, and x and y
 * become the anchored position.
 */
using UnityEngine;
using UnityEngine.UI;

public static class UITools
{
    public static Image CreateImage(Transform parent, Rect rect)
    {
        Image image = new GameObject("Image").AddComponent<Image>();
        RectTransform rectTransform = image.rectTransform;
        // SetParent keeps the world transform by default, so local position and scale are reset
        // afterwards.
        rectTransform.SetParent(parent);
        rectTransform.localPosition = Vector3.zero;
        rectTransform.localScale = Vector3.one;
        rectTransform.sizeDelta = new Vector2(rect.width, rect.height);
        rectTransform.anchoredPosition = new Vector2(rect.x, rect.y);

        return image;
    }

    public static Text CreateLabel(Transform parent, Rect rect, string text, int fontSize)
    {
        Text textGO = new GameObject("Text").AddComponent<Text>();
        RectTransform rectTransform = textGO.rectTransform;
        rectTransform.SetParent(parent);
        rectTransform.localPosition = Vector2.zero;
        rectTransform.localScale = Vector2.one;
        rectTransform.sizeDelta = new Vector2(rect.width, rect.height);
        rectTransform.anchoredPosition = new Vector2(rect.x, rect.y);

        textGO.text = text;
        textGO.fontSize = fontSize;
        // The font is loaded from Resources on every call, and the text is centred.
        textGO.font = Resources.Load<Font>("Fonts/Nootype - Radikal Medium");
        textGO.alignment = TextAnchor.MiddleCenter;

        return textGO;
    }
}
