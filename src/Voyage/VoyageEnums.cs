/*
 * Value sets for voyage code; none has explicit numbers, so each member's integer is its position
 * from zero, making Complete 3, and Shore 3 in VoyageShot but 4 in AdventureShot.
 */
using LordaTix.Core;

namespace LordaTix.Voyage
{
    public enum VoyagePhase
    {
        Story,
        Challenge,
        ChapterComplete,
        Complete
    }

    public enum VoyageShot
    {
        Food,
        Water,
        Lookout,
        Shore
    }

    public enum SentenceRole
    {
        Object,
        Subject,
        Verb,
        Affix,
        Particle
    }

    public enum AdventureTarget
    {
        T,
        Alex,
        Alfredo,
        Food,
        Water,
        Fruit,
        Boat,
        Cove,
        Camp
    }

    public enum AdventureAction
    {
        Talk,
        Gather,
        Sail,
        Land
    }

    public enum AdventureShot
    {
        Wide,
        Food,
        Water,
        Lookout,
        Shore
    }
}
