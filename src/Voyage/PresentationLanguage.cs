/*
 * Holds fixed sample sentences and a vocabulary for an invented language. Each sentence gives a
 * slash-delimited transcription, a word-by-word gloss, a free translation and its parts, with each
 * part tagged by a SentenceRole.
 */
namespace LordaTix.Voyage {
  public static class PresentationLanguage {
    public const string SourceFile = "ConLang Voyage Presentation-2.pptx";
    public static readonly VoyageSentence FoodRot = new VoyageSentence("/ðəilvamimuna/", "food rot", "food rot", new[] { new SentencePart("ðəilvamimuna", "food rot", SentenceRole.Object) });
    /// <summary>
    /// The parts follow the spoken order, and the prefix "tɑ-" is listed as its own Affix part
    /// before "fɔnu".
    /// </summary>
    public static readonly VoyageSentence TurtleCommand = new VoyageSentence("/ɪnɪ: tɑfɔnu ji mʌv/", "! NEAR-turtle me get", "I [must] get this turtle!", new[] {
      new SentencePart("ɪnɪ:", "!", SentenceRole.Particle), new SentencePart("tɑ-", "NEAR-", SentenceRole.Affix),
      new SentencePart("fɔnu", "turtle", SentenceRole.Object), new SentencePart("ji", "me", SentenceRole.Subject), new SentencePart("mʌv", "get", SentenceRole.Verb) });
    public static readonly VoyageSentence PikesPeak = new VoyageSentence("/bəgz big/", "Pikes Peak", "Pikes Peak", new[] { new SentencePart("bəgz big", "Pikes Peak", SentenceRole.Object) });
    public static readonly VoyageSentence Alaska = new VoyageSentence("/ʌlæzgə/", "Alaska", "Alaska", new[] { new SentencePart("ʌlæzgə", "Alaska", SentenceRole.Object) });
    /// <summary>
    /// Each entry reuses a form that appears in a sentence part, with its gloss, a plain meaning
    /// and the same role that the part is given.
    /// </summary>
    public static readonly VocabularyEntry[] Vocabulary = {
      new VocabularyEntry("ðəilvamimuna", "food rot", "food rot", SentenceRole.Object), new VocabularyEntry("fɔnu", "turtle", "turtle", SentenceRole.Object),
      new VocabularyEntry("mʌv", "get", "to get", SentenceRole.Verb), new VocabularyEntry("tɑ-", "NEAR", "near", SentenceRole.Affix),
      new VocabularyEntry("ɪnɪ:", "!", "exclamation or command", SentenceRole.Particle), new VocabularyEntry("bəgz big", "Pikes Peak", "Pikes Peak", SentenceRole.Object),
      new VocabularyEntry("ʌlæzgə", "Alaska", "Alaska", SentenceRole.Object) };
  }
}
