// Stand-in for Unity 4's audio and animation, so that the game's scripts run here: no sound is played and
// no clip is animated; sources, filters and animators keep the state the scripts set, for tests to read.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public sealed class AudioClip : Object
	{
		public float length;
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, pitch = 1, minDistance = 1, maxDistance = 500, panLevel = 1, time;
		public bool loop, playOnAwake = true, mute;
		public AudioRolloffMode rolloffMode;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; time = 0; }
		public void Play(ulong delay) { Play(); }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; time = 0; }
	}

	public sealed class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000, lowpassResonaceQ = 1;
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume = 1;
		public static bool pause;
	}

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		internal string stateName;
		public float normalizedTime;
		public bool IsName(string name) { return stateName == name || (stateName != null && stateName.EndsWith("." + name)); }
		public int nameHash { get { return Animator.StringToHash(stateName ?? ""); } }
	}

	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public readonly List<string> triggers = new List<string>();
		public float speed = 1;
		public RuntimeAnimatorController runtimeAnimatorController;
		// The state that the animation player would be in: the host or a test sets it.
		public string currentState = "";

		public static int StringToHash(string name) { return name.GetHashCode(); }
		T Get<T>(string name) { object v; return parameters.TryGetValue(name, out v) && v is T ? (T)v : default(T); }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { return Get<bool>(name); }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public int GetInteger(string name) { return Get<int>(name); }
		public void SetTrigger(string name) { triggers.Add(name); }
		public void ResetTrigger(string name) { triggers.Remove(name); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { stateName = currentState }; }
	}
}
