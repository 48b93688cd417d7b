// Stand-in for the BepInEx mod loader: the plug-in base class, its attributes and its record.
using System;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; protected set; }
        public string Name { get; protected set; }
        public Version Version { get; protected set; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            System.Version parsed;
            this.Version = System.Version.TryParse(Version, out parsed) ? parsed : null;
        }

        internal static BepInPlugin Of(Type type)
        {
            var found = type.GetCustomAttributes(typeof(BepInPlugin), true);
            return found.Length > 0 ? (BepInPlugin)found[0] : null;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        public string DependencyGUID { get; protected set; }

        /// <summary>
        /// The Flags argument is ignored and not kept in this stub, unlike BepInEx, whose attribute
        /// stores it in a Flags property; the enum here also lacks the SoftDependency value that
        /// BepInEx defines.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
        }

        internal static BepInDependency[] Of(Type type)
        {
            var found = type.GetCustomAttributes(typeof(BepInDependency), true);
            var list = new BepInDependency[found.Length];
            for (int i = 0; i < found.Length; i++) list[i] = (BepInDependency)found[i];
            return list;
        }
    }

    // What the loader knows of a loaded plug-in.
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    // The base of every plug-in: its record, its log source and its config file.
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var metadata = BepInPlugin.Of(GetType());
            if (metadata == null)
                throw new InvalidOperationException("Can't create an instance of " + GetType().FullName
                    + " because it inherits from BaseUnityPlugin and the BepInPlugin attribute is missing.");

            PluginInfo info;
            if (Chainloader.PluginInfos.TryGetValue(metadata.GUID, out info) && info.Instance == null)
            {
                info.Instance = this;
            }
            else
            {
                info = new PluginInfo
                {
                    Metadata = metadata,
                    Location = GetType().Assembly.Location,
                    Instance = this
                };
            }
            Info = info;
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }
    }
}
