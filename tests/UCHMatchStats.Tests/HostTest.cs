/*
 * Gives each test a fresh host. The constructor clears the font and panel-skin caches. Load writes
 * a config file and adds the Plugin component to a new GameObject. The helpers then drive the game
 * by setting fields on game objects, calling the patched game methods and running frames with
 * PlayerLoop.Run. Each helper that changes what the mod watches, such as the controller, the phase
 * or a key, runs 0.1 s of frames afterwards so the mod can see the change. Dispose destroys every
 * GameObject, the plugin's host among them, and deletes any panel skin files a test left beside
 * the plugin's DLL.
 */
using System;
using System.IO;
using System.Reflection;
using UCHMatchStats;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/* The mod keeps its state in statics and Harmony patches the whole process: one test at a time */
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UCHMatchStats.Tests
{
    /// <summary>Plays the host for a test: BepInEx loads the plugin, the game runs a match, Unity runs the frames.</summary>
    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// A folder under the system temp path that plays the game folder; every test writes its
        /// config file here.
        /// </summary>
        static readonly string GameFolder = Path.Combine(Path.GetTempPath(), "uchmatchstats-tests");
        /// <summary>
        /// The folder of the plugin's own assembly, which is where the skin tests put panel.png and
        /// panel.txt.
        /// </summary>
        protected static readonly string DllFolder = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);

        /// <summary>
        /// Console output is redirected here in Load, so the tests can search the plugin's log
        /// lines with Contains.
        /// </summary>
        protected readonly StringWriter Log = new StringWriter();
        protected readonly ScoreKeeper Score = new ScoreKeeper();
        protected GameObject Host;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with the caches cleared.
        /// </summary>
        protected HostTest()
        {
            NewGameStart();
        }

        /// <summary>FontPicker and PanelSkin choose once per start of the game.</summary>
        protected static void NewGameStart()
        {
            // These are found by name through reflection, so each name must match a private static
            // of FontPicker or PanelSkin, or GetField returns null and SetValue throws.
            SetStatic(typeof(FontPicker), "done", false);
            SetStatic(typeof(FontPicker), "font", null);
            SetStatic(typeof(PanelSkin), "loaded", false);
            typeof(PanelSkin).GetProperty("Texture", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        /// <summary>Loads the plugin with this config file, as BepInEx does, and starts a new match.</summary>
        protected void Load(string config = "")
        {
            string file = Path.Combine(GameFolder, "BepInEx", "config", "pelmevia.uch.matchstats.cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, config);
            Directory.SetCurrentDirectory(GameFolder);
            // The redirect comes before the component is added, so the plugin's load line already
            // lands in Log.
            Console.SetOut(Log);
            Host = new GameObject("BepInEx_Manager");
            Host.AddComponent<Plugin>();
            NewMatch();
        }

        protected static void NewMatch()
        {
            // A new GameControl starts in LOBBY, the first value of GamePhase; the 0.1 s of frames
            // let the mod take up the new controller, which clears the previous match.
            LobbyManager.instance = new LobbyManager { CurrentGameController = new GameControl() };
            PlayerLoop.Run(0.1f);
        }

        protected static Character Player(int number, Character.Animals animal, string name)
        {
            Character c = new GameObject("Character").AddComponent<Character>();
            // The stats are keyed by this number: Stats(number) reads MatchData.Players[number].
            c.networkNumber = number;
            c.CharacterSprite = animal;
            c.AssociatedGamePlayer = new GamePlayer { playerName = name };
            return c;
        }

        protected static void Phase(GameControl.GamePhase phase)
        {
            LobbyManager.instance.CurrentGameController.Phase = phase;
            PlayerLoop.Run(0.1f);
        }

        protected static void Round()
        {
            // Countdown then running makes one round; the match test counts two rounds after two
            // calls.
            Phase(GameControl.GamePhase.GAME_COUNTDOWN);
            Phase(GameControl.GamePhase.GAME_RUNNING);
        }

        protected static void Key(KeyCode key)
        {
            Input.Press(key);
            PlayerLoop.Run(0.1f);
        }

        protected static void Fonts(int count, string name)
        {
            Font font = new Font(name);
            // Every Text gets the same Font object, so count sets how often that font is in use in
            // the scene.
            for (int i = 0; i < count; i++) new GameObject("Text").AddComponent<Text>().font = font;
        }

        internal static PlayerStats Stats(int number)
        {
            return MatchData.Players[number];
        }

        /// <summary>
        /// Joined with newlines so a check can include the line end, as in "size 19: Ann\n".
        /// </summary>
        protected static string Drawn => string.Join("\n", GUI.Drawn);

        public void Dispose()
        {
            // Destroying the host removes the plugin's patches, as the unload test shows, so no
            // patch carries over into the next test.
            foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>()) UnityEngine.Object.Destroy(c.gameObject);
            // Removing the skin files lets the other tests draw the built-in panel.
            foreach (string skin in new[] { "textures/panel.png", "textures/panel.txt", "panel.png" })
            {
                if (File.Exists(Path.Combine(DllFolder, skin))) File.Delete(Path.Combine(DllFolder, skin));
            }
        }
    }
}
