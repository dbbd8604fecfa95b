// Stand-ins for the mod loader (BepInEx): the plug-in attributes, BaseUnityPlugin with its logger
// and config file path, the config folder, and Harmony's UnpatchSelf, which the loader's own
// Harmony has and the served one lacks.
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public static class Paths
    {
        /// <summary>The folder of the plug-ins' config files; the host sets it.</summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    /// <summary>A plug-in: its logger is named after it and its config file is GUID.cfg in the config folder.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    public static class HarmonyExtensions
    {
        /// <summary>Removes every patch that this Harmony instance applied.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public ConfigFile(string configPath) { ConfigFilePath = configPath; }

        public string ConfigFilePath { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes each message to the console as "[Level:Source] message".</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) => Console.WriteLine("[Info   :" + SourceName + "] " + data);
        public void LogWarning(object data) => Console.WriteLine("[Warning:" + SourceName + "] " + data);
    }
}
