// Stand-in for Unity's Animator, AnimatorStateInfo, AnimationClip and RuntimeAnimatorController (UnityEngine): a state machine of states and transitions on the parameters the code sets, stepped once a frame; nothing is animated.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		// Seconds; art is not shipped, so a clip's length is whatever its maker sets.
		public float length;
	}

	/// <summary>
	/// The states and transitions an Animator runs (Unity's AnimatorController asset, as data). Read from JSON (Resources gives it
	/// when a RuntimeAnimatorController is asked for): "defaultState", "states" [{name, length (seconds, default 1)}], "transitions"
	/// [{from (a state, or "Any State"), to, conditions [{parameter, mode, threshold}], hasExitTime, exitTime (normalized)}].
	/// Condition modes are Unity's: If / IfNot (a bool, or a trigger set), Greater, Less, Equals, NotEqual (an int or float against
	/// threshold). Transitions are instant; any-state transitions never go to the state already current.
	/// </summary>
	public class RuntimeAnimatorController : Object
	{
		public string defaultState;
		public List<State> states = new List<State>();
		public List<Transition> transitions = new List<Transition>();

		public const string AnyState = "Any State";

		AnimationClip[] clips;

		// Each state plays a clip of its name and length.
		[JsonIgnore]
		public AnimationClip[] animationClips => clips ??= states.ConvertAll(s => new AnimationClip { name = s.name, length = s.length }).ToArray();

		public class State
		{
			public string name;
			public float length = 1f;
		}

		public class Transition
		{
			public string from;
			public string to;
			public List<Condition> conditions = new List<Condition>();
			public bool hasExitTime;
			public float exitTime;
		}

		public class Condition
		{
			public string parameter;
			public string mode;
			public float threshold;
		}

		public static RuntimeAnimatorController FromJson(string json)
		{
			return JsonConvert.DeserializeObject<RuntimeAnimatorController>(json);
		}

		internal State Find(string name)
		{
			return states.Find(s => s.name == name) ?? throw new ArgumentException("Animator controller " + this.name + " has no state " + name);
		}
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
		static readonly List<Animator> live = new List<Animator>();

		// Unity updates animators once a frame after Update and before LateUpdate.
		static Animator()
		{
			EngineLoop.OnFrame += UpdateAll;
		}

		static void UpdateAll()
		{
			live.RemoveAll(a => a.isDestroyed);
			foreach (Animator a in live.ToArray())
				if (a.isActiveAndEnabled)
					a.Evaluate();
		}

		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly HashSet<string> triggers = new HashSet<string>();

		RuntimeAnimatorController.State state;
		float stateStartTime;

		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;

		public Animator()
		{
			live.Add(this);
		}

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
		// A trigger stays set until a transition that tests it is taken, or it is reset.

		float normalizedTime => state == null ? 0f : (Time.time - stateStartTime) * speed / state.length;

		void enter(RuntimeAnimatorController.State next)
		{
			state = next;
			stateStartTime = Time.time;
		}

		// One step: the default state first, then at most one transition, any-state transitions before the current state's.
		void Evaluate()
		{
			RuntimeAnimatorController controller = runtimeAnimatorController;
			if (controller == null)
				return;
			if (state == null)
			{
				enter(controller.Find(controller.defaultState));
				return;
			}
			foreach (bool anyState in new[] { true, false })
				foreach (RuntimeAnimatorController.Transition t in controller.transitions)
				{
					bool fromHere = anyState ? t.from == RuntimeAnimatorController.AnyState && t.to != state.name : t.from == state.name;
					if (!fromHere || (t.hasExitTime && normalizedTime < t.exitTime) || !t.conditions.TrueForAll(holds))
						continue;
					foreach (RuntimeAnimatorController.Condition c in t.conditions)
						triggers.Remove(c.parameter);
					enter(controller.Find(t.to));
					return;
				}
		}

		bool holds(RuntimeAnimatorController.Condition c)
		{
			float value = ints.TryGetValue(c.parameter, out int i) ? i : GetFloat(c.parameter);
			switch (c.mode)
			{
				case "If": return GetBool(c.parameter) || triggers.Contains(c.parameter);
				case "IfNot": return !GetBool(c.parameter) && !triggers.Contains(c.parameter);
				case "Greater": return value > c.threshold;
				case "Less": return value < c.threshold;
				case "Equals": return value == c.threshold;
				case "NotEqual": return value != c.threshold;
				default: throw new FormatException("Animator: unknown condition mode " + c.mode);
			}
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo
			{
				stateName = state?.name,
				fullPathHash = state == null ? 0 : StringToHash("Base Layer." + state.name),
				shortNameHash = state == null ? 0 : StringToHash(state.name),
				normalizedTime = normalizedTime,
				length = state == null ? 0f : state.length,
				speed = speed
			};
		}
	}
}
