// Stand-in for Unity's CanvasGroup and CanvasRenderer: group alpha/raycast/interactable flags, and a renderer's cull flag.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        float a = 1f;
        public float alpha { get => a; set => a = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        /// <summary>False when an enabled group on t or above blocks no raycasts.</summary>
        internal static bool GroupBlocksRaycasts(Transform t)
        {
            bool result = true;
            Walk(t, g => result = g.blocksRaycasts);
            return result;
        }

        /// <summary>False when an enabled group on t or above is not interactable.</summary>
        internal static bool GroupInteractable(Transform t)
        {
            bool result = true;
            Walk(t, g => result = g.interactable);
            return result;
        }

        /// <summary>Visits the enabled groups from t upward; stops when visit returns false.</summary>
        static void Walk(Transform t, System.Func<CanvasGroup, bool> visit)
        {
            for (; t != null; t = t.parent)
                foreach (Component c in t.gameObject.components)
                    if (c is CanvasGroup g && g.IsAlive && g.enabled && !visit(g)) return;
        }
    }

    /// <summary>Holds what a UI graphic draws with; nothing is drawn here.</summary>
    public sealed class CanvasRenderer : Component
    {
        /// <summary>Read by the game; nothing culls here.</summary>
        public bool cull => false;
    }
}
