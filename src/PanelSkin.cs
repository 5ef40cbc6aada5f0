using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace UCHMatchStats
{
    /// <summary>
    /// The panel background. If a panel.png sits next to the DLL (or in a textures folder next to it),
    /// it is drawn instead of the flat rectangle.
    ///
    /// The image is border-based: the middle part is stretched, the four edge strips and the four corner pieces keep their
    /// thickness, so the frame keeps its width whatever size the panel has. The border of the PNG and the padding inside it are
    /// set in panel.txt next to the PNG.
    ///
    /// panel.txt:
    ///   border = 60      how thick the frame is, in PNG pixels
    ///   padding = 22     inner distance to the text
    ///   title_color = #FFD040
    ///   header_color = #C0C6E6
    ///   text_color = #FFFFFF
    ///   line_color = #F2F2E6
    ///   hint_color = #A6A6B3
    ///
    /// Without a PNG the built-in panel is used.
    /// </summary>
    internal static class PanelSkin
    {
        internal static float Border { get; private set; } = 60f;
        internal static float Padding { get; private set; } = 22f;
        internal static Color TitleColor { get; private set; } = new Color(1f, 0.82f, 0.25f);
        internal static Color HeaderColor { get; private set; } = new Color(0.75f, 0.78f, 0.9f);
        internal static Color TextColor { get; private set; } = Color.white;
        internal static Color LineColor { get; private set; } = new Color(0.95f, 0.95f, 0.9f);
        internal static Color HintColor { get; private set; } = new Color(0.65f, 0.65f, 0.7f);

        internal static Texture2D Texture { get; private set; }
        /// <summary>
        /// Reading this property triggers the one-time load, so callers can test it before Draw
        /// without calling Load themselves.
        /// </summary>
        internal static bool HasTexture { get { Load(); return Texture != null; } }
        private static bool loaded;

        private static string Find(string file)
        {
            // GetDirectoryName returns null for a root path, so the working directory is used
            // instead.
            string here = Path.GetDirectoryName(typeof(PanelSkin).Assembly.Location) ?? ".";
            string folder = Path.Combine(here, "textures");
            string inFolder = Path.Combine(folder, file);
            // A file in the textures folder wins over one beside the DLL.
            if (File.Exists(inFolder)) return inFolder;
            string beside = Path.Combine(here, file);
            return File.Exists(beside) ? beside : null;
        }

        /// <summary>Loaded on the first use.</summary>
        internal static void Load()
        {
            if (loaded) return;
            // Set before the work, so a missing or broken file is tried only once and not again on
            // every later call.
            loaded = true;
            try
            {
                // panel.txt is read even when there is no panel.png, so its colors apply to the
                // built-in panel too.
                string settings = Find("panel.txt");
                if (settings != null) ReadSettings(settings);

                string png = Find("panel.png");
                if (png == null)
                {
                    Plugin.LogVerbose("[Stats] No panel.png found, using the built-in panel");
                    return;
                }
                // The 2x2 size is a placeholder; LoadImage resizes the texture to the PNG's own
                // size.
                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: false);
                if (!ImageConversion.LoadImage(tex, File.ReadAllBytes(png)))
                {
                    Plugin.Log.LogWarning("[Stats] panel.png could not be read, using the built-in panel");
                    return;
                }
                tex.filterMode = FilterMode.Bilinear;
                // Clamp keeps bilinear filtering from blending in pixels from the opposite edge at
                // the panel's rim.
                tex.wrapMode = TextureWrapMode.Clamp;
                Texture = tex;
                Plugin.Log.LogInfo("[Stats] Custom panel loaded: " + tex.width + " x " + tex.height + ", border " + Border + ", padding " + Padding);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("[Stats] Could not load the custom panel: " + ex.Message);
            }
        }

        private static void ReadSettings(string path)
        {
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int cut = line.IndexOf('=');
                // Lines starting with # and lines without '=' are skipped. Unknown keys are
                // ignored, and a repeated key keeps its last value.
                if (line.StartsWith("#") || cut < 0) continue;
                string key = line.Substring(0, cut).Trim();
                string value = line.Substring(cut + 1).Trim();
                switch (key)
                {
                    // A value that does not parse keeps the current value.
                    case "border": Border = Number(value, Border); break;
                    case "padding": Padding = Number(value, Padding); break;
                    case "title_color": TitleColor = Hex(value, TitleColor); break;
                    case "header_color": HeaderColor = Hex(value, HeaderColor); break;
                    case "text_color": TextColor = Hex(value, TextColor); break;
                    case "line_color": LineColor = Hex(value, LineColor); break;
                    case "hint_color": HintColor = Hex(value, HintColor); break;
                }
            }
        }

        private static float Number(string s, float fallback)
        {
            float value;
            // Invariant culture, so "1.5" parses the same on machines whose locale uses a decimal
            // comma.
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        private static Color Hex(string s, Color fallback)
        {
            Color value;
            // The leading # is optional in panel.txt.
            return ColorUtility.TryParseHtmlString(s.StartsWith("#") ? s : "#" + s, out value) ? value : fallback;
        }

        /// <summary>
        /// Draws the texture as a nine-slice panel: the corners and edges keep their thickness, only the middle part is stretched.
        /// The border is converted into the panel's size with the horizontal scale, then capped at half the panel's width and height.
        /// </summary>
        internal static void Draw(Rect box)
        {
            Texture2D tex = Texture;
            // Only the width sets the scale. A 256 px wide PNG drawn 512 px wide gives sc 2, so a
            // border of 60 becomes 120 px.
            float sc = box.width / tex.width;
            // The cap keeps opposite corners from overlapping on a small panel.
            float bd = Mathf.Min(Border * sc, box.width / 2f, box.height / 2f);
            // Capped at 0.5 so the two border strips never cross in the source image.
            float borderU = Mathf.Clamp(Border / tex.width, 0f, 0.5f);   // how much of the source width the border takes
            float borderV = Mathf.Clamp(Border / tex.height, 0f, 0.5f);   // ... and of its height
            // Whole-pixel edges stop thin seams between neighbouring slices.
            float[] dx = { Mathf.Round(box.x), Mathf.Round(box.x + bd), Mathf.Round(box.xMax - bd), Mathf.Round(box.xMax) };
            float[] dy = { Mathf.Round(box.y), Mathf.Round(box.y + bd), Mathf.Round(box.yMax - bd), Mathf.Round(box.yMax) };
            float[] sx = { 0f, borderU, 1f - borderU, 1f };
            // GUI rows run top-down, so the source rows are listed from the top of the texture (v
            // = 1) down.
            float[] sy = { 1f, 1f - borderV, borderV, 0f };   // texture v runs from the bottom up
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++)
                {
                    Rect dst = Rect.MinMaxRect(dx[c], dy[r], dx[c + 1], dy[r + 1]);
                    // When the border takes half the box, the middle slices have no size and are
                    // skipped.
                    if (dst.width <= 0f || dst.height <= 0f) continue;
                    Rect uv = new Rect(sx[c], sy[r + 1], sx[c + 1] - sx[c], sy[r] - sy[r + 1]);
                    GUI.DrawTextureWithTexCoords(dst, tex, uv, true);
                }
            }
        }
    }
}
