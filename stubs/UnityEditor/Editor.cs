// Stand-in for Unity 4's editor API (UnityEditor), so that the game's editor scripts run here: a custom Editor
// found by its [CustomEditor] type, its target, and the scene view's GUI-point-to-ray for an orthographic camera.
// Nothing is drawn; EngineHost plays the editor's part (a pressed inspector button, a mouse event in the scene view).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CustomEditor : Attribute
	{
		internal readonly Type inspectedType;
		public CustomEditor(Type inspectedType) { this.inspectedType = inspectedType; }
	}

	public class Editor : ScriptableObject
	{
		public Object target { get; set; }

		public virtual void OnInspectorGUI() { DrawDefaultInspector(); }
		// The fields are edited by the host (a test sets them), so the default inspector changes nothing.
		public bool DrawDefaultInspector() { return false; }

		// The custom Editor that the editor makes for the target: the class whose [CustomEditor] names its type.
		internal static Editor For(Object target)
		{
			Type type = target.GetType().Assembly.GetTypes().First(t => typeof(Editor).IsAssignableFrom(t)
				&& t.GetCustomAttributes(typeof(CustomEditor), false).Cast<CustomEditor>().Any(a => a.inspectedType == target.GetType()));
			Editor editor = (Editor)Activator.CreateInstance(type);
			editor.target = target;
			return editor;
		}

		// OnSceneGUI is a message, found by name as Unity does.
		internal void SceneGUI()
		{
			MethodInfo m = GetType().GetMethod("OnSceneGUI", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null) m.Invoke(this, null);
		}
	}

	public static class HandleUtility
	{
		// The scene view's camera while it sends its GUI events.
		internal static Camera sceneCamera;

		// A GUI point (from the top left, y down) to the scene view camera's ray through it.
		public static Ray GUIPointToWorldRay(Vector2 position)
		{
			return sceneCamera.ScreenPointToRay(new Vector3(position.x, sceneCamera.pixelHeight - position.y, 0));
		}
	}
}
