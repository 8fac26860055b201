// Stand-in for the BepInEx 5 loader (BepInEx, .Configuration, .Logging, .Bootstrap): plugins take their
// logger and .cfg from their BepInPlugin attribute; the .cfg is really read and written; Chainloader.Load
// is the host's call that loads the plugins of the named assemblies.
namespace BepInEx
{
    using System;
    using System.IO;
    using System.Reflection;
    using BepInEx.Configuration;
    using BepInEx.Logging;
    using UnityEngine;

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// This stub drops Version, while BepInEx's attribute keeps it, parsed, as its Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
        public string GUID { get; }
        public string Name { get; }
    }

    public static class Paths
    {
        /// BepInEx/config under the working directory.
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string sourceName) => source = sourceName;
        void Log(string level, object data) => System.Console.WriteLine($"[{level,-7}:{source,10}] {data}");
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogDebug(object data) => Log("Debug", data);
    }
}

namespace BepInEx.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    public record ConfigDefinition(string Section, string Key);

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; internal set; }
        public string Description { get; internal set; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here only stores it. In BepInEx it raises SettingChanged and saves the
        /// file when SaveOnConfigSet is on.
        /// </summary>
        public T Value { get; set; }
        public override object BoxedValue => Value;
    }

    /// `[Section]`, `Key = Value` and `#` comments.
    public class ConfigFile
    {
        readonly string path;
        readonly List<ConfigEntryBase> entries = new();

        /// What the file holds that nothing has bound.
        Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            if (!File.Exists(path))
            {
                if (saveOnInit) Save();
                return;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && eq > 0) OrphanedEntries[new(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        /// Takes the value the file holds, if any, and saves the file.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // A second Bind of a section and key already bound gives a fresh entry at its default,
            // and both entries are saved. BepInEx instead hands back the entry already bound.
            var entry = new ConfigEntry<T> { Definition = new(section, key), Description = description, Value = defaultValue };
            if (OrphanedEntries.Remove(entry.Definition, out string text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            entries.Add(entry);
            Save();
            return entry;
        }

        /// Writes the bound entries and the orphans, by section.
        public void Save()
        {
            var lines = entries.Select(e => (e.Definition, $"## {e.Description}\n{e.Definition.Key} = {Format(e.BoxedValue)}"))
                .Concat(OrphanedEntries.Select(o => (Definition: o.Key, $"{o.Key.Key} = {o.Value}")));
            var text = new StringBuilder();
            foreach (var section in lines.GroupBy(l => l.Definition.Section))
            {
                text.Append('[').Append(section.Key).Append("]\n");
                foreach (var line in section) text.Append('\n').Append(line.Item2).Append('\n');
                text.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }

        static string Format(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}

namespace BepInEx.Bootstrap
{
    using System.Collections.Generic;
    using System.Reflection;
    using UnityEngine;

    public class PluginInfo
    {
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
        static GameObject manager;

        /// The host's call: each plugin class of the named assemblies becomes a component of one manager object.
        public static void Load(params string[] assemblyNames)
        {
            manager ??= new GameObject("BepInEx_Manager");
            foreach (string name in assemblyNames)
                foreach (var type in Assembly.Load(name).GetTypes())
                    if (type.GetCustomAttribute<BepInPlugin>() is BepInPlugin meta)
                        PluginInfos[meta.GUID] = new PluginInfo { Instance = (BaseUnityPlugin)manager.AddComponent(type) };
        }
    }
}
