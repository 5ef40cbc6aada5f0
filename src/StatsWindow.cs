using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UCHMatchStats
{
    /// <summary>On-screen statistics table (End-of-match style).</summary>
    internal class StatsWindow : MonoBehaviour
    {
        /// <summary>
        /// Static so Hide can reset the state from Tracker without an instance.
        /// </summary>
        static bool visible;
        /// <summary>
        /// Set after the automatic open, so a player who closes the table at match end does not see
        /// it reopen. Hide clears it for the next match.
        /// </summary>
        static bool autoShown;

        GUIStyle title, header, cell, nameCell, line, hint;
        Texture2D background;
        /// <summary>
        /// Styles are sized for this screen height and rebuilt in OnGUI when the height changes.
        /// </summary>
        float builtForHeight;

        /* The smallest a text gets when a name has to be fitted, relative to its style size */
        const float MinNameScale = 0.6f;

        static readonly string[] Columns = { "Deaths", "Kills", "Own trap", "Falls",
            "Goals", "Coins", "Blocks" };

        int cachedVersion = -1;
        List<string> highlights = new List<string>();

        /* Per-line heights of the highlights block, kept so the background box and the text rows
         * in OnGUI are guaranteed to follow exactly the same wrapping. */
        readonly List<float> lineHeights = new List<float>();

        /* Called from Tracker when a new match starts. Ownership of
         * the window lives with the StatsWindow class, so it clears its own
         * visible/autoShown state rather than letting Tracker reach in. */
        internal static void Hide()
        {
            visible = false;
            autoShown = false;
            Report.NewSeed();
        }

        void Update()
        {
            // The toggle works at any time, not only after the match has ended.
            if (Plugin.ToggleKey.Value.IsDown()) visible = !visible;

            /* Open the results table by itself a moment after the match ended */
            if (Plugin.ShowAtMatchEnd.Value && MatchData.Ended && !autoShown
                && Tracker.EndedAt > 0f
                && Time.unscaledTime - Tracker.EndedAt >= Plugin.EndDelay.Value)
            {
                // Set together with visible so the automatic open happens once per match.
                autoShown = true;
                visible = true;
            }
        }

        void BuildStyles(float scale)
        {
            builtForHeight = Screen.height;
            PanelSkin.Load();

            // 1x1 texture that DrawTexture stretches over the panel; used only when PanelSkin has
            // no texture.
            background = new Texture2D(1, 1);
            background.SetPixel(0, 0, new Color(0.08f, 0.07f, 0.11f, 0.92f));
            background.Apply();

            title = new GUIStyle(GUI.skin.label)
            {
                fontSize = Mathf.RoundToInt(30 * scale),
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter,
                wordWrap = false
            };
            title.normal.textColor = PanelSkin.TitleColor;

            header = new GUIStyle(GUI.skin.label)
            {
                fontSize = Mathf.RoundToInt(16 * scale),
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter,
                wordWrap = false
            };
            header.normal.textColor = PanelSkin.HeaderColor;

            cell = new GUIStyle(GUI.skin.label)
            {
                fontSize = Mathf.RoundToInt(19 * scale),
                alignment = TextAnchor.MiddleCenter,
                wordWrap = false
            };
            cell.normal.textColor = PanelSkin.TextColor;

            nameCell = new GUIStyle(cell)
            {
                alignment = TextAnchor.MiddleLeft,
                fontStyle = FontStyle.Bold,
                clipping = TextClipping.Clip
            };

            line = new GUIStyle(GUI.skin.label)
            {
                fontSize = Mathf.RoundToInt(19 * scale),
                alignment = TextAnchor.UpperLeft,
                wordWrap = true
            };
            line.normal.textColor = PanelSkin.LineColor;

            hint = new GUIStyle(GUI.skin.label)
            {
                fontSize = Mathf.RoundToInt(13 * scale),
                alignment = TextAnchor.MiddleCenter,
                wordWrap = false
            };
            hint.normal.textColor = PanelSkin.HintColor;

            Font chosen = FontPicker.Get();
            if (chosen != null)
            {
                // A null font keeps each style's skin font.
                foreach (GUIStyle s in new[] { title, header, cell, nameCell, line, hint })
                {
                    s.font = chosen;
                }
            }
        }

        /// <summary>
        /// Draws a label shrunk to fit its rect. Every column but the name is a fixed one,
        /// so a name longer than its slot would otherwise run behind the next cell.
        /// </summary>
        static void FitLabel(Rect rect, string text, GUIStyle style)
        {
            // nameCell is shared by every row, so the size is restored at the end; otherwise each
            // row would start from the previous shrunk size.
            int original = style.fontSize;
            GUIContent content = new GUIContent(text);
            float width = style.CalcSize(content).x;
            if (width > rect.width)
            {
                // A size of 19 in a 200-wide rect with text 300 wide gives floor(12.67) = 12,
                // above the floor of round(11.4) = 11.
                style.fontSize = Mathf.Max(Mathf.RoundToInt(original * MinNameScale),
                    Mathf.FloorToInt(original * rect.width / width));
                /* Clip alone cuts it off mid glyph; if it is still too wide after shrinking,
                 * trim letters off and mark the cut with "...". */
                while (text.Length > 4 && style.CalcSize(content).x > rect.width)
                {
                    text = text.Substring(0, text.Length - 1);
                    content.text = text.TrimEnd() + "...";
                }
            }
            GUI.Label(rect, content, style);
            style.fontSize = original;
        }

        /// <summary>
        /// Wrapped height of each highlight line, so that long lines do not overlap.
        /// Returns the total.
        /// </summary>
        float MeasureLines(float textWidth, float minHeight, float gap)
        {
            // Must run before the drawing loop each frame; lineHeights[i] belongs to
            // highlights[i].
            lineHeights.Clear();
            float total = 0f;
            foreach (string h in highlights)
            {
                // Each line gets at least minHeight, and a wrapped line gets its wrapped height
                // plus gap.
                float height = Mathf.Max(minHeight,
                    line.CalcHeight(new GUIContent(h), textWidth) + gap);
                lineHeights.Add(height);
                total += height;
            }
            return total;
        }

        void OnGUI()
        {
            if (!visible) return;

            // Sizes are relative to 1080 pixels: 720 gives about 0.67 and 2160 gives 2.0, with the
            // result clamped to 0.6 to 2.5.
            float scale = Mathf.Clamp(Screen.height / 1080f, 0.6f, 2.5f);
            if (title == null || !Mathf.Approximately(builtForHeight, Screen.height))
            {
                BuildStyles(scale);
            }

            // Rebuilt only when Tracker bumps Version, not every frame.
            if (cachedVersion != MatchData.Version)
            {
                cachedVersion = MatchData.Version;
                highlights = Report.Highlights(Plugin.HighlightCount.Value);
            }

            List<PlayerStats> players = MatchData.Players.Values.OrderBy(p => p.Number).ToList();

            float pad = PanelSkin.Padding * scale;
            float rowH = 30 * scale;
            float nameW = 250 * scale;
            float colW = 96 * scale;
            // At scale 1 with seven columns: 250 + 7 * 96 = 922 plus the padding.
            float width = pad * 2 + nameW + colW * Columns.Length;
            float bulletW = 26 * scale;
            float textW = width - pad * 2 - bulletW;

            float linesH = MeasureLines(textW, 30 * scale, 6 * scale);

            // A header row plus one per player, or a single row for the empty message.
            int rows = players.Count > 0 ? players.Count + 1 : 1;
            // These terms must match the y steps below: 46 for the title, 14 for the gap, 34 for
            // the highlights heading and 26 for the hint.
            float height = pad * 2
                         + 46 * scale
                         + rowH * rows
                         + 14 * scale
                         + (highlights.Count > 0 ? 34 * scale + linesH : 0)
                         + 26 * scale;
            // Capped 20 pixels short of the screen; content taller than that runs past the box.
            height = Mathf.Min(height, Screen.height - 20);

            Rect rect = new Rect((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height);
            if (PanelSkin.HasTexture)
            {
                PanelSkin.Draw(rect);
            }
            else
            {
                GUI.DrawTexture(rect, background);
            }

            float x = rect.x + pad;
            float y = rect.y + pad;

            GUI.Label(new Rect(rect.x, y, width, 40 * scale),
                "MATCH STATS  -  " + (MatchData.Rounds + (MatchData.Rounds == 1 ? " round" : " rounds")).ToUpperInvariant(), title);
            y += 46 * scale;

            if (players.Count == 0)
            {
                GUI.Label(new Rect(rect.x, y, width, rowH), "Nothing recorded yet.", cell);
                y += rowH;
            }
            else
            {
                for (int c = 0; c < Columns.Length; c++)
                {
                    GUI.Label(new Rect(x + nameW + c * colW, y, colW, rowH), Columns[c], header);
                }
                y += rowH;

                foreach (PlayerStats p in players)
                {
                    // 8 * scale is left free so the name stops short of the first number column.
                    FitLabel(new Rect(x, y, nameW - 8 * scale, rowH), MatchData.NameOf(p.Number), nameCell);
                    // This order must match Columns.
                    int[] values = { p.Deaths, p.Kills, p.OwnTrapDeaths, p.FallDeaths, p.Goals, p.Coins, p.Blocks };
                    for (int c = 0; c < values.Length; c++)
                    {
                        GUI.Label(new Rect(x + nameW + c * colW, y, colW, rowH), values[c].ToString(), cell);
                    }
                    y += rowH;
                }
            }

            y += 14 * scale;

            if (highlights.Count > 0)
            {
                GUI.Label(new Rect(x, y, width - pad * 2, 30 * scale), "HIGHLIGHTS", header);
                y += 34 * scale;
                for (int i = 0; i < highlights.Count; i++)
                {
                    GUI.Label(new Rect(x, y, bulletW, lineHeights[i]), "•", line);
                    GUI.Label(new Rect(x + bulletW, y, textW, lineHeights[i]), highlights[i], line);
                    y += lineHeights[i];
                }
            }

            // Anchored to the bottom of the box rather than to y, so it stays inside even when the
            // height was capped.
            GUI.Label(new Rect(rect.x, rect.yMax - pad - 22 * scale, width, 22 * scale),
                "Press " + Plugin.ToggleKey.Value + " to close", hint);
        }
    }
}
