// Stand-in for the parts of the BepInEx plugin loader that the plugin calls; the loader itself is not here.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new();
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance;
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Loaded plugins by GUID.
        public static Dictionary<string, PluginInfo> PluginInfos = new();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), object> entries = new();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue)
        {
            if (!entries.TryGetValue((section, key), out var entry))
                entries[(section, key)] = entry = new ConfigEntry<T> { Value = defaultValue };
            return (ConfigEntry<T>)entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entries.TryGetValue((section, key), out var found);
            entry = found as ConfigEntry<T>;
            return entry != null;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        // The loader's Harmony has PatchAll(Type); Lib.Harmony patches one class through its processor.
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
