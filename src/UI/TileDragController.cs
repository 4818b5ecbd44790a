/*
 * Turns a single touch or left-mouse gesture into a tile placement on the board. Each frame,
 * Update checks for its dependencies, a camera, a run still in progress, no blocking overlay and a
 * pending tile, and then routes the pointer phase to StartDrag, UpdateDrag or ReleaseAt.
 * UpdateDrag maps the screen point to a board cell, stores it in hoverCell and shows a ghost
 * marked valid or invalid by Board.CanPlace. EndDrag hides the ghost and, when committing, hands
 * the last hovered cell to TryPlace. Initialize must run before any input is handled, and it hooks
 * the settings popup's Shown event so that opening the popup cancels a drag.
 */
using System.Collections.Generic;
using LordaTix.Core;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LordaTix.UI
{
    public class TileDragController : MonoBehaviour
    {
        LordaTixManager mgr;
        HeatTileBoardView boardView;
        PendingTileView pendingView;
        GameplaySettingsPopup settingsPopup;
        Camera worldCamera;

        // Drag state: touch and mouse share one start/move/release path.
        bool dragging;
        /// <summary>
        /// Holds the last in-bounds cell under the pointer, or (-1,-1) after the pointer leaves the
        /// board or a placement is attempted; EndDrag checks only the sign of x.
        /// </summary>
        Vector2Int hoverCell;

        public void Initialize(
            LordaTixManager manager,
            HeatTileBoardView board,
            PendingTileView pending,
            GameplaySettingsPopup popup = null)
        {
            // Unsubscribing from the previously stored popup first means a repeated Initialize
            // neither leaves the old popup cancelling drags nor adds a second handler.
            if (settingsPopup != null)
            {
                settingsPopup.Shown -= CancelActiveDrag;
            }

            mgr = manager;
            boardView = board;
            pendingView = pending;
            settingsPopup = popup;

            // Camera.main can be null here; Update retries the lookup every frame and ignores
            // input until a camera exists.
            worldCamera = Camera.main;
            if (settingsPopup != null)
            {
                settingsPopup.Shown += CancelActiveDrag;
            }
        }

        /// <summary>
        /// Removes the handler so the popup does not keep calling into a destroyed controller.
        /// </summary>
        void OnDestroy()
        {
            if (settingsPopup != null)
            {
                settingsPopup.Shown -= CancelActiveDrag;
            }
        }

        void Update()
        {
            if (mgr == null || boardView == null || pendingView == null)
            {
                return;
            }

            if (worldCamera == null)
            {
                worldCamera = Camera.main;
            }

            if (worldCamera == null)
            {
                return;
            }

            // Run-over means no further placements.
            if (mgr.RunOver)
            {
                if (dragging)
                {
                    EndDrag(false);
                }
                return;
            }

            if (IsAnyBlockingOverlayActive())
            {
                if (dragging)
                {
                    EndDrag(false);
                }

                return;
            }

            // UpdateDrag reads mgr.Pending.heat, so this guard must come before every input path
            // that reaches it.
            if (mgr.Pending == null)
            {
                return;
            }

            // Touch first (mobile wins if both present), then mouse;
            // both feed the one pipeline.
            if (Input.touchCount > 0)
            {
                // Only the first touch is followed. Stationary is treated like Moved, so validity
                // is rechecked every frame even when the finger does not move.
                Touch t = Input.GetTouch(0);
                switch (t.phase)
                {
                    case TouchPhase.Began:
                        StartDrag(t.position);
                        break;

                    case TouchPhase.Moved:
                    case TouchPhase.Stationary:
                        UpdateDrag(t.position);
                        break;

                    case TouchPhase.Ended:
                        ReleaseAt(t.position);
                        break;

                    case TouchPhase.Canceled:
                        EndDrag(false);
                        break;
                }
            }
            else if (Input.GetMouseButtonDown(0))
            {
                // A press that starts over UI leaves dragging false, so the held and release
                // branches ignore it until the next press.
                StartDrag(Input.mousePosition);
            }
            else if (Input.GetMouseButton(0) && dragging)
            {
                UpdateDrag(Input.mousePosition);
            }
            else if (Input.GetMouseButtonUp(0) && dragging)
            {
                ReleaseAt(Input.mousePosition);
            }
        }

        void StartDrag(Vector2 screenPos)
        {
            // A pointer starting on UI must never seed a drag.
            if (IsPointerOverUI(screenPos))
            {
                return;
            }

            dragging = true;
            UpdateDrag(screenPos);
        }

        void UpdateDrag(Vector2 screenPos)
        {
            if (!dragging)
            {
                return;
            }

            Vector3 world = worldCamera.ScreenToWorldPoint(screenPos);
            // Flattening z puts the point on the board plane before WorldToCell converts it.
            world.z = 0f;
            Vector2Int cell = boardView.WorldToCell(world);

            if (!boardView.InBounds(cell))
            {
                boardView.HideGhost();
                // Clearing the hover here means a release off the board places nothing.
                hoverCell = new Vector2Int(-1, -1);
                return;
            }

            hoverCell = cell;
            int heat = mgr.Pending.heat;
            bool valid = mgr.Board.CanPlace(heat, cell.x, cell.y);
            boardView.ShowGhost(heat, cell, valid);
        }

        void ReleaseAt(Vector2 screenPos)
        {
            if (!dragging)
            {
                return;
            }

            // The hover is refreshed at the release point first, so a tile dropped outside the
            // board sets hoverCell to (-1,-1) and no placement is made.
            UpdateDrag(screenPos);
            EndDrag(true);
        }

        // Shared finish: the ghost only exists (and can only commit)
        // while the pointer is over an in-bounds cell, so the released
        // cell is the last in-bounds hover cell.
        void EndDrag(bool commit)
        {
            if (!dragging)
            {
                return;
            }

            // Clearing the flag first makes any later EndDrag or CancelActiveDrag call return
            // early.
            dragging = false;
            boardView.HideGhost();

            if (!commit)
            {
                return;
            }

            if (hoverCell.x < 0)
            {
                return;
            }

            mgr.TryPlace(hoverCell.x, hoverCell.y);
            // The reset happens whether or not TryPlace accepts the placement.
            hoverCell = new Vector2Int(-1, -1);
        }

        // Opening the settings popup aborts the drag without placing.
        void CancelActiveDrag()
        {
            if (dragging)
            {
                EndDrag(false);
            }
        }

        static bool IsPointerOverUI(Vector2 screenPoint)
        {
            EventSystem current = EventSystem.current;
            if (current == null)
            {
                return false;
            }

            PointerEventData eventData = new PointerEventData(current)
            {
                position = screenPoint
            };

            // The capacity of 4 is only the list's initial size; a single hit from any raycaster
            // counts as the pointer being over UI.
            List<RaycastResult> results = new List<RaycastResult>(4);
            current.RaycastAll(eventData, results);
            return results.Count > 0;
        }

        bool IsAnyBlockingOverlayActive()
        {
            // Only the explicit blockers stop drags: the tutorial
            // overlay and the settings popup.
            return LordaTixTutorialOverlay.IsActive ||
                   (settingsPopup != null && settingsPopup.IsVisible);
        }
    }
}
