// Stand-in for the Unity engine's TextAsset: the text and bytes of a data file.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text) => m_Bytes = Encoding.UTF8.GetBytes(text ?? "");

        internal TextAsset(byte[] bytes) => m_Bytes = bytes;

        public byte[] bytes => (byte[])m_Bytes.Clone();

        // Decoded as UTF-8, without a byte order mark.
        public string text => new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF');

        public override string ToString() => text;
    }
}
