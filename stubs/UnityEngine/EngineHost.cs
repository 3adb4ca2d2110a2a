// Stand-in only: the Unity player's part (scenes, the frame loop, input, layers, the log), the way in for
// the start program and the tests. Unity has no such class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<KeyValuePair<float, Object>> destroyQueue = new List<KeyValuePair<float, Object>>();
		internal static readonly string[] layerNames = new string[32];
		static readonly List<KeyValuePair<string, Action>> buildList = new List<KeyValuePair<string, Action>>();
		static AsyncOperation pendingLoad;
		static float fixedTimeLeft;
		internal static bool building;

		public static readonly List<string> log = new List<string>();
		public static event Action<string> onLog;
		public static event Action<string> onSceneLoaded;
		public static string persistentDataPath;
		public static bool quitRequested { get; internal set; }
		public static string missingScene { get; private set; }

		static EngineHost() { Reset(); }

		public static void Reset()
		{
			foreach (GameObject go in objects.ToList()) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
			Shader.unsupported.Clear();
			objects.Clear();
			destroyQueue.Clear();
			Physics.triggerPairs.Clear();
			Physics.contactPairs.Clear();
			Physics.gravity = new Vector3(0, -9.81f, 0);
			buildList.Clear();
			pendingLoad = null;
			building = false;
			fixedTimeLeft = 0;
			Time.time = Time.deltaTime = 0;
			Time.frameCount = 0;
			Input.held.Clear(); Input.axes.Clear();
			Input.joysticks = new string[0];
			Array.Clear(layerNames, 0, 32);
			layerNames[0] = "Default"; layerNames[1] = "TransparentFX"; layerNames[2] = "Ignore Raycast"; layerNames[4] = "Water"; layerNames[5] = "UI";
			layerNames[8] = "Terrain";	// a user layer, as the project's settings name it
			log.Clear();
			onLog = null;
			onSceneLoaded = null;
			quitRequested = false;
			missingScene = null;
			Application.loadedLevel = 0;
			Application.loadedLevelName = "";
			persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "MechanicEscape");
		}

		// The build list: Application.LoadLevel(name or index) builds the scene with its builder.
		public static void AddScene(string name, Action build) { buildList.Add(new KeyValuePair<string, Action>(name, build)); }
		internal static string SceneName(int index) { return index >= 0 && index < buildList.Count ? buildList[index].Key : "#" + index; }

		// Builds objects as a scene does: Awake and OnEnable come after the whole build, Start before the first Update.
		public static void BuildScene(Action build)
		{
			int first = objects.Count;
			building = true;
			try { build(); }
			finally { building = false; }
			foreach (GameObject go in objects.Skip(first).ToList())
				if (go.activeInHierarchy)
					foreach (Component c in go.components.ToList()) Wake(c);
		}

		public static void LoadScene(string name)
		{
			int index = buildList.FindIndex(s => s.Key == name);
			if (index < 0)
			{
				missingScene = name;
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList()) go.DestroyNow();
			Application.loadedLevel = index;
			Application.loadedLevelName = name;
			BuildScene(buildList[index].Value);
			foreach (MonoBehaviour mb in Behaviours().ToList()) mb.SendMessageNow("OnLevelWasLoaded", index);
			if (onSceneLoaded != null) onSceneLoaded(name);
		}

		internal static void RequestLoad(AsyncOperation op) { pendingLoad = op; }

		public static void Press(KeyCode key) { Input.held.Add(key); }
		public static void Release(KeyCode key) { Input.held.Remove(key); }
		public static void SetAxis(string name, float value) { Input.axes[name] = value; }
		public static void SetJoystickNames(params string[] names) { Input.joysticks = names; }
		public static void SetLayerName(int layer, string name) { layerNames[layer] = name; }

		// The Unity editor's part: the target's custom Editor draws its inspector with the named button pressed, or
		// gets a mouse event in the scene view that sceneCamera shows; the scene view then repaints the scene's gizmos.
		public static void InspectorGUI(Object target, string button)
		{
			GUILayout.pressed = button;
			try { UnityEditor.Editor.For(target).OnInspectorGUI(); }
			finally { GUILayout.pressed = null; }
		}
		public static void SceneGUI(Object target, Camera sceneCamera, Event e)
		{
			Event.current = e;
			UnityEditor.HandleUtility.sceneCamera = sceneCamera;
			UnityEditor.Editor.For(target).SceneGUI();
			Gizmos.lines.Clear();
			foreach (MonoBehaviour mb in Behaviours().Where(m => m.enabledField).ToList()) mb.SendMessageNow("OnDrawGizmos");
		}

		internal static void Write(object message)
		{
			string line = message == null ? "Null" : message.ToString();
			log.Add(line);
			if (onLog != null) onLog(line);
		}

		internal static IEnumerable<MonoBehaviour> Behaviours()
		{
			return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>();
		}

		internal static void WakeUp(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components.ToList()) Wake(c);
			foreach (Transform child in go.transform.children.ToList()) WakeUp(child.gameObject);
		}

		internal static void Wake(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.destroyed || !c.gameObject.activeInHierarchy) return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				mb.SendMessageNow("Awake");
			}
			if (mb.enabledField && !mb.destroyed && c.gameObject.activeInHierarchy) mb.SendMessageNow("OnEnable");
		}

		internal static void Disable(GameObject go)
		{
			foreach (Component c in go.components.ToList())
			{
				if (c is Behaviour && ((Behaviour)c).enabledField) Disable((Behaviour)c);
				if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
			}
			foreach (Transform child in go.transform.children.ToList())
				if (child.gameObject.activeSelf) Disable(child.gameObject);
		}

		internal static void Disable(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb != null && mb.awoken) mb.SendMessageNow("OnDisable");
		}

		static void Send(string message)
		{
			foreach (MonoBehaviour mb in Behaviours().Where(m => m.started && m.HasMessage(message)).ToList())
				if (mb.enabledField && mb.gameObject.activeInHierarchy) mb.SendMessageNow(message);
		}

		static void Resume(string phase)
		{
			foreach (MonoBehaviour mb in Behaviours().Where(m => m.coroutines.Count > 0).ToList())
				foreach (Coroutine c in mb.coroutines.ToList())
					if (!c.done && c.Ready(phase)) c.Resume();
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in Behaviours().Where(m => m.awoken && !m.started).ToList())
				if (mb.enabledField && mb.gameObject.activeInHierarchy && !mb.started)
				{
					mb.started = true;
					mb.SendMessageNow("Start");
				}
		}

		// One frame: fixed steps (FixedUpdate, physics), Update, coroutines, LateUpdate, cameras, destroys, scene load.
		public static void Step() { Step(Time.fixedDeltaTime); }
		public static void Step(float deltaTime)
		{
			Time.frameCount++;
			Time.time += deltaTime;
			RunStarts();
			for (fixedTimeLeft += deltaTime; fixedTimeLeft >= Time.fixedDeltaTime - 1e-6f; fixedTimeLeft -= Time.fixedDeltaTime)
			{
				Time.deltaTime = Time.fixedDeltaTime;
				Send("FixedUpdate");
				Physics.Simulate();
				Resume("fixed");
			}
			Time.deltaTime = deltaTime;
			RunStarts();
			Send("Update");
			Resume("update");
			Send("LateUpdate");
			foreach (Camera camera in Camera.allCameras.OrderBy(c => c.depth)) camera.RenderFrame();
			foreach (KeyValuePair<float, Object> d in destroyQueue.Where(d => d.Key <= Time.time + 1e-5f).ToList())
			{
				destroyQueue.Remove(d);
				d.Value.DestroyNow();
			}
			if (pendingLoad != null && pendingLoad.allowSceneActivation)
			{
				AsyncOperation op = pendingLoad;
				pendingLoad = null;
				LoadScene(op.scene);
				op.isDone = missingScene != op.scene;
			}
		}

		public static void Step(int frames) { for (int i = 0; i < frames; i++) Step(); }
		public static void Run(float seconds) { for (int i = Mathf.RoundToInt(seconds / Time.fixedDeltaTime); i > 0 && !quitRequested; i--) Step(); }

		// The player closes: every script gets OnApplicationQuit.
		public static void Shutdown()
		{
			foreach (MonoBehaviour mb in Behaviours().ToList()) mb.SendMessageNow("OnApplicationQuit");
		}
	}
}
