// Stand-in for Unity's CanvasGroup and CanvasRenderer: group alpha/raycast/interactable flags, and a renderer's cull flag.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        float a = 1f;
        public float alpha { get => a; set => a = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;

        /// <summary>The alpha of all enabled groups on t and above (up to one that ignores its parents) multiplied.</summary>
        internal static float GroupAlpha(Transform t)
        {
            float result = 1f;
            Walk(t, g => { result *= g.alpha; return true; });
            return result;
        }

        /// <summary>False when an enabled group on t or above (up to one that ignores its parents) blocks no raycasts.</summary>
        internal static bool GroupBlocksRaycasts(Transform t)
        {
            bool result = true;
            Walk(t, g => result = g.blocksRaycasts);
            return result;
        }

        /// <summary>False when an enabled group on t or above (up to one that ignores its parents) is not interactable.</summary>
        internal static bool GroupInteractable(Transform t)
        {
            bool result = true;
            Walk(t, g => result = g.interactable);
            return result;
        }

        /// <summary>Visits the enabled groups from t upward; stops when visit returns false or at ignoreParentGroups.</summary>
        static void Walk(Transform t, System.Func<CanvasGroup, bool> visit)
        {
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (Component c in t.gameObject.components)
                {
                    if (!(c is CanvasGroup g) || !g.IsAlive || !g.enabled) continue;
                    if (!visit(g)) return;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) return;
            }
        }
    }

    /// <summary>Holds what a UI graphic draws with; nothing is drawn here, so it keeps the values.</summary>
    public sealed class CanvasRenderer : Component
    {
        float a = 1f;
        Color col = Color.white;

        /// <summary>Set by clipping (RectMask2D) when the graphic lies wholly outside its clip rect.</summary>
        public bool cull { get; set; }
        public bool cullTransparentMesh { get; set; }
        public float GetAlpha() => a;
        public void SetAlpha(float alpha) => a = alpha;
        public Color GetColor() => col;
        public void SetColor(Color color) => col = color;
        public int absoluteDepth => -1;
    }
}
