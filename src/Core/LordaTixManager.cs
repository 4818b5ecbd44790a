using System.Collections.Generic;
using LordaTix.Data;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LordaTix.Core
{
    /// <summary>
    /// Owns run state. The per-turn algorithm:
    ///   1. Place the pending tile.
    ///   2. Resolve clear waves; each wave heats the tiles next to the cleared cells, and waves
    ///      repeat until no region clears or the cascade cap is reached.
    ///   3. Every few turns, heat up the board and resolve again.
    ///   4. Score the turn (points/tile + combo/chain/hot-zone bonuses) and advance the streak.
    ///   5. Check for overheat, then generate the next tile from the legal placements.
    /// </summary>
    public class LordaTixManager : MonoBehaviour
    {
        [Header("Board")]
        [SerializeField] private int boardWidth = 5;

        [SerializeField] private int boardHeight = 5;
        [SerializeField] private int minRegionForClear = 4;

        [Header("Difficulty ramp")]
        [SerializeField] private int turnsPerHeatUp = 10;

        [Tooltip("Number of opening turns that ease from the most flexible heat toward the normal adversarial generator.")]
        [SerializeField] private int onboardingTurns = 15;

        [Header("Scoring")]
        [SerializeField] private int pointsPerClearedTile = 35;

        [SerializeField] private int comboBonusPerExtraRegion = 75;
        [SerializeField] private int hotZoneMultiplierThreshold = 4;

        [Header("Cascade & streak")]
        [Tooltip("Bonus per extra cascade chain depth — a single placement triggering N consecutive clears earns (N-1) × this.")]
        [SerializeField] private int chainBonusPerExtraDepth = 150;

        [Tooltip("Score multiplier added per successive clear-producing turn that lands within the setup grace. Cap is 1 + step × maxBoosts.")]
        [SerializeField] private float streakMultiplierStep = 0.15f;

        [SerializeField] private int streakMultiplierMaxBoosts = 5;

        [Tooltip("Non-clearing setup turns allowed before an earned clear streak expires.")]
        [SerializeField] private int comboGraceTurns = 2;

        [Tooltip("Hard cap on cascade chain depth from one placement, to keep runaway combos finite.")]
        [SerializeField] private int maxCascadeDepth = 6;

        [Header("Overheat fail")]
        [Tooltip("Fraction of populated cells at heat-5 required to count as overheating this turn.")]
        [Range(0f, 1f)]
        [SerializeField] private float overheatRatio = 0.55f;

        [Tooltip("Minimum populated-cell count before overheat can fire — prevents early-game false alarms.")]
        [SerializeField] private int overheatMinPopulated = 8;

        [Tooltip("Consecutive overheating turns before the run ends as Overheat.")]
        [SerializeField] private int overheatTurnsToFail = 3;

        public event System.Action OnRunStarted;
        public event System.Action<int> OnScoreChanged;
        public event System.Action<HeatTile> OnTileGenerated;
        public event System.Action<HeatTile> OnNextTileChanged;
        public event System.Action<HeatTile, Vector2Int> OnTilePlaced;
        public event System.Action<List<List<Vector2Int>>> OnRegionsCleared;
        public event System.Action<List<Vector2Int>> OnTilesHeatChanged;
        public event System.Action OnHeatRamp;
        public event System.Action<string, int> OnRunEnded;
        public event System.Action<int, int> OnOverheatChanged;

        public ThermostatBoard Board => board;
        public HeatTile Pending => pendingTile;
        public HeatTile NextPending => nextTile;
        public int Score => score;
        public int Turn => turnCount;
        public bool RunOver => runOver;

        /// <summary>Name of the gameplay scene, as listed in the build settings.</summary>
        public const string GameplaySceneName = SceneNames.Gameplay;

        // Orthogonal neighbour offsets for the shockwave cross.
        private static readonly int[] ShockOffsetsX = { -1, 1, 0, 0 };
        private static readonly int[] ShockOffsetsY = { 0, 0, -1, 1 };

        private ThermostatBoard board;
        private HeatTile pendingTile;
        private HeatTile nextTile;
        private int score;
        private int turnCount;
        private int consecutiveClearTurns;
        private int comboGraceRemaining;
        private int heat5Streak;
        private bool runOver;
        private int lastGeneratedHeat;
        private readonly List<int> heatTieBag = new(5);

        /// <summary>
        /// Remaining non-clearing turns before the active streak expires.
        /// </summary>
        public int ComboGraceRemaining => comboGraceRemaining;

        /// <summary>Configured number of non-clearing turns allowed before a streak expires (never negative).</summary>
        public int ComboGraceTurns => Mathf.Max(0, comboGraceTurns);

        public int TurnsPerHeatUp => Mathf.Max(1, turnsPerHeatUp);

        public int TurnsUntilHeatUp
        {
            get
            {
                // At turn 0 and on every heat-up turn elapsed is 0, so a full interval is shown;
                // with 10 per heat-up, turn 13 shows 7.
                var elapsed = turnCount % TurnsPerHeatUp;
                return elapsed == 0 ? TurnsPerHeatUp : TurnsPerHeatUp - elapsed;
            }
        }

        /// <summary>Score multiplier the next clear turn will receive (1.0 = no streak). Cap at the configured max-boost ceiling.</summary>
        public float CurrentStreakMultiplier
        {
            get
            {
                // The first clear turn gets no boost. With step 0.15 and 5 max boosts, the fourth
                // straight clear turn gets 1.45 and the cap is 1.75.
                var boosts = Mathf.Clamp(consecutiveClearTurns - 1, 0, streakMultiplierMaxBoosts);
                return 1f + (streakMultiplierStep * boosts);
            }
        }

        private void Awake()
        {
            // The board is built once here with the inspector sizes; later runs only clear it.
            board = new ThermostatBoard(boardWidth, boardHeight, minRegionForClear);
        }

        public void StartRun()
        {
            board.Clear();
            score = 0;
            turnCount = 0;
            consecutiveClearTurns = 0;
            comboGraceRemaining = 0;
            heat5Streak = 0;
            pendingTile = null;
            nextTile = null;
            runOver = false;
            // The tie-bag and the last heat are reset so a new run does not carry the previous
            // run's rotation.
            ResetGeneratorHistory();
            OnRunStarted?.Invoke();
            OnScoreChanged?.Invoke(score);
            // Reports a zero overheat streak so any gauge shows empty before the first turn.
            OnOverheatChanged?.Invoke(0, overheatTurnsToFail);
            GenerateNextTile();
        }

        public void Retry()
        {
            StartRun();
        }

        public bool TryPlace(int x, int y)
        {
            if (runOver || pendingTile == null)
            {
                return false;
            }

            if (!board.Place(pendingTile, x, y))
            {
                return false;
            }

            OnTilePlaced?.Invoke(pendingTile, new Vector2Int(x, y));
            // Cleared before resolving so no path can place this tile a second time.
            pendingTile = null;

            // Resolve the placement's chain immediately, as part of the same turn.
            var clearSummary = new TurnClearSummary();
            // One summary is shared by the placement waves and any heat-up waves, so both count
            // toward the same chain depth, cap and score.
            ResolveClearWaves(clearSummary);

            // One successful board placement is one turn.
            turnCount++;

            // The heat-up runs after the increment, so it fires on turns 10, 20 and so on with the
            // default interval.
            if (turnCount % TurnsPerHeatUp == 0)
            {
                board.HeatUp();
                OnHeatRamp?.Invoke();
                ResolveClearWaves(clearSummary);
            }

            // Scoring runs before the overheat check, so the last turn's clears still count toward
            // the final score.
            ScoreCompletedTurn(clearSummary);

            if (UpdateOverheat())
            {
                EndRun("Overheat");
                return true;
            }

            // Tiles are generated only after any overheat end, so a finished run does not pick a
            // next tile.
            GenerateNextTile();

            if (pendingTile == null)
            {
                EndRun("NoLegalPlacement");
                return true;
            }

            return true;
        }

        /// <summary>Tracks the overheat ratio and end-run condition. Returns true when the run should end on Overheat.</summary>
        private bool UpdateOverheat()
        {
            var populated = 0;
            var hot = 0;
            for (var x = 0; x < board.Width; x++)
            {
                for (var y = 0; y < board.Height; y++)
                {
                    var tile = board.At(x, y);
                    if (tile == null)
                    {
                        continue;
                    }

                    populated++;
                    if (tile.heat == HeatTile.MaxHeat)
                    {
                        hot++;
                    }
                }
            }

            // Under the minimum population the ratio is never tested, so a few hot tiles early
            // cannot count. With 10 tiles and 6 at heat 5, 0.6 passes the 0.55 ratio.
            var overheating = populated >= overheatMinPopulated && (float)hot / populated >= overheatRatio;
            if (overheating)
            {
                heat5Streak++;
            }
            else
            {
                // Any turn under the threshold resets the streak, so only consecutive overheating
                // turns end the run.
                heat5Streak = 0;
            }

            OnOverheatChanged?.Invoke(heat5Streak, overheatTurnsToFail);
            return heat5Streak >= overheatTurnsToFail;
        }

        private void GenerateNextTile()
        {
            // True queue semantics: the tile the player has already seen as Next is promoted to
            // Current, then the next selection happens at the current queue depth. Do not run the
            // adversarial generator a second time just to create Current.
            if (nextTile != null && HasLegalCell(nextTile.heat))
            {
                pendingTile = nextTile;
            }
            else
            {
                var currentHeat = PickHeatForTurn(turnCount);
                pendingTile = currentHeat > 0 ? new HeatTile(currentHeat) : null;
            }

            // Next is picked from today's board, so it can stop fitting after this placement and
            // be replaced next turn.
            var upcomingHeat = PickHeatForTurn(turnCount + 1);
            nextTile = upcomingHeat > 0 ? new HeatTile(upcomingHeat) : null;

            OnTileGenerated?.Invoke(pendingTile);
            OnNextTileChanged?.Invoke(nextTile);
        }

        private bool HasLegalCell(int heat)
        {
            for (var x = 0; x < board.Width; x++)
            {
                for (var y = 0; y < board.Height; y++)
                {
                    if (board.CanPlace(heat, x, y))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private int CountLegalCells(int heat)
        {
            var count = 0;
            for (var x = 0; x < board.Width; x++)
            {
                for (var y = 0; y < board.Height; y++)
                {
                    if (board.CanPlace(heat, x, y))
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Ramps generation from "most flexible option available" to fully normal selection during
        /// onboarding. After the ramp, the heat with the fewest legal cells is chosen; ties rotate
        /// through a tie-bag so related tiles feel deliberate without becoming predictable.
        /// </summary>
        private int PickHeatForTurn(int selectionTurn)
        {
            var options = new List<LegalHeatOption>(5);
            for (var heat = HeatTile.MinHeat; heat <= HeatTile.MaxHeat; heat++)
            {
                var legalCells = CountLegalCells(heat);
                if (legalCells > 0)
                {
                    options.Add(new LegalHeatOption(heat, legalCells));
                }
            }

            if (options.Count == 0)
            {
                // Returns 0 when no heat fits anywhere; callers turn that into a null tile, which
                // ends the run.
                return 0;
            }

            var onboardingEnd = Mathf.Max(0, onboardingTurns);
            int targetFlexibility;
            if (onboardingEnd > 0 && selectionTurn < onboardingEnd)
            {
                // Most legal cells first, lower heat first on ties, so index 0 is the most
                // flexible heat.
                options.Sort((a, b) =>
                {
                    var byLegal = b.LegalCells.CompareTo(a.LegalCells);
                    return byLegal != 0 ? byLegal : a.Heat.CompareTo(b.Heat);
                });

                // Progress moves the target from the most flexible option toward the least. With
                // 15 onboarding turns and 5 options, turn 6 gives floor(0.4 × 4) = 1, the second
                // most flexible.
                var progress = Mathf.Clamp01(selectionTurn / (float)onboardingEnd);
                var targetIndex = Mathf.FloorToInt(progress * (options.Count - 1));
                targetIndex = Mathf.Clamp(targetIndex, 0, options.Count - 1);
                targetFlexibility = options[targetIndex].LegalCells;
            }
            else
            {
                // After onboarding the heat with the fewest legal cells is always targeted.
                targetFlexibility = int.MaxValue;
                for (var i = 0; i < options.Count; i++)
                {
                    targetFlexibility = Mathf.Min(targetFlexibility, options[i].LegalCells);
                }
            }

            var candidates = new List<int>(5);
            for (var i = 0; i < options.Count; i++)
            {
                if (options[i].LegalCells == targetFlexibility)
                {
                    candidates.Add(options[i].Heat);
                }
            }

            // Several heats can share the target count; the tie-bag decides among them.
            return PickFromTieBag(candidates);
        }

        private int PickFromTieBag(List<int> candidates)
        {
            if (candidates == null || candidates.Count == 0)
            {
                return 0;
            }

            // First try to find a candidate in the bag that differs from the last generated heat.
            var bagIndex = FindCandidateInBag(candidates, lastGeneratedHeat);

            // If the active bag's remaining candidates are all the same heat we just generated,
            // refill before using that last member. This keeps ties rotating through every legal
            // option instead of letting one still-legal cell decide the rhythm.
            if (bagIndex < 0 && candidates.Count > 1)
            {
                RefillHeatTieBag();
                bagIndex = FindCandidateInBag(candidates, lastGeneratedHeat);
            }

            // A repeated heat may still be needed after an alternative placement is filled.
            if (bagIndex < 0)
            {
                // Allows repeating the last heat when no other candidate remains in the current
                // bag.
                bagIndex = FindCandidateInBag(candidates, avoidHeat: 0);
            }

            if (bagIndex < 0)
            {
                RefillHeatTieBag();
                bagIndex = FindCandidateInBag(candidates, lastGeneratedHeat);
                if (bagIndex < 0)
                {
                    bagIndex = FindCandidateInBag(candidates, avoidHeat: 0);
                }
            }

            if (bagIndex < 0)
            {
                // Defensive fallback for malformed candidate lists. Board legality still gates placement.
                return candidates[0];
            }

            var heat = heatTieBag[bagIndex];
            // Each drawn heat leaves the bag, so it is not reused until the bag is refilled.
            heatTieBag.RemoveAt(bagIndex);
            lastGeneratedHeat = heat;
            return heat;
        }

        private int FindCandidateInBag(List<int> candidates, int avoidHeat)
        {
            for (var i = 0; i < heatTieBag.Count; i++)
            {
                var heat = heatTieBag[i];
                // The last heat is avoided only if another candidate exists; a single candidate is
                // always allowed.
                var avoiding = heat == avoidHeat && candidates.Count > 1;
                if (!avoiding && candidates.Contains(heat))
                {
                    return i;
                }
            }

            return -1;
        }

        private void ResetGeneratorHistory()
        {
            heatTieBag.Clear();
            lastGeneratedHeat = 0;
            RefillHeatTieBag();
        }

        private void RefillHeatTieBag()
        {
            heatTieBag.Clear();
            for (var heat = HeatTile.MinHeat; heat <= HeatTile.MaxHeat; heat++)
            {
                heatTieBag.Add(heat);
            }

            // Fisher–Yates shuffle of heats 1 to 5, so each refill gives a uniform random order.
            for (var i = heatTieBag.Count - 1; i > 0; i--)
            {
                var swap = Random.Range(0, i + 1);
                (heatTieBag[i], heatTieBag[swap]) = (heatTieBag[swap], heatTieBag[i]);
            }
        }

        /// <summary>
        /// Runs clear waves until no region remains or the cascade cap is reached. Each wave
        /// is reported and heats the tiles next to the cleared cells.
        /// </summary>
        private void ResolveClearWaves(TurnClearSummary summary)
        {
            // The cap counts waves across the whole turn, including heat-up waves, keeping chain
            // reactions finite.
            while (summary.ChainDepth < maxCascadeDepth)
            {
                var regions = board.ResolveClears();
                if (regions.Count == 0)
                {
                    break;
                }

                foreach (var region in regions)
                {
                    summary.TotalCellsCleared += region.Count;
                    summary.TotalRegionCount++;
                    if (region.Count >= hotZoneMultiplierThreshold)
                    {
                        // Hot-zone bonus is 10 per cell in large regions; a 5-cell region with
                        // threshold 4 adds 50 before the multiplier.
                        summary.HotZoneBonus += region.Count * 10;
                    }
                }

                OnRegionsCleared?.Invoke(regions);

                // Heating the neighbours after each wave can create new clearable regions for the
                // next pass of the loop.
                ApplyHeatShockwave(regions);

                summary.ChainDepth++;
            }
        }

        /// <summary>
        /// Points for the turn + chain bonus + streak multiplier. The streak advances on every
        /// clear-producing turn and expires once the grace turns run out without a clear.
        /// </summary>
        private void ScoreCompletedTurn(TurnClearSummary summary)
        {
            var clearedThisTurn = summary.ChainDepth > 0;
            // Grace is updated before the multiplier is read, so the clear turn itself counts
            // toward its own streak.
            UpdateComboGrace(clearedThisTurn);
            if (!clearedThisTurn)
            {
                return;
            }

            var baseScore = summary.TotalCellsCleared * pointsPerClearedTile;
            var comboBonus = Mathf.Max(0, summary.TotalRegionCount - 1) * comboBonusPerExtraRegion;
            var chainBonus = Mathf.Max(0, summary.ChainDepth - 1) * chainBonusPerExtraDepth;
            var turnScore = baseScore + comboBonus + summary.HotZoneBonus + chainBonus;
            // Example: 6 cells in 2 regions over 2 waves gives 210 + 75 + 150 = 435; at 1.15 this
            // rounds to 500.
            score += Mathf.RoundToInt(turnScore * CurrentStreakMultiplier);
            OnScoreChanged?.Invoke(score);
        }

        private void UpdateComboGrace(bool clearedThisTurn)
        {
            if (clearedThisTurn)
            {
                consecutiveClearTurns++;
                comboGraceRemaining = ComboGraceTurns;
                return;
            }

            // With no active streak there is no grace to spend.
            if (consecutiveClearTurns <= 0)
            {
                comboGraceRemaining = 0;
                return;
            }

            if (comboGraceRemaining > 0)
            {
                comboGraceRemaining--;
                return;
            }

            // Grace has run out with no clear, so the streak expires on this turn.
            consecutiveClearTurns = 0;
            comboGraceRemaining = 0;
        }

        /// <summary>Raises heat by one on tiles orthogonally adjacent to cleared cells, at most once per tile per wave.</summary>
        private void ApplyHeatShockwave(List<List<Vector2Int>> regions)
        {
            var seen = new HashSet<int>();
            var touched = new List<Vector2Int>();

            foreach (var region in regions)
            {
                foreach (var pos in region)
                {
                    for (var i = 0; i < 4; i++)
                    {
                        var nx = pos.x + ShockOffsetsX[i];
                        var ny = pos.y + ShockOffsetsY[i];
                        if (!board.InBounds(nx, ny))
                        {
                            continue;
                        }

                        var tile = board.At(nx, ny);
                        if (tile == null)
                        {
                            continue;
                        }

                        // Packed key is unique while the board height is under 1000.
                        var key = nx * 1000 + ny;
                        if (!seen.Add(key))
                        {
                            continue;
                        }

                        // Tiles already at heat 5 are skipped and not reported as changed.
                        if (tile.heat < HeatTile.MaxHeat)
                        {
                            tile.heat = Mathf.Min(HeatTile.MaxHeat, tile.heat + 1);
                            touched.Add(new Vector2Int(nx, ny));
                        }
                    }
                }
            }

            if (touched.Count > 0)
            {
                OnTilesHeatChanged?.Invoke(touched);
            }
        }

        private void EndRun(string reason)
        {
            // Only the first end reason is reported, so listeners never get two run-end events.
            if (runOver)
            {
                return;
            }

            runOver = true;
            OnRunEnded?.Invoke(reason, score);
        }

        private readonly struct LegalHeatOption
        {
            public LegalHeatOption(int heat, int legalCells)
            {
                Heat = heat;
                LegalCells = legalCells;
            }

            public int Heat { get; }
            public int LegalCells { get; }
        }

        private sealed class TurnClearSummary
        {
            public int TotalCellsCleared;
            public int TotalRegionCount;
            public int HotZoneBonus;
            public int ChainDepth;
        }
    }
}
