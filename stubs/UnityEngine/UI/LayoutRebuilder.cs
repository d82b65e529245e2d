// Stand-in for Unity's LayoutRebuilder (UnityEngine.UI): no layout is computed, so a rebuild does nothing.
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }

        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
