// Stand-in for the BepInEx plug-in loader: BaseUnityPlugin with its Logger, the BepInPlugin
// attribute and a ManualLogSource that prints to the console.
using System;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPluginAttribute : Attribute
    {
        public BepInPluginAttribute(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPluginAttribute)Attribute.GetCustomAttribute(GetType(), typeof(BepInPluginAttribute));
            Logger = new Logging.ManualLogSource(info?.Name ?? GetType().Name);
        }

        protected Logging.ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info   ", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error  ", data);

        /// <summary>
        /// This stub writes straight to Console, while BepInEx's ManualLogSource raises log events
        /// that its registered listeners write out.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level}:{SourceName,10}] {data}");
    }
}
