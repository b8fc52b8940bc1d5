// Stand-in for Rewired's Player (Rewired): buttons and axes by action name or id, its controllers and maps.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class Player
	{
		const float repeatDelay = 0.5f;
		const float repeatInterval = 0.1f;
		const float buttonAxisThreshold = 0.5f;

		class ActionState
		{
			public bool held;
			public bool previous;
			public bool releaseNext;
			public float heldSince;
			public float lastRepeat;
			public float axis;
			public float previousAxis;
		}

		readonly Dictionary<string, ActionState> states = new Dictionary<string, ActionState>();
		readonly List<(string action, ButtonOp op)> pending = new List<(string, ButtonOp)>();
		readonly List<(string action, float value)> pendingAxes = new List<(string, float)>();
		readonly HashSet<string> reportedUnknown = new HashSet<string>();
		int frame = -1;

		public int id { get; }
		public string name { get; }
		public ControllerHelper controllers { get; }

		internal Player(int id, string name)
		{
			this.id = id;
			this.name = name;
			controllers = new ControllerHelper(this);
		}

		/// <summary>
		/// Input reaches a player only through ReInput.Feed, which queues it here until sync
		/// applies it at the next frame, unlike Rewired, which reads the controllers itself.
		/// </summary>
		internal bool feed(string action, ButtonOp op, Controller from)
		{
			pending.Add((action, op));
			controllers.lastActive = from ?? controllers.Keyboard;
			return ReInput.mapping.GetAction(action) != null;
		}

		internal bool feedAxis(string action, float value, Controller from)
		{
			pendingAxes.Add((action, value));
			controllers.lastActive = from ?? controllers.Keyboard;
			return ReInput.mapping.GetAction(action) != null;
		}

		internal void reset()
		{
			states.Clear();
			pending.Clear();
			pendingAxes.Clear();
			frame = -1;
			controllers.lastActive = null;
		}

		ActionState stateOf(string action)
		{
			if (!states.TryGetValue(action, out ActionState state))
			{
				state = new ActionState();
				states[action] = state;
			}
			return state;
		}

		// Moves the input on at the first query of a new frame, so every Update of a frame sees the same state.
		void sync()
		{
			int now = Time.frameCount;
			if (now == frame)
			{
				return;
			}
			frame = now;
			foreach (ActionState state in states.Values)
			{
				state.previous = state.held;
				state.previousAxis = state.axis;
				if (state.releaseNext)
				{
					state.held = false;
					state.releaseNext = false;
				}
			}
			foreach ((string action, ButtonOp op) in pending)
			{
				ActionState state = stateOf(action);
				switch (op)
				{
					case ButtonOp.Press:
						state.held = true;
						state.releaseNext = true;
						break;
					case ButtonOp.Hold:
						state.held = true;
						state.releaseNext = false;
						break;
					case ButtonOp.Release:
						state.held = false;
						state.releaseNext = false;
						break;
				}
				if (state.held && !state.previous)
				{
					state.heldSince = Time.time;
					state.lastRepeat = Time.time;
				}
			}
			pending.Clear();
			foreach ((string action, float value) in pendingAxes)
			{
				stateOf(action).axis = Mathf.Clamp(value, -1f, 1f);
			}
			pendingAxes.Clear();
		}

		ActionState query(string actionName)
		{
			sync();
			if (string.IsNullOrEmpty(actionName))
			{
				return null;
			}
			if (ReInput.mapping.GetAction(actionName) == null)
			{
				if (reportedUnknown.Add(actionName))
				{
					Debug.LogError("Rewired: The Action \"" + actionName + "\" does not exist.");
				}
				return null;
			}
			states.TryGetValue(actionName, out ActionState state);
			return state;
		}

		/// <summary>
		/// The 0.5 threshold for an axis counting as a pressed button is fixed in this stub, unlike
		/// Rewired, which takes the button dead zone from the action's Input Behavior.
		/// </summary>
		static bool isOn(ActionState s) => s.held || Mathf.Abs(s.axis) >= buttonAxisThreshold;
		static bool wasOn(ActionState s) => s.previous || Mathf.Abs(s.previousAxis) >= buttonAxisThreshold;

		public bool GetButton(string actionName)
		{
			ActionState s = query(actionName);
			return s != null && isOn(s);
		}

		public bool GetButtonDown(string actionName)
		{
			ActionState s = query(actionName);
			return s != null && isOn(s) && !wasOn(s);
		}

		public bool GetButtonUp(string actionName)
		{
			ActionState s = query(actionName);
			return s != null && !isOn(s) && wasOn(s);
		}

		// True on the frame the button goes down, then every repeatInterval once it has been held repeatDelay.
		public bool GetButtonRepeating(string actionName)
		{
			ActionState s = query(actionName);
			if (s == null || !isOn(s))
			{
				return false;
			}
			if (!wasOn(s))
			{
				return true;
			}
			// The delay and interval are fixed constants in this stub, unlike Rewired, which takes
			// the button repeat delay and rate from the action's Input Behavior.
			if (Time.time - s.heldSince >= repeatDelay && Time.time - s.lastRepeat >= repeatInterval)
			{
				s.lastRepeat = Time.time;
				return true;
			}
			return false;
		}

		public float GetAxis(string actionName)
		{
			ActionState s = query(actionName);
			if (s == null)
			{
				return 0f;
			}
			return s.axis != 0f ? s.axis : (s.held ? 1f : 0f);
		}

		public bool GetAnyButton()
		{
			sync();
			foreach (ActionState s in states.Values)
			{
				if (s.held)
				{
					return true;
				}
			}
			return false;
		}

		public sealed class ControllerHelper
		{
			readonly Player player;
			internal Controller lastActive;

			internal ControllerHelper(Player player)
			{
				this.player = player;
				maps = new MapHelper();
				maps.LoadMap(ControllerType.Keyboard, 0, 0, 0, true);
				maps.LoadMap(ControllerType.Mouse, 0, 0, 0, true);
			}

			public MapHelper maps { get; }
			public Keyboard Keyboard => ReInput.controllers.Keyboard;
			public Mouse Mouse => ReInput.controllers.Mouse;
			public IList<Joystick> Joysticks => ReInput.controllers.Joysticks;
			public int joystickCount => ReInput.controllers.joystickCount;

			// The controller that gave the last input, or null before any input.
			public Controller GetLastActiveController() => lastActive;

			internal void forget(Joystick joystick)
			{
				if (lastActive == joystick)
				{
					lastActive = null;
				}
				maps.remove(ControllerType.Joystick, joystick.id);
			}

			public sealed class MapHelper
			{
				// Categories and layouts of the game's input manager: 0 "Default" (game), 1 "UI" (a panel is open).
				static readonly string[] categories = { "Default", "UI" };
				static readonly string[] layouts = { "Default" };

				readonly List<ControllerMap> all = new List<ControllerMap>();

				static int indexOf(string[] names, string name)
				{
					return System.Array.IndexOf(names, name);
				}

				public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType) => all.FindAll(m => m.controllerType == controllerType);

				public ControllerMap GetMap(Controller controller, int mapId)
				{
					return all.Find(m => m.controllerType == controller.type && m.controllerId == controller.id && m.id == mapId);
				}

				public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
				{
					return all.Find(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId);
				}

				public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
				{
					return GetMap(controllerType, controllerId, indexOf(categories, categoryName), indexOf(layouts, layoutName));
				}

				// Loads the map of a category and layout for a controller, replacing the one it had for that category.
				public void LoadMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId, bool startEnabled)
				{
					all.RemoveAll(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId);
					int nextId = 0;
					foreach (ControllerMap m in all)
					{
						nextId = Mathf.Max(nextId, m.id + 1);
					}
					string category = categoryId >= 0 && categoryId < categories.Length ? categories[categoryId] : categoryId.ToString();
					string layout = layoutId >= 0 && layoutId < layouts.Length ? layouts[layoutId] : layoutId.ToString();
					ControllerMap map = new ControllerMap(nextId, controllerType, controllerId, categoryId, category, layoutId, layout) { enabled = startEnabled };
					// Element maps come only from the bindings made with ReInput.Feed.Bind, unlike
					// Rewired, which builds them from the maps set up in the Input Manager.
					foreach ((ControllerType type, ActionElementMap element) in ReInput.Feed.bindings)
					{
						if (type == controllerType)
						{
							map.elementMaps.Add(element);
						}
					}
					all.Add(map);
				}

				public void SetMapsEnabled(bool state, int categoryId)
				{
					foreach (ControllerMap m in all)
					{
						if (m.categoryId == categoryId)
						{
							m.enabled = state;
						}
					}
				}

				internal void remove(ControllerType controllerType, int controllerId)
				{
					all.RemoveAll(m => m.controllerType == controllerType && m.controllerId == controllerId);
				}
			}
		}
	}
}
