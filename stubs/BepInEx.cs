// Stand-in for the BepInEx 5 loader: plugin attributes, BaseUnityPlugin with its Logger and Config,
// and the Chainloader that starts plugins; also the UnpatchSelf of its HarmonyX, which Lib.Harmony lacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BepInPlugin : Attribute
	{
		public readonly string GUID, Name;
		public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class BepInDependency : Attribute
	{
		public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
		/// <summary>
		/// The arguments are dropped here, unlike BepInEx, whose chainloader orders plugins by them
		/// and skips one lacking a hard dependency.
		/// </summary>
		public BepInDependency(string guid, DependencyFlags flags) { }
	}

	public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
	{
		protected ManualLogSource Logger { get; }
		public ConfigFile Config { get; }

		protected BaseUnityPlugin()
		{
			BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
			Logger = new ManualLogSource(info.Name);
			Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
		}
	}

	public sealed class PluginInfo { public BaseUnityPlugin Instance; }
}

namespace BepInEx.Bootstrap
{
	public static class Chainloader
	{
		public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();

		/// <summary>The loader's start for the given plugin types, in load order.</summary>
		public static void Start(params Type[] plugins)
		{
			foreach (Type type in plugins)
			{
				var plugin = (BaseUnityPlugin)Activator.CreateInstance(type);
				PluginInfos[type.GetCustomAttribute<BepInPlugin>().GUID] = new PluginInfo { Instance = plugin };
				// The engine calls Awake whatever its access.
				type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(plugin, null);
			}
		}
	}
}

namespace BepInEx.Configuration
{
	public sealed class ConfigEntry<T> { public T Value; }

	public sealed class ConfigFile
	{
		private readonly string path;

		public ConfigFile(string path) { this.path = path; }

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
		{
			if (File.Exists(path))
				foreach (string line in File.ReadAllLines(path))
				{
					string[] pair = line.Split('=', 2);
					// A key matches in any section here, unlike BepInEx, which binds entries by
					// section and key.
					if (pair.Length == 2 && pair[0].Trim() == key)
						return new ConfigEntry<T> { Value = (T)Convert.ChangeType(pair[1].Trim(), typeof(T)) };
				}
			// A missing key is written out, so that the user can find and edit it.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.AppendAllText(path, "[" + section + "]\n# " + description + "\n" + key + " = " + defaultValue + "\n\n");
			return new ConfigEntry<T> { Value = defaultValue };
		}
	}
}

namespace BepInEx.Logging
{
	public sealed class ManualLogSource
	{
		private readonly string name;

		public ManualLogSource(string name) { this.name = name; }

		public void LogInfo(object data) { Write("Info", data); }
		public void LogWarning(object data) { Write("Warning", data); }
		public void LogError(object data) { Write("Error", data); }
		/// <summary>
		/// Lines go straight to the console here, unlike BepInEx, which hands them to its log
		/// listeners.
		/// </summary>
		private void Write(string level, object data) { Console.WriteLine("[" + level + ": " + name + "] " + data); }
	}
}

namespace HarmonyLib
{
	public static class HarmonyX
	{
		public static void UnpatchSelf(this Harmony harmony) { harmony.UnpatchAll(harmony.Id); }
	}
}
