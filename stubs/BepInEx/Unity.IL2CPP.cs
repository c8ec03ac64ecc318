// Stand-in for BepInEx's IL2CPP loader: the plug-in base class and the chain-loader's list of loaded plug-ins.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(meta?.Name ?? GetType().Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, (meta?.GUID ?? GetType().Name) + ".cfg"), false);
        }

        public ConfigFile Config { get; }
        public ManualLogSource Log { get; }
        public abstract void Load();

        /// <summary>Makes a manager GameObject that lives on and adds the component to it.</summary>
        public T AddComponent<T>() where T : Component
        {
            var go = new GameObject(GetType().Name + "_Manager") { hideFlags = HideFlags.HideAndDontSave };
            return go.AddComponent<T>();
        }
    }

    public class IL2CPPChainloader
    {
        public static IL2CPPChainloader Instance { get; } = new();
        public Dictionary<string, PluginInfo> Plugins { get; } = new();
    }
}
