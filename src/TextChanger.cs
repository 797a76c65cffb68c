/*
 * Animates a loading label while the component is enabled. A coroutine cycles the Text through the
 * uppercased "Interface:Loading" string followed by zero to three dots, changing every frequency
 * seconds. Each enable restarts the cycle without dots.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TextChanger : MonoBehaviour
{
    public float frequency;
    private Text m_TextField;
    private Text TextField
    {
        get
        {
            return m_TextField ?? (m_TextField = GetComponent<Text>());
        }
    }
    IEnumerator coroutine;
    /// <summary>
    /// The string is read once, when the component is constructed.
    /// </summary>
    string m_LocText = LocalizationSystem.GetInstance().GetText("Interface:Loading").ToUpper();

    void OnEnable()
    {
        // Any earlier run is stopped so only one cycle drives the text.
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }
        coroutine = TextChange();
        StartCoroutine(coroutine);
    }

    void OnDisable()
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }
    }

    IEnumerator TextChange()
    {
        int currentIndex = 0;

        while (true)
        {
            switch (currentIndex)
            {
                case 0:
                    TextField.text = m_LocText;
                    break;
                case 1:
                    TextField.text = m_LocText + ".";
                    break;
                case 2:
                    TextField.text = m_LocText + "..";
                    break;
                case 3:
                    TextField.text = m_LocText + "...";
                    break;
            }
            currentIndex++;
            // The index runs 0, 1, 2, 3 and then wraps to 0, so the dot count cycles through none,
            // one, two and three.
            if (currentIndex > 3)
            {
                currentIndex = 0;
            }
            yield return new WaitForSeconds(frequency);
        }
    }
}
