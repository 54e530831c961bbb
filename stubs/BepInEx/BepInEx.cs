// Stand-in for the BepInEx mod loader, which no registry serves: only the members that src/ uses,
// written from those callers.
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        /// <summary>
        /// The version argument is ignored here, unlike BepInEx, whose attribute keeps it as a
        /// Version property.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }
    }
}

namespace BepInEx.NET.Common
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }
        public Harmony HarmonyInstance { get; }

        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = Logger.CreateLogSource(info.Name);
            // The GUID names the config file.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            HarmonyInstance = new Harmony(info.GUID);
        }

        public abstract void Load();
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only changes this object, unlike BepInEx, where a set saves the
        /// config file by default and raises SettingChanged.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>
    /// An INI-style file of [Section] headers, ## descriptions and "key = value" lines.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, object> entries = new();

        public ConfigFile(string path) { this.path = path; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var id = $"{section}.{key}";
            lock (entries)
            {
                if (entries.TryGetValue(id, out var bound)) return (ConfigEntry<T>)bound;
                var entry = new ConfigEntry<T> { Value = defaultValue };
                string current = null, value = null;
                if (File.Exists(path))
                {
                    foreach (var line in File.ReadAllLines(path))
                    {
                        var text = line.Trim();
                        if (text.StartsWith("[") && text.EndsWith("]")) current = text.Substring(1, text.Length - 2);
                        else if (current == section && text.Split('=') is { Length: 2 } pair && pair[0].Trim() == key) value = pair[1].Trim();
                    }
                }
                if (value != null) entry.Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // A missing key is appended with its own section header, unlike BepInEx, which
                    // rewrites the whole file on save.
                    File.AppendAllText(path, $"[{section}]\n## {description}\n{key} = {Convert.ToString(defaultValue, CultureInfo.InvariantCulture)}\n\n");
                }
                entries[id] = entry;
                return entry;
            }
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Debug, Info, Warning, Error }

    public static class Logger
    {
        public static List<DiskLogListener> Listeners { get; } = new();

        public static ManualLogSource CreateLogSource(string name) { return new ManualLogSource(name); }
    }

    public sealed class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string name) { SourceName = name; }

        public void Log(LogLevel level, object data)
        {
            foreach (var listener in Logger.Listeners) listener.LogEvent(level, SourceName, data);
        }

        public void LogInfo(object data) { Log(LogLevel.Info, data); }

        public void LogError(object data) { Log(LogLevel.Error, data); }
    }

    /// <summary>
    /// Writes each line to a file through a buffer that is not flushed on every line.
    /// </summary>
    public sealed class DiskLogListener
    {
        public TextWriter LogWriter { get; }

        public DiskLogListener(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            LogWriter = TextWriter.Synchronized(new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)));
        }

        internal void LogEvent(LogLevel level, string source, object data) { LogWriter.WriteLine($"[{level}:{source}] {data}"); }
    }
}
