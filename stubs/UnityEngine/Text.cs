// Stand-in for UnityEngine.TextEditor (IMGUI text buffer) and TextGenerator: copying goes to an in-process clipboard;
// a generator holds the font size best fit arrived at, which the UI stand-in sets.
namespace UnityEngine
{
    public sealed class TextEditor
    {
        internal static string s_Clipboard = "";
        string m_Text = "";
        int m_SelectStart, m_SelectEnd;

        static TextEditor() { EngineLoop.Resetting += () => s_Clipboard = ""; }

        public string text { get { return m_Text; } set { m_Text = value ?? ""; m_SelectStart = m_SelectEnd = 0; } }

        public void SelectAll() { m_SelectStart = 0; m_SelectEnd = m_Text.Length; }

        public void Copy()
        {
            if (m_SelectEnd > m_SelectStart) s_Clipboard = m_Text.Substring(m_SelectStart, m_SelectEnd - m_SelectStart);
        }
    }

    public sealed class TextGenerator
    {
        public int fontSizeUsedForBestFit { get; set; } = 14;
    }
}
