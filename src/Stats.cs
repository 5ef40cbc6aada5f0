/*
 * BepInEx entry point: Awake binds every setting, and only when the mod is enabled does it apply
 * this assembly's Harmony patches and add the Tracker and StatsWindow components to the plugin's
 * own GameObject. The static config entries and Log are what the rest of the mod reads, so they
 * are usable only once Awake has run.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace UCHMatchStats
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "pelmevia.uch.matchstats";
        public const string Name = "UCH Match Stats";
        public const string Version = "0.2.3";

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> ModEnabled;
        internal static ConfigEntry<bool> ShowAtMatchEnd;
        internal static ConfigEntry<KeyboardShortcut> ToggleKey;
        internal static ConfigEntry<int> HighlightCount;
        internal static ConfigEntry<float> EndDelay;
        internal static ConfigEntry<string> FontName;
        internal static ConfigEntry<bool> AnimalNamesForLocal;
        internal static ConfigEntry<bool> VerboseLog;

        private Harmony harmony;

        private void Awake()
        {
            // Assigned first so the other classes can log through Plugin.Log.
            Log = Logger;

            ModEnabled = Config.Bind("General", "Enabled", true, "Turns the whole mod on or off.");
            ShowAtMatchEnd = Config.Bind("Display", "ShowAtMatchEnd", true, "Open the stats panel automatically when a match ends.");
            ToggleKey = Config.Bind("Display", "ToggleKey", new KeyboardShortcut(KeyCode.F9),
                "Opens and closes the stats panel at any time, also in the middle of a match.");
            // The range makes BepInEx keep the value between 0 and 20, so a hand-edited config
            // cannot ask for more lines.
            HighlightCount = Config.Bind("Display", "HighlightCount", 8,
                new ConfigDescription("How many highlight lines are shown.",
                    new AcceptableValueRange<int>(0, 20)));
            EndDelay = Config.Bind("Display", "EndDelay", 2.0f,
                new ConfigDescription("Seconds after the match ends before the panel opens.",
                    new AcceptableValueRange<float>(0f, 15f)));
            AnimalNamesForLocal = Config.Bind("Display", "AnimalNamesForLocalPlayers", true,
                "Several players on one machine share one account name. true = show them by their animal (Horse, Chicken ...), " +
                "false = show the name with the number the game appends.");
            FontName = Config.Bind("Display", "Font", "auto",
                "Font of the panel. auto = the font the game uses most in its menus, default = plain system font, " +
                "or the exact name of a game font (the names are listed in the log).");
            VerboseLog = Config.Bind("Debug", "VerboseLog", true,
                "Log every recorded death, point and placed block.");

            // Every entry is bound before this check, so the config file lists all settings even
            // while the mod is disabled; disabled, nothing is patched and nothing is recorded.
            if (!ModEnabled.Value)
            {
                Log.LogInfo(Name + " " + Version + " loaded, but disabled in the config.");
                return;
            }

            // The Guid is the Harmony owner id, which lets OnDestroy unpatch only this mod's
            // patches.
            harmony = new Harmony(Guid);
            harmony.PatchAll(typeof(Plugin).Assembly);
            gameObject.AddComponent<Tracker>();
            gameObject.AddComponent<StatsWindow>();

            // The count is used only for the load message.
            int patched = 0;
            foreach (System.Reflection.MethodBase _ in harmony.GetPatchedMethods())
            {
                patched++;
            }
            Log.LogInfo(Name + " " + Version + " loaded, " + patched + " method(s) patched. Toggle key: " + ToggleKey.Value);
        }

        private void OnDestroy()
        {
            // The null check covers a disabled mod, where no Harmony instance was created.
            harmony?.UnpatchSelf();
        }

        internal static void LogVerbose(string msg)
        {
            // Reads the bound entry, so calling this before Awake has run would throw.
            if (VerboseLog.Value)
            {
                Log.LogInfo(msg);
            }
        }
    }
}
