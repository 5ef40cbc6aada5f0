/*
 * Each test loads the plugin, sets up characters and runs rounds, then checks one output of the
 * mod: the counts in MatchData, the lines in the console log, the highlights that Report builds,
 * or the panel lines recorded in GUI.Drawn. Between two deaths of the same victim the tests run
 * 0.6 s of frames, which puts the second death past the 0.5 s window in which a repeat is dropped.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static Character.Animals;

namespace UCHMatchStats.Tests
{
    /// <summary>One test a job of the mod, run as the host joins it.</summary>
    public class JobTests : HostTest
    {
        [Fact]
        public void Load_BindsTheConfigAndPatchesTheGame()
        {
            Load("[Display]\n# the panel's key\nToggleKey = F10\n");
            // The key read from the config shows up in the load line, and the patch count shows
            // that patching has taken place.
            Assert.Contains("[Info   :UCH Match Stats] UCH Match Stats 0.2.3 loaded, 3 method(s) patched. Toggle key: F10", Log.ToString());
        }

        [Fact]
        public void Unload_RemovesThePatches()
        {
            Load();
            Character ann = Player(1, HORSE, "Ann");
            Round();
            Object.Destroy(Host);
            // The death comes after the host is destroyed, so it must leave Deaths at zero.
            ann.setupDeath("Falling", 0);
            Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
            Assert.Equal(0, Stats(1).Deaths);
        }

        [Fact]
        public void Match_CountsRoundsAndGoals_ANewMatchStartsOver()
        {
            Load();
            Character ann = Player(1, HORSE, "Ann");
            Round();
            ann.Success = true;
            PlayerLoop.Run(1f);
            // Success stays true into the second round and is counted again, which makes 2 goals
            // in 2 rounds.
            Round();
            PlayerLoop.Run(1f);
            Assert.Equal(2, MatchData.Rounds);
            Assert.Equal(2, Stats(1).Goals);   // once per character and round
            Assert.Equal(("Ann", HORSE), (Stats(1).RawName, Stats(1).Animal));

            // The panel is opened first so the check below shows that a new match also closes it.
            Key(KeyCode.F9);
            NewMatch();
            Assert.Empty(MatchData.Players);
            Assert.Equal(0, MatchData.Rounds);
            Assert.Empty(GUI.Drawn);
        }

        [Fact]
        public void Death_ByAnotherPlayersTrap()
        {
            Load();
            Player(1, CHICKEN, "Ann");
            Character ben = Player(2, HORSE, "Ben");
            Round();
            ben.setupDeath("SpikeBall", 1);
            // KilledBy is indexed by the killer's player number: Ben, number 2, died to the trap
            // of Ann, number 1.
            Assert.Equal((1, 1, 1), (Stats(2).Deaths, Stats(2).KilledBy[1], Stats(1).Kills));
            Assert.Equal(1, MatchData.TrapKills["SpikeBall"]);
            Assert.Contains("[Stats] Death: Ben by SpikeBall (trap of Ann)", Log.ToString());
        }

        [Fact]
        public void Point_RedCoinCounts_EveryPointIsLogged()
        {
            Load();
            Player(1, HORSE, "Ann");
            Round();
            Score.addPointBlock(new PointBlock { playerNumber = 1, type = PointBlock.pointBlockType.COIN_RED });
            // The goal is logged, but only the red coin raises Coins, which stays at 1.
            Score.addPointBlock(new PointBlock { playerNumber = 1, type = PointBlock.pointBlockType.GOAL });
            Assert.Equal(1, Stats(1).Coins);
            Assert.Contains("[Stats] Point: GOAL for Ann", Log.ToString());
        }

        [Fact]
        public void Block_RootCounts_APartUnderABlockDoesNot()
        {
            Load();
            Player(1, HORSE, "Ann");
            Round();
            Placeable saw = new GameObject("Saw").AddComponent<Placeable>();
            saw.Name = "LinearSaw";
            saw.Place(1, false, false);
            Placeable rail = new GameObject("Rail").AddComponent<Placeable>();
            // As a child of the saw, the rail's own Place call adds no block, so Blocks stays at
            // 1.
            rail.transform.parent = saw.transform;
            rail.Place(1, false, false);
            Assert.Equal(1, Stats(1).Blocks);
            Assert.Contains("[Stats] Block: Ann placed 'LinearSaw'", Log.ToString());
        }

        [Fact]
        public void MatchEnd_LogsTheTableAndHighlights()
        {
            Load();
            Player(1, CHICKEN, "Ann");
            Character ben = Player(2, HORSE, "Ben");
            Round();
            ben.setupDeath("SpikeBall", 1);
            // The wait puts Ben's second death past the 0.5 s repeat window, so both deaths count.
            PlayerLoop.Run(0.6f);
            ben.setupDeath("SpikeBall", 1);
            Phase(GameControl.GamePhase.REWARD);
            string log = Log.ToString();
            Assert.Contains("[Stats] Match ended\n=== MATCH STATS (1 round) ===", log);
            // Ben's row: 2 deaths, then 0 in each of the six other columns.
            Assert.Matches(@"\nBen +2 +0 +0 +0 +0 +0 +0\n", log);
            Assert.Contains("--- Highlights ---\n", log);
        }

        [Fact]
        public void Highlights_HeaviestFirst_CappedAtTheCount()
        {
            Load();
            Character ann = Player(1, CHICKEN, "Ann");
            Character ben = Player(2, HORSE, "Ben");
            Round();
            for (int i = 0; i < 2; i++)
            {
                ben.setupDeath("SpikeBall", 1);
                ann.setupDeath("SpikeBall", 2);
                PlayerLoop.Run(0.6f);
            }
            // 20 is above the four lines expected, so the cap does not drop any here;
            // Highlights(1) below keeps only the first.
            var lines = Report.Highlights(20);
            /* the rivalry, two nemeses and the deadliest trap; no trap master, each took all his kills off one victim */
            Assert.Equal(4, lines.Count);
            // Each player killed the other twice, which the rivalry reports as 2 to 2.
            Assert.Contains("2 to 2", lines[0]);
            Assert.All(lines.Skip(1).Take(2), l => Assert.True(l.Contains("Ann") && l.Contains("Ben")));
            Assert.Contains("Spikey Ball", lines[3]);
            Assert.Single(Report.Highlights(1));
        }

        [Fact]
        public void Names_LocalPlayersSharingAnAccountGoByAnimal()
        {
            Load();
            Player(1, CHICKEN, "Bob");
            Player(2, HORSE, "Bob 2");
            Player(3, HORSE, "Bob 3");
            Player(4, CHICKEN, "Ann");
            Round();
            // The three names from one account ("Bob", "Bob 2", "Bob 3") become the animal, and
            // any number suffix is kept: Bob 2 on a horse becomes "Horse 2". Ann has her own
            // account and keeps her name.
            Assert.Equal(new[] { "Chicken", "Horse 2", "Horse 3", "Ann" }, new[] { 1, 2, 3, 4 }.Select(MatchData.NameOf));
        }

        [Fact]
        public void Panel_ToggleKey_AndOpensByItselfAfterTheMatch()
        {
            Load();
            // The config is empty, so the panel toggles on the default key, F9.
            Key(KeyCode.F9);
            Assert.Contains("Nothing recorded yet.", Drawn);
            Assert.Contains("Press F9 to close", Drawn);
            Key(KeyCode.F9);
            Assert.Empty(GUI.Drawn);

            Player(1, HORSE, "Ann");
            Round();
            Phase(GameControl.GamePhase.REWARD);
            PlayerLoop.Run(1.5f);
            // At 1.5 s after REWARD the panel is still closed; after the next 1 s, 2.5 s in all,
            // it has opened by itself.
            Assert.Empty(GUI.Drawn);   // EndDelay is 2 s
            PlayerLoop.Run(1f);
            Assert.Contains("MATCH STATS  -  1 ROUND", Drawn);
            foreach (string column in new[] { "Deaths", "Kills", "Own trap", "Falls", "Goals", "Coins", "Blocks" })
            {
                // Each column header is drawn at size 16, and the player name below is drawn at
                // size 19.
                Assert.Contains("size 16: " + column + "\n", Drawn);
            }
            Assert.Contains("size 19: Ann\n", Drawn);
        }

        [Fact]
        public void PanelSkin_PanelPngDrawnAsNineSlices()
        {
            Directory.CreateDirectory(Path.Combine(DllFolder, "textures"));
            byte[] png = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 3, 192, 0, 0, 2, 28 };
            File.WriteAllBytes(Path.Combine(DllFolder, "textures", "panel.png"), png);
            File.WriteAllText(Path.Combine(DllFolder, "textures", "panel.txt"),
                "# a red title\nborder = 60\npadding = 40\ntitle_color = #FF0000\ntext_color = 00FF00\n");
            Load();
            Key(KeyCode.F9);
            Assert.Contains("[Stats] Custom panel loaded: 960 x 540, border 60, padding 40", Log.ToString());
            Assert.Equal((new Color(1f, 0f, 0f), new Color(0f, 1f, 0f)), (PanelSkin.TitleColor, PanelSkin.TextColor));
            // The nine slices are the four corners, the four edges and the centre, each drawn with
            // its own uv rect.
            Assert.Equal(9, GUI.Drawn.Count(l => l.Contains(" uv ")));
            // Worked numbers for the 960 x 540 image and border 60: width 60/960 = 0.0625 ≈ 0.06,
            // height 60/540 ≈ 0.11, and the top starts at v = 1 − 0.11 ≈ 0.89.
            Assert.Contains("uv (0, 0.89, 0.06, 0.11)", Drawn);   // the top left corner: v runs from the bottom up
        }

        [Fact]
        public void Font_Auto_TakesTheGamesMostUsedFont()
        {
            Fonts(3, "Arial");
            // Komika is on 12 Text components and Arial on 3, so the automatic choice should be
            // Komika.
            Fonts(12, "Komika");
            Load();
            Key(KeyCode.F9);
            Assert.Contains("[Stats] Panel font: Komika", Log.ToString());
        }
    }
}
