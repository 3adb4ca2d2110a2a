// Stand-in for Unity 4's MonoBehaviour, so that the game's scripts run here: the messages Unity sends
// (found by name on public and private methods), coroutines (not on an inactive object), Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started;
		[NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).LastOrDefault();
				methods[key] = m;
			}
			return m;
		}

		internal bool HasMessage(string name) { return FindMethod(GetType(), name) != null; }

		// Calls the message now; a message that returns IEnumerator runs as a coroutine, as in Unity.
		internal void SendMessageNow(string name, params object[] args)
		{
			MethodInfo m = FindMethod(GetType(), name);
			if (m == null) return;
			object result;
			try { result = m.Invoke(this, m.GetParameters().Length == 0 ? null : args); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
			if (result is IEnumerator) StartCoroutine((IEnumerator)result);
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			// A name that matches no method leaves m null, so the Invoke below throws a
			// NullReferenceException, where Unity logs that the coroutine couldn't be started.
			MethodInfo m = FindMethod(GetType(), methodName);
			return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value }), methodName);
		}
		Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine, methodName);
			coroutines.Add(c);
			c.Resume();
			return c;
		}

		public void StopCoroutine(string methodName) { foreach (Coroutine c in coroutines.Where(c => c.methodName == methodName).ToList()) c.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToList()) c.Stop(); }

		/// <summary>
		/// The delay runs as a coroutine of this behaviour, so StopAllCoroutines cancels a pending
		/// Invoke here, while in Unity only CancelInvoke does. With a time of zero or less the
		/// method runs at once inside Invoke, where Unity calls it at a later update. A missing
		/// method is skipped without a message, where Unity logs an error.
		/// </summary>
		public void Invoke(string methodName, float time)
		{
			StartCoroutine(InvokeLater(methodName, time));
		}
		IEnumerator InvokeLater(string methodName, float time)
		{
			if (time > 0) yield return new WaitForSeconds(time);
			SendMessageNow(methodName);
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		internal readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
		internal object waitingFor;
		internal float resumeTime;
		internal int waitFrame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			routines.Push(routine);
		}

		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
		}

		// Is the coroutine waiting for nothing more in this phase ("update" or "fixed")?
		internal bool Ready(string phase)
		{
			if (waitingFor == null) return phase == "update" && Time.frameCount > waitFrame;
			if (waitingFor is WaitForSeconds) return phase == "update" && Time.time >= resumeTime - 1e-5f;
			if (waitingFor is WaitForFixedUpdate) return phase == "fixed";
			if (waitingFor is Coroutine) return ((Coroutine)waitingFor).done && phase == "update";
			if (waitingFor is AsyncOperation) return ((AsyncOperation)waitingFor).isDone && phase == "update";
			return phase == "update";
		}

		internal void Resume()
		{
			while (!done)
			{
				IEnumerator top = routines.Peek();
				if (!top.MoveNext())
				{
					routines.Pop();
					if (routines.Count > 0) continue;
					Stop();
					return;
				}
				waitingFor = top.Current;
				if (waitingFor is IEnumerator) { routines.Push((IEnumerator)waitingFor); continue; }
				if (waitingFor is WaitForSeconds) resumeTime = Time.time + ((WaitForSeconds)waitingFor).seconds;
				waitFrame = Time.frameCount;
				return;
			}
		}
	}

	public sealed class AsyncOperation : YieldInstruction
	{
		internal readonly string scene;
		public bool allowSceneActivation = true;
		public bool isDone { get; internal set; }
		internal AsyncOperation(string scene) { this.scene = scene; }
	}
}
