// Stand-in for the BepInEx mod loader: the chainloader that starts plug-ins.
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // The loaded plug-ins by GUID.
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // The kept object every plug-in is a component of.
        public static GameObject ManagerObject { get; private set; }

        // Host's part: loads the given plug-in types (instead of scanning the plugins folder).
        // Each becomes a component of the manager object, so its Awake runs at once. Types that
        // depend on others in the same call are loaded after them.
        public static List<PluginInfo> Load(params Type[] pluginTypes)
        {
            var loaded = new List<PluginInfo>();
            if (pluginTypes == null) return loaded;

            foreach (var type in Order(pluginTypes))
            {
                var metadata = BepInPlugin.Of(type);
                if (metadata == null || !typeof(BaseUnityPlugin).IsAssignableFrom(type) || type.IsAbstract)
                {
                    Logger.LoaderLog.LogError("Skipping type " + type.FullName + ": not a BepInEx plug-in.");
                    continue;
                }
                if (PluginInfos.ContainsKey(metadata.GUID))
                {
                    Logger.LoaderLog.LogWarning("Skipping [" + metadata.Name + " " + metadata.Version
                        + "]: a plug-in with the GUID " + metadata.GUID + " is already loaded.");
                    continue;
                }

                if (ManagerObject == null)
                {
                    ManagerObject = new GameObject("BepInEx_Manager");
                    UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
                }

                var info = new PluginInfo
                {
                    Metadata = metadata,
                    Location = type.Assembly.Location
                };
                // Recorded before the component is made, so the plug-in finds its record.
                PluginInfos[metadata.GUID] = info;
                Logger.LoaderLog.LogInfo("Loading [" + metadata.Name + " " + metadata.Version + "]");
                try
                {
                    info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(type);
                }
                catch (Exception e)
                {
                    PluginInfos.Remove(metadata.GUID);
                    Logger.LoaderLog.LogError("Error loading [" + metadata.Name + "]: " + e);
                    continue;
                }
                loaded.Add(info);
            }
            return loaded;
        }

        // The given order, except that a type comes after the given types it depends on.
        private static List<Type> Order(Type[] types)
        {
            var byGuid = new Dictionary<string, Type>();
            foreach (var t in types)
            {
                var m = t != null ? BepInPlugin.Of(t) : null;
                if (m != null && !byGuid.ContainsKey(m.GUID)) byGuid[m.GUID] = t;
            }
            var result = new List<Type>();
            var visiting = new HashSet<Type>();
            foreach (var t in types) Visit(t, byGuid, visiting, result);
            return result;
        }

        private static void Visit(Type t, Dictionary<string, Type> byGuid, HashSet<Type> visiting, List<Type> result)
        {
            if (t == null || result.Contains(t) || !visiting.Add(t)) return;
            foreach (var d in BepInDependency.Of(t))
            {
                Type dep;
                if (byGuid.TryGetValue(d.DependencyGUID, out dep)) Visit(dep, byGuid, visiting, result);
            }
            result.Add(t);
        }
    }
}
