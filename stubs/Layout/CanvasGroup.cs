// Stand-in for Unity's CanvasGroup and CanvasRenderer: group alpha/raycast/interactable flags, and a renderer's cull flag.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        float a = 1f;
        public float alpha { get => a; set => a = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        /// <summary>False when an enabled group on t or above has the flag off (blocksRaycasts, interactable).</summary>
        internal static bool GroupsAllow(Transform t, System.Func<CanvasGroup, bool> flag)
        {
            for (; t != null; t = t.parent)
                foreach (Component c in t.gameObject.components)
                    if (c is CanvasGroup g && g.IsAlive && g.enabled && !flag(g)) return false;
            return true;
        }
    }

    /// <summary>Holds what a UI graphic draws with; nothing is drawn here.</summary>
    public sealed class CanvasRenderer : Component
    {
        /// <summary>Read by the game; nothing culls here.</summary>
        public bool cull => false;
    }
}
