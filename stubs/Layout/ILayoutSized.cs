// Stand-in for Unity's ILayoutElement, reduced to what the layout here reads: a component's own preferred size.
namespace UnityEngine.UI
{
    /// <summary>
    /// Implemented by components with a natural size (text, an image with a sprite). Layout groups and
    /// ContentSizeFitter read it (when the component is an enabled Behaviour on an active object) at layout
    /// priority 0: a LayoutElement's values win where set. preferredHeight is read after widths are laid
    /// out, so it may depend on rectTransform.rect.width (wrapped text).
    /// </summary>
    internal interface ILayoutSized
    {
        float preferredWidth { get; }
        float preferredHeight { get; }
    }
}
