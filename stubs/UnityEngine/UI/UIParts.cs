// Stand-in helper (no Unity counterpart): the blank child parts that a UI component's prefab would
// have wired (a ScrollRect's content and viewport, a Slider's fill, a Dropdown's caption, an
// InputField's text), made the way the serialization stand-in blanks the game's own fields: a child
// placeholder GameObject named after the part, holding the component.
namespace UnityEngine.UI
{
    internal static class UIParts
    {
        internal static T Make<T>(Component owner, string name) where T : Component
        {
            if (Object.IsNull(owner) || owner.gameObject == null) return null;
            GameObject go = SerializationStandIn.NewPlaceholder(name, owner.transform, owner.gameObject.m_PlaceholderDepth + 1);
            return go.AddComponent<T>();
        }
    }
}
