/*
 * A hint widget that shows a text and an optional key-hint object. SetText wraps any text of 26 or
 * more characters onto several lines at word boundaries, rebuilding it from its space-separated
 * words.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI {
    /// <summary>
    /// A class for showing <see cref="UIHint"/>
    /// </summary>
    public class UIHint : MonoBehaviour {
        private const int MAX_SYMBOLS_PER_LINE = 26;

        [SerializeField]
        private Text m_Text;
        [SerializeField]
        private GameObject m_KeyHintRoot;

        public void SetKeyHintRootActive(bool active) {
            if (m_KeyHintRoot == null) {
                return;
            }
            m_KeyHintRoot.SetActive(active);
        }

        public void SetText(string text) {
            if (text.Length >= MAX_SYMBOLS_PER_LINE) {

                // Runs of spaces collapse because empty entries are removed.
                string[] splitStr = text.Split(new char[]{' '}, System.StringSplitOptions.RemoveEmptyEntries);
                string a_outStr = "";
                int curLineLength = 0;
                for (int i = 0; i < splitStr.Length; i++) {
                    if (curLineLength == 0) {
                        curLineLength += splitStr[i].Length;
                        a_outStr += splitStr[i];
                       // A word that alone reaches the limit fills its line, and the break is
                       // added right after it.
                       if (curLineLength >= MAX_SYMBOLS_PER_LINE) {
                            curLineLength = 0;
                           a_outStr += " \n";
                       }
                    } else {
                        // Line length counts letters only, not the joining spaces. With 20
                        // counted, a 5-letter word makes 25 and stays, while a 6-letter word makes
                        // 26 and starts a new line.
                        if (curLineLength + splitStr[i].Length < MAX_SYMBOLS_PER_LINE) {
                            curLineLength += splitStr[i].Length;
                            a_outStr += " " + splitStr[i];
                        }
                        else {
                            curLineLength = splitStr[i].Length;
                            a_outStr += " \n" + splitStr[i];
                        }
                    }
                }

                text = a_outStr;
            }

            m_Text.text = text;
        }
    }
}
