// Stand-in for Unity's Gradient: colour and alpha keys, Evaluate blends linearly between them (white when it has none).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            // The stored array itself is returned, so editing its entries changes the gradient;
            // Unity's colorKeys and alphaKeys getters return copies.
            get { return m_ColorKeys; }
            set { m_ColorKeys = value; }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return m_AlphaKeys; }
            set { m_AlphaKeys = value; }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            // The arrays passed in are kept by reference, so later edits to them change this
            // gradient; Unity copies the keys.
            m_ColorKeys = colorKeys;
            m_AlphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            var ck = m_ColorKeys;
            if (ck != null && ck.Length > 0)
            {
                var sorted = (GradientColorKey[])ck.Clone();
                Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
                if (time <= sorted[0].time) c = sorted[0].color;
                else if (time >= sorted[sorted.Length - 1].time) c = sorted[sorted.Length - 1].color;
                else
                {
                    for (int i = 0; i < sorted.Length - 1; i++)
                    {
                        if (time >= sorted[i].time && time <= sorted[i + 1].time)
                        {
                            float span = sorted[i + 1].time - sorted[i].time;
                            float t = span > 0f ? (time - sorted[i].time) / span : 1f;
                            c = Color.Lerp(sorted[i].color, sorted[i + 1].color, t);
                            break;
                        }
                    }
                }
            }
            float alpha = 1f;
            var ak = m_AlphaKeys;
            if (ak != null && ak.Length > 0)
            {
                var sorted = (GradientAlphaKey[])ak.Clone();
                Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
                if (time <= sorted[0].time) alpha = sorted[0].alpha;
                else if (time >= sorted[sorted.Length - 1].time) alpha = sorted[sorted.Length - 1].alpha;
                else
                {
                    for (int i = 0; i < sorted.Length - 1; i++)
                    {
                        if (time >= sorted[i].time && time <= sorted[i + 1].time)
                        {
                            float span = sorted[i + 1].time - sorted[i].time;
                            float t = span > 0f ? (time - sorted[i].time) / span : 1f;
                            alpha = Mathf.Lerp(sorted[i].alpha, sorted[i + 1].alpha, t);
                            break;
                        }
                    }
                }
            }
            c.a = alpha;
            return c;
        }
    }
}
