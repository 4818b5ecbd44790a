/*
 * Holds the fixed script of the Adventure mode as read-only data: five stops of three steps each,
 * played in array order. Each step pairs a target and an action with its text: prompt, speaker,
 * dialogue, a button label and a camera shot. Each step also carries a VoyageSentence taken from
 * VoyageContent or PresentationLanguage. Journey-wide text (title, route, ending) sits beside the
 * stops as constants.
 */
using System;

namespace LordaTix.Voyage
{
    /// <summary>
    /// Immutable once built: every property is get-only and set only by the constructor.
    /// </summary>
    public sealed class AdventureStep
    {
        /// <summary>
        /// Every step id in Stops is distinct across all stops, not only within its own stop.
        /// </summary>
        public string Id { get; }
        public AdventureTarget Target { get; }
        public AdventureAction Action { get; }
        /// <summary>
        /// Prompt is a short instruction sentence, while ActionLabel is the shorter verb phrase
        /// shown for the action.
        /// </summary>
        public string Prompt { get; }
        /// <summary>
        /// Holds "Alex", "Alfredo" or "T" in the shown content; AdventurePortrait.SetCharacter
        /// matches those names case-insensitively and turns any other value into "T".
        /// </summary>
        public string Speaker { get; }
        public string Dialogue { get; }
        /// <summary>
        /// Sentences are shared between steps: TravelSentence, FreshWaterSentence and
        /// SharedMealSentence each appear at two steps.
        /// </summary>
        public VoyageSentence Sentence { get; }
        /// <summary>
        /// Every step in Stops passes null here, so anything reading VoicePath sees null.
        /// </summary>
        public string VoicePath { get; }
        public string ActionLabel { get; }
        /// <summary>
        /// Defaults to Wide when omitted, though each step in Stops passes its shot explicitly.
        /// </summary>
        public AdventureShot Shot { get; }

        /// <summary>
        /// Nothing is validated; null or empty strings are stored as given.
        /// </summary>
        public AdventureStep(string id, AdventureTarget target, AdventureAction action, string prompt,
            string speaker, string dialogue, VoyageSentence sentence, string voicePath, string actionLabel,
            AdventureShot shot = AdventureShot.Wide)
        {
            Id = id; Target = target; Action = action; Prompt = prompt; Speaker = speaker;
            Dialogue = dialogue; Sentence = sentence; VoicePath = voicePath; ActionLabel = actionLabel; Shot = shot;
        }
    }

    /// <summary>
    /// Groups one location's steps under a title, and the steps play in the order given.
    /// </summary>
    public sealed class AdventureStop
    {
        public string Id { get; }
        public string Title { get; }
        public string Location { get; }
        public AdventureStep[] Steps { get; }

        /// <summary>
        /// params lets Stops list the steps inline, and Steps keeps the very array passed in.
        /// </summary>
        public AdventureStop(string id, string title, string location, params AdventureStep[] steps)
        {
            Id = id; Title = title; Location = location; Steps = steps;
        }
    }

    /// <summary>All Adventure copy lives here.</summary>
    public static class AdventureContent
    {
        public const string Title = "Wena-Tera";
        /// <summary>
        /// Contains the → character, so a font without that glyph cannot show the route text.
        /// </summary>
        public const string Journey = "Pikes Peak → Alaska";
        /// <summary>
        /// Closing text for the journey, separate from the dialogue of the last step.
        /// </summary>
        public const string Ending = "The boats rest in a sheltered cove. Fresh water is shared, fruit is gathered, and the first meal brings everyone together. Your journey has brought the wena-tera to a new home in Alaska.";

        /// <summary>
        /// static readonly fixes only the array reference; its elements and each stop's Steps array
        /// can still be replaced in place.
        /// </summary>
        public static readonly AdventureStop[] Stops =
        {
            new AdventureStop("pikes-peak", "The Last Provisions", "Pikes Peak",
                new AdventureStep("camp-talk", AdventureTarget.Food, AdventureAction.Talk, "Check the provisions.", "Alfredo",
                    "The last provisions lie open beside the boat. Spoiled food stays ashore as everyone prepares for the crossing.",
                    PresentationLanguage.FoodRot, null, "Check provisions", AdventureShot.Food),
                new AdventureStep("pack-food", AdventureTarget.Food, AdventureAction.Gather, "Stow the safe food.", "T",
                    "Safe provisions are wrapped and stowed beside the water barrel. The spoiled pile stays on shore.",
                    VoyageContent.SafeFood, null, "Pack food", AdventureShot.Food),
                new AdventureStep("leave-camp", AdventureTarget.Boat, AdventureAction.Sail, "Follow the water north.", "Alex",
                    "Pikes Peak grows smaller behind the boat. The crowded camp gives way to open water and the first stretch north.",
                    PresentationLanguage.PikesPeak, null, "Set sail", AdventureShot.Wide)),
            new AdventureStop("foothills", "Between the Rocks", "Flooded foothills",
                new AdventureStep("read-channel", AdventureTarget.Cove, AdventureAction.Talk, "Look beside the rocks.", "Alex",
                    "A turtle surfaces beside the hull near a cluster of rocks. One quiet moment offers a chance to gather food.",
                    PresentationLanguage.TurtleCommand, null, "Look over the side", AdventureShot.Lookout),
                new AdventureStep("collect-water", AdventureTarget.Water, AdventureAction.Gather, "Fill the water barrel.", "Alfredo",
                    "Fresh water fills the barrel. Its clear surface catches the morning light before the lid is fastened for the crossing.",
                    VoyageContent.FreshWaterSentence, null, "Collect water", AdventureShot.Water),
                new AdventureStep("cross-valley", AdventureTarget.Boat, AdventureAction.Sail, "Enter the open channel.", "T",
                    "The boat crosses the flooded valley and reaches an open channel. Other sails follow between the dark ridges.",
                    VoyageContent.TravelSentence, null, "Sail north", AdventureShot.Wide)),
            new AdventureStop("passage", "A Shore Beyond the Mist", "The inland passage",
                new AdventureStep("share-provisions", AdventureTarget.Food, AdventureAction.Gather, "Share the provisions.", "Alfredo",
                    "A small meal passes from hand to hand. The remaining provisions must last until the next safe shore.",
                    VoyageContent.SharedMealSentence, null, "Share food", AdventureShot.Food),
                new AdventureStep("search-together", AdventureTarget.Cove, AdventureAction.Talk, "Look beyond the rocks.", "T",
                    "Beyond the rocks, distant slopes break the horizon. Everyone watches for soil and plants where the boats might finally rest.",
                    VoyageContent.TSentence, null, "Watch the horizon", AdventureShot.Lookout),
                new AdventureStep("clear-channel", AdventureTarget.Boat, AdventureAction.Sail, "Follow the distant coast.", "Alex",
                    "The narrow channel opens into quieter water. The boat follows the coast toward dark trees in the northern mist.",
                    VoyageContent.TravelSentence, null, "Follow the coast", AdventureShot.Wide)),
            new AdventureStop("alaska", "A Sheltered Shore", "Alaska shore",
                new AdventureStep("spot-island", AdventureTarget.Cove, AdventureAction.Talk, "Watch the island emerge.", "Alex",
                    "Through the thinning mist, a natural island comes into view. Trees stand above a cove sheltered from the wind.",
                    VoyageContent.AlexSentence, null, "Look toward shore", AdventureShot.Lookout),
                new AdventureStep("land-cove", AdventureTarget.Cove, AdventureAction.Land, "Bring the boat into the cove.", "T",
                    "The hull settles into calm water inside the cove. The long crossing ends with a quiet landing on Alaska's shore.",
                    VoyageContent.NaturalIsland, null, "Land the boat", AdventureShot.Shore),
                new AdventureStep("shore-water", AdventureTarget.Water, AdventureAction.Gather, "Gather water near camp.", "Alfredo",
                    "Fresh water trickles between the rocks near camp. The waiting barrel fills while the boat rests just beyond the shore.",
                    VoyageContent.FreshWaterSentence, null, "Gather water", AdventureShot.Water)),
            new AdventureStop("settlement", "Room for a New Home", "The new settlement",
                new AdventureStep("gather-fruit", AdventureTarget.Fruit, AdventureAction.Gather, "Gather fruit for the meal.", "Alfredo",
                    "Fruit drops into a shared basket beside the camp. The first harvest will join the food saved for this evening.",
                    VoyageContent.FruitSentence, null, "Gather fruit", AdventureShot.Food),
                new AdventureStep("settle-boats", AdventureTarget.Boat, AdventureAction.Talk, "Look across the quiet cove.", "Alex",
                    "The boats rest safely in the cove. Across the water, Alaska's islands offer room for gardens and more journeys.",
                    PresentationLanguage.Alaska, null, "Look across the cove", AdventureShot.Shore),
                new AdventureStep("join-meal", AdventureTarget.Camp, AdventureAction.Talk, "Join the evening meal.", "T",
                    "The first shared meal brings everyone together beside the boat. Safe food, fresh water, and steady ground make this place home.",
                    VoyageContent.SharedMealSentence, null, "Join the meal", AdventureShot.Food))
        };
    }
}
