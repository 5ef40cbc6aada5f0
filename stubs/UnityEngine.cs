/* Stands in for the Unity engine (UnityEngine and UnityEngine.UI), with no renderer: objects and components, the GUI
 * calls that the mod makes, and PlayerLoop, the frame loop that the host drives. A GUI call draws nothing: it adds a
 * line of text to GUI.Drawn. Text is measured with a plain metric: a character is half the font size wide, a line
 * 1.2 times the font size high. */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        /* Every component added and not yet destroyed */
        internal static readonly List<Component> Live = new List<Component>();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Live.OfType<T>().ToArray();
        }

        /// <summary>
        /// Destruction is immediate here and reaches only this object's components, each of which
        /// gets OnDestroy once; Unity delays destruction to the end of the frame.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            foreach (Component c in obj.components)
            {
                if (Live.Remove(c)) c.Call("OnDestroy");
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        /// <summary>
        /// The name is ignored in this stub, whereas Unity gives the object that name.
        /// </summary>
        public GameObject(string name)
        {
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            Live.Add(c);
            c.Call("Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        /// <summary>The first T on this object, else on its parent's, and so on up.</summary>
        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.components.OfType<T>().FirstOrDefault();
                if (found != null) return found;
            }
            return null;
        }

        /* Unity calls its messages (Awake, Update, OnGUI, OnDestroy) whether they are public or not */
        internal void Call(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        public Transform parent { get; set; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            // Returns only live components, so a Font or Texture2D is never found here, unlike
            // Unity, where this also returns loaded assets such as fonts.
            return Object.FindObjectsOfType<T>();
        }
    }

    public class Font : Object
    {
        public Font(string name)
        {
            this.name = name;
        }

        public string name { get; }
        public bool dynamic => true;
    }

    /// <summary>The frame loop: frames of 1/10 s, each runs Update on every live behaviour, then OnGUI.</summary>
    public static class PlayerLoop
    {
        public static void Run(float seconds)
        {
            for (int frame = 0; frame < Math.Round(seconds * 10f); frame++)
            {
                Time.unscaledTime += 0.1f;
                Input.NextFrame();
                foreach (Component c in Object.Live.ToArray()) c.Call("Update");
                // Each frame clears Drawn and calls OnGUI once, whereas Unity calls OnGUI for
                // several events a frame, such as layout and repaint.
                GUI.Drawn.Clear();
                foreach (Component c in Object.Live.ToArray()) c.Call("OnGUI");
            }
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    /// <summary>
    /// Only F1 to F12 exist here, numbered from zero, unlike Unity's much larger KeyCode, which
    /// uses other values.
    /// </summary>
    public enum KeyCode { F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>The key goes down in the next frame.</summary>
        public static void Press(KeyCode key)
        {
            pressed.Add(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        internal static void NextFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class ColorUtility
    {
        /// <summary>#RGB, #RRGGBB or #RRGGBBAA.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            // Without a leading # nothing parses here, and the four-digit #RGBA form is refused;
            // Unity accepts both #RGBA and named colours such as "red".
            string hex = htmlString.StartsWith("#") ? htmlString.Substring(1) : "";
            if (hex.Length == 3) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6) hex += "FF";
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint rgba))
            {
                return false;
            }
            color = new Color((rgba >> 24) / 255f, (rgba >> 16 & 0xFF) / 255f, (rgba >> 8 & 0xFF) / 255f, (rgba & 0xFF) / 255f);
            return true;
        }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(params float[] values) => values.Min();
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        /// <summary>
        /// Uses a fixed absolute tolerance of 1e-6 here, whereas Unity scales its tolerance with
        /// the larger magnitude of the two values.
        /// </summary>
        public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-6f;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMax => x + width;
        public float yMax => y + height;

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
        {
            return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", x, y, width, height);
        }
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Bilinear }
    public enum TextureWrapMode { Clamp }
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }
    public enum TextClipping { Overflow, Clip }

    /* No renderer: a texture has a size and settings, no pixels */
    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>A PNG gives the texture the width and height of its IHDR header; anything else is refused.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Only the size is read, and a JPEG is refused here, though Unity's LoadImage decodes
            // it.
            if (data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature) || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
            {
                return false;
            }
            tex.width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            tex.height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            clipping = other.clipping;
            font = other.font;
            normal.textColor = other.normal.textColor;
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public Font font { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();

        public Vector2 CalcSize(GUIContent content)
        {
            return new Vector2(content.text.Length * fontSize * 0.5f, fontSize * 1.2f);
        }

        /// <summary>With wordWrap, the height of the lines that the words wrap into at that width.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            int perLine = Math.Max(1, (int)(width / (fontSize * 0.5f)));
            int lines = 1, used = 0;
            foreach (string word in content.text.Split(' '))
            {
                if (wordWrap && used > 0 && used + 1 + word.Length > perLine)
                {
                    lines++;
                    used = word.Length;
                }
                else
                {
                    used += (used > 0 ? 1 : 0) + word.Length;
                }
            }
            return lines * fontSize * 1.2f;
        }
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>What the last frame drew, a line each; the host reads it.</summary>
        public static readonly List<string> Drawn = new List<string>();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Label(position, new GUIContent(text), style);
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            Drawn.Add("Label " + position + " size " + style.fontSize + ": " + content.text);
        }

        public static void DrawTexture(Rect position, Texture2D image)
        {
            Drawn.Add("Texture " + position);
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture2D image, Rect texCoords, bool alphaBlend)
        {
            Drawn.Add("Texture " + position + " uv " + texCoords);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public Font font { get; set; }
    }
}
