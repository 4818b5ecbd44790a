/*
 * Holds the fixed teaching content for a language-learning voyage: a word list, glossed example
 * sentences, and five chapters. Each chapter pairs three story beats with three multiple-choice
 * questions. Sentences are built from SentencePart pieces, each tagged with a SentenceRole, and
 * the game's meaning card and word list color text by that role. Every object is created once in
 * static initializers and has only private setters, so the content does not change after load. The
 * private helpers P and Word only shorten the building of parts and one-word sentences.
 */
using UnityEngine;

namespace LordaTix.Voyage
{
    /// <summary>
    /// One glossed piece of a sentence, such as a root or an affix. Text keeps the hyphen that
    /// shows where an affix attaches (li- goes before a word, -nɑ after one), and Role picks the
    /// color the piece is drawn in.
    /// </summary>
    public sealed class SentencePart
    {
        public string Text { get; private set; }
        public string Gloss { get; private set; }
        public SentenceRole Role { get; private set; }
        public SentencePart(string text, string gloss, SentenceRole role)
        {
            Text = text; Gloss = gloss; Role = role;
        }
    }

    /// <summary>
    /// A whole example sentence: Ipa is the full utterance wrapped in slashes, and Parts lists its
    /// pieces in written order. Ipa is written out by hand rather than joined from Parts, so the
    /// two must be edited together; for example /lifuni/ pairs with the parts li- and funi. With no
    /// parts passed, params yields an empty array and the meaning card shows no pieces.
    /// </summary>
    public sealed class VoyageSentence
    {
        public string Ipa { get; private set; }
        public string Gloss { get; private set; }
        public string Translation { get; private set; }
        public SentencePart[] Parts { get; private set; }
        public VoyageSentence(string ipa, string gloss, string translation, params SentencePart[] parts)
        {
            Ipa = ipa; Gloss = gloss; Translation = translation; Parts = parts;
        }
    }

    /// <summary>
    /// A word-list row. Unlike VoyageSentence.Ipa, Ipa here has no slashes; the word list adds them
    /// when it draws the row, and Role sets the row's color.
    /// </summary>
    public sealed class VocabularyEntry
    {
        public string Ipa { get; private set; }
        public string Gloss { get; private set; }
        public string Meaning { get; private set; }
        public SentenceRole Role { get; private set; }
        public VocabularyEntry(string ipa, string gloss, string meaning, SentenceRole role)
        {
            Ipa = ipa; Gloss = gloss; Meaning = meaning; Role = role;
        }
    }

    /// <summary>
    /// One line of a chapter's story; Speaker names who says Text, for example "Alfredo".
    /// </summary>
    public sealed class StoryBeat
    {
        public string Speaker { get; private set; }
        public string Text { get; private set; }
        public StoryBeat(string speaker, string text) { Speaker = speaker; Text = text; }
    }

    /// <summary>
    /// A multiple-choice question. CorrectIndex is a zero-based index into Choices and is stored as
    /// given, so callers must keep it in range. In the first chapter's opening question the choices
    /// are /wənɑ/, /funi/ and /balɔ/, and CorrectIndex 1 selects /funi/. Sentence is the example
    /// that backs the explanation.
    /// </summary>
    public sealed class VoyageQuestion
    {
        public string Prompt { get; private set; }
        public string[] Choices { get; private set; }
        public int CorrectIndex { get; private set; }
        public string Explanation { get; private set; }
        public VoyageSentence Sentence { get; private set; }
        public VoyageQuestion(string prompt, string[] choices, int correctIndex, string explanation, VoyageSentence sentence)
        {
            Prompt = prompt; Choices = choices; CorrectIndex = correctIndex;
            Explanation = explanation; Sentence = sentence;
        }
    }

    /// <summary>
    /// A story chapter. Id is a short key such as "pikes-peak", Beats are the spoken lines in
    /// order, and Questions follow the beats. The arrays are assigned directly, not copied.
    /// </summary>
    public sealed class VoyageChapter
    {
        public string Id { get; private set; }
        public string Title { get; private set; }
        public string Location { get; private set; }
        public string ArrivalText { get; private set; }
        public StoryBeat[] Beats { get; private set; }
        public VoyageQuestion[] Questions { get; private set; }
        public VoyageChapter(string id, string title, string location, string arrivalText,
                             StoryBeat[] beats, VoyageQuestion[] questions)
        {
            Id = id; Title = title; Location = location;
            ArrivalText = arrivalText; Beats = beats; Questions = questions;
        }
    }

    /// <summary>
    /// The constants are the title, the language name and the framing text. Everything else is
    /// static readonly and is filled in declaration order when the class is first used. Any
    /// sentence field must therefore be declared above the Chapters array that refers to it, or the
    /// chapter would receive null.
    /// </summary>
    public static class VoyageContent
    {
        public const string Title = "Wena-Tera";
        public const string LanguageName = "wena-tera gosaa";
        public const string LanguageIpa = "/wənɑtɛɹə gɔsæ/";
        public const string Journey = "Pikes Peak → Alaska";
        public const string Introduction =
            "After the floods, the wena-tera gather above the water at Pikes Peak. Food is running out. " +
            "T, Alex, and Alfredo lead their community north, searching for a place where life can begin again.";
        public const string Ending =
            "Alaska is a beginning. The community shares fresh water, gathers food, and builds a home above the tide. The words you learned helped bring everyone here.";

        /// <summary>
        /// Shorthand for a SentencePart, so the long sentence tables below stay readable.
        /// </summary>
        private static SentencePart P(string text, string gloss, SentenceRole role)
        {
            return new SentencePart(text, gloss, role);
        }

        /// <summary>
        /// Builds a one-word sentence: the same text becomes both the slashed Ipa and the single
        /// part. For example, Word("funi", "food", "food", Object) gives Ipa "/funi/", Gloss
        /// "food", and one part funi/food colored as an object.
        /// </summary>
        private static VoyageSentence Word(string ipa, string gloss, string translation, SentenceRole role)
        {
            return new VoyageSentence("/" + ipa + "/", gloss, translation, P(ipa, gloss, role));
        }

        /// <summary>
        /// The core word list, in display order. Affixes keep their hyphen to show which side they
        /// attach to, and their glosses are upper-case labels (SAFE, PL, NATURAL) rather than
        /// words; the particle mɑː has the gloss Q. The Words journal lists these first and then
        /// appends entries from PresentationLanguage.
        /// </summary>
        public static readonly VocabularyEntry[] Vocabulary = new[] {
            new VocabularyEntry("funi", "food", "food", SentenceRole.Object),
            new VocabularyEntry("wənɑ", "water", "water", SentenceRole.Object),
            new VocabularyEntry("balɔ", "boat", "small boat", SentenceRole.Object),
            new VocabularyEntry("ɛgɪm", "land", "land with soil", SentenceRole.Object),
            new VocabularyEntry("gɪmʊ", "island", "island or large ship", SentenceRole.Object),
            new VocabularyEntry("falu", "fruit", "fruit", SentenceRole.Object),
            new VocabularyEntry("veni", "vegetable", "vegetable", SentenceRole.Object),
            new VocabularyEntry("mɑli", "person", "person", SentenceRole.Subject),
            new VocabularyEntry("ji", "I", "I / me", SentenceRole.Subject),
            new VocabularyEntry("jɪ", "you", "you", SentenceRole.Subject),
            new VocabularyEntry("fɛli", "search", "to search", SentenceRole.Verb),
            new VocabularyEntry("zɛli", "see", "to see", SentenceRole.Verb),
            new VocabularyEntry("vɑmi", "eat", "to eat or drink", SentenceRole.Verb),
            new VocabularyEntry("dɑvi", "travel", "to move or travel", SentenceRole.Verb),
            new VocabularyEntry("gavi", "gather", "to gather or catch", SentenceRole.Verb),
            new VocabularyEntry("li-", "SAFE", "good / fresh / safe", SentenceRole.Affix),
            new VocabularyEntry("-nɑ", "PL", "plural: more than one", SentenceRole.Affix),
            new VocabularyEntry("-imæ", "NATURAL", "natural", SentenceRole.Affix),
            new VocabularyEntry("mɑː", "Q", "yes/no question", SentenceRole.Particle)
        };

        /// <summary>
        /// li- plus funi written as one word. Gloss puts a hyphen between the two pieces, just as
        /// the parts do.
        /// </summary>
        public static readonly VoyageSentence SafeFood = new VoyageSentence(
            "/lifuni/", "SAFE-food", "safe food",
            P("li-", "SAFE-", SentenceRole.Affix), P("funi", "food", SentenceRole.Object));

        /// <summary>
        /// The particle mɑː opens the question, and the rest keeps the object–subject–verb order:
        /// li-funi is the object, jɪ the subject, vɑmi the verb.
        /// </summary>
        public static readonly VoyageSentence AlfredoSentence = new VoyageSentence(
            "/mɑː lifuni jɪ vɑmi/", "Q SAFE-food you eat", "Do you eat safe food?",
            P("mɑː", "Q", SentenceRole.Particle), P("li-", "SAFE-", SentenceRole.Affix),
            P("funi", "food", SentenceRole.Object), P("jɪ", "you", SentenceRole.Subject),
            P("vɑmi", "eat", SentenceRole.Verb));

        /// <summary>
        /// The same li- prefix is glossed FRESH- here instead of SAFE-, because a part's gloss
        /// belongs to its sentence, not to the vocabulary entry. The plural -nɑ follows mɑli to
        /// give mɑlinɑ.
        /// </summary>
        public static readonly VoyageSentence FreshWaterSentence = new VoyageSentence(
            "/liwənɑ mɑlinɑ fɛli/", "FRESH-water person-PL search", "The people search for fresh water.",
            P("li-", "FRESH-", SentenceRole.Affix), P("wənɑ", "water", SentenceRole.Object),
            P("mɑli", "person", SentenceRole.Subject), P("-nɑ", "-PL", SentenceRole.Affix),
            P("fɛli", "search", SentenceRole.Verb));

        /// <summary>
        /// ji plus the plural ending: I-PL reads as "we". Later sentences spell "we" as the two
        /// parts ji and -nɑ rather than reusing this object.
        /// </summary>
        public static readonly VoyageSentence We = new VoyageSentence(
            "/jinɑ/", "I-PL", "we",
            P("ji", "I", SentenceRole.Subject), P("-nɑ", "-PL", SentenceRole.Affix));

        public static readonly VoyageSentence TSentence = new VoyageSentence(
            "/ɛgɪm jinɑ fɛli/", "land I-PL search", "We search for land.",
            P("ɛgɪm", "land", SentenceRole.Object), P("ji", "I", SentenceRole.Subject),
            P("-nɑ", "-PL", SentenceRole.Affix), P("fɛli", "search", SentenceRole.Verb));

        /// <summary>
        /// Subject and verb only; with no object, the verb still comes last.
        /// </summary>
        public static readonly VoyageSentence TravelSentence = new VoyageSentence(
            "/mɑlinɑ dɑvi/", "person-PL travel", "The people travel.",
            P("mɑli", "person", SentenceRole.Subject), P("-nɑ", "-PL", SentenceRole.Affix),
            P("dɑvi", "travel", SentenceRole.Verb));

        /// <summary>
        /// The -imæ ending follows the noun it marks.
        /// </summary>
        public static readonly VoyageSentence NaturalIsland = new VoyageSentence(
            "/gɪmʊimæ/", "island-NATURAL", "a natural island",
            P("gɪmʊ", "island", SentenceRole.Object), P("-imæ", "-NATURAL", SentenceRole.Affix));

        public static readonly VoyageSentence AlexSentence = new VoyageSentence(
            "/gɪmʊimæ ji zɛli/", "island-NATURAL I see", "I see a natural island.",
            P("gɪmʊ", "island", SentenceRole.Object), P("-imæ", "-NATURAL", SentenceRole.Affix),
            P("ji", "I", SentenceRole.Subject), P("zɛli", "see", SentenceRole.Verb));

        public static readonly VoyageSentence FruitSentence = new VoyageSentence(
            "/falu jinɑ gavi/", "fruit I-PL gather", "We gather fruit.",
            P("falu", "fruit", SentenceRole.Object), P("ji", "I", SentenceRole.Subject),
            P("-nɑ", "-PL", SentenceRole.Affix), P("gavi", "gather", SentenceRole.Verb));

        public static readonly VoyageSentence SharedMealSentence = new VoyageSentence(
            "/lifuni jinɑ vɑmi/", "SAFE-food I-PL eat", "We eat safe food.",
            P("li-", "SAFE-", SentenceRole.Affix), P("funi", "food", SentenceRole.Object),
            P("ji", "I", SentenceRole.Subject), P("-nɑ", "-PL", SentenceRole.Affix),
            P("vɑmi", "eat", SentenceRole.Verb));

        /// <summary>
        /// Five chapters in travel order. Each question's answer must agree with its CorrectIndex;
        /// in the first chapter's third question the correct translation is listed last, so its
        /// index is 2. Questions that teach a single word build their sentence with Word, and the
        /// rest reuse the sentence fields above.
        /// </summary>
        public static readonly VoyageChapter[] Chapters = new[] {
            new VoyageChapter("pikes-peak", "The Last Camp", "Pikes Peak",
                "The supplies are packed. Everyone is ready to leave the mountain camp.",
                new[] { new StoryBeat("T", "The water keeps rising below Pikes Peak. We cannot stay here much longer."),
                        new StoryBeat("Alfredo", "Most of our food has spoiled. I saved what is still safe to eat. Help me pack it."),
                        new StoryBeat("Alex", "There are stories of green shores far north in Alaska. At first light, we leave together.") },
                new[] { new VoyageQuestion("Alfredo is packing food. Which word belongs on the food crate?",
                            new[] { "/wənɑ/", "/funi/", "/balɔ/" }, 1, "funi means food. The community shares every crate.",
                            Word("funi", "food", "food", SentenceRole.Object)),
                        new VoyageQuestion("Add li- (safe) to funi (food). Which label marks safe food?",
                            new[] { "/lifuni/", "/funi/", "/liwənɑ/" }, 0, "li- goes before the noun: li-funi is safe food.", SafeFood),
                        new VoyageQuestion("Alfredo asks /mɑː lifuni jɪ vɑmi/. What is he asking?",
                            new[] { "Do you see an island?", "Do we search for water?", "Do you eat safe food?" }, 2,
                            "mɑː starts a yes/no question. After it come the object (safe food), subject (you), and verb (eat).", AlfredoSentence)}),
            new VoyageChapter("foothills", "The Water Road", "Flooded foothills",
                "Fresh water is aboard. The little fleet leaves the flooded foothills behind.",
                new[] { new StoryBeat("Alex", "The old roads are underwater. These small boats can carry us through the drowned valleys."),
                        new StoryBeat("Alfredo", "We need fresh water before the long crossing. Keep the drinking water separate."),
                        new StoryBeat("T", "Everyone has a place in the boat. First, help the people find fresh water.") },
                new[] { new VoyageQuestion("Alex points to the small boat. Which word names it?",
                            new[] { "/funi/", "/balɔ/", "/ɛgɪm/" }, 1, "balɔ means a small boat. It will carry the group away from camp.",
                            Word("balɔ", "boat", "small boat", SentenceRole.Object)),
                        new VoyageQuestion("Which word means water?",
                            new[] { "/wənɑ/", "/funi/", "/balɔ/" }, 0, "wənɑ means water. With li- before it, li-wənɑ means fresh or safe water.",
                            Word("wənɑ", "water", "water", SentenceRole.Object)),
                        new VoyageQuestion("What does /liwənɑ mɑlinɑ fɛli/ mean?",
                            new[] { "The people eat safe food.", "I see a natural island.", "The people search for fresh water." }, 2,
                            "li-wənɑ is fresh water, mɑli-nɑ is people, and fɛli is search. The object comes first.", FreshWaterSentence)}),
            new VoyageChapter("passage", "Together, North", "The inland passage",
                "The boat clears the last narrow channel. A distant northern coast appears through the mist.",
                new[] { new StoryBeat("Alfredo", "We have enough food for today. Tomorrow, we will need a shore where plants can grow."),
                        new StoryBeat("T", "This journey belongs to all of us. We search for land together."),
                        new StoryBeat("Alex", "Stay close. The channel opens beyond those rocks. We are making progress north.") },
                new[] { new VoyageQuestion("ji means I. Add the plural ending -nɑ to speak for the whole crew. Which means we?",
                            new[] { "/jɪ/", "/jinɑ/", "/ji/" }, 1, "ji + -nɑ becomes jinɑ: I-PL, or we. Keep ji (I) distinct from jɪ (you).", We),
                        new VoyageQuestion("Build T's line: We search for land. Choose Object → Subject → Verb.",
                            new[] { "/ɛgɪm jinɑ fɛli/", "/jinɑ fɛli ɛgɪm/", "/fɛli ɛgɪm jinɑ/" }, 0,
                            "Land is the object, we is the subject, and search is the verb: ɛgɪm ji-nɑ fɛli.", TSentence),
                        new VoyageQuestion("The people travel: /mɑlinɑ dɑvi/. Which part means travel?",
                            new[] { "/mɑli/", "/-nɑ/", "/dɑvi/" }, 2, "dɑvi means travel or move. This sentence has no object, so it is simply subject + verb.", TravelSentence)}),
            new VoyageChapter("alaska", "Land Through the Mist", "Alaska shore",
                "The boats touch the shore. Everyone steps onto solid ground in Alaska.",
                new[] { new StoryBeat("Alex", "There! Trees above the mist. That is an island, not another abandoned ship."),
                        new StoryBeat("T", "Alaska. We made it this far together. Bring the boats into the sheltered cove."),
                        new StoryBeat("Alfredo", "I can see plants near the shore. Let us find fresh water and ground where food can grow.") },
                new[] { new VoyageQuestion("gɪmʊ can mean an island or a large ship. Which ending marks a natural island?",
                            new[] { "-nɑ (plural)", "-imæ (natural)", "-inɔ (artificial)" }, 1, "-imæ means natural. gɪmʊ-imæ is a natural island.", NaturalIsland),
                        new VoyageQuestion("Alex says /gɪmʊimæ ji zɛli/. Choose the translation.",
                            new[] { "I see a natural island.", "We search for land.", "You eat safe food." }, 0,
                            "gɪmʊ-imæ is the object, ji is I, and zɛli is see. The sentence follows Object → Subject → Verb.", AlexSentence),
                        new VoyageQuestion("The group needs land with soil for a garden. Which word names that kind of land?",
                            new[] { "/balɔ/", "/wənɑ/", "/ɛgɪm/" }, 2, "ɛgɪm is land with soil. It is the land the community has been searching for.",
                            Word("ɛgɪm", "land", "land with soil", SentenceRole.Object))}),
            new VoyageChapter("settlement", "A Place to Begin", "The new settlement",
                "A first meal is shared beneath the northern sky. The voyage is complete, and a new home begins.",
                new[] { new StoryBeat("Alfredo", "Fresh water, fruit, and room for a garden. We can make a life here if we care for this place."),
                        new StoryBeat("Alex", "The boats are safe in the cove. Tomorrow we can explore the nearby islands and look for fish."),
                        new StoryBeat("T", "Tonight, everyone eats together. We crossed the water as one community. Now we build a home.") },
                new[] { new VoyageQuestion("falu means fruit; gavi means gather. Build: We gather fruit.",
                            new[] { "/jinɑ gavi falu/", "/falu jinɑ gavi/", "/gavi falu jinɑ/" }, 1,
                            "Fruit is the object, we is the subject, and gather is the verb. falu ji-nɑ gavi.", FruitSentence),
                        new VoyageQuestion("Which word should Alfredo put beside the vegetable garden?",
                            new[] { "/veni/", "/falu/", "/balɔ/" }, 0, "veni means vegetable. falu means fruit, and balɔ means a small boat.",
                            Word("veni", "vegetable", "vegetable", SentenceRole.Object)),
                        new VoyageQuestion("For the first shared meal, choose: We eat safe food.",
                            new[] { "/ɛgɪm jinɑ fɛli/", "/gɪmʊimæ ji zɛli/", "/lifuni jinɑ vɑmi/" }, 2,
                            "li-funi is safe food, ji-nɑ is we, and vɑmi is eat. Your final sentence uses the same Object → Subject → Verb order.", SharedMealSentence)})
        };
    }
}
