// Stand-in for Unity's Text (UnityEngine.UI): holds its string, font, size, alignment and colour.
// Sizes (preferredWidth/Height, the cached TextGenerator) come from the plain estimate in
// TextGenerator; nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] protected string m_Text = "";
        private TextGenerator m_CachedGenerator;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public float lineSpacing
        {
            get { return m_LineSpacing; }
            set { m_LineSpacing = value; }
        }

        public bool supportRichText
        {
            get { return m_RichText; }
            set { m_RichText = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        // The generator holding the current text laid out in the current rect.
        public TextGenerator cachedTextGenerator
        {
            get
            {
                // Each read lays the text out again at the rect's current size. Unity's property
                // only returns the cached generator, which is filled when the mesh is rebuilt.
                if (m_CachedGenerator == null) m_CachedGenerator = new TextGenerator();
                RectTransform rt = transform as RectTransform;
                m_CachedGenerator.Populate(m_Text, GetGenerationSettings(rt != null ? rt.rect.size : Vector2.zero));
                return m_CachedGenerator;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            TextGenerationSettings settings = new TextGenerationSettings();
            settings.generationExtents = extents;
            settings.font = m_Font;
            settings.fontSize = m_FontSize;
            settings.lineSpacing = m_LineSpacing;
            settings.richText = m_RichText;
            settings.textAnchor = m_Alignment;
            settings.color = color;
            Canvas c = canvas;
            settings.scaleFactor = c != null ? c.scaleFactor : 1f;
            RectTransform rt = transform as RectTransform;
            settings.pivot = rt != null ? rt.pivot : new Vector2(0.5f, 0.5f);
            return settings;
        }

        public virtual float preferredWidth
        {
            get { return new TextGenerator().GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)) / ScaleOf(); }
        }

        public virtual float preferredHeight
        {
            get
            {
                RectTransform rt = transform as RectTransform;
                Vector2 extents = new Vector2(rt != null ? rt.rect.width : 0f, 0f);
                return new TextGenerator().GetPreferredHeight(m_Text, GetGenerationSettings(extents)) / ScaleOf();
            }
        }

        private float ScaleOf()
        {
            Canvas c = canvas;
            // Always the canvas scale factor, or 1 with no canvas or a factor of zero or less.
            // Unity divides by pixelsPerUnit, which for a non-dynamic font is the font's size over
            // fontSize.
            return c != null && c.scaleFactor > 0f ? c.scaleFactor : 1f;
        }
    }
}
