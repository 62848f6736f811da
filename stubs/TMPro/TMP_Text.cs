// Stand-in for TMPro.TMP_Text and TextMeshPro (TextMeshPro package): keeps the text as set (rich-text tags as written) and lays it out roughly for its bounds; draws nothing.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TMPro
{
    /// <summary>Changes the text before it is laid out (the <c>text</c> property keeps what was set).</summary>
    public interface ITextPreprocessor
    {
        string PreprocessText(string text);
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class TMP_Text : MonoBehaviour
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected Color m_fontColor = Color.white;
        [SerializeField] protected TMP_FontAsset m_fontAsset;

        /// <summary>World units per font-size point: 0.1 for world-space TextMeshPro, 1 for canvas text.</summary>
        internal virtual float UnitsPerPoint => 1f;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        /// <summary>Extra space between characters, in hundredths of an em (as TMP).</summary>
        public float characterSpacing
        {
            get { return m_characterSpacing; }
            set { m_characterSpacing = value; }
        }

        public virtual Color color
        {
            get { return m_fontColor; }
            set { m_fontColor = value; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        [field: System.NonSerialized] public ITextPreprocessor textPreprocessor { get; set; }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The text as it would be shown: preprocessed, rich-text tags removed.</summary>
        public string GetParsedText()
        {
            string source = textPreprocessor != null ? textPreprocessor.PreprocessText(m_text) : m_text;
            return StripTags(source ?? string.Empty);
        }

        /// <summary>The bounds of the laid-out text in local space (centred on the rect).</summary>
        public Bounds textBounds
        {
            get
            {
                Vector2 size = MeasureText();
                return new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0f));
            }
        }

        /// <summary>The mesh bounds in local space; the same box as textBounds here.</summary>
        public Bounds bounds => textBounds;

        public float renderedWidth => MeasureText().x;
        public float renderedHeight => MeasureText().y;

        /// <summary>Layout is computed when read, so there is nothing to rebuild.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        /// <summary>
        /// A fixed-advance layout: each character 0.5 em wide (plus characterSpacing), lines 1.2 em high;
        /// words wrap at the rect's width when it has one.
        /// </summary>
        private Vector2 MeasureText()
        {
            string parsed = GetParsedText();
            if (parsed.Length == 0)
            {
                return Vector2.zero;
            }
            float em = m_fontSize * UnitsPerPoint;
            float advance = em * 0.5f + em * m_characterSpacing * 0.01f;
            float lineHeight = em * 1.2f;
            RectTransform rect = rectTransform;
            float wrapWidth = rect != null ? rect.rect.width : 0f;

            List<float> lineWidths = new List<float>();
            foreach (string paragraph in parsed.Split('\n'))
            {
                if (wrapWidth <= 0f)
                {
                    lineWidths.Add(paragraph.Length * advance);
                    continue;
                }
                float lineWidth = 0f;
                foreach (string word in paragraph.Split(' '))
                {
                    float wordWidth = word.Length * advance;
                    if (lineWidth > 0f && lineWidth + advance + wordWidth > wrapWidth)
                    {
                        lineWidths.Add(lineWidth);
                        lineWidth = wordWidth;
                    }
                    else
                    {
                        lineWidth += (lineWidth > 0f ? advance : 0f) + wordWidth;
                    }
                }
                lineWidths.Add(lineWidth);
            }
            float width = 0f;
            foreach (float lineWidth in lineWidths)
            {
                width = Mathf.Max(width, lineWidth);
            }
            return new Vector2(width, lineWidths.Count * lineHeight);
        }

        private static string StripTags(string source)
        {
            StringBuilder builder = new StringBuilder(source.Length);
            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                if (c == '<')
                {
                    int close = source.IndexOf('>', i + 1);
                    if (close > i + 1 && IsTag(source.Substring(i + 1, close - i - 1)))
                    {
                        string tag = source.Substring(i + 1, close - i - 1);
                        // A sprite or a line break shows as one glyph.
                        if (tag.StartsWith("sprite"))
                        {
                            builder.Append('#');
                        }
                        else if (tag == "br")
                        {
                            builder.Append('\n');
                        }
                        i = close + 1;
                        continue;
                    }
                }
                builder.Append(c);
                i++;
            }
            return builder.ToString();
        }

        private static bool IsTag(string content)
        {
            if (content.Length == 0 || content.Contains("<"))
            {
                return false;
            }
            char first = content[0] == '/' ? (content.Length > 1 ? content[1] : ' ') : content[0];
            return char.IsLetter(first) || first == '#';
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        internal override float UnitsPerPoint => 0.1f;

        /// <summary>The mesh renderer of the text; its bounds are the text's bounds in the world.</summary>
        public Renderer renderer
        {
            get
            {
                LinkRenderer();
                return GetComponent<MeshRenderer>();
            }
        }

        private void Awake()
        {
            LinkRenderer();
        }

        private void LinkRenderer()
        {
            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer != null && meshRenderer.BoundsSource == null)
            {
                meshRenderer.BoundsSource = WorldBounds;
            }
        }

        private Bounds WorldBounds()
        {
            Bounds local = textBounds;
            Vector3 scale = transform.lossyScale;
            return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z))));
        }
    }
}
