// Stand-in for Unity's immediate-mode GUI (measures text, draws nothing), written for these scripts; not Unity's code.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;

        public Vector2 CalcSize(GUIContent content)
        {
            // Half the font size per character (12 if unset), e.g. 4 chars give 24 by 12; Unity
            // measures real glyphs.
            float size = fontSize > 0 ? fontSize : 12;
            return new Vector2((content.text ?? "").Length * size / 2f, size);
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static GUISkin skin = new GUISkin();

        public static void Label(Rect position, string text) { }
    }
}
