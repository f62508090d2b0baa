// Plain stand-in for BepInEx 5: the plug-in attribute and base class, the logger, and the
// chainloader step that starts each plug-in of an assembly.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>
        /// Adds each [BepInPlugin] type of the assembly to a new GameObject, which runs its Awake.
        /// </summary>
        public static void LoadPlugins(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                var info = type.GetCustomAttribute<BepInPlugin>();
                if (info != null && typeof(BaseUnityPlugin).IsAssignableFrom(type))
                    new GameObject(info.Name).AddComponent(type);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void LogMessage(object data) => Log("Message", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        void Log(string level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");
    }
}
