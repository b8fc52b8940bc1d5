// Stand-in for Unity's Animator, AnimatorStateInfo, AnimationClip and RuntimeAnimatorController (UnityEngine): parameters and the played state are kept; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		// Seconds; art is not shipped, so a clip's length is whatever its maker sets.
		public float length;
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
	}

	public struct AnimatorStateInfo
	{
		internal string stateName;

		public int fullPathHash { get; internal set; }
		public int shortNameHash { get; internal set; }
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public float speed { get; internal set; }

		// True for the state's name or its full path ("Base Layer.Name").
		public bool IsName(string name)
		{
			if (stateName == null)
				return false;
			int hash = Animator.StringToHash(name);
			return hash == fullPathHash || hash == shortNameHash;
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly HashSet<string> triggers = new HashSet<string>();

		string stateName;
		float stateStartTime;
		float stateStartNormalized;

		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;

		// The animator is set up while its object is active and it is enabled.
		public bool isInitialized { get { return isActiveAndEnabled; } }

		// Unity's hash: CRC-32 of the name.
		public static int StringToHash(string name)
		{
			return (int)Crc32.Of(System.Text.Encoding.UTF8.GetBytes(name ?? ""));
		}

		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }
		public void SetInteger(string name, int value) { ints[name] = value; }
		public int GetInteger(string name) { return ints.TryGetValue(name, out int v) ? v : 0; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
		public void SetTrigger(string name) { triggers.Add(name); }
		public void ResetTrigger(string name) { triggers.Remove(name); }
		// A set trigger stays set until reset (no state machine consumes it here).
		public bool IsTriggerSet(string name) { return triggers.Contains(name); }

		// Enters the named state at the given normalized time.
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
		{
			this.stateName = stateName;
			stateStartTime = Time.time;
			stateStartNormalized = normalizedTime;
		}

		// The length of a state: the controller's clip of the same name, else one second.
		float stateLength(string name)
		{
			if (runtimeAnimatorController != null && name != null)
				foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
					if (clip != null && clip.name == name && clip.length > 0f)
						return clip.length;
			return 1f;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			float length = stateLength(stateName);
			return new AnimatorStateInfo
			{
				stateName = stateName,
				fullPathHash = stateName == null ? 0 : StringToHash("Base Layer." + stateName),
				shortNameHash = stateName == null ? 0 : StringToHash(stateName),
				normalizedTime = stateName == null ? 0f : stateStartNormalized + (Time.time - stateStartTime) * speed / length,
				length = length,
				speed = speed
			};
		}
	}
}
