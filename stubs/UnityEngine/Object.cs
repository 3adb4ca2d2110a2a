// Stand-in for Unity 4's UnityEngine.Object, so that the game's scripts run here: identity (a destroyed
// object compares equal to null), names, Destroy, Instantiate, DontDestroyOnLoad, FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

	public class Object
	{
		static int lastID;
		[NonSerialized] readonly int instanceID = ++lastID;
		[NonSerialized] internal bool destroyed;
		string _name = "";

		public virtual string name { get { return _name; } set { _name = value; } }
		public HideFlags hideFlags;

		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode() { return instanceID; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }

		public static void Destroy(Object o) { Destroy(o, 0); }
		public static void Destroy(Object o, float t) { if (o != null) EngineHost.destroyQueue.Add(new KeyValuePair<float, Object>(Time.time + t, o)); }
		public static void DestroyImmediate(Object o) { DestroyImmediate(o, false); }
		/// <summary>
		/// The allowDestroyingAssets argument is ignored, so the stub destroys whatever it is
		/// given. Unity refuses to destroy an asset unless that argument is true.
		/// </summary>
		public static void DestroyImmediate(Object o, bool allowDestroyingAssets) { if (o != null) o.DestroyNow(); }
		internal virtual void DestroyNow() { destroyed = true; }

		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o is Component ? ((Component)o).gameObject : o as GameObject;
			if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type)
		{
			IEnumerable<Object> all = EngineHost.objects.Where(g => g.activeInHierarchy).Cast<Object>();
			if (type != typeof(GameObject) && !type.IsAssignableFrom(typeof(GameObject)))
				all = EngineHost.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Cast<Object>();
			return all.Where(o => o != null && type.IsInstanceOfType(o)).ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

		public static Object Instantiate(Object original) { return Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, new Transform.Pose(position, rotation)); }

		static Object Clone(Object original, Transform.Pose? pose)
		{
			if (!(original is GameObject) && !(original is Component))
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType());
				CopyFields(original, copy, new Dictionary<Object, Object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			bool building = EngineHost.building;
			EngineHost.building = true;
			GameObject clone = CloneHierarchy(source, null, map);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			if (pose.HasValue)
			{
				clone.transform.position = pose.Value.position;
				clone.transform.rotation = pose.Value.rotation;
			}
			EngineHost.building = building;
			if (!building)
				EngineHost.WakeUp(clone);
			return map[original];
		}

		static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			map[source] = go;
			go.layer = source.layer;
			go.tag = source.tag;
			go.activeSelf = source.activeSelf;
			Transform t = go.transform, st = source.transform;
			map[st] = t;
			if (parent != null) t.SetParentLocal(parent);
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			foreach (Component c in source.components)
				if (!(c is Transform))
				{
					Component copy = go.AddComponentNoWake(c.GetType());
					map[c] = copy;
				}
			foreach (Transform child in st.children)
				CloneHierarchy(child.gameObject, t, map);
			return go;
		}

		const BindingFlags AllFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Copies what Unity serialises: public or [SerializeField] fields of scripts, every field of engine types.
		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type type = from.GetType(); type != null && type != typeof(object); type = type.BaseType)
			{
				bool engine = type.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in type.GetFields(AllFields))
				{
					if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!engine && !f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
					object value;
					if (CopyValue(f.GetValue(from), f.FieldType, map, engine, out value))
						f.SetValue(to, value);
				}
			}
		}

		static bool CopyValue(object value, Type type, Dictionary<Object, Object> map, bool engine, out object copy)
		{
			copy = value;
			if (value == null || type.IsPrimitive || type.IsEnum || value is string || type.IsValueType) return true;
			if (value is Object)
			{
				Object mapped;
				if (map.TryGetValue((Object)value, out mapped)) copy = mapped;
				return true;
			}
			if (engine) return true;
			if (value is Array)
			{
				Array a = (Array)value, c = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { object e; CopyValue(a.GetValue(i), type.GetElementType(), map, false, out e); c.SetValue(e, i); }
				copy = c;
				return true;
			}
			if (value is IList && type.IsGenericType)
			{
				IList l = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value) { object e; CopyValue(item, type.GetGenericArguments()[0], map, false, out e); l.Add(e); }
				copy = l;
				return true;
			}
			if (!value.GetType().IsSerializable) return false;
			copy = RuntimeHelpers.GetUninitializedObject(value.GetType());
			CopyFields(value, copy, map);
			return true;
		}
	}

	public class ScriptableObject : Object { }

	public class TextAsset : Object
	{
		/// <summary>
		/// The text is a writable field here; in Unity, TextAsset.text is a read-only property.
		/// </summary>
		public string text = "";
	}
}
