/*
 * Plays the Northbound voyage scene end to end through the same test host, then tests
 * AdventureProgress's rules on bare instances. Open starts a run, waits out the splash and by
 * default begins a new journey; opening again with keepPrefs restarts over the saved journey and
 * settings. Act reads the progress's current step to pick both the object to click and how long to
 * wait for its moment. Progress is read from the live VoyageGame. The menu, journey, crew,
 * journal, settings, save and audio tests all check the screen text or the output log.
 */
using System.IO;
using System.Linq;
using EvriVel.Branding;
using LordaTix.Voyage;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static LordaTix.Tests.TestHost;

namespace LordaTix.Tests
{
    /// <summary>Wena-Tera's jobs (15-21) as the player runs them from the Northbound scene, then AdventureProgress's rules.</summary>
    public class VoyageJobsTests
    {
        static string Text() => Host.ScreenText();
        /// <summary>
        /// Keyboard navigation is checked by the name of the object that holds EventSystem focus.
        /// </summary>
        static string Selected() => EventSystem.current.currentSelectedGameObject.name;
        static AdventureProgress Progress => Object.FindAnyObjectByType<VoyageGame>().Progress;

        /// <summary>Opens Northbound after the splash; a fresh run starts a new journey from the main menu.</summary>
        static StringWriter Open(bool keepPrefs = false, bool newJourney = true)
        {
            StringWriter output = TestHost.Start("Northbound", keepPrefs);
            // 2.5 s outlasts the splash, which SplashTests times at 2 s, so the menu can take
            // input.
            Host.Wait(2.5f);
            // Pass newJourney false to stay on the main menu.
            if (newJourney) Click("New journey");
            return output;
        }

        /// <summary>Taps the glowing target of the current step and waits out its action, until its moment shows.</summary>
        static void Act()
        {
            AdventureStep step = Progress.CurrentStep;
            // Each step's target is clicked through its object named "World " plus the target.
            Click("World " + step.Target);
            // The wait depends on the action: 0.6 s for Talk, 1.4 s for Gather, and 3.4 s for any
            // other action.
            Host.Wait(step.Action == AdventureAction.Talk ? .6f : step.Action == AdventureAction.Gather ? 1.4f : 3.4f);
        }

        [Fact]
        public void Job15_MainMenuChoicesAndKeyboard()
        {
            Open(newJourney: false);
            string menu = Text();
            foreach (string choice in new[] { "New journey", "How to play", "Settings", "Credits", "Quit game" }) Assert.Contains($"button {choice} ", menu);
            // Without a save there is no Continue choice, and focus starts on New journey.
            Assert.DoesNotContain("Continue journey", menu);
            Assert.Equal("New journey", Selected());
            // Tab and Shift+Tab move focus forward and back through the menu.
            Host.KeyPress(KeyCode.Tab); Assert.Equal("How to play", Selected());
            Host.KeyPress(KeyCode.Tab, shift: true); Assert.Equal("New journey", Selected());
            Host.KeyPress(KeyCode.DownArrow); Host.KeyPress(KeyCode.RightArrow); Assert.Equal("Settings", Selected());
            // Left moves focus off Settings, and Enter opens the focused choice, whose page shows
            // "Follow the glow.".
            Host.KeyPress(KeyCode.LeftArrow); Host.KeyPress(KeyCode.Return);
            Assert.Contains("Follow the glow.", Text());
            Host.KeyPress(KeyCode.Escape); Assert.Contains("button Credits ", Text());
            Click("Credits"); Assert.Contains("Made for our language class", Text());
            Host.KeyPress(KeyCode.Escape); Host.KeyPress(KeyCode.Return);   // Esc back to the menu, Enter on New journey
            Assert.Contains("Check the provisions.", Text());

            // New journey above left a save, so this restart over the same prefs offers Continue,
            // and New journey asks for confirmation.
            StringWriter output = Open(keepPrefs: true, newJourney: false); // over a save: Continue first, New asks
            Assert.Contains("Continue journey", Text());
            Click("New journey"); Assert.Contains("Start a new journey?", Text());
            // Cancel keeps the save and returns to the menu that reports where it was saved.
            Click("Cancel"); Assert.Contains("Saved at Pikes Peak", Text());
            // Quit sets the host's QuitRequested flag and writes "Quit" to the log.
            Click("Quit game"); Assert.True(Host.QuitRequested);
            Assert.Contains("Quit", output.ToString());
        }

        [Fact]
        public void Job16_TheJourneyRunsEveryStepAndStopToTheEnding()
        {
            Open();
            // Walks every stop and step that AdventureContent defines, so the test follows the
            // content as it changes.
            foreach (AdventureStop stop in AdventureContent.Stops)
            {
                Assert.Contains(stop.Location.ToUpperInvariant(), Text());
                foreach (AdventureStep step in stop.Steps)
                {
                    Assert.Contains(step.Prompt, Text());
                    Act();
                    string moment = Text();
                    // The moment's See words button shows the sentence's IPA without its slashes.
                    Assert.Contains($"button See words \"{step.Sentence.Ipa.Trim('/')}\"", moment);
                    Assert.Contains("button Listen ", moment); Assert.Contains("button Meaning ", moment);
                    Click("Continue →");
                }
            }
            Assert.Contains("Journey complete · Alaska", Text());
            Assert.Contains("button New journey ", Text());
            Assert.True(Progress.Complete);
        }

        [Fact]
        public void Job17_TappingTheWaterSteersAndCrewShowTheirLines()
        {
            StringWriter output = Open();
            VoyageLandscape landscape = Object.FindAnyObjectByType<VoyageLandscape>();
            Vector2 alex = Host.ScreenCentre(Host.FindOnScreen("Crew interaction Alex"));
            // Waits 2 s for the boat to finish sailing before its position is read.
            Host.Tap(1000, 300);                                        // open water: sails right, held to x .70
            Host.Wait(2f);
            // Once the boat has moved, the crew's button has shifted more than 400 pixels to the
            // right.
            Assert.Equal(.70f, landscape.BoatPosition.x, 3);
            Assert.True(Host.ScreenCentre(Host.FindOnScreen("Crew interaction Alex")).x > alex.x + 400);
            Host.Tap(1000, 60);                                         // the shore below the water: no move
            Host.Wait(2f);
            Assert.Equal(.70f, landscape.BoatPosition.x, 3);

            // The log is cleared so only the sounds from the crew click are checked.
            output.GetStringBuilder().Clear();
            Click("Crew interaction Alex");                             // Alex's line at this stop, a peek
            Host.Wait(2f);
            Assert.Contains("button See words \"bəgz big\"", Text());
            Assert.Contains("audio play leave-camp-character", output.ToString());
            // A crew peek plays only the character's line, with no narrator.
            Assert.DoesNotContain("narrator", output.ToString());
            Click("Back");
            Assert.Contains("Check the provisions.", Text());
            // The peek does not complete the current step, so Back returns to its prompt and
            // nothing is left waiting for Continue.
            Assert.False(Progress.AwaitingContinue);
        }

        [Fact]
        public void Job18_MeaningWordsAndRouteJournals()
        {
            Open();
            // Completes the first step, then opens the Meaning page of its moment.
            Act();
            Click("Meaning");
            string meaning = Text();
            Assert.Contains("Wena-Tera · Meaning", meaning);
            Assert.Contains("food rot", meaning);
            Assert.Contains("button Hear Alfredo ", meaning);
            Click("Close");
            Click("Continue →"); Act(); Click("Continue →"); Act(); Click("Continue →");   // on to the foothills
            Click("Words");
            Assert.Contains("Words for the way", Text());
            Assert.Contains("\"/funi/\"", Text());
            ScrollRect scroll = Object.FindAnyObjectByType<ScrollRect>();
            // PageDown scrolls the list to half way, and PageUp returns it to the top at 1.
            Host.KeyPress(KeyCode.PageDown); Assert.Equal(.5f, scroll.verticalNormalizedPosition, 3);
            Host.KeyPress(KeyCode.PageUp); Assert.Equal(1f, scroll.verticalNormalizedPosition, 3);
            Host.KeyPress(KeyCode.Escape);
            Assert.DoesNotContain("Words for the way", Text());
            Click("Route");
            string route = Text();
            Assert.Contains("\"02   Flooded foothills   ·   HERE\"", route);
            // Stop 03 is not reached yet, so its route entry is disabled.
            Assert.EndsWith("[disabled]", route.Split('\n').First(l => l.Contains("03   ")));
            // Revisiting stop 01 restarts that stop at its first step; the furthest stop reached
            // stays at index 1.
            Click("01   Pikes Peak   ·   REVISIT");
            Assert.Contains("PIKES PEAK", Text());
            Assert.Contains("Check the provisions.", Text());
            Assert.Equal(1, Progress.MaxReachedStopIndex);
        }

        [Fact]
        public void Job19_SettingsChangeAndAreKept()
        {
            Open(newJourney: false);
            Click("Settings");
            Assert.Contains("\"Sound: On\"", Text());
            Assert.Contains("Voice volume  85%", Text());
            // "−" is the minus sign character, not a hyphen; 85% steps down to 80%.
            Click("−");
            Assert.Contains("Voice volume  80%", Text());                // snapped to tenths
            // Turns sound off, raises voice volume to 90%, and turns fullscreen off.
            Click("Sound"); Click("+"); Click("Fullscreen"); Host.Step();
            string settings = Text();
            Assert.Contains("\"Sound: Off\"", settings);
            Assert.Contains("\"Sound off\"", settings);
            Assert.Contains("Voice volume  90%", settings);
            Assert.Contains("Use fullscreen", settings);
            Assert.False(UnityEngine.Screen.fullScreen);

            // Reopening on the same prefs must show all three changes kept.
            Open(keepPrefs: true, newJourney: false);
            Click("Settings");
            settings = Text();
            Assert.Contains("\"Sound: Off\"", settings);
            Assert.Contains("Voice volume  90%", settings);
            Assert.Contains("Use fullscreen", settings);
            // Turning both switches back on restores fullscreen.
            Click("Sound"); Click("Fullscreen"); Host.Step();
            Assert.True(UnityEngine.Screen.fullScreen);
        }

        [Fact]
        public void Job20_ProgressIsKeptAcrossRunsWithPauseMenuAndSaveAndQuit()
        {
            Open();
            // Finishing and continuing the first step saves the journey at stop 0, step 1.
            Act(); Click("Continue →");
            Open(keepPrefs: true, newJourney: false);
            Assert.Contains("Saved at Pikes Peak", Text());
            Click("Continue journey");
            Assert.Contains("Stow the safe food.", Text());
            Act();                                                      // mid-moment: the line is saved waiting
            // A restart in the middle of a moment reopens that moment, not the step's prompt.
            StringWriter output = Open(keepPrefs: true, newJourney: false);
            Click("Continue journey");
            Assert.Contains("button See words \"lifuni\"", Text());
            // Esc opens and closes the pause menu in turn.
            Host.KeyPress(KeyCode.Escape); Assert.Contains("Journey paused", Text());
            Host.KeyPress(KeyCode.Escape); Assert.DoesNotContain("Journey paused", Text());
            Click("Menu");
            Click("Save and quit");
            Assert.True(Host.QuitRequested);
            Assert.Contains("Quit", output.ToString());
        }

        [Fact]
        public void Job21_CharacterThenNarratorSpeakAfterTheSplash()
        {
            StringWriter output = TestHost.Start("Northbound");
            // Five frames is far short of the splash, which is still running during the wait that
            // follows.
            Host.Step(5);
            Click("New journey");
            Click("World Food");
            Host.Wait(1f);
            Assert.False(EvriVelOfficialSplash.HasFinished);
            // Nothing plays while the splash is up.
            Assert.DoesNotContain("audio play", output.ToString());
            Host.Wait(3f);
            string[] plays = output.ToString().Split('\n').Where(l => l.StartsWith("audio play")).ToArray();
            // Once the splash is over, exactly two sounds have played: the character first, then
            // the narrator.
            Assert.Equal(2, plays.Length);
            Assert.StartsWith("audio play camp-talk-character", plays[0]);
            Assert.StartsWith("audio play camp-talk-narrator", plays[1]);
            // Clicking the "Sound on" button turns sound off; the log is cleared so that Listen
            // can be checked for silence.
            Click("Sound on");                                          // sound off silences Listen
            output.GetStringBuilder().Clear();
            Click("Listen"); Host.Wait(2f);
            Assert.DoesNotContain("audio play", output.ToString());
        }

        // --- AdventureProgress's rules ---------------------------------------

        [Fact]
        public void ContinueNeedsTheCurrentTargetOnceThenAdvancesStepsStopsAndCompletes()
        {
            var p = new AdventureProgress();
            // Continue fails until the current target has been used; a wrong target is rejected.
            Assert.False(p.Continue());
            Assert.False(p.TryInteract(AdventureTarget.Water));
            Assert.True(p.TryInteract(AdventureTarget.Food));
            // A second interaction while waiting for Continue is rejected.
            Assert.False(p.TryInteract(AdventureTarget.Food));
            Assert.True(p.Continue());
            Assert.Equal((0, 1), (p.StopIndex, p.StepIndex));
            // Counts the first step, which was taken before the loop.
            int steps = 1;
            while (!p.Complete)
            {
                Assert.True(p.TryInteract(p.CurrentStep.Target));
                Assert.True(p.Continue());
                steps++;
                // Whenever a new stop begins, MaxReachedStopIndex must equal it.
                if (p.StepIndex == 0 && !p.Complete) Assert.Equal(p.StopIndex, p.MaxReachedStopIndex);
            }
            // The whole journey is 15 steps and ends on stop 4, step 2. Once it is complete, no
            // target is accepted any more.
            Assert.Equal(15, steps);
            Assert.Equal((4, 2, 4), (p.StopIndex, p.StepIndex, p.MaxReachedStopIndex));
            Assert.False(p.TryInteract(p.CurrentStep.Target));
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(2, false)]
        public void StartStopOnlyReachedStopsAndClearsPendingState(int stop, bool allowed)
        {
            // The save sits at stop 1, step 2, waiting for Continue, with stop 1 the furthest
            // reached.
            var p = new AdventureProgress(new AdventureSaveData { StopIndex = 1, StepIndex = 2, MaxReachedStopIndex = 1, AwaitingContinue = true });
            Assert.Equal(allowed, p.StartStop(stop));
            // Starting an allowed stop moves to its step 0 and drops the waiting state; a refused
            // stop leaves everything as it was. Neither case changes the furthest stop reached.
            Assert.Equal(allowed ? (stop, 0, false) : (1, 2, true), (p.StopIndex, p.StepIndex, p.AwaitingContinue));
            Assert.Equal(1, p.MaxReachedStopIndex);
        }

        [Theory]
        [InlineData(2, 2, 1, 3, true, false, 2, 1, 3, true, false)]    // a good save is kept
        [InlineData(1, 2, 1, 3, true, false, 0, 0, 0, false, false)]   // another version: fresh start
        [InlineData(2, 3, 2, 1, true, false, 1, 0, 1, false, false)]   // stop past the furthest reached
        [InlineData(2, 9, 0, 9, false, false, 4, 0, 4, false, false)]  // furthest stop past the end
        [InlineData(2, 0, 7, 0, true, false, 0, 0, 0, false, false)]   // step out of range
        [InlineData(2, 4, 2, 4, true, true, 4, 2, 4, false, true)]     // complete on the last step never waits
        [InlineData(2, 4, 1, 4, false, true, 4, 1, 4, false, false)]   // complete elsewhere is dropped
        public void RestoreClampsASave(int version, int stop, int step, int max, bool awaiting, bool complete,
            int wantStop, int wantStep, int wantMax, bool wantAwaiting, bool wantComplete)
        {
            // Each row gives a saved version, stop, step, furthest stop, waiting flag and complete
            // flag, followed by the values expected after restoring. For example, stop 3 with a
            // furthest stop of 1 restores as stop 1, step 0.
            var p = new AdventureProgress(new AdventureSaveData { Version = version, StopIndex = stop, StepIndex = step, MaxReachedStopIndex = max, AwaitingContinue = awaiting, Complete = complete });
            Assert.Equal((wantStop, wantStep, wantMax, wantAwaiting, wantComplete), (p.StopIndex, p.StepIndex, p.MaxReachedStopIndex, p.AwaitingContinue, p.Complete));
        }
    }
}
