// Stand-in for Unity's Font (UnityEngine): a named font asset; glyphs are never rendered.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font() { }

        public Font(string name)
        {
            this.name = name;
        }
    }
}
