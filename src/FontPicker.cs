/*
 * Picks the panel font once and caches it. A config value of "default" yields null; otherwise it
 * counts dynamic fonts over all loaded Text objects, uses the configured name if one matches
 * exactly, and else uses the most used font. If no dynamic font is found yet, the cache flag is
 * cleared so a later call scans again, while an exception caches null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UCHMatchStats
{
    /// <summary>
    /// Picks a font for the panel: whichever dynamic font the game uses most in its loaded texts, so the panel blends in,
    /// or a game font named in the config.
    /// </summary>
    internal static class FontPicker
    {
        private static bool done;
        private static Font font;

        internal static Font Get()
        {
            if (done)
            {
                return font;
            }
            // Set before any work, so the "default" choice and caught failures are cached too;
            // only the empty scan at 48 undoes it.
            done = true;

            string wanted = Plugin.FontName.Value.Trim();
            if (wanted.ToLowerInvariant() == "default")
            {
                return null;
            }

            try
            {
                Dictionary<Font, int> used = new Dictionary<Font, int>();
                foreach (Text text in Resources.FindObjectsOfTypeAll<Text>())
                {
                    if (text != null && text.font != null && text.font.dynamic)
                    {
                        int count;
                        // A missing key leaves count at 0, so a font's first sighting stores 1.
                        used.TryGetValue(text.font, out count);
                        used[text.font] = count + 1;
                    }
                }
                if (used.Count == 0)
                {
                    Plugin.LogVerbose("[Stats] No game font found, using the default font");
                    done = false; // try again on the next call
                    return null;
                }

                Plugin.LogVerbose("[Stats] Fonts used by the game: " +
                                  string.Join(", ", used.OrderByDescending(u => u.Value).Select(u => u.Key.name + " (" + u.Value + ")").ToArray()));

                // The keywords compare case-insensitively, but the lookup at 57 needs the exact
                // font name.
                if (wanted.Length > 0 && wanted.ToLowerInvariant() != "auto")
                {
                    font = used.Keys.FirstOrDefault(f => f.name == wanted);
                    if (font == null)
                    {
                        Plugin.Log.LogWarning("[Stats] Font '" + wanted + "' not found, using the game's main font instead");
                    }
                }
                if (font == null)
                {
                    // Used is non-empty here, so First cannot throw.
                    font = used.OrderByDescending(u => u.Value).First().Key;
                }
                Plugin.Log.LogInfo("[Stats] Panel font: " + font.name);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("[Stats] Could not pick a game font: " + ex.Message);
                font = null;
            }
            return font;
        }
    }
}
