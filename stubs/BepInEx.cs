// Stand-in for the BepInEx loader: the plug-in base class, a config file that is really read and
// written ("[Section]" and "Key = Value" lines), the log, the attributes and the chainloader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin(string GUID, string Name, string Version) : Attribute
	{
		public string GUID { get; } = GUID;
		public string Name { get; } = Name;
		public string Version { get; } = Version;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags) : Attribute
	{
		public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
		public string DependencyGUID { get; } = DependencyGUID;
		public DependencyFlags Flags { get; } = Flags;
	}

	public class BaseUnityPlugin : MonoBehaviour
	{
		public ConfigFile Config { get; }
		public ManualLogSource Logger { get; }

		protected BaseUnityPlugin()
		{
			var info = GetType().GetCustomAttribute<BepInPlugin>();
			Config = new ConfigFile(Path.Combine(Bootstrap.Chainloader.ConfigPath, info.GUID + ".cfg"));
			Logger = new ManualLogSource(info.Name);
		}
	}
}

namespace BepInEx.Bootstrap
{
	/// <summary>
	/// Unlike the BepInEx chainloader, which orders plug-ins by their BepInDependency attributes
	/// and skips one whose hard dependency is missing, Load here reads no dependency and creates
	/// every marked class.
	/// </summary>
	public static class Chainloader
	{
		public static string ConfigPath = "config";

		/// <summary> Creates each [BepInPlugin] class of the assembly on a GameObject of its own. </summary>
		public static List<BaseUnityPlugin> Load(Assembly assembly) => assembly.GetTypes()
			.Where(t => t.GetCustomAttribute<BepInPlugin>() != null)
			.Select(t => (BaseUnityPlugin)new GameObject(t.Name).AddComponent(t)).ToList();
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource(string sourceName)
	{
		public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
		public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");
	}
}

namespace BepInEx.Configuration
{
	public class ConfigFile
	{
		private readonly string _path;
		private readonly Dictionary<string, string> _read = new();
		private readonly List<ConfigEntryBase> _entries = new();
		public event EventHandler<SettingChangedEventArgs> SettingChanged;

		public ConfigFile(string path)
		{
			_path = path;
			var section = "";
			foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : [])
				if (line.StartsWith('['))
					section = line.Trim('[', ']');
				else if (line.Split(" = ", 2) is [var key, var value])
					_read[section + "/" + key] = value;
		}

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
			Bind(section, key, defaultValue, new ConfigDescription(description));

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
		{
			var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
			if (_read.TryGetValue(section + "/" + key, out var text))
				entry.BoxedValue = Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
			_entries.Add(entry);
			Save();
			return entry;
		}

		/// <summary>
		/// BepInEx also writes a header and each entry's description, type and default value as
		/// comment lines, while this stub writes only section lines and "Key = Value" lines.
		/// </summary>
		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
			File.WriteAllLines(_path, _entries.GroupBy(e => e.Section).SelectMany(g => g
				.Select(e => e.Key + " = " + Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture))
				.Prepend($"[{g.Key}]").Append("")));
		}

		internal void OnChanged(ConfigEntryBase entry)
		{
			Save();
			SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
		}
	}

	public class SettingChangedEventArgs(ConfigEntryBase changedSetting) : EventArgs
	{
		public ConfigEntryBase ChangedSetting { get; } = changedSetting;
	}

	public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
	{
		public string Description { get; } = description;
		public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
	}

	public abstract class ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, ConfigDescription description)
	{
		public ConfigFile ConfigFile { get; } = file;
		public string Section { get; } = section;
		public string Key { get; } = key;
		public object DefaultValue { get; } = defaultValue;
		public ConfigDescription Description { get; } = description;
		/// <summary> Kept inside the acceptable values; setting it raises no event. </summary>
		public abstract object BoxedValue { get; set; }
	}

	public class ConfigEntry<T>(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
		: ConfigEntryBase(file, section, key, defaultValue, description)
	{
		private T _value = defaultValue;

		public override object BoxedValue
		{
			get => _value;
			set => _value = (T)(Description.AcceptableValues?.Clamp(value) ?? value);
		}

		public T Value
		{
			get => _value;
			set
			{
				var old = _value;
				BoxedValue = value;
				if (!EqualityComparer<T>.Default.Equals(old, _value))
					ConfigFile.OnChanged(this);
			}
		}
	}

	public abstract class AcceptableValueBase
	{
		public abstract object Clamp(object value);
	}

	/// <summary>
	/// BepInEx throws when minValue is not below maxValue, but this stub accepts any pair.
	/// </summary>
	public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
	{
		public T MinValue { get; } = minValue;
		public T MaxValue { get; } = maxValue;

		public override object Clamp(object value) =>
			MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
	}

	/// <summary> A value outside the list becomes the list's first. </summary>
	public class AcceptableValueList<T>(params T[] acceptableValues) : AcceptableValueBase
	{
		public override object Clamp(object value) => acceptableValues.Contains((T)value) ? value : acceptableValues[0];
	}
}
