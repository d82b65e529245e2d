// Stand-in for Unity's ICanvasElement and IClippable (UnityEngine.UI): the interfaces Graphic and
// MaskableGraphic carry; nothing rebuilds or clips, so they only name the element.
namespace UnityEngine.UI
{
    public interface ICanvasElement
    {
        Transform transform { get; }
        bool IsDestroyed();
    }

    public interface IClippable
    {
        GameObject gameObject { get; }
        RectTransform rectTransform { get; }
    }
}
