/*
 * Stand-in for BepInEx 6 (IL2CPP): the plug-in attribute and base class, the config folder, the
 * console log, config files that really read and write their file, and a chainloader that loads a
 * plug-in assembly as the mod loader does: each [BepInPlugin] class is created, handed its log,
 * loaded and listed in Plugins.
 */
using System.Reflection;
using BepInEx.Logging;
using Il2CppInterop.Runtime.Injection;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name, this.Version) = (GUID, Name, Version);
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config; set by the host before any plug-in loads.</summary>
        public static string ConfigPath { get; set; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public object Instance;
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        // A console line as BepInEx prints it, e.g. "[Info   :FM Tweaks] [FMTweaks] 1.0.0 loaded".
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Core.Logging.Interpolation
{
    /// <summary>BepInEx keeps its interpolated log-string handlers here; this stand-in logs plain strings.</summary>
    public static class InterpolatedLogging
    {
    }
}

namespace BepInEx.Bootstrap
{
    public abstract class BaseChainloader<TPlugin>
    {
        /// <summary>The loaded plug-ins by GUID; the host lists other installed plug-ins here too.</summary>
        public Dictionary<string, PluginInfo> Plugins { get; } = new();
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; internal set; }

        public abstract void Load();

        public T AddComponent<T>() where T : UnityEngine.MonoBehaviour =>
            ClassInjector.Registered.Contains(typeof(T))
                ? (T)Activator.CreateInstance(typeof(T), IntPtr.Zero)
                : throw new InvalidOperationException($"{typeof(T)} is not registered in IL2CPP");
    }

    public class IL2CPPChainloader : Bootstrap.BaseChainloader<BasePlugin>
    {
        public static IL2CPPChainloader Instance { get; set; } = new();

        public void LoadPlugins(string assemblyPath)
        {
            foreach (var type in Assembly.LoadFrom(assemblyPath).GetTypes())
            {
                if (type.GetCustomAttribute<BepInPlugin>() is not { } metadata || !typeof(BasePlugin).IsAssignableFrom(type))
                {
                    continue;
                }

                var plugin = (BasePlugin)Activator.CreateInstance(type);
                plugin.Log = new ManualLogSource(metadata.Name);
                plugin.Load();
                Plugins[metadata.GUID] = new PluginInfo { Metadata = metadata, Instance = plugin };
            }
        }
    }
}
