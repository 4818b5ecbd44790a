using LordaTix.Core;
using LordaTix.Data;
using UnityEngine;

namespace LordaTix.UI
{
    /// <summary>
    /// Renders the single "pending" tile the player swipes into the grid.
    /// Builds a hidden child tile view and subscribes to the manager's
    /// tile-generation and run-start events.
    /// </summary>
    public class PendingTileView : MonoBehaviour
    {
        /// <summary>
        /// Read only once, in BuildVisuals, so changing it after Initialize does not resize the
        /// tile.
        /// </summary>
        [SerializeField] private float cellSize = 0.95f;

        private LordaTixManager mgr;
        private HeatTileView tileView;
        private System.Action runStartedHandler;

        /// <summary>The tile currently shown in the pending slot (null until a run begins).</summary>
        public HeatTile Pending => mgr != null ? mgr.Pending : null;

        /// <summary>World-space position of the pending tile.</summary>
        public Vector3 WorldPosition => transform.position;

        public void Initialize(LordaTixManager manager)
        {
            mgr = manager;
            BuildVisuals();

            mgr.OnTileGenerated += HandleGenerated;
            // Run start reuses the generation handler with the manager's current pending tile, so
            // the slot refreshes even if no generation event fires then.
            mgr.OnRunStarted += runStartedHandler = () => HandleGenerated(mgr.Pending);
        }

        private void OnDestroy()
        {
            // OnDestroy can run without Initialize having been called, leaving mgr null.
            if (mgr == null) { return; }
            mgr.OnTileGenerated -= HandleGenerated;
            mgr.OnRunStarted -= runStartedHandler;
        }

        private void BuildVisuals()
        {
            var holder = new GameObject("PendingTile");
            // Passing false keeps the local values, so the holder sits at this object's origin
            // whatever the parent's scale.
            holder.transform.SetParent(transform, false);
            holder.transform.localPosition = Vector3.zero;

            tileView = holder.AddComponent<HeatTileView>();
            tileView.Build(cellSize);
            holder.SetActive(false); // Idle until a run actually starts.
        }

        /// <summary>
        /// Fires whenever a fresh pending tile is generated.
        /// </summary>
        private void HandleGenerated(HeatTile tile)
        {
            tileView.SetTile(tile);
        }

        /// <summary>
        /// Hides the pending tile.
        /// </summary>
        public void Hide()
        {
            // tileView is null until Initialize has built the visuals.
            if (tileView != null)
            {
                tileView.gameObject.SetActive(false);
            }
        }
    }
}
