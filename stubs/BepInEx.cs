// Stand-in for BepInEx, the plug-in loader: the plug-in attributes, the plug-in's config file and its
// log, as far as the plug-in uses them. It does not look for plug-ins: the host adds them itself.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        // Dependencies are not resolved: the host loads what it is given.
        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg")); Logger = new ManualLogSource(info.Name);
        }

        protected ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    public sealed class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string source) => this.source = source;
        public void LogInfo(object data) => Console.WriteLine($"[Info   : {source}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  : {source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly string path;
        public ConfigFile(string path) => this.path = path;

        // The file's "Key = value" under [Section] when present and readable, else the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string current = null;
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                var text = line.Trim(); var parts = text.Split('=');
                if (text.StartsWith("[")) current = text.Trim('[', ']');
                else if (current == section && parts.Length == 2 && parts[0].Trim() == key)
                    try { return new ConfigEntry<T> { Value = (T)Convert.ChangeType(parts[1].Trim(), typeof(T), CultureInfo.InvariantCulture) }; }
                    catch (FormatException) { }
            }
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }

    public sealed class ConfigEntry<T> { public T Value { get; set; } }
}
