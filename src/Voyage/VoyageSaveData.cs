/*
 * Plain serializable record of a voyage position, which VoyageProgress copies out in CaptureSave
 * and validates before restoring.
 */
using System;

namespace LordaTix.Voyage
{
    [Serializable]
    public sealed class VoyageSaveData
    {
        public int Version = VoyageProgress.SaveVersion;
        public int ChapterIndex;
        public int BeatIndex;
        public int QuestionIndex;
        public VoyagePhase Phase;
        public int CompletedChapterCount;
        public bool QuestionAnswered;
    }
}
