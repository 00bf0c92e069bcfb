// Stand-in for the BepInEx mod loader, which cannot be had here: the plug-in attributes and base
// class, its folders, a plain-text config file and a console logger, with only the members that the
// plug-in, the example and the tests call.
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
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; private set; }
        public string Name { get; private set; }
        public string Version { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string processName)
        {
            ProcessName = processName;
        }

        public string ProcessName { get; private set; }
    }

    /// <summary>The loader's folders: BepInEx/plugins and BepInEx/config under the current folder, unless the host sets them.</summary>
    public static class Paths
    {
        private static string s_pluginPath;
        private static string s_configPath;

        public static string PluginPath
        {
            get { return s_pluginPath ?? Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "plugins"); }
            set { s_pluginPath = value; }
        }

        public static string ConfigPath
        {
            get { return s_configPath ?? Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"); }
            set { s_configPath = value; }
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; private set; }
        public ConfigFile Config { get; private set; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    /// <summary>
    /// A text file of "[Section]" heads and "Key = value" lines. A key present in the file gives its
    /// value; a missing one is written under its section with its default and its description.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;

        public ConfigFile(string path)
        {
            _path = path;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var lines = new List<string>(File.Exists(_path) ? File.ReadAllLines(_path) : new string[0]);
            string current = null;
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    if (current == section) sectionEnd = i + 1;
                    continue;
                }
                if (current != section) continue;
                if (line.Length > 0) sectionEnd = i + 1;
                int equals = line.IndexOf('=');
                if (equals > 0 && line.Substring(0, equals).Trim() == key)
                    return new ConfigEntry<T>((T)Convert.ChangeType(line.Substring(equals + 1).Trim(),
                        typeof(T), CultureInfo.InvariantCulture));
            }

            var added = new List<string>();
            if (sectionEnd < 0)
            {
                if (lines.Count > 0) added.Add("");
                added.Add("[" + section + "]");
                sectionEnd = lines.Count;
            }
            added.Add("# " + description);
            added.Add(key + " = " + Convert.ToString(defaultValue, CultureInfo.InvariantCulture));
            lines.InsertRange(sectionEnd, added);
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, lines);
            return new ConfigEntry<T>(defaultValue);
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes one console line a message, with its level and the source's name.</summary>
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }

        private void Write(string level, object data)
        {
            Console.WriteLine("[" + level + ":" + _sourceName + "] " + data);
        }
    }
}
