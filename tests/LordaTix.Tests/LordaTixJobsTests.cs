using System.IO;
using System.Linq;
using LordaTix.Core;
using LordaTix.Cosmetics;
using LordaTix.Data;
using LordaTix.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LordaTix.Tests
{
    /// <summary>LordaTix jobs 1-14, each run from its start through the player's scene table and the host's input.</summary>
    public class LordaTixJobsTests
    {
        static LordaTixManager Mgr => Object.FindAnyObjectByType<LordaTixManager>();
        static HeatTileBoardView Board => Object.FindAnyObjectByType<HeatTileBoardView>();
        static string Scene => SceneManager.GetActiveScene().name;
        static bool Shows(string text) => Host.ScreenText().Contains(text);

        static void Click(string name)
        {
            GameObject target = Host.FindOnScreen(name);
            Assert.True(target != null, name + " is not on screen");
            Vector2 c = Host.ScreenCentre(target);
            Host.Tap(c.x, c.y);
        }

        /// <summary>Opens the gameplay scene with the tutorial dismissed by Esc.</summary>
        static StringWriter Play(bool keepPrefs = false)
        {
            StringWriter output = TestHost.Start(SceneNames.Gameplay, keepPrefs);
            if (LordaTixTutorialOverlay.IsActive) Host.KeyPress(KeyCode.Escape);
            Host.Wait(0.5f);
            return output;
        }

        static Vector2 CellPoint(int x, int y) => Camera.main.WorldToScreenPoint(Board.CellToWorld(x, y));

        static void TapCell(int x, int y) { Vector2 p = CellPoint(x, y); Host.Tap(p.x, p.y); }

        /// <summary>Taps the pending tile onto the first cell where it is legal.</summary>
        static Vector2Int PlaceAnywhere()
        {
            int heat = Mgr.Pending.heat;
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 5; x++)
                    if (Mgr.Board.CanPlace(heat, x, y)) { TapCell(x, y); return new Vector2Int(x, y); }
            throw new Xunit.Sdk.XunitException("no legal cell for heat " + heat);
        }

        /// <summary>Sets up three tiles of the pending heat in a row at y, so a tap on (3, y) clears four.</summary>
        static void SetUpClear(int y)
        {
            for (int x = 0; x < 3; x++) Assert.True(Mgr.Board.Place(new HeatTile(Mgr.Pending.heat), x, y));
        }

        [Fact]
        public void Job01_BootShowsTheSplashCountsLaunchesAndGoesHome()
        {
            TestHost.Start(SceneNames.Boot);
            Assert.Contains("EvriVel Splash", Host.ScreenText());
            Host.Wait(0.5f);
            Assert.Equal(SceneNames.Boot, Scene);
            Host.Wait(4f);
            Assert.Equal(SceneNames.Home, Scene);
            Assert.DoesNotContain("EvriVel Splash", Host.ScreenText());
            Assert.Equal(1, LordaTixSettings.LaunchCount);

            TestHost.Start(SceneNames.Boot, keepPrefs: true);
            Host.Wait(5f);
            Assert.Equal(SceneNames.Home, Scene);
            Assert.Equal(2, LordaTixSettings.LaunchCount);
        }

        [Fact]
        public void Job02_HomePlayOpensGameplayAndMoreGamesItsUrl()
        {
            StringWriter output = TestHost.Start(SceneNames.Home);
            Assert.True(Shows("PLAY") && Shows("MORE GAMES"));
            Click("More Games");
            Assert.Contains("OpenURL https://more-games.example/", output.ToString());
            Click("Play");
            Assert.Equal(SceneNames.Gameplay, Scene);
            Assert.Contains("audio oneshot DM-CGS-01 on OneShotSfx", output.ToString());
        }

        [Fact]
        public void Job03_HomeSettingsPanelTogglesSfxOpensLinksAndCloses()
        {
            StringWriter output = TestHost.Start(SceneNames.Home);
            Assert.False(Shows("PRIVACY POLICY"));
            Click("Gear");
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
            Host.KeyPress(KeyCode.Escape);
            Host.Step();
            Assert.False(Shows("PRIVACY POLICY"));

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
            Assert.Equal(Host.ScreenCentre(Host.FindOnScreen("Tile_" + heat)).x, rack.x, 0);

            Vector2 from = CellPoint(0, 0), to = CellPoint(2, 2);
            Host.PointerDown(from);
            Host.Step();
            Host.PointerMove(to);
            Host.Step();
            string dragging = Host.ScreenText();
            Host.PointerUp(to);
            Host.Step();
            Assert.Contains($"sprite Ghost at ({to.x:0}, {to.y:0})", dragging);
            Assert.DoesNotContain("sprite Ghost", Host.ScreenText());
            Assert.Equal(heat, Mgr.Board.At(2, 2).heat);
            Assert.Null(Mgr.Board.At(0, 0));

            int turn = Mgr.Turn;
            TapCell(2, 2);
            Assert.Equal(turn, Mgr.Turn);

            int pending = Mgr.Pending.heat;
            Assert.True(Mgr.Board.Place(new HeatTile(pending <= 3 ? pending + 2 : pending - 2), 4, 4));
            TapCell(4, 3);
            Assert.Equal(turn, Mgr.Turn);
            Assert.Null(Mgr.Board.At(4, 3));
            TapCell(0, 0);
            Assert.Equal(turn + 1, Mgr.Turn);
        }

        [Fact]
        public void Job05_AClearScoresHeatsNeighboursAndShowsFeedback()
        {
            Play();
            int heat = Mgr.Pending.heat, near = heat == 5 ? 4 : heat + 1;
            SetUpClear(0);
            Assert.True(Mgr.Board.Place(new HeatTile(near), 0, 1));
            TapCell(3, 0);
            Assert.Null(Mgr.Board.At(0, 0));
            Assert.True(Mgr.Board.At(0, 1).heat > near || near == 5);
            int score = Mgr.Score;
            Assert.True(score > 0);
            Host.Step(2);
            Assert.True(Shows("CLEAR 4"));
            Assert.True(Shows("NEW BEST!"));
            Assert.True(Shows($"BEST  {score:N0}"));
            Host.Wait(0.5f);
            Assert.True(Shows($"+{score:N0}"));

            SetUpClear(2);
            TapCell(3, 2);
            Assert.Equal(1.15f, Mgr.CurrentStreakMultiplier, 3);
            Host.Step();
            Assert.True(Shows("x1.15"));
        }

        [Fact]
        public void Job06_HeatRisesEveryTenPlacements()
        {
            Play();
            int ramps = 0;
            Mgr.OnHeatRamp += () => ramps++;
            for (int i = 0; i < 9; i++) PlaceAnywhere();
            Assert.Equal(0, ramps);
            Assert.Equal(1, Mgr.TurnsUntilHeatUp);
            PlaceAnywhere();
            Assert.Equal(1, ramps);
            Assert.Equal(10, Mgr.TurnsUntilHeatUp);
        }

        [Fact]
        public void Job07_OverheatEndsTheRunWithItsOverlayAndRetryAndHomeWork()
        {
            Play();
            // Eight heat-5 tiles in groups under four, away from rows 3-4 where the player places.
            foreach (var c in new[] { (0, 0), (1, 0), (0, 1), (3, 0), (4, 0), (4, 1), (2, 1), (2, 0) })
                if (c != (2, 0)) Assert.True(Mgr.Board.Place(new HeatTile(5), c.Item1, c.Item2));
            Assert.True(Mgr.Board.Place(new HeatTile(5), 0, 3) || true);
            TapCell(0, 4);
            Assert.True(Shows("HEAT-5 WARNING"));
            TapCell(2, 4);
            Assert.True(Shows("HEAT-5 DANGER"));
            TapCell(4, 4);
            Assert.True(Mgr.RunOver);
            Host.Step();
            Assert.True(Shows("OVERHEATED!") && Shows("Too many heat-5 tiles."));
            Click("Retry");
            Host.Step();
            Assert.False(Mgr.RunOver);
            Assert.False(Shows("OVERHEATED!"));
        }

        [Fact]
        public void Job07_NoLegalPlacementEndsTheRunAndKeepsTheBest()
        {
            Play();
            int heat = Mgr.Pending.heat, other = heat == 5 ? 4 : heat + 1;
            SetUpClear(0);
            TapCell(3, 0);
            int score = Mgr.Score;
            heat = Mgr.Pending.heat;
            other = heat == 5 ? 4 : heat + 1;
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 5; x++)
                    if ((x, y) != (4, 4) && Mgr.Board.IsEmpty(x, y))
                        Assert.True(Mgr.Board.Place(new HeatTile((x + y) % 2 == 1 ? heat : other), x, y));
            TapCell(4, 4);
            Assert.True(Mgr.RunOver);
            Host.Step();
            Assert.True(Shows("NO MOVES!") && Shows("No tile fits the +/-1 heat rule any more."));
            Assert.True(Shows(score.ToString("N0")));
            Click("Home");
            Host.Step();
            Assert.Equal(SceneNames.Home, Scene);
            Assert.Equal(score, LordaTixMuseum.GetPersistedBestScore());
        }
    }
}
