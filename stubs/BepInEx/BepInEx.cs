// Stand-in for the BepInEx loader, not BepInEx itself: the plug-in attribute and base class,
// settings kept in memory (no .cfg file), keyboard shortcuts on the engine stand-in's keys, and
// the loading: each [BepInPlugin] class of an assembly is put on a GameObject (its Awake runs)
// and listed in Chainloader.PluginInfos under its GUID.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }

        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();
    }

    public sealed class PluginInfo
    {
        public BaseUnityPlugin Instance { get; internal set; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> m_entries = new Dictionary<(string, string), ConfigEntryBase>();

        /// The setting under section/key; a new one starts at its default value.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (m_entries.TryGetValue((section, key), out ConfigEntryBase e)) return (ConfigEntry<T>)e;
            var entry = new ConfigEntry<T>(defaultValue, description);
            m_entries[(section, key)] = entry;
            return entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entry = m_entries.TryGetValue((section, key), out ConfigEntryBase e) ? e as ConfigEntry<T> : null;
            return entry != null;
        }

        public int Count => m_entries.Count;
    }

    public abstract class ConfigEntryBase
    {
        public string Description { get; }
        protected ConfigEntryBase(string description) => Description = description;
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }

        internal ConfigEntry(T defaultValue, string description) : base(description) => Value = defaultValue;
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public KeyCode[] Modifiers { get; }

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers;
        }

        /// The main key went down this frame while every modifier is held.
        public bool IsDown() => Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        private static GameObject s_manager;

        /// Loads the [BepInPlugin] classes of a plug-in assembly, as the loader does at start.
        public static void LoadPlugins(Assembly assembly)
        {
            if (!s_manager) s_manager = new GameObject("BepInEx_Manager");
            foreach (Type type in assembly.GetTypes())
            {
                var meta = type.GetCustomAttribute<BepInPlugin>();
                if (meta == null || !typeof(BaseUnityPlugin).IsAssignableFrom(type) || PluginInfos.ContainsKey(meta.GUID)) continue;
                var plugin = (BaseUnityPlugin)s_manager.AddComponent(type);
                PluginInfos[meta.GUID] = new PluginInfo { Instance = plugin };
            }
        }
    }
}
