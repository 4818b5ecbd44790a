/*
 * Tracks a player's place in the voyage as a state machine over the chapters in VoyageContent.
 * Each chapter runs its story beats, then its challenge questions, then a chapter-complete pause;
 * after the last chapter the phase becomes Complete. All position data lives in one
 * VoyageSaveData: CaptureSave copies it out, and the constructor validates and repairs a saved
 * copy through Restore. Each step method checks the current phase first and returns false, or an
 * unaccepted result, when called out of order, leaving the state unchanged.
 */
using System;

namespace LordaTix.Voyage
{
    /// <summary>
    /// Outcome of one Answer call: Accepted is false when the call was ignored (wrong phase,
    /// already answered or choice out of range), and then Explanation is empty.
    /// </summary>
    public readonly struct VoyageAnswerResult
    {
        public bool Accepted { get; }
        public bool IsCorrect { get; }
        public string Explanation { get; }
        public VoyageAnswerResult(bool accepted, bool isCorrect, string explanation)
        {
            Accepted = accepted;
            IsCorrect = isCorrect;
            Explanation = explanation;
        }
    }

    public sealed class VoyageProgress
    {
        /// <summary>
        /// CaptureSave stamps this value, and Restore throws away any save carrying a different
        /// one.
        /// </summary>
        public const int SaveVersion = 1;
        /// <summary>
        /// The only mutable state; it is never handed out directly, because CaptureSave builds a
        /// new copy.
        /// </summary>
        private VoyageSaveData state;

        public VoyagePhase Phase
        {
            get
            {
                return state.Phase;
            }
        }
        public int ChapterIndex
        {
            get
            {
                return state.ChapterIndex;
            }
        }
        public int BeatIndex
        {
            get
            {
                return state.BeatIndex;
            }
        }
        public int QuestionIndex
        {
            get
            {
                return state.QuestionIndex;
            }
        }
        public int CompletedChapterCount
        {
            get
            {
                return state.CompletedChapterCount;
            }
        }
        public bool QuestionAnswered
        {
            get
            {
                return state.QuestionAnswered;
            }
        }
        public bool IsComplete
        {
            get
            {
                return state.Phase == VoyagePhase.Complete;
            }
        }
        public VoyageChapter CurrentChapter
        {
            get
            {
                // These accessors index without checks and rely on Restore and the step methods
                // keeping every index inside the current chapter's arrays.
                return VoyageContent.Chapters[state.ChapterIndex];
            }
        }
        public StoryBeat CurrentBeat
        {
            get
            {
                return CurrentChapter.Beats[state.BeatIndex];
            }
        }
        public VoyageQuestion CurrentQuestion
        {
            get
            {
                return CurrentChapter.Questions[state.QuestionIndex];
            }
        }

        public VoyageProgress(VoyageSaveData save = null)
        {
            Restore(save);
        }

        public VoyageSaveData CaptureSave()
        {
            return new VoyageSaveData() { Version = SaveVersion, ChapterIndex = state.ChapterIndex, BeatIndex = state.BeatIndex, QuestionIndex = state.QuestionIndex, Phase = state.Phase, CompletedChapterCount = state.CompletedChapterCount, QuestionAnswered = state.QuestionAnswered };
        }

        public bool AdvanceStory()
        {
            if (state.Phase != VoyagePhase.Story) return false;
            // With three beats, calls move BeatIndex 0 to 1 to 2, and the next call switches to
            // Challenge while leaving BeatIndex on the last beat, which is the position Restore
            // also expects in Challenge.
            if (state.BeatIndex + 1 < CurrentChapter.Beats.Length) state.BeatIndex++;
            else { state.Phase = VoyagePhase.Challenge; state.QuestionIndex = 0; state.QuestionAnswered = false; }
            return true;
        }

        public VoyageAnswerResult Answer(int choiceIndex)
        {
            // The phase test runs first, so CurrentQuestion is read only while a challenge is
            // active.
            if (state.Phase != VoyagePhase.Challenge || state.QuestionAnswered || choiceIndex < 0 || choiceIndex >= CurrentQuestion.Choices.Length)
                return new VoyageAnswerResult(false, false, string.Empty);
            var correct = choiceIndex == CurrentQuestion.CorrectIndex;
            // A wrong choice is accepted but leaves the question open so the player can try again;
            // only a correct one blocks further answers until ContinueAfterAnswer.
            if (correct) state.QuestionAnswered = true;
            return new VoyageAnswerResult(true, correct, CurrentQuestion.Explanation);
        }

        public bool ContinueAfterAnswer()
        {
            // Moving on requires a correct answer first.
            if (state.Phase != VoyagePhase.Challenge || !state.QuestionAnswered) return false;
            state.QuestionAnswered = false;
            if (state.QuestionIndex + 1 < CurrentChapter.Questions.Length) state.QuestionIndex++;
            else
            {
                state.Phase = VoyagePhase.ChapterComplete;
                // Max keeps progress from shrinking when an earlier chapter is replayed: with 3
                // chapters completed, finishing chapter 0 again gives max(3, 1) = 3.
                state.CompletedChapterCount = Math.Max(state.CompletedChapterCount, state.ChapterIndex + 1);
            }
            return true;
        }

        public bool ContinueChapter()
        {
            if (state.Phase != VoyagePhase.ChapterComplete) return false;
            // After the last chapter the indices stay on it, matching how Restore positions a
            // Complete save.
            if (state.ChapterIndex + 1 >= VoyageContent.Chapters.Length) state.Phase = VoyagePhase.Complete;
            else
            {
                state.ChapterIndex++;
                state.BeatIndex = 0;
                state.QuestionIndex = 0;
                state.Phase = VoyagePhase.Story;
            }
            state.QuestionAnswered = false;
            return true;
        }

        public bool StartChapter(int chapterIndex)
        {
            // Any completed chapter or the first uncompleted one can be started: with
            // CompletedChapterCount 2, indices 0, 1 and 2 pass. It works from any phase and drops
            // the current position.
            if (chapterIndex < 0 || chapterIndex >= VoyageContent.Chapters.Length || chapterIndex > state.CompletedChapterCount) return false;
            state.ChapterIndex = chapterIndex;
            state.BeatIndex = 0;
            state.QuestionIndex = 0;
            state.QuestionAnswered = false;
            state.Phase = VoyagePhase.Story;
            return true;
        }

        public void Reset()
        {
            state = new VoyageSaveData();
        }

        private void Restore(VoyageSaveData save)
        {
            Reset();
            // A missing save or one with another version starts a fresh voyage.
            if (save == null || save.Version != SaveVersion) return;
            var chapters = VoyageContent.Chapters.Length;
            state.CompletedChapterCount = Clamp(save.CompletedChapterCount, 0, chapters);
            // The chapter cannot lie past the unlocked range: with 5 chapters and 2 completed, a
            // saved index of 4 becomes 2.
            state.ChapterIndex = Clamp(save.ChapterIndex, 0, Math.Min(state.CompletedChapterCount, chapters - 1));
            state.BeatIndex = Clamp(save.BeatIndex, 0, CurrentChapter.Beats.Length - 1);
            state.QuestionIndex = Clamp(save.QuestionIndex, 0, CurrentChapter.Questions.Length - 1);
            // Enum.IsDefined rejects phase numbers outside VoyagePhase that a stored file could
            // contain.
            state.Phase = Enum.IsDefined(typeof(VoyagePhase), save.Phase) ? save.Phase : VoyagePhase.Story;

            // The position restarts at the chapter's first beat when the chapter was clamped, when
            // Complete is claimed before every chapter is done, or when ChapterComplete is claimed
            // for a chapter not yet counted as completed.
            if (save.ChapterIndex != state.ChapterIndex || (state.Phase == VoyagePhase.Complete && state.CompletedChapterCount != chapters)
                || (state.Phase == VoyagePhase.ChapterComplete && state.CompletedChapterCount <= state.ChapterIndex))
            {
                state.BeatIndex = 0;
                state.QuestionIndex = 0;
                state.Phase = VoyagePhase.Story;
            }

            // Each phase gets the indices the step methods would leave: Story has no question yet,
            // Challenge sits on the last beat, and the completed phases sit on the last beat and
            // question.
            if (state.Phase == VoyagePhase.Story) state.QuestionIndex = 0;
            else if (state.Phase == VoyagePhase.Challenge) state.BeatIndex = CurrentChapter.Beats.Length - 1;
            else
            {
                if (state.Phase == VoyagePhase.Complete) state.ChapterIndex = chapters - 1;
                state.BeatIndex = CurrentChapter.Beats.Length - 1;
                state.QuestionIndex = CurrentChapter.Questions.Length - 1;
            }

            // An answered flag survives only in Challenge and only if the question index was not
            // clamped.
            state.QuestionAnswered = state.Phase == VoyagePhase.Challenge && save.QuestionAnswered && save.QuestionIndex == state.QuestionIndex;
        }

        /// <summary>
        /// The minimum wins over a negative maximum, so an empty array clamps the index to 0.
        /// </summary>
        private static int Clamp(int value, int minimum, int maximum) { return Math.Max(minimum, Math.Min(maximum, value)); }
    }
}
