using UnityEngine;
using System.Collections.Generic;

namespace LordaTix.Core
{
    [CreateAssetMenu(fileName = "CrossPromoCatalog", menuName = "LordaTix/Cross-Promo Catalog")]
    public class CrossPromoCatalog : ScriptableObject
    {
        /// <summary>
        /// Serialized catalog of games for cross-promotion.
        /// </summary>
        [SerializeField] 
        private CrossPromoEntry[] games = new CrossPromoEntry[8];

        /// <summary>
        /// Returns the serialized array itself, so changes made through it change the asset.
        /// </summary>
        public CrossPromoEntry[] AllGames => games;

        /// <summary>
        /// Selects random promo entries from the catalog, excluding the current game and disabled/unreleased entries,
        /// sampling without replacement and weighting by entry.weight.
        /// </summary>
        public List<CrossPromoEntry> SelectGames(int count = 3)
        {
            // Filter eligible entries (enabled, released, not current, non-empty required strings)
            var eligible = new List<CrossPromoEntry>();

            foreach (var entry in games)
            {
                // Empty slots in the fixed-size array are skipped, as are entries missing a name
                // or link.
                if (entry == null)
                    continue;
                if (string.IsNullOrWhiteSpace(entry.displayName)) continue;
                if (string.IsNullOrWhiteSpace(entry.destinationLink)) continue;
                if (entry.isCurrentGame) continue;
                if (!entry.enabled) continue;
                if (!entry.released) continue;
                eligible.Add(entry);
            }

            var results = new List<CrossPromoEntry>();
            // With fewer eligible entries than count, fewer results are returned; a count of 0 or
            // less gives an empty list.
            // Weighted random sampling without replacement until we have count or exhaust eligible entries
            for (int i = 0; i < count && eligible.Count > 0; i++)
            {
                int idx = WeightedRandomIndex(eligible);
                results.Add(eligible[idx]);
                // Removing the picked entry means each game can appear once per selection.
                eligible.RemoveAt(idx); // remove from pool => without replacement
            }

            return results;
        }

        private static int WeightedRandomIndex(List<CrossPromoEntry> entries)
        {
            // Compute total weight using effective weights (minimum 0.01)
            float totalWeight = 0f;
            foreach (var e in entries)
            {
                // Weights of zero or below count as 0.01, so every eligible entry keeps a small
                // chance.
                totalWeight += Mathf.Max(e.weight, 0.01f);
            }

            // With weights 1, 1 and 2 the total is 4; a pick of 2.5 lands on the third entry.
            float pick = Random.Range(0f, totalWeight);
            float cumulative = 0f;

            for (int i = 0; i < entries.Count; i++)
            {
                cumulative += Mathf.Max(entries[i].weight, 0.01f);
                if (pick <= cumulative)
                    return i;
            }

            // Fallback (shouldn't normally reach here)
            return entries.Count - 1;
        }
    }

    [System.Serializable]
    public class CrossPromoEntry
    {
        /// <summary>Unique ID for this game (e.g., "math_sorter" or "color_sorter")</summary>
        public string id;

        /// <summary>Display name (e.g., "Math Sorter", "Color Sorter")</summary>
        public string displayName;

        /// <summary>Sprite for this game's brand icon</summary>
        public Sprite iconSprite;

        /// <summary>Deep link or URL to open when user taps this button</summary>
        public string destinationLink;

        /// <summary>Is this the currently-running game? Used to hide self-link.</summary>
        public bool isCurrentGame;

        /// <summary>Optional: Enabled/disabled state for promotions (disable before game ships).</summary>
        public bool enabled = true;

        /// <summary>Optional: Is this game released/ready to be promoted?</summary>
        public bool released = true;

        /// <summary>
        /// Weight for random selection. Higher value = more likely to be picked.
        /// </summary>
        public float weight = 1f;
    }
}
