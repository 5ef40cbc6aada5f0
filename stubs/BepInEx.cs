/* Stands in for BepInEx 5, the mod loader, which is not served here: the plugin attribute, the plugin base class,
 * the config file and the log, with only the members that the mod calls. */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Version is dropped in this stub, whereas BepInEx keeps it as the attribute's Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /* The log is named after the plugin, the config file after its GUID, in the game's BepInEx/config folder */
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        /* "Section.Key" -> the value as the file writes it */
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            // A missing file leaves every Bind at its default, and this stub never writes the
            // file; BepInEx creates it with the bound defaults and descriptions.
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int cut = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && cut > 0) values[section + "." + line.Substring(0, cut).Trim()] = line.Substring(cut + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            T value = defaultValue;
            if (values.TryGetValue(section + "." + key, out string raw) && Parse(raw, typeof(T)) is T parsed) value = parsed;
            return new ConfigEntry<T>(value, configDescription.AcceptableValues);
        }

        /* null where the text does not parse, so the default stays */
        private static object Parse(string raw, Type type)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            if (type == typeof(string)) return raw;
            if (type == typeof(bool)) return bool.TryParse(raw, out bool b) ? b : null;
            if (type == typeof(int)) return int.TryParse(raw, NumberStyles.Integer, invariant, out int i) ? i : null;
            if (type == typeof(float)) return float.TryParse(raw, NumberStyles.Float, invariant, out float f) ? f : null;
            // Only a single key name parses here, whereas BepInEx also reads shortcuts that add
            // modifier keys joined with +.
            if (type == typeof(KeyboardShortcut)) return Enum.TryParse(raw, out KeyCode key) ? new KeyboardShortcut(key) : null;
            return null;
        }
    }

    public class ConfigEntry<T>
    {
        private readonly AcceptableValueBase acceptable;
        private T value;

        internal ConfigEntry(T value, AcceptableValueBase acceptable)
        {
            this.acceptable = acceptable;
            Value = value;
        }

        public T Value
        {
            get { return value; }
            set { this.value = acceptable == null ? value : (T)acceptable.Clamp(value); }
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            AcceptableValues = acceptableValues;
        }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min, max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        public override object Clamp(object value)
        {
            T v = (T)value;
            return min.CompareTo(v) > 0 ? min : max.CompareTo(v) < 0 ? max : v;
        }
    }

    public struct KeyboardShortcut
    {
        private readonly KeyCode key;

        public KeyboardShortcut(KeyCode mainKey)
        {
            key = mainKey;
        }

        /// <summary>True in the frame in which the key went down.</summary>
        public bool IsDown()
        {
            // Only the main key is checked here, whereas in BepInEx IsDown also requires the
            // shortcut's modifier keys to be held.
            return Input.GetKeyDown(key);
        }

        public override string ToString()
        {
            return key.ToString();
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string name;

        public ManualLogSource(string sourceName)
        {
            name = sourceName;
        }

        public void LogInfo(object data)
        {
            Write("Info", data);
        }

        public void LogWarning(object data)
        {
            Write("Warning", data);
        }

        private void Write(string level, object data)
        {
            Console.Out.WriteLine($"[{level,-7}:{name,10}] {data}");
        }
    }
}
