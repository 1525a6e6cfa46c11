// Plain stand-in of the Unity engine: the small static services (Debug, Screen, SystemInfo,
// PlayerPrefs, Resources, LayerMask) and the attributes the scripts carry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}

		internal static void LogException(Exception e)
		{
			Console.Error.WriteLine("Exception: " + e);
		}
	}

	public static class Screen
	{
		public static int width
		{
			get { return 1136; }
		}

		public static int height
		{
			get { return 640; }
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get { return Environment.GetEnvironmentVariable("DEVICE_ID") ?? Environment.MachineName + "-" + Environment.UserName; }
		}
	}

	public struct LayerMask
	{
		private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Player" };

		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(layers, layerName);
		}
	}

	// Kept in a JSON file under Application.persistentDataPath.
	public static class PlayerPrefs
	{
		private static Dictionary<string, JsonElement> values;
		private static string loadedFrom;

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		private static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (values == null || loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
						: new Dictionary<string, JsonElement>();
				}
				return values;
			}
		}

		private static void Set(string key, object value)
		{
			Values[key] = JsonSerializer.SerializeToElement(value);
			Save();
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
			Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
		private static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

		public static Object Load(string path)
		{
			GameObject asset;
			Func<GameObject> builder;
			if (!loaded.TryGetValue(path, out asset) && prefabs.TryGetValue(path, out builder))
			{
				asset = Scenes.BuildAsset(builder);
				asset.name = path.Substring(path.LastIndexOf('/') + 1);
				loaded[path] = asset;
			}
			return asset;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return Assets.All(type);
		}

		internal static void Reset()
		{
			prefabs.Clear();
			loaded.Clear();
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ContextMenu : Attribute
	{
		public ContextMenu(string itemName)
		{
		}
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName)
		{
		}
	}
}
