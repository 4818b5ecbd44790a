/*
 * Tests the game's rules by driving its manager, board, prefs, museum, wallet, promo catalog,
 * sprite factory and layout bootstrap. Most tests start from a bare host and then create only the
 * objects they use. Put places fixed-heat tiles straight onto the board without taking a turn,
 * while Play takes a real turn with a chosen heat, so turn counts and scores come only from played
 * moves. Restart resets the host and boots the game assembly again, so the persistence tests read
 * back only what the prefs file kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LordaTix.Core;
using LordaTix.Cosmetics;
using LordaTix.Data;
using LordaTix.Layout;
using LordaTix.Player;
using UnityEngine;
using Xunit;

namespace LordaTix.Tests
{
    /// <summary>The rules the jobs rest on, through the game's own classes as it joins them.</summary>
    public class GameRulesTests
    {
        /// <summary>
        /// A bare host, then a manager with a started run, so a pending tile exists and Turn begins
        /// at 0.
        /// </summary>
        static LordaTixManager NewRun()
        {
            TestHost.Bare();
            var m = new GameObject("Manager").AddComponent<LordaTixManager>();
            m.StartRun();
            return m;
        }

        /// <summary>A process restart on the same prefs file: statics reset by the start-up hooks.</summary>
        static void Restart()
        {
            Host.Reset();
            Host.Boot(typeof(LordaTixManager).Assembly);
        }

        /// <summary>
        /// Placing through the board counts no turn: in the placement test one Put followed by an
        /// illegal play still leaves Turn at 0.
        /// </summary>
        static void Put(LordaTixManager m, int heat, params (int x, int y)[] cells)
        {
            foreach (var (x, y) in cells) Assert.True(m.Board.Place(new HeatTile(heat), x, y));
        }

        /// <summary>One turn with the pending tile set to a known heat.</summary>
        static bool Play(LordaTixManager m, int heat, int x, int y)
        {
            // Setting the pending tile's heat before TryPlace makes the played heat known, so the
            // legality and scoring outcomes are fixed.
            m.Pending.heat = heat;
            return m.TryPlace(x, y);
        }

        /// <summary>
        /// Walks every index and maps it to a cell: on a 5x5 board, i = 7 gives (7 % 5, 7 / 5) =
        /// (2, 1).
        /// </summary>
        static int Tiles(ThermostatBoard b) =>
            Enumerable.Range(0, b.Width * b.Height).Count(i => b.At(i % b.Width, i / b.Width) != null);

        /// <summary>
        /// One heat-3 tile sits at (2,2) on a board 5 wide. A heat-2 tile at (2,3) differs by one
        /// and is legal, which raises Turn to 1 and the tile count to 2. A heat-1 tile there
        /// differs by two and is refused.
        /// </summary>
        [Theory]
        [InlineData(3, 2, 2, false)] // occupied
        [InlineData(1, 2, 3, false)] // two heat apart
        [InlineData(3, 5, 0, false)] // off the board
        [InlineData(2, 2, 3, true)]
        [InlineData(1, 0, 0, true)]  // no neighbours
        public void PlacementNeedsAnEmptyCellWithNeighboursAtMostOneHeatApart(int heat, int x, int y, bool legal)
        {
            var m = NewRun();
            Put(m, 3, (2, 2));
            Assert.Equal(legal, Play(m, heat, x, y));
            Assert.Equal(legal ? 1 : 0, m.Turn);
            Assert.Equal(legal ? 2 : 1, Tiles(m.Board));
        }

        [Theory]
        [InlineData("0,0 1,0 1,1 1,2", 4)] // a region joins round a corner
        [InlineData("0,0 1,0 2,0", 0)]
        [InlineData("0,0 1,1 2,2 3,3", 0)] // diagonals do not join
        public void RegionsOfFourOrMoreSameHeatTilesClear(string cells, int cleared)
        {
            // Heat-2 tiles go on the listed cells, then a heat-3 tile goes at (0,1), touching them
            // orthogonally in the first two cases.
            var board = new ThermostatBoard(5, 5);
            var at = cells.Split(' ').Select(c => c.Split(',').Select(int.Parse).ToArray()).ToList();
            foreach (var c in at) Assert.True(board.Place(new HeatTile(2), c[0], c[1]));
            Assert.True(board.Place(new HeatTile(3), 0, 1)); // another heat touching never joins
            // In the L-shaped case the four cells are joined through (1,0) and (1,1), so 4 are
            // cleared and 4 - 4 + 1 = 1 tile remains.
            Assert.Equal(cleared, board.ResolveClears().Sum(r => r.Count));
            Assert.Equal(at.Count - cleared + 1, Tiles(board));
            // Clearing the board directly leaves the touching tile at heat 3; only the manager's
            // turn in the cascade test heats neighbours.
            Assert.Equal(3, board.At(0, 1).heat);
        }

        [Fact]
        public void ClearHeatsItsNeighboursIntoACascadeScoredAsOneTurn()
        {
            var m = NewRun();
            int waves = 0;
            m.OnRegionsCleared += r => waves++;
            // Playing heat 2 at (3,0) completes four heat-2 tiles in row 0, which clear. That
            // heats row 1 from 1 to 2, and with (0,2) it forms a second region of four, so two
            // waves clear all 8 tiles.
            Put(m, 2, (0, 0), (1, 0), (2, 0));
            Put(m, 1, (0, 1), (1, 1), (2, 1)); // heated to 2 by the first clear, they join (0,2)
            Put(m, 2, (0, 2));
            Assert.True(Play(m, 2, 3, 0));
            Assert.Equal(2, waves);
            Assert.Equal(0, Tiles(m.Board));
            // 8 tiles x 35 + one extra region 75 + hot zone 2 x 40 + one extra chain depth 150.
            Assert.Equal(585, m.Score);
        }

        /// <summary>
        /// The first clear scores 180, and the second scores the same base of 180. With two setup
        /// turns it is multiplied by 1.15, giving 207.
        /// </summary>
        [Theory]
        [InlineData(2, 207)] // two setup turns are within the grace: x1.15
        [InlineData(3, 180)] // the third ends the streak
        public void StreakMultiplierLastsThroughTheGraceTurnsOnly(int setupTurns, int secondClear)
        {
            var m = NewRun();
            // The first clear empties row 0, so the same four cells can be filled again for the
            // second clear.
            void ClearRow()
            {
                Put(m, 2, (0, 0), (1, 0), (2, 0));
                Assert.True(Play(m, 2, 3, 0));
            }
            ClearRow();
            Assert.Equal(180, m.Score); // 4 x 35 + hot zone 40
            // Heat-4 tiles at these cells have no neighbours, so each setup play is legal and
            // clears nothing.
            var setup = new[] { (4, 2), (4, 4), (2, 4) };
            for (int i = 0; i < setupTurns; i++) Assert.True(Play(m, 4, setup[i].Item1, setup[i].Item2));
            int before = m.Score;
            ClearRow();
            Assert.Equal(secondClear, m.Score - before);
        }

        [Fact]
        public void EveryTenthTurnHeatsTheWholeBoardUp()
        {
            // Ten plays fill rows 0 and 1 with alternating heats 1 and 2. Neighbours differ by
            // exactly one, so every play is legal, and no two equal heats touch, so nothing
            // clears.
            var m = NewRun();
            int ramps = 0;
            m.OnHeatRamp += () => ramps++;
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal(0, ramps);
                Assert.Equal(10 - i, m.TurnsUntilHeatUp);
                Assert.True(Play(m, 1 + (i % 5 + i / 5) % 2, i % 5, i / 5)); // checkerboard: nothing clears
            }
            Assert.Equal(1, ramps);
            // After the ramp each tile is one hotter: i = 6 is cell (1,1), played at heat 1 + (1 +
            // 1) % 2 = 1 and now heat 2.
            for (int i = 0; i < 10; i++) Assert.Equal(2 + (i % 5 + i / 5) % 2, m.Board.At(i % 5, i / 5).heat);
        }

        [Theory]
        [InlineData(5, 4, 0, 3, "Overheat")]          // heat-5 majority for three turns in a row
        [InlineData(1, 2, 11, 1, "NoLegalPlacement")] // the last cell filled
        public void RunEndsOnOverheatOrWhenNoTileFits(int evenHeat, int oddHeat, int oddFilled, int turns, string reason)
        {
            // Cells split by (x + y) parity, and orthogonal neighbours always have opposite
            // parity. That gives 13 even cells and 12 odd ones, and since no two same-parity cells
            // touch, no region ever forms.
            var m = NewRun();
            var ends = new List<string>();
            m.OnRunEnded += (r, s) => ends.Add(r);
            var cells = Enumerable.Range(0, 25).Select(i => (x: i % 5, y: i / 5)).ToList();
            var odd = cells.Where(c => (c.x + c.y) % 2 == 1).ToList();
            // Overheat case: 13 of 25 cells at heat 5 are a majority, and each heat-4 play beside
            // them is legal. The run ends on the third play.
            Put(m, evenHeat, cells.Where(c => (c.x + c.y) % 2 == 0).ToArray());
            // No-fit case: 11 odd cells are prefilled, so the single play fills the 25th cell and
            // no tile can be placed anywhere.
            Put(m, oddHeat, odd.Take(oddFilled).ToArray());
            foreach (var (x, y) in odd.Skip(oddFilled).Take(turns))
            {
                Assert.Empty(ends);
                Assert.True(Play(m, oddHeat, x, y));
            }
            Assert.Equal(new[] { reason }, ends);
            Assert.True(m.RunOver);
            Assert.Null(m.Pending);
            // Once the run is over, placing is refused even on the last odd cell, which is still
            // empty in the overheat case.
            Assert.False(m.TryPlace(odd[^1].x, odd[^1].y));
        }

        [Fact]
        public void SecurePrefsRefusesAValueChangedInTheSaveFile()
        {
            TestHost.Bare();
            // The saved entry is "v1$", then the value in base64, then "|" and a signature over
            // it. The test swaps the value while keeping the signature.
            SecurePrefs.SetInt("wallet.test", 120);
            SecurePrefs.Save();
            string path = Environment.GetEnvironmentVariable("LORDATIX_PLAYERPREFS");
            string text = File.ReadAllText(path);
            Assert.Contains("v1$MTIw|", text); // base64 of "120", then its signature
            File.WriteAllText(path, text.Replace("v1$MTIw|", "v1$OTk5OQ==|")); // "9999", old signature
            Host.Reset();
            // After a reset the tampered entry reads as the caller's default and is removed.
            Assert.Equal(-1, SecurePrefs.GetInt("wallet.test", -1));
            Assert.False(SecurePrefs.HasKey("wallet.test")); // the bad entry is dropped
        }

        [Fact]
        public void SettingsMoveLegacyPlainKeysIntoSecurePrefs()
        {
            TestHost.Bare();
            // These are plain PlayerPrefs keys. Initialize reads them into settings and deletes
            // them.
            PlayerPrefs.SetInt("Zenvevik_SfxOn", 0);
            PlayerPrefs.SetInt("Zenvevik_LaunchCount", 7);
            LordaTixSettings.Initialize();
            Assert.False(LordaTixSettings.SfxOn);
            Assert.True(LordaTixSettings.MusicOn); // no legacy value: the default
            Assert.False(PlayerPrefs.HasKey("Zenvevik_SfxOn"));
            Assert.False(PlayerPrefs.HasKey("Zenvevik_LaunchCount"));
            LordaTixSettings.IncrementLaunchCount();
            Restart();
            LordaTixSettings.Initialize();
            Assert.False(LordaTixSettings.SfxOn);
            // The migrated count of 7 is incremented to 8 and survives the restart through secure
            // storage.
            Assert.Equal(8, LordaTixSettings.LaunchCount);
        }

        static LordaTixMuseum NewMuseum()
        {
            // Initialize must run before the museum is queried or used to buy.
            var museum = new GameObject("Museum").AddComponent<LordaTixMuseum>();
            museum.Initialize();
            return museum;
        }

        [Fact]
        public void MuseumSellsThemesForCoinsAndSwitchingCostsFifty()
        {
            TestHost.Bare();
            var museum = NewMuseum();
            var session = museum.GetGameplayTheme(); // Default rotates through the score-unlockable themes
            Assert.True(museum.CurrentTheme.isRotating);
            Assert.False(session.isRotating || session.isPrestige);
            Assert.Same(session, museum.GetGameplayTheme());
            // Coins: buying Forest takes 160 down to 10. The 50-coin switch then needs 40 more,
            // leaving 0.
            CoinWallet.Add(160);
            Assert.False(museum.SelectTheme(2)); // Forest: 200 points or 150 coins
            Assert.False(museum.BuyTheme(0));    // free themes are not sold
            Assert.True(museum.BuyTheme(2));
            Assert.False(museum.BuyTheme(2));
            Assert.Equal(10, CoinWallet.Balance);
            Assert.False(museum.SelectTheme(2));
            CoinWallet.Add(40);
            Assert.True(museum.SelectTheme(2));
            Assert.Equal(0, CoinWallet.Balance);
            Assert.Equal("Forest", museum.GetGameplayTheme().themeName);
            CoinWallet.Add(1500);
            // Buying Gold uses all 1500 coins, and selecting it afterwards leaves the balance at
            // 0, so that switch cost nothing.
            Assert.True(museum.BuyTheme(8)); // Gold, a prestige theme: switching to it is free
            Assert.Equal(250, CoinWallet.ContinueCost);
            Assert.True(museum.SelectTheme(8));
            Assert.Equal(0, CoinWallet.Balance);
        }

        [Fact]
        public void MuseumKeepsBestScoreStickersAndChoicesAcrossARestart()
        {
            TestHost.Bare();
            var museum = NewMuseum();
            // The lower second report does not replace the best of 600, and 600 earns the 100 and
            // 500 stickers.
            museum.ReportScore(600);
            museum.ReportScore(300);
            // 200 coins, less 150 for Forest and 50 for switching to Ember, leaves 0.
            CoinWallet.Add(200);
            Assert.True(museum.BuyTheme(2));
            Assert.False(museum.SelectTheme(4)); // Sakura needs 1000
            Assert.True(museum.SelectTheme(3));  // Ember, unlocked by the 600 best, for the last 50 coins
            Restart();
            museum = NewMuseum();
            Assert.Equal(600, museum.BestScore);
            Assert.Equal(3, museum.SelectedThemeIndex);
            Assert.True(museum.HasPurchasedTheme(2));
            Assert.Equal(0, CoinWallet.Balance);
            Assert.True(museum.HasSticker("score_100") && museum.HasSticker("score_500"));
            Assert.False(museum.HasSticker("score_1000"));
        }

        [Fact]
        public void CoinWalletRefusesOverdraftAndKeepsItsBalance()
        {
            TestHost.Bare();
            int seen = 0;
            CoinWallet.OnBalanceChanged += b => seen = b;
            // The negative Add is ignored, since the balance is still 120 after it.
            CoinWallet.Add(120);
            CoinWallet.Add(-5);
            // Both an overdraft and a negative spend are refused. The spend of 20 then leaves 100,
            // which the event reports.
            Assert.False(CoinWallet.Spend(121));
            Assert.False(CoinWallet.Spend(-10));
            Assert.Equal(120, CoinWallet.Balance);
            Assert.True(CoinWallet.Spend(20));
            Assert.Equal(100, seen);
            Restart();
            Assert.Equal(100, CoinWallet.Balance);
        }

        /// <summary>
        /// By default an entry is eligible. Each test entry flips one field to make it ineligible:
        /// not the current game, enabled, released, and with a non-blank link.
        /// </summary>
        static CrossPromoEntry Game(string name, string link = "https://example.org/", bool current = false,
            bool enabled = true, bool released = true, float weight = 1f) =>
            new CrossPromoEntry { id = name, displayName = name, destinationLink = link, isCurrentGame = current,
                enabled = enabled, released = released, weight = weight };

        [Fact]
        public void CrossPromoPicksEligibleGamesOnceEachByWeight()
        {
            TestHost.Bare();
            var catalog = ScriptableObject.CreateInstance<CrossPromoCatalog>();
            var games = new[] { Game("A"), Game("B"), Game("Heavy", weight: 50f), Game("Self", current: true),
                Game("Off", enabled: false), Game("Soon", released: false), Game("NoLink", link: " ") };
            games.CopyTo(catalog.AllGames, 0); // the eighth slot stays empty
            // Asking for 5 returns only the three eligible games, each exactly once.
            Assert.Equal(new[] { "A", "B", "Heavy" }, catalog.SelectGames(5).Select(g => g.id).OrderBy(s => s));
            Assert.Empty(catalog.SelectGames(0));
            // Heavy weighs 50 of a total 52, so about 192 of 200 draws are expected; the range 170
            // to 200 allows for chance.
            int heavyFirst = Enumerable.Range(0, 200).Count(_ => catalog.SelectGames(1)[0].id == "Heavy");
            Assert.InRange(heavyFirst, 170, 200); // 50 of 52
        }

        [Fact]
        public void BoardGridOverlayLinesAreTwoPixelsWideAndNearlyOpaque()
        {
            TestHost.Bare();
            // A 5x5 grid at scale 1. Pixels are read row-major as row * width + column, and column
            // 32 is sampled.
            Texture2D grid = BeveledSpriteFactory.CreateBoardGridOverlaySprite(5, 5, 1f).texture;
            Color[] pixels = grid.GetPixels();
            // Rows 63 and 64 lie half a pixel either side of the line between the first two cell rows.
            Assert.True(pixels[64 * grid.width + 32].a > 0.7f && pixels[63 * grid.width + 32].a > 0.7f);
            // Row 65 is fully transparent, so the line is exactly the two rows 63 and 64.
            Assert.Equal(0f, pixels[65 * grid.width + 32].a);
        }

        [Fact]
        public void LayoutAssetIsAppliedAtGameplayStartAndCapturedBack()
        {
            TestHost.Bare();
            SceneTable.Register();
            // Loads the gameplay scene after registering it, so that the bootstrap exists to be
            // found.
            Host.LoadScene(SceneNames.Gameplay);
            var boot = UnityEngine.Object.FindAnyObjectByType<LordaTixBootstrap>();
            var asset = ScriptableObject.CreateInstance<LordaTixLayoutAsset>();
            asset.Set("UIManager", new Vector3(0f, 5f, 0f), Quaternion.identity, new Vector3(2f, 2f, 1f));
            // The asset is set through reflection before the first step, so Start sees it when it
            // applies the layout.
            typeof(LordaTixBootstrap).GetField("layoutAsset", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(boot, asset);
            Host.Step(); // Start applies the layout before it wires the views
            Assert.Equal(new Vector3(0f, 5f, 0f), boot.uiManager.transform.localPosition);
            Assert.Equal(new Vector3(2f, 2f, 1f), boot.uiManager.transform.localScale);
            boot.uiManager.transform.localPosition = new Vector3(1f, 1f, 0f);
            boot.CaptureLayout();
            // Capture overwrites the existing UIManager entry and appends a Board entry, keeping
            // their order.
            Assert.Equal(new[] { "UIManager", "Board" }, asset.entries.Select(e => e.key)); // updated in place, then added
            Assert.Equal(new Vector3(1f, 1f, 0f), asset.entries[0].position);
            Assert.Equal(new Vector3(0f, -1.93f, 0f), asset.entries[1].position);
            var target = new GameObject("Target").transform;
            asset.ApplyTo(target, "Missing"); // a missing key leaves the target as it is
            Assert.Equal(Vector3.one, target.localScale);
            asset.ApplyTo(target, "UIManager");
            Assert.Equal(new Vector3(2f, 2f, 1f), target.localScale);
        }
    }
}
