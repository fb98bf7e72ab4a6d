// Stand-in for the BepInEx mod loader's plug-in API (BepInEx.dll), written from what the plug-in
// calls: the plug-in attributes, the base plug-in class with its logger and its config file, and
// config entries read from BepInEx/config/<GUID>.cfg under the working directory.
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
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            Guid = guid;
            Name = name;
            Version = version;
        }

        public string Guid { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string processName) => ProcessName = processName;

        public string ProcessName { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // Set up from the plug-in's BepInPlugin attribute when the component is made.
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            // The path is relative to the working directory, whereas BepInEx roots it at its own
            // config folder under the game directory.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.Guid + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        // Hidden, as the loader's console hides debug lines by default.
        public void LogDebug(object data) { }

        private void Write(string level, object data) => Console.WriteLine($"[{level} : {SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), string> _values = new();

        // Reads "[Section]" lines, then "Key = Value" lines; "#" starts a comment line.
        public ConfigFile(string path)
        {
            // When the file is missing, every entry keeps its default and no file is ever written.
            // In BepInEx, Bind saves the file with the bound entries and their defaults.
            if (!File.Exists(path))
                return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1].Trim();
                else if (equals > 0 && !line.StartsWith('#'))
                    _values[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Each call makes a new entry. BepInEx instead returns the entry already bound to that
            // section and key.
            var entry = new ConfigEntry<T>(configDescription.AcceptableValues) { Value = defaultValue };
            if (_values.TryGetValue((section, key), out string text))
                entry.Value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            return entry;
        }
    }

    public sealed class ConfigEntry<T>
    {
        private readonly AcceptableValueBase _acceptableValues;
        private T _value;

        internal ConfigEntry(AcceptableValueBase acceptableValues) => _acceptableValues = acceptableValues;

        public T Value
        {
            get => _value;
            set => _value = _acceptableValues == null ? value : (T)_acceptableValues.Clamp(value);
        }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }
}
