/*
 * Runs the game's numbered jobs end to end through the test host. Each test starts a fresh run in
 * a scene and acts the way the player would, by tapping screen points or clicking named objects.
 * It then checks three things: the rendered screen text, the log written to the StringWriter that
 * Start returns, and the manager's own state. Board cells become screen points through the board
 * view's CellToWorld and the main camera. Several tests seed tiles directly with Board.Place,
 * which costs no turn, to build a clear, an overheat or a deadlock. Restarts with keepPrefs check
 * what survives into the next run.
 */
using System.IO;
using LordaTix.Core;
using LordaTix.Cosmetics;
using LordaTix.Data;
using LordaTix.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static LordaTix.Tests.TestHost;

namespace LordaTix.Tests
{
    /// <summary>LordaTix jobs 1-14, each run from its start through the player's scene table and the host's input.</summary>
    public class LordaTixJobsTests
    {
        /// <summary>
        /// Looked up on every access rather than cached, so after each Start these helpers see the
        /// objects of the new run.
        /// </summary>
        static LordaTixManager Mgr => Object.FindAnyObjectByType<LordaTixManager>();
        static HeatTileBoardView Board => Object.FindAnyObjectByType<HeatTileBoardView>();
        static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// A plain substring test over the whole screen dump, so a short text such as "PAUSED" also
        /// matches inside any longer line.
        /// </summary>
        static bool Shows(string text) => Host.ScreenText().Contains(text);

        /// <summary>Opens the gameplay scene with the tutorial dismissed by Esc.</summary>
        static StringWriter Play()
        {
            // A fresh run has no prefs, so the tutorial opens (see Job08); Esc is pressed only
            // when it is active, and the half-second wait lets it close before any tap.
            StringWriter output = TestHost.Start(SceneNames.Gameplay);
            if (LordaTixTutorialOverlay.IsActive) Host.KeyPress(KeyCode.Escape);
            Host.Wait(0.5f);
            return output;
        }

        /// <summary>
        /// Cell indices go to world space through the board view, then to screen pixels through the
        /// main camera; every tap, drag and layout check uses this mapping.
        /// </summary>
        static Vector2 CellPoint(int x, int y) => Camera.main.WorldToScreenPoint(Board.CellToWorld(x, y));

        static void TapCell(int x, int y) { Vector2 p = CellPoint(x, y); Host.Tap(p.x, p.y); }

        /// <summary>Taps the pending tile onto the first cell where it is legal.</summary>
        static void PlaceAnywhere()
        {
            // Scans rows from y 0 and columns from x 0, so the first legal cell in that order is
            // tapped. When no cell is legal it throws, so callers such as Job04's loop fail
            // instead of spinning.
            int heat = Mgr.Pending.heat;
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 5; x++)
                    if (Mgr.Board.CanPlace(heat, x, y)) { TapCell(x, y); return; }
            // Failing here means the ± heat rule left the pending tile nowhere to go, which a test
            // using this helper did not expect.
            throw new Xunit.Sdk.XunitException("no legal cell for heat " + heat);
        }

        /// <summary>Sets up three tiles of the pending heat in a row at y, so a tap on (3, y) clears four.</summary>
        static void SetUpClear(int y)
        {
            // The three tiles go in straight through Board.Place without using a turn, and a
            // rejected placement fails the setup at once; the test's own tap on (3, y) then places
            // the pending tile as the fourth.
            for (int x = 0; x < 3; x++) Assert.True(Mgr.Board.Place(new HeatTile(Mgr.Pending.heat), x, y));
        }

        [Fact]
        public void Job01_BootShowsTheSplashCountsLaunchesAndGoesHome()
        {
            // The splash text must show before any time passes; at 0.5 s the scene is still Boot,
            // and by 4.5 s it has moved to Home.
            TestHost.Start(SceneNames.Boot);
            Assert.Contains("EvriVel Splash", Host.ScreenText());
            Host.Wait(0.5f);
            Assert.Equal(SceneNames.Boot, Scene);
            Host.Wait(4f);
            Assert.Equal(SceneNames.Home, Scene);
            Assert.DoesNotContain("EvriVel Splash", Host.ScreenText());
            // A fresh prefs file counts this as the first launch.
            Assert.Equal(1, LordaTixSettings.LaunchCount);

            // keepPrefs reuses the same prefs file, so the second boot reads the stored count and
            // raises it to 2.
            TestHost.Start(SceneNames.Boot, keepPrefs: true);
            Host.Wait(5f);
            Assert.Equal(2, LordaTixSettings.LaunchCount);
        }

        [Fact]
        public void Job02_HomePlayOpensGameplayAndMoreGamesItsUrl()
        {
            StringWriter output = TestHost.Start(SceneNames.Home);
            Assert.True(Shows("PLAY") && Shows("MORE GAMES"));
            // Opening a link is checked only through the OpenURL line it writes to the run's
            // output.
            Click("More Games");
            Assert.Contains("OpenURL https://more-games.example/", output.ToString());
            Click("Play");
            // One frame lets the scene load take effect before the active scene is read.
            Host.Step();
            Assert.Equal(SceneNames.Gameplay, Scene);
            Assert.Contains("audio oneshot DM-CGS-01 on OneShotSfx", output.ToString());
        }

        [Fact]
        public void Job03_HomeSettingsPanelTogglesSfxOpensLinksAndCloses()
        {
            StringWriter output = TestHost.Start(SceneNames.Home);
            // The settings panel starts hidden, which the absence of its privacy-link text shows.
            Assert.False(Shows("PRIVACY POLICY"));
            Click("Gear");
            // The two spaces in "SFX  ON" are part of the label, so the spacing must match
            // exactly.
            Assert.True(Shows("SFX  ON"));
            Click("SFX");
            Assert.True(Shows("SFX  OFF"));
            Assert.False(LordaTixSettings.SfxOn);
            foreach (string name in new[] { "Privacy", "Terms", "Contact" }) Click(name);
            string log = output.ToString();
            foreach (string url in new[] { HomeSettingsPanel.PrivacyUrl, HomeSettingsPanel.TermsUrl, HomeSettingsPanel.ContactUrl })
                Assert.Contains("OpenURL " + url, log);
            Click("Close");
            Assert.False(Shows("PRIVACY POLICY"));
            Click("Gear");
            // Esc closes the panel just as the Close button does.
            Host.KeyPress(KeyCode.Escape);
            Host.Step();
            Assert.False(Shows("PRIVACY POLICY"));

            // The SFX switch is stored in prefs, so after a restart on the same prefs it still
            // reads OFF.
            TestHost.Start(SceneNames.Home, keepPrefs: true);
            Click("Gear");
            Assert.True(Shows("SFX  OFF"));
        }

        [Fact]
        public void Job04_TilesArePlacedByDragOrTapWithGhostAndRules()
        {
            Play();
            int heat = Mgr.Pending.heat;
            Vector2 rack = Host.ScreenCentre(Host.FindOnScreen("ActiveFill"));
            // The tile for the pending heat sits centred horizontally on the rack's fill, matched
            // to 0 decimal places.
            Assert.Equal(Host.ScreenCentre(Host.FindOnScreen("Tile_" + heat)).x, rack.x, 0);
            Vector2 slot = Camera.main.WorldToScreenPoint(Object.FindAnyObjectByType<PendingTileView>().WorldPosition);
            // The doubled braces escape the interpolation, leaving a format string label "{0}" at
            // (x, y) that is filled with a heat below and again after the pending tile changes.
            string shown = $"label \"{{0}}\" at ({slot.x:0}, {slot.y:0})";
            Assert.Contains(string.Format(shown, heat), Host.ScreenText());
            // The pending slot lies below row 0 on screen.
            Assert.True(slot.y < CellPoint(0, 0).y);

            // Drags from (0, 0) to (2, 2) with a frame after each pointer event, so the ghost can
            // be read mid-drag.
            Vector2 from = CellPoint(0, 0), to = CellPoint(2, 2);
            Host.PointerDown(from);
            Host.Step();
            Host.PointerMove(to);
            Host.Step();
            string dragging = Host.ScreenText();
            Host.PointerUp(to);
            Host.Step();
            // While dragging, the ghost follows the pointer. Once released, the ghost is gone and
            // the tile lands on the release cell, not on the cell where the drag began.
            Assert.Contains($"sprite GhostTile at ({to.x:0}, {to.y:0})", dragging);
            Assert.DoesNotContain("sprite GhostTile", Host.ScreenText());
            Assert.Equal(heat, Mgr.Board.At(2, 2).heat);
            Assert.Null(Mgr.Board.At(0, 0));

            // A tap on the occupied cell (2, 2) must leave the turn count unchanged.
            int turn = Mgr.Turn;
            TapCell(2, 2);
            Assert.Equal(turn, Mgr.Turn);

            int pending = Mgr.Pending.heat;
            // Puts a tile two heats away from the pending one at (4, 4), staying inside 1..5: a
            // pending 3 gives 5, and a pending 4 gives 2. That makes the neighbouring cell (4, 3)
            // break the ± 1 rule.
            Assert.True(Mgr.Board.Place(new HeatTile(pending <= 3 ? pending + 2 : pending - 2), 4, 4));
            TapCell(4, 3);
            Assert.Equal(turn, Mgr.Turn);
            Assert.Null(Mgr.Board.At(4, 3));
            // (0, 0) has no neighbours yet, so it is legal and the turn advances by one.
            TapCell(0, 0);
            Assert.Equal(turn + 1, Mgr.Turn);
            while (Mgr.Pending.heat == heat) PlaceAnywhere();
            // Once the pending heat changes, the same label slot shows the new value.
            Assert.Contains(string.Format(shown, Mgr.Pending.heat), Host.ScreenText());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DragsStartingOnTheHudOrEndingOffTheBoardPlaceNothing(bool fromHud)
        {
            Play();
            Vector2 gear = Host.ScreenCentre(Host.FindOnScreen("GearButton")), cell = CellPoint(2, 2);
            // With fromHud the drag starts on the gear and ends on a cell; otherwise it starts on
            // a cell and ends at screen y 40, off the board. Neither case may place a tile or use
            // a turn.
            Host.Drag(fromHud ? gear : cell, fromHud ? cell : new Vector2(cell.x, 40f));
            Assert.Equal(0, Mgr.Turn);
            Assert.Null(Mgr.Board.At(2, 2));
        }

        [Fact]
        public void Job05_AClearScoresHeatsNeighboursAndShowsFeedback()
        {
            Play();
            // near is one heat above the pending tile, or 4 when the pending heat is 5, so it
            // always stays within 1..5.
            int heat = Mgr.Pending.heat, near = heat == 5 ? 4 : heat + 1;
            SetUpClear(0);
            // The neighbour sits at (0, 1), directly under the row that the tap clears.
            Assert.True(Mgr.Board.Place(new HeatTile(near), 0, 1));
            TapCell(3, 0);
            Assert.Null(Mgr.Board.At(0, 0));
            // After the clear the neighbour's heat must have risen, unless near was already 5, the
            // top heat.
            Assert.True(Mgr.Board.At(0, 1).heat > near || near == 5);
            int score = Mgr.Score;
            Assert.True(score > 0);
            // The feedback appears two frames after the clear; the "+score" popup appears only
            // after a further half second.
            Host.Step(2);
            Assert.True(Shows("CLEAR 4"));
            Assert.True(Shows("NEW BEST!"));
            Assert.True(Shows($"BEST  {score:N0}"));
            Host.Wait(0.5f);
            Assert.True(Shows($"+{score:N0}"));

            // A second clear straight after the first raises the streak multiplier to 1.15,
            // matched to 3 decimals, and the HUD shows it as x1.15.
            SetUpClear(3);
            TapCell(3, 3);
            Assert.Equal(1.15f, Mgr.CurrentStreakMultiplier, 3);
            Host.Step();
            Assert.True(Shows("x1.15"));
        }

        [Fact]
        public void Job06_HeatRisesEveryTenPlacements()
        {
            Play();
            int ramps = 0;
            // Counts each OnHeatRamp event fired during the ten placements.
            Mgr.OnHeatRamp += () => ramps++;
            // After nine placements no ramp has fired and one turn is left; the tenth fires the
            // ramp and resets the countdown to 10.
            for (int i = 0; i < 9; i++) PlaceAnywhere();
            Assert.Equal(0, ramps);
            Assert.Equal(1, Mgr.TurnsUntilHeatUp);
            PlaceAnywhere();
            Assert.Equal(1, ramps);
            Assert.Equal(10, Mgr.TurnsUntilHeatUp);
        }

        [Fact]
        public void Job07_OverheatEndsTheRunWithItsOverlayAndRetryStartsANewOne()
        {
            Play();
            // Eight heat-5 tiles in groups under four, away from row 4 where the player places.
            foreach (var (x, y) in new[] { (0, 0), (1, 0), (0, 1), (3, 0), (4, 0), (4, 1), (2, 1), (2, 2) })
                Assert.True(Mgr.Board.Place(new HeatTile(5), x, y));
            // The three taps in row 4 move the run from the warning, to the danger message, to the
            // end of the run.
            TapCell(0, 4);
            Assert.True(Shows("HEAT-5 WARNING"));
            TapCell(2, 4);
            Assert.True(Shows("HEAT-5 DANGER"));
            TapCell(4, 4);
            Assert.True(Mgr.RunOver);
            Host.Step();
            Assert.True(Shows("OVERHEATED!") && Shows("Too many heat-5 tiles."));
            // Esc while the overheat overlay is up must not open the pause menu.
            Host.KeyPress(KeyCode.Escape);
            Host.Step();
            Assert.False(Shows("PAUSED"));
            // Retry starts a new run in place: RunOver clears and the overlay goes away.
            Click("Retry");
            Host.Step();
            Assert.False(Mgr.RunOver);
            Assert.False(Shows("OVERHEATED!"));
        }

        [Fact]
        public void Job07_NoLegalPlacementEndsTheRunAndKeepsTheBest()
        {
            Play();
            // A clear first gives the run a positive score, so there is a best worth keeping.
            SetUpClear(0);
            TapCell(3, 0);
            int score = Mgr.Score, heat = Mgr.Pending.heat, other = heat == 5 ? 4 : heat + 1;
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 5; x++)
                    if ((x, y) != (4, 4) && Mgr.Board.IsEmpty(x, y))
                        Assert.True(Mgr.Board.Place(new HeatTile((x + y) % 2 == 1 ? heat : other), x, y));
            TapCell(4, 4);
            Assert.True(Mgr.RunOver);
            Host.Step();
            Assert.True(Shows("NO MOVES!") && Shows("No tile fits the +/-1 heat rule any more."));
            // The final score is shown with thousands separators.
            Assert.True(Shows(score.ToString("N0")));
            Click("Home");
            Host.Step();
            Assert.Equal(SceneNames.Home, Scene);
            // Going Home has stored the run's score as the persisted best.
            Assert.Equal(score, LordaTixMuseum.GetPersistedBestScore());

            TestHost.Start(SceneNames.Gameplay, keepPrefs: true);
            Host.Step();
            // This check relies on a single four-tile clear scoring at least 100, which earns the
            // sticker.
            Assert.True(score >= 100 && Object.FindAnyObjectByType<LordaTixMuseum>().HasSticker("score_100"));
            Assert.True(Shows($"BEST  {score:N0}"));
        }

        [Fact]
        public void Job08_TutorialRunsOnTheFirstRunIsRememberedAndReopens()
        {
            TestHost.Start(SceneNames.Gameplay);
            Host.Step();
            for (int stage = 1; stage <= 5; stage++)
            {
                Assert.True(Shows($"{stage} OF 5"), "stage " + stage);
                // Each tap at the fixed point (540, 200) moves the tutorial on by one stage, with
                // 0.3 s left for its transition.
                Host.Tap(540, 200);
                Host.Wait(0.3f);
            }
            Assert.False(LordaTixTutorialOverlay.IsActive);
            Assert.True(LordaTixTutorialOverlay.HasBeenShown);

            // The shown flag is kept in prefs, so a second run on the same prefs skips the
            // tutorial until it is reopened from the gear menu.
            TestHost.Start(SceneNames.Gameplay, keepPrefs: true);
            Host.Wait(0.3f);
            Assert.False(LordaTixTutorialOverlay.IsActive);
            Click("GearButton");
            Click("Tutorial");
            Assert.True(Shows("1 OF 5"));
            Host.KeyPress(KeyCode.Escape);
            Host.Wait(0.5f);
            Assert.False(LordaTixTutorialOverlay.IsActive);
            Assert.False(Shows("1 OF 5"));
        }

        [Fact]
        public void Job09_SettingsPopupPausesAndOffersItsActions()
        {
            Play();
            Assert.False(Shows("PAUSED"));
            // Esc opens and closes the pause popup in turn.
            Host.KeyPress(KeyCode.Escape);
            Host.Step();
            Assert.True(Shows("PAUSED"));
            Host.KeyPress(KeyCode.Escape);
            Host.Step();
            Assert.False(Shows("PAUSED"));
            Click("GearButton");
            // Opening the popup sets timeScale to 0, and Resume restores 1; the placement that
            // follows proves input works again.
            Assert.Equal(0f, Time.timeScale);
            Click("Resume");
            Assert.False(Shows("PAUSED"));
            Assert.Equal(1f, Time.timeScale);
            PlaceAnywhere();

            Click("GearButton");
            Click("Sfx");
            Click("Music");
            Click("MoveHints");
            Assert.True(Shows("SFX: OFF") && Shows("MUSIC: OFF") && Shows("MOVE HINTS: OFF"));
            // All three switches write through to LordaTixSettings, not only to their labels.
            Assert.False(LordaTixSettings.SfxOn || LordaTixSettings.MusicOn || LordaTixSettings.AlwaysShowPlacementGuides);
            Click("Restart");
            Assert.False(Shows("PAUSED"));
            // Restart begins a new run, so the turn count returns to 0.
            Assert.Equal(0, Mgr.Turn);
            Click("GearButton");
            Click("Home");
            Host.Step();
            Assert.Equal(SceneNames.Home, Scene);
        }

        [Fact]
        public void Job10_MusicLoopsAndDucksAndTheSwitchesSilenceSounds()
        {
            StringWriter output = Play();
            var audio = Object.FindAnyObjectByType<AudioManager>();
            // The music is started as a loop as soon as the gameplay scene opens.
            Assert.Contains("audio play Ivory_Clockwork on AudioManager (loop", output.ToString());
            PlaceAnywhere();
            Assert.Contains("audio oneshot DM-CGS-31 on AudioManager", output.ToString());
            SetUpClear(4);
            TapCell(3, 4);
            // Three frames after the clear, its sound has played and the music is ducked below
            // 0.29. By 2 s later it is back at MusicBedVolume, matched to 2 decimals.
            Host.Step(3);
            Assert.Contains("audio oneshot DM-CGS-33 on AudioManager", output.ToString());
            Assert.True(audio.MusicSource.volume < 0.29f);
            Host.Wait(2f);
            Assert.Equal(AudioManager.MusicBedVolume, audio.MusicSource.volume, 2);

            Click("GearButton");
            // The gear's click sound must be the last line of the log.
            Assert.EndsWith("audio oneshot DM-CGS-01 on AudioManager (volume 0.36)", output.ToString().TrimEnd());
            Click("Sfx");
            Click("Music");
            // Turning music off pauses the track rather than only muting it.
            Assert.Contains("audio pause Ivory_Clockwork on AudioManager", output.ToString());
            Click("Resume");
            // The log's line count is taken before the placement; with SFX off the placement must
            // add no line.
            int sounds = output.ToString().Split('\n').Length;
            PlaceAnywhere();
            Assert.Equal(sounds, output.ToString().Split('\n').Length);
        }

        [Theory]
        [InlineData(1170, 2532, 0, 102, 1170, 2362)]
        [InlineData(2048, 2732, 0, 40, 2048, 2652)]
        public void Job11_BoardAndHudFitPhoneAndTabletScreens(int w, int h, int sx, int sy, int sw, int sh)
        {
            Play();
            // Sets a phone or tablet screen at 320 dpi and its safe area, then steps three frames
            // so the layout can adapt.
            Host.SetScreen(w, h, 320f);
            Host.SetSafeArea(new Rect(sx, sy, sw, sh));
            Host.Step(3);
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that
            // order, so index 0 gives the bottom edge and index 1 the top edge.
            var rack = new Vector3[4];
            ((RectTransform)Host.FindOnScreen("TilePicker").transform).GetWorldCorners(rack);
            var score = new Vector3[4];
            ((RectTransform)Host.FindOnScreen("ScoreBlock").transform).GetWorldCorners(score);
            Vector2 low = CellPoint(0, 0), high = CellPoint(4, 4);
            // The centres of cells 0 and 4 are four cells apart, so an eighth of that span is half
            // a cell. For example, centres at 100 and 900 give half = 100, and the board's outer
            // edges at 0 and 1000.
            float half = (high.x - low.x) / 8f;
            // The board must fit inside the safe area horizontally; vertically it must sit above
            // the safe bottom and below the rack's bottom edge.
            Assert.True(low.x - half >= sx && high.x + half <= sx + sw, $"board x {low.x}..{high.x}");
            Assert.True(low.y - half >= sy && high.y + half <= rack[0].y, $"board y {low.y}..{high.y} under rack {rack[0].y}");
            // The board must be centred in the safe area to within 2 pixels.
            Assert.True(Mathf.Abs((low.x + high.x) / 2f - (sx + sw / 2f)) < 2f);
            // The rack must sit under the score block, and the score block must stay inside the
            // safe area, with 1 pixel of slack.
            Assert.True(rack[1].y <= score[0].y + 1f && score[1].y <= sy + sh + 1f && score[0].x >= sx);
            // The pending tile (its 0.95 cell at the tiles' 0.92 scale) shows whole between the safe area's bottom and the board's frame.
            float tile = 0.95f * 0.92f;
            // Moves from the pending tile's centre down by half its height to reach its bottom
            // edge.
            Vector3 pending = Object.FindAnyObjectByType<PendingTileView>().WorldPosition - new Vector3(0f, tile / 2f, 0f);
            Assert.True(Camera.main.WorldToScreenPoint(pending).y >= sy, $"pending tile bottom {pending.y}");
            Assert.True(pending.y + tile <= Board.transform.position.y - Board.OuterFrameHeight / 2f, $"pending tile top {pending.y}");
        }

        [Fact]
        public void Job12_CompanySplashWaitsThenGoesHome()
        {
            TestHost.Start(SceneNames.CompanySplash);
            // The company splash scene shows its text at once, stays for at least half a second,
            // and reaches Home by 4.5 s.
            Assert.True(Shows("EvriVel Splash"));
            Host.Wait(0.5f);
            Assert.Equal(SceneNames.CompanySplash, Scene);
            Host.Wait(4f);
            Assert.Equal(SceneNames.Home, Scene);
        }

        [Theory]
        [InlineData("Retry", SceneNames.Gameplay)]
        [InlineData("Home", SceneNames.Home)]
        public void Job13_ResultsCountUpScoreAndBestThenLeave(string button, string scene)
        {
            // A bare run with no scene lets the museum record a best of 5000 into prefs before the
            // results scene opens.
            TestHost.Bare();
            var museum = new GameObject("Museum").AddComponent<LordaTixMuseum>();
            museum.Initialize();
            museum.ReportScore(5000);
            // keepPrefs keeps that best for the results scene.
            TestHost.Start(SceneNames.Results, keepPrefs: true);
            // As the gameplay scene does: the score goes through the hook right before the scene loads.
            ResultsController.SetScore(1234);
            SceneManager.LoadScene(SceneNames.Results);
            Host.Wait(0.2f);
            // At 0.2 s the count-up has reached neither the final score nor the best; by 1.2 s
            // both are shown in full.
            Assert.False(Shows("\"1,234\"") || Shows("BEST: 5,000"));
            Host.Wait(1f);
            Assert.True(Shows("\"1,234\"") && Shows("BEST: 5,000"));
            Click(button);
            Host.Step();
            Assert.Equal(scene, Scene);
        }

        /// <summary>
        /// Builds a bare canvas whose scaler works from a 1080 × 1920 reference, so UI components
        /// can be tested on their own without a scene.
        /// </summary>
        static RectTransform BareCanvas()
        {
            TestHost.Bare();
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler));
            var scaler = canvas.GetComponent<UnityEngine.UI.CanvasScaler>();
            scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1080f, 1920f);
            return (RectTransform)canvas.transform;
        }

        [Fact]
        public void Job14_NextUnlockBannerFollowsTheWallet()
        {
            RectTransform canvas = BareCanvas();
            var museum = new GameObject("Museum").AddComponent<LordaTixMuseum>();
            museum.Initialize();
            var banner = new GameObject("Banner").AddComponent<NextUnlockBanner>();
            banner.Initialize(museum, canvas);
            Host.Step();
            // An empty wallet shows as 0 against the next unlock's price.
            Assert.True(Shows("\"0 / "));
            CoinWallet.Add(40);
            Host.Step(2);
            // A gain made while the banner is visible shows both the new total and a +40 popup.
            Assert.True(Shows("\"40 / ") && Shows("\"+40\""));
            // Coins earned while the banner is hidden show on its return, and not as a gain.
            banner.gameObject.SetActive(false);
            CoinWallet.Add(60);
            banner.gameObject.SetActive(true);
            Host.Step(2);
            Assert.True(Shows("\"100 / ") && !Shows("\"+"));
            // A very large balance is enough for any unlock, so the banner switches to its ready
            // text.
            CoinWallet.Add(1000000);
            Host.Step(2);
            Assert.True(Shows("READY TO UNLOCK!"));
        }

        [Fact]
        public void Job14_LogoPulseSwingsAroundItsScale()
        {
            RectTransform canvas = BareCanvas();
            var logo = new GameObject("Logo", typeof(RectTransform));
            logo.transform.SetParent(canvas, false);
            // The logo starts at scale 2, so the pulse is measured around 2 and not around 1.
            logo.transform.localScale = new Vector3(2f, 2f, 1f);
            logo.AddComponent<LogoPulse>();
            // min starts high and max starts low, so the first sample replaces both.
            float min = 9f, max = 0f;
            for (int i = 0; i < 90; i++)
            {
                Host.Step();
                min = Mathf.Min(min, logo.transform.localScale.x);
                max = Mathf.Max(max, logo.transform.localScale.x);
            }
            // Over 90 frames the scale swings between 1.9 and 2.1, which is 5% either side of the
            // starting scale.
            Assert.Equal(1.9f, min, 2);
            Assert.Equal(2.1f, max, 2);
        }

        [Fact]
        public void Job14_GameContainerBuilderKeepsContentInTheSafeAreaAboveTheBanner()
        {
            RectTransform canvas = BareCanvas();
            Host.SetSafeArea(new Rect(0f, 60f, 1080f, 1800f));
            var child = new GameObject("Content", typeof(RectTransform), typeof(SafeAreaPanel));
            child.transform.SetParent(canvas, false);
            // Adding the builder moves existing content under a new GameContainer. It also turns
            // off the child's own SafeAreaPanel, so the container alone applies the insets.
            canvas.gameObject.AddComponent<GameContainerBuilder>();
            var container = (RectTransform)canvas.Find("GameContainer");
            Assert.Same(container, child.transform.parent);
            Assert.False(child.GetComponent<SafeAreaPanel>().enabled);
            // The safe area starts 60 pixels up and ends at 1860, 60 below the top of 1920. The
            // bottom offset 260 is that 60 plus 200 of room kept for the banner, and the top
            // offset is −60.
            Assert.Equal(new Vector2(0f, 260f), container.offsetMin);
            Assert.Equal(new Vector2(0f, -60f), container.offsetMax);
            // The same safe area under a scaler that doubles the canvas scale halves the insets.
            canvas.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution = new Vector2(540f, 960f);
            Host.Step();
            // With the canvas scale doubled, the 60-pixel inset counts as 30 canvas units, so the
            // bottom offset is 200 + 30 = 230.
            Assert.Equal(new Vector2(0f, 230f), container.offsetMin);
            Host.SetSafeArea(new Rect(0f, 0f, 1080f, 1920f));
            Host.Step();
            // A full-screen safe area leaves only the 200 kept for the banner.
            Assert.Equal(new Vector2(0f, 200f), container.offsetMin);
        }
    }
}
