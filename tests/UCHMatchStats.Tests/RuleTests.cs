/*
 * Checks the edge cases that the job tests rest on: a disabled config, how each death cause is
 * sorted, which deaths are dropped, names when the animal setting is off or a name is missing,
 * long names on the panel, an unreadable panel image, and each way of choosing the font.
 */
using System.IO;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static Character.Animals;

namespace UCHMatchStats.Tests
{
    /// <summary>The rules and branches that the jobs rest on.</summary>
    public class RuleTests : HostTest
    {
        [Fact]
        public void Disabled_PatchesNothing()
        {
            Load("[General]\nEnabled = false\n");
            Assert.Contains("UCH Match Stats 0.2.3 loaded, but disabled in the config.", Log.ToString());
            Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
            // When disabled, the plugin also adds no Tracker component.
            Assert.Empty(Object.FindObjectsOfType<Tracker>());
        }

        [Fact]
        public void Death_EachCategory()
        {
            Load();
            Character ann = Player(1, HORSE, "Ann");
            Round();
            foreach (string cause in new[] { "Falling", "Run Timer", "SpikeBall", "Spikes" })
            {
                // Only SpikeBall gets a killer, and that killer is Ann herself (number 1). This
                // makes it an own-trap death, and it adds no kill.
                ann.setupDeath(cause, cause == "SpikeBall" ? 1 : 0);
                PlayerLoop.Run(0.6f);
            }
            PlayerStats s = Stats(1);
            // The four causes sort into one each: Falling is a fall, Run Timer is giving up, her
            // own SpikeBall is an own-trap death, and Spikes goes to level hazard, which has no
            // counter checked here.
            Assert.Equal((4, 1, 1, 1, 0), (s.Deaths, s.FallDeaths, s.GaveUp, s.OwnTrapDeaths, s.Kills));
            Assert.Contains("[Stats] Death: Ann by Spikes (level hazard)", Log.ToString());
        }

        [Fact]
        public void Death_Ignored_RetryEmptyRepeatAndAfterTheEnd()
        {
            Load();
            Character ann = Player(1, HORSE, "Ann");
            Character ben = Player(2, CHICKEN, "Ben");
            Round();
            // Retry and an empty cause are both dropped, so only the first Falling counts for Ann.
            ann.setupDeath("Retry", 0);
            ann.setupDeath("", 0);
            ann.setupDeath("Falling", 0);
            ann.setupDeath("Falling", 0);   // the same victim within 0.5 s
            // The repeat window is kept per victim, so Ben's fall in the same instant still
            // counts.
            ben.setupDeath("Falling", 0);
            Assert.Equal((1, 1), (Stats(1).Deaths, Stats(2).Deaths));
            PlayerLoop.Run(0.6f);
            ann.setupDeath("Falling", 0);
            Assert.Equal(2, Stats(1).Deaths);

            // Once the phase is REWARD, later deaths are dropped even after the 0.6 s wait.
            Phase(GameControl.GamePhase.REWARD);
            PlayerLoop.Run(0.6f);
            ann.setupDeath("Falling", 0);
            Assert.Equal(2, Stats(1).Deaths);
        }

        [Fact]
        public void Highlights_OwnTrapAndTheTrapMaster()
        {
            Load();
            Character ann = Player(1, HORSE, "Ann");
            Character ben = Player(2, CHICKEN, "Ben");
            Character cat = Player(3, CHICKEN, "Cat");
            Round();
            // Ann's trap kills Ann, Ben and Cat. Her own death is not a kill, so she has 2 kills,
            // spread over two victims, which lets the trap master line appear.
            ann.setupDeath("SpikeBall", 1);
            ben.setupDeath("SpikeBall", 1);
            cat.setupDeath("SpikeBall", 1);
            var lines = Report.Highlights(20);
            Assert.Contains(lines, l => l.StartsWith("Ann") && (l.Contains("own traps") || l.Contains("found the trap") || l.Contains("self-inflicted")));
            Assert.Contains(lines, l => l.Contains("Ann") && l.Contains("2 kills") && !l.Contains("Ben") && !l.Contains("Cat"));
        }

        [Fact]
        public void Names_SettingOff_LobbyName_Unknown()
        {
            Load("[Display]\nAnimalNamesForLocalPlayers = false\n");
            Player(1, CHICKEN, "Bob");
            Player(2, HORSE, "Bob 2");
            // With no game-player name, Cat's name comes from her lobby player. Number 9 was never
            // set up, so it falls back to "Player 9".
            Character cat = Player(3, HORSE, null);
            cat.AssociatedLobbyPlayer = new LobbyPlayer { playerName = "Cat" };
            Round();
            Assert.Equal(("Bob 2", "Cat", "Player 9"), (MatchData.NameOf(2), MatchData.NameOf(3), MatchData.NameOf(9)));
        }

        [Fact]
        public void Panel_LongNameShrunkThenCut()
        {
            Load();
            Player(1, HORSE, new string('a', 30));
            Player(2, CHICKEN, new string('b', 60));
            Round();
            Key(KeyCode.F9);
            Assert.Contains("size 16: " + new string('a', 30) + "\n", Drawn);
            // The 30-character name still fits at size 16. The 60-character name drops to size 11
            // and is cut to 41 characters followed by "...".
            Assert.Contains("size 11: " + new string('b', 41) + "...\n", Drawn);
        }

        [Fact]
        public void PanelSkin_UnreadablePng_WarnsAndUsesTheBuiltInPanel()
        {
            File.WriteAllText(Path.Combine(DllFolder, "panel.png"), "not a png");
            Load();
            Key(KeyCode.F9);
            Assert.Contains("[Warning:UCH Match Stats] [Stats] panel.png could not be read, using the built-in panel", Log.ToString());
            // The first drawn line being the built-in Texture, with no uv slices anywhere, shows
            // that the fallback panel was drawn.
            Assert.StartsWith("Texture ", GUI.Drawn[0]);
            Assert.DoesNotContain(" uv ", Drawn);
        }

        [Fact]
        public void Font_Named_NotFound_Default()
        {
            Fonts(3, "Arial");
            Fonts(12, "Komika");
            Load("[Display]\nFont = Arial\n");
            Assert.Equal("Arial", FontPicker.Get().name);

            // Clearing the caches makes FontPicker choose again for the changed FontName.
            NewGameStart();
            Plugin.FontName.Value = "Nope";
            // A name not found gives a warning and falls back to the most used font, Komika.
            Assert.Equal("Komika", FontPicker.Get().name);
            Assert.Contains("[Warning:UCH Match Stats] [Stats] Font 'Nope' not found", Log.ToString());

            NewGameStart();
            Plugin.FontName.Value = "default";
            // "default" gives a null font rather than a font found in the scene.
            Assert.Null(FontPicker.Get());
        }
    }
}
