// Stand-in for Unity's CanvasRenderer (UnityEngine): holds the colour and alpha a Graphic would be
// drawn with (CrossFadeColor/CrossFadeAlpha end values land here); draws nothing.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;

        public bool cull { get; set; }

        public void SetColor(Color color)
        {
            m_Color = color;
        }

        public Color GetColor()
        {
            return m_Color;
        }

        public void SetAlpha(float alpha)
        {
            m_Color.a = alpha;
        }

        public float GetAlpha()
        {
            return m_Color.a;
        }
    }
}
