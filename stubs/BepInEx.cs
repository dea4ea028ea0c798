// Stand-in for BepInEx, the mod loader: the plug-in base class with its log, and the attributes a plug-in declares.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// A plug-in without a BepInPlugin attribute gets a log named after its class in this stub,
    /// while BepInEx itself refuses to construct such a plug-in.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private ManualLogSource logger;

        /// <summary>
        /// The plug-in's log, named after the name in its BepInPlugin attribute.
        /// </summary>
        protected ManualLogSource Logger => logger ??= new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
    }

    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info   :" + SourceName + "] " + data);
        }
    }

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
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName)
        {
            this.ProcessName = ProcessName;
        }

        public string ProcessName { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
            this.DependencyGUID = DependencyGUID;
        }

        public string DependencyGUID { get; }
    }
}
