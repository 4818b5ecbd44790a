// Stand-in for Unity's Mask and RectMask2D: children are hit by raycasts only inside their rect (the screen print reads them to clip).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Clips children to its rect; its own graphic is drawn only if showMaskGraphic.</summary>
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    /// <summary>Clips children to its rect, without needing a graphic.</summary>
    public class RectMask2D : UIBehaviour { }
}
