// Stand-in for the Unity engine: Canvas (the root of a UI) and Font (a font asset, no glyphs).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
    }

    public sealed class Font : Object
    {
        public Font()
        {
        }
    }
}
