/*
 * Tracks progress through the fixed list of stops in AdventureContent, where each stop holds an
 * ordered list of steps, and keeps it all in one AdventureSaveData instance. TryInteract accepts
 * only the current step's target and then waits. Continue moves on to the next step or the next
 * stop, or marks the adventure complete, and records the furthest stop reached. StartStop can jump
 * back to any stop already reached. The constructor restores a save by clamping it to valid
 * indices, and CaptureSave returns a fresh copy of the state.
 */
using System;

namespace LordaTix.Voyage {
  public sealed class AdventureProgress {
    /// <summary>
    /// Restore discards any save whose Version differs from this value and starts fresh.
    /// </summary>
    public const int SaveVersion = 2; AdventureSaveData state;
    public int StopIndex => state.StopIndex; public int StepIndex => state.StepIndex;
    public int MaxReachedStopIndex => state.MaxReachedStopIndex;
    public bool AwaitingContinue => state.AwaitingContinue; public bool Complete => state.Complete;
    public AdventureStop CurrentStop => AdventureContent.Stops[state.StopIndex];
    public AdventureStep CurrentStep => CurrentStop.Steps[state.StepIndex];
    public AdventureProgress(AdventureSaveData save = null) { Restore(save); }
    /// <summary>
    /// A correct interaction only sets the waiting flag; the position moves when Continue is
    /// called.
    /// </summary>
    public bool TryInteract(AdventureTarget target) {
      if (state.Complete || state.AwaitingContinue || target != CurrentStep.Target) return false;
      state.AwaitingContinue = true; return true;
    }
    public bool Continue() {
      if (state.Complete || !state.AwaitingContinue) return false;
      state.AwaitingContinue = false;
      // For example, on the last step of stop 0 when a stop 1 exists, this moves to stop 1, step
      // 0.
      if (state.StepIndex + 1 < CurrentStop.Steps.Length) state.StepIndex++;
      else if (state.StopIndex + 1 < AdventureContent.Stops.Length) {
        state.StopIndex++; state.StepIndex = 0;
        state.MaxReachedStopIndex = Math.Max(state.MaxReachedStopIndex, state.StopIndex);
      } else state.Complete = true;
      return true;
    }
    public bool StartStop(int stopIndex) {
      // Clearing Complete here lets a finished adventure be replayed from any stop it reached.
      if (stopIndex < 0 || stopIndex >= AdventureContent.Stops.Length || stopIndex > state.MaxReachedStopIndex) return false;
      state.StopIndex = stopIndex; state.StepIndex = 0; state.AwaitingContinue = false; state.Complete = false;
      return true;
    }
    public AdventureSaveData CaptureSave() { return new AdventureSaveData { Version = SaveVersion, StopIndex = state.StopIndex, StepIndex = state.StepIndex, MaxReachedStopIndex = state.MaxReachedStopIndex, AwaitingContinue = state.AwaitingContinue, Complete = state.Complete }; }
    public void Reset() { state = new AdventureSaveData(); }
    void Restore(AdventureSaveData save) {
      Reset(); if (save == null || save.Version != SaveVersion) return;
      int maxStop = AdventureContent.Stops.Length - 1;
      state.MaxReachedStopIndex = Clamp(save.MaxReachedStopIndex, 0, maxStop);
      state.StopIndex = Clamp(save.StopIndex, 0, state.MaxReachedStopIndex);
      // A save whose StopIndex was clamped (for example stop 5 when the furthest reached is 3) is
      // not valid, so it resumes at step 0 with both flags false.
      bool valid = save.StopIndex == state.StopIndex && save.StepIndex >= 0 && save.StepIndex < CurrentStop.Steps.Length;
      state.StepIndex = valid ? save.StepIndex : 0;
      // Completion survives a restore only when the position is on the final step of the final
      // stop.
      state.Complete = valid && save.Complete && state.StopIndex == maxStop && state.StepIndex == CurrentStop.Steps.Length - 1;
      state.AwaitingContinue = valid && !state.Complete && save.AwaitingContinue;
    }
    static int Clamp(int value, int minimum, int maximum) { return Math.Max(minimum, Math.Min(maximum, value)); }
  }
}
