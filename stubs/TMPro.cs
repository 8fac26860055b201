// Stand-in for TextMesh Pro (TMPro): texts that keep their settings and measure plainly, rich-text tags
// not counted: a glyph half the font size wide and a line one font size high, in the text's own units.
// A world-space TextMeshPro's font size counts in tenths of a world unit, so it measures a tenth of that.
namespace TMPro
{
    using System.Linq;
    using System.Text.RegularExpressions;
    using UnityEngine;

    public enum TextAlignmentOptions { TopLeft, Top }

    public enum FontStyles { Normal }

    public class TMP_FontAsset : Object
    {
        public Material material;
    }

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
        public TMP_FontAsset font;
        public FontStyles fontStyle;
        public float fontSize = 36f, characterSpacing, wordSpacing, lineSpacing;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping = true, richText = true, raycastTarget = true;
        Material sharedMaterial;

        /// The font's own material until another is set.
        public Material fontSharedMaterial { get => sharedMaterial ?? font?.material; set => sharedMaterial = value; }
        public RectTransform rectTransform => (RectTransform)transform;
        protected virtual float unit => 1f;

        public Vector2 GetPreferredValues(string s)
        {
            string[] lines = Regex.Replace(s, "<[^>]*>", "").Split('\n');
            return new(lines.Max(l => l.Length) * fontSize * unit / 2f, lines.Length * fontSize * unit);
        }

        public float preferredHeight => GetPreferredValues(text).y;
        public void ForceMeshUpdate() { }
    }

    public class TextMeshPro : TMP_Text
    {
        protected override float unit => 0.1f;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
