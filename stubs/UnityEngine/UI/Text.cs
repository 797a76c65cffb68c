// Stand-in for Unity's UI: Text, a Graphic that shows a string (UnityEngine.UI).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        private string m_Text = string.Empty;

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        // No font is rendered, so the text is measured as if every glyph were half an em wide and every line
        // one em high.
        public float preferredWidth
        {
            get
            {
                var longest = 0;
                foreach (var line in m_Text.Split('\n'))
                    longest = Mathf.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        public float preferredHeight => m_Text.Length == 0 ? 0f : m_Text.Split('\n').Length * fontSize;
    }
}
