// Stand-in for Unity's UnityEngine.UI components and TextMeshPro's text components.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public Material material;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    /// <summary>
    /// Has no layout logic here, while Unity's VerticalLayoutGroup arranges its children in a
    /// column.
    /// </summary>
    public class VerticalLayoutGroup : Behaviour { }
}

namespace TMPro
{
    public class TMP_FontAsset : Object { }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;

        /// <summary>An estimate: half the font size a character.</summary>
        public float preferredWidth => (text?.Length ?? 0) * fontSize * 0.5f;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
