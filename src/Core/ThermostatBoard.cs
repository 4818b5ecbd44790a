/*
 * Grid of HeatTile references indexed [x, y], where a tile may enter an empty cell only if each
 * occupied orthogonal neighbour differs from it by at most one heat. ResolveClears flood-fills
 * same-heat groups, removes every group of at least MinRegionForClear cells and returns their
 * cells. HeatUp raises each tile's heat, capped at HeatTile.MaxHeat. IsLossLocked reports whether
 * no heat in the allowed range fits any cell. Neighbours supplies the in-bounds orthogonal cells
 * to both the placement check and the fill.
 */
using System.Collections.Generic;
using UnityEngine;
using LordaTix.Data;

namespace LordaTix.Core
{
    public class ThermostatBoard
    {
        public readonly int Width;
        public readonly int Height;
        public readonly int MinRegionForClear;
        private readonly HeatTile[,] cells;

        public ThermostatBoard(int width, int height, int minRegionForClear = 4)
        {
            Width = width;
            Height = height;
            MinRegionForClear = minRegionForClear;
            cells = new HeatTile[width, height];
        }

        /// <summary>
        /// Both out-of-bounds and empty cells give null, while IsEmpty is false off the board, so
        /// CanPlace rejects positions outside the grid.
        /// </summary>
        public HeatTile At(int x, int y) => InBounds(x, y) ? cells[x, y] : null;
        public bool IsEmpty(int x, int y) => InBounds(x, y) && cells[x, y] == null;
        public bool InBounds(int x, int y) => x >= 0 && x < Width && y >= 0 && y < Height;

        public void Clear()
        {
            for (int x = 0; x < Width; x++)
                for (int y = 0; y < Height; y++)
                    cells[x, y] = null;
        }

        public bool CanPlace(int heat, int x, int y)
        {
            if (!IsEmpty(x, y)) return false;
            // Heat 3 may sit beside 2, 3 or 4 but not beside 5; empty neighbours impose nothing.
            foreach (var (nx, ny) in Neighbours(x, y))
            {
                var nb = cells[nx, ny];
                if (nb != null && Mathf.Abs(nb.heat - heat) > 1)
                    return false;
            }
            return true;
        }

        public bool Place(HeatTile tile, int x, int y)
        {
            if (tile == null) return false;
            if (!CanPlace(tile.heat, x, y)) return false;
            // Stores the caller's instance, so HeatUp later changes the same object the caller
            // holds.
            cells[x, y] = tile;
            return true;
        }

        /// <summary>
        /// Flood-fills regions of cells sharing the same heat (orthogonally contiguous).
        /// Any region with size >= MinRegionForClear is collected, returned, and removed
        /// from the board. Smaller single-cell "regions" across heat levels are NOT
        /// considered part of any region and will stay on the board.
        /// Returns the cleared regions in the order they were found in.
        /// </summary>
        public List<List<Vector2Int>> ResolveClears()
        {
            var visited = new bool[Width, Height];
            var cleared = new List<List<Vector2Int>>();

            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    // The fill marks every cell it reaches, so each occupied cell belongs to
                    // exactly one fill.
                    if (visited[x, y] || cells[x, y] == null) continue;
                    var region = FloodSameHeat(x, y, visited);
                    // Smaller regions stay on the board and are not revisited in this pass.
                    if (region.Count >= MinRegionForClear)
                        cleared.Add(region);
                }
            }

            // Pop everything in the cleared regions atomically.
            foreach (var region in cleared)
                foreach (var cell in region)
                    cells[cell.x, cell.y] = null;

            return cleared;
        }

        private List<Vector2Int> FloodSameHeat(int startX, int startY, bool[,] visited)
        {
            int heat = cells[startX, startY].heat;
            // This is a FIFO queue, so the fill is breadth-first and cells are listed in distance
            // order from the start.
            var queue = new Queue<Vector2Int>();
            queue.Enqueue(new Vector2Int(startX, startY));
            visited[startX, startY] = true;

            var region = new List<Vector2Int>();
            while (queue.Count > 0)
            {
                var c = queue.Dequeue();
                region.Add(c);
                foreach (var (nx, ny) in Neighbours(c.x, c.y))
                {
                    if (visited[nx, ny]) continue;
                    var nb = cells[nx, ny];
                    // Empty cells and other heats end the fill, so a region never spans two heat
                    // levels.
                    if (nb == null || nb.heat != heat) continue;
                    visited[nx, ny] = true;
                    queue.Enqueue(new Vector2Int(nx, ny));
                }
            }
            return region;
        }

        public void HeatUp()
        {
            for (int x = 0; x < Width; x++)
                for (int y = 0; y < Height; y++)
                {
                    var t = cells[x, y];
                    // Raising every tile by one keeps neighbour differences, and the cap can only
                    // shrink them; 4 and 5 with a maximum of 5 become 5 and 5.
                    if (t != null) t.heat = Mathf.Min(HeatTile.MaxHeat, t.heat + 1);
                }
        }

        public bool IsLossLocked()
        {
            // Returns false at the first heat and cell that fit, so a board with no empty cell is
            // always loss-locked.
            for (int heat = HeatTile.MinHeat; heat <= HeatTile.MaxHeat; heat++)
                for (int x = 0; x < Width; x++)
                    for (int y = 0; y < Height; y++)
                        if (CanPlace(heat, x, y)) return false;
            return true;
        }

        private IEnumerable<(int, int)> Neighbours(int x, int y)
        {
            // Neighbours come in the order left, right, below, above, which sets the order of
            // cells within a region.
            if (x > 0) yield return (x - 1, y);
            if (x < Width - 1) yield return (x + 1, y);
            if (y > 0) yield return (x, y - 1);
            if (y < Height - 1) yield return (x, y + 1);
        }
    }
}
