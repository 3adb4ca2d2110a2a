// Stand-in for Unity 4's GameObject, Component and Behaviour, so that the game's scripts run here:
// components, active state, layer, tag, lookup by type and name; the shortcuts rigidbody, renderer...
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool dontDestroyOnLoad;
		internal bool activeField = true;
		/// <summary>
		/// Any integer can be stored as the layer in this stub; Unity only accepts layers 0 to 31.
		/// </summary>
		public int layer;
		public bool isStatic;
		/// <summary>
		/// Any string can be assigned as a tag in this stub; Unity throws when the tag is not
		/// defined in the tag manager.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			EngineHost.objects.Add(this);
			AddComponentNoWake(typeof(Transform));
			foreach (Type t in types) AddComponent(t);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeField; } internal set { activeField = value; } }
		public bool activeInHierarchy { get { return !destroyed && activeField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (value == activeField) return;
			bool wasActive = activeInHierarchy;
			activeField = value;
			if (!wasActive && activeInHierarchy && !EngineHost.building) EngineHost.WakeUp(this);
			if (wasActive && !activeInHierarchy) EngineHost.Disable(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = AddComponentNoWake(type);
			if (!EngineHost.building && activeInHierarchy) EngineHost.Wake(c);
			return c;
		}
		internal Component AddComponentNoWake(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObjectField = this;
			components.Add(c);
			return c;
		}

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => c != null && type.IsInstanceOfType(c)); }
		public T GetComponent<T>() { object c = GetComponent(typeof(T)); return c == null ? default(T) : (T)c; }
		public Component[] GetComponents(Type type) { return components.Where(c => c != null && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return new T[0];
			return GetComponents<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.Trim('/').Split('/');
				GameObject root = EngineHost.objects.FirstOrDefault(g => g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]);
				Transform found = root == null ? null : root.transform.Find(string.Join("/", parts.Skip(1)));
				return found == null || !found.gameObject.activeInHierarchy ? null : found.gameObject;
			}
			return EngineHost.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyNow();
			// Every script gets OnDestroy while the object still has all its components; the Transform (components[0]) goes last.
			foreach (Component c in components.Skip(1).ToList()) c.SendDestroy();
			foreach (Component c in components.Skip(1).ToList()) { components.Remove(c); c.destroyed = true; }
			if (transform.parentField != null) transform.parentField.children.Remove(transform);
			destroyed = transform.destroyed = true;
			EngineHost.objects.Remove(this);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject gameObjectField;

		public GameObject gameObject { get { return gameObjectField; } }
		public Transform transform { get { return gameObjectField.transform; } }
		public override string name { get { return gameObjectField.name; } set { gameObjectField.name = value; } }
		public string tag { get { return gameObjectField.tag; } set { gameObjectField.tag = value; } }
		public bool CompareTag(string t) { return gameObjectField.tag == t; }

		public T GetComponent<T>() { return gameObjectField.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObjectField.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObjectField.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObjectField.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectField.GetComponentsInChildren<T>(includeInactive); }

		public Rigidbody rigidbody { get { return gameObjectField.rigidbody; } }
		public Renderer renderer { get { return gameObjectField.renderer; } }
		public Collider collider { get { return gameObjectField.collider; } }
		public AudioSource audio { get { return gameObjectField.audio; } }
		public Camera camera { get { return gameObjectField.camera; } }

		internal override void DestroyNow()
		{
			if (destroyed) return;
			SendDestroy();
			gameObjectField.components.Remove(this);
			destroyed = true;
		}

		// OnDisable and OnDestroy.
		internal void SendDestroy()
		{
			if (destroyed) return;
			if (this is Behaviour && ((Behaviour)this).enabledField && gameObjectField.activeInHierarchy)
				EngineHost.Disable((Behaviour)this);
			if (this is MonoBehaviour) ((MonoBehaviour)this).StopAllCoroutines();
			if (this is MonoBehaviour && ((MonoBehaviour)this).awoken) ((MonoBehaviour)this).SendMessageNow("OnDestroy");
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledField = true;

		public bool enabled
		{
			get { return enabledField; }
			set
			{
				if (value == enabledField) return;
				enabledField = value;
				if (!gameObjectField.activeInHierarchy || EngineHost.building) return;
				if (value) EngineHost.Wake(this);
				else EngineHost.Disable(this);
			}
		}
	}
}
