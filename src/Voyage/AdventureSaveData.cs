/*
 * Plain serializable record of Adventure progress whose Version starts as
 * AdventureProgress.SaveVersion when constructed.
 */
using System;

namespace LordaTix.Voyage
{
    [Serializable]
    public sealed class AdventureSaveData
    {
        public int Version = AdventureProgress.SaveVersion;
        public int StopIndex;
        public int StepIndex;
        public int MaxReachedStopIndex;
        public bool AwaitingContinue;
        public bool Complete;
    }
}
