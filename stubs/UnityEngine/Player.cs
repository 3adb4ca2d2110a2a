// Stand-in for Unity 4's player services, so that the game's scripts run here: Time, Input, KeyCode,
// Application, Screen, Debug, Resources, SystemInfo, LayerMask and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		public static int frameCount { get; internal set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		LeftShift = 304, RightShift = 303,
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static string[] joysticks = new string[0];

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		/// <summary>
		/// An axis name that was never set reads 0 here; Unity throws an ArgumentException for an
		/// axis not set up in the Input Manager.
		/// </summary>
		public static float GetAxis(string name)
		{
			float v;
			axes.TryGetValue(name, out v);
			return v;
		}
		public static string[] GetJoystickNames() { return joysticks.ToArray(); }
	}

	public static class Application
	{
		public static int targetFrameRate = -1;
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; }
		public static string persistentDataPath { get { Directory.CreateDirectory(EngineHost.persistentDataPath); return EngineHost.persistentDataPath; } }

		public static void Quit() { EngineHost.quitRequested = true; }
		public static void LoadLevel(string name) { EngineHost.RequestLoad(new AsyncOperation(name)); }
		public static void LoadLevel(int index) { LoadLevel(EngineHost.SceneName(index)); }
		public static AsyncOperation LoadLevelAsync(string name)
		{
			AsyncOperation op = new AsyncOperation(name);
			EngineHost.RequestLoad(op);
			return op;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1920 by 1080 unless code assigns them; in Unity these are read-only and report
		/// the real screen or window size.
		/// </summary>
		public static int width = 1920, height = 1080;
		public static bool showCursor = true, lockCursor;
	}

	public static class Debug
	{
		/// <summary>
		/// All three go to the same writer with nothing marking warnings or errors, while Unity
		/// keeps each message's log type.
		/// </summary>
		public static void Log(object message) { EngineHost.Write(message); }
		public static void LogWarning(object message) { EngineHost.Write(message); }
		public static void LogError(object message) { EngineHost.Write(message); }
	}

	public static class Resources
	{
		// Reads an asset of the Resources folder (Assets/Resources/<path>.asset in the program's folder), written as
		// JSON of its fields; an AudioClip field is a placeholder clip named after its JSON string.
		public static Object Load(string path, Type type)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", path + ".asset");
			if (!File.Exists(file)) return null;
			Object asset = (Object)FromJson(JsonNode.Parse(File.ReadAllText(file)), type);
			asset.name = Path.GetFileName(path);
			return asset;
		}

		static object FromJson(JsonNode node, Type type)
		{
			if (node == null) return null;
			if (typeof(Object).IsAssignableFrom(type) && node is JsonValue)
			{
				Object o = (Object)Activator.CreateInstance(type);
				o.name = node.GetValue<string>();
				return o;
			}
			if (node is JsonValue) return node.Deserialize(type);
			if (node is JsonArray)
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				foreach (JsonNode item in (JsonArray)node) list.Add(FromJson(item, element));
				if (!type.IsArray) return list;
				Array array = Array.CreateInstance(element, list.Count);
				list.CopyTo(array, 0);
				return array;
			}
			object result = Activator.CreateInstance(type);
			foreach (KeyValuePair<string, JsonNode> field in (JsonObject)node)
			{
				FieldInfo f = type.GetField(field.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null) f.SetValue(result, FromJson(field.Value, f.FieldType));
			}
			return result;
		}
	}

	public static class SystemInfo
	{
		public static bool supportsImageEffects = true, supportsRenderTextures = true;
		/// <summary>
		/// The format argument is ignored, so every format gets the same answer, while Unity
		/// answers per format.
		/// </summary>
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return supportsRenderTextures; }
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
		public static int NameToLayer(string name)
		{
			for (int i = 0; i < 32; i++) if (EngineHost.layerNames[i] == name) return i;
			return -1;
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	/// <summary>
	/// Header and Range drop their arguments here; Unity's keep them in public fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}
