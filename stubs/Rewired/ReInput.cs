// Stand-in for Rewired's ReInput (Rewired): players, mapping, controllers, controller events, and a keyboard feed for the host.
using System;
using System.Collections.Generic;

namespace Rewired
{
	public static class ReInput
	{
		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

		public static PlayerHelper players { get; } = new PlayerHelper();
		public static MappingHelper mapping { get; } = new MappingHelper();
		public static ControllerHelper controllers { get; } = new ControllerHelper();

		public sealed class PlayerHelper
		{
			readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

			/// <summary>
			/// This holds only the players GetPlayer has made so far, in a fresh list, unlike
			/// Rewired's AllPlayers, which also holds the System player.
			/// </summary>
			public IList<Player> AllPlayers => new List<Player>(byId.Values);

			public Player GetPlayer(int playerId)
			{
				if (!byId.TryGetValue(playerId, out Player player))
				{
					player = new Player(playerId, "Player" + playerId);
					byId[playerId] = player;
				}
				return player;
			}
		}

		public sealed class MappingHelper
		{
			// The actions of the game's Rewired Input Manager, as the scripts name them.
			static readonly (string name, InputActionType type)[] table =
			{
				("Confirm", InputActionType.Button),
				("Cancel", InputActionType.Button),
				("Advance", InputActionType.Button),
				("MouseLeftClick", InputActionType.Button),
				("MouseRightClick", InputActionType.Button),
				("Mouse Horizontal", InputActionType.Axis),
				("Mouse Vertical", InputActionType.Axis),
				("Zoom Scroll", InputActionType.Axis),
				("Move Horizontal", InputActionType.Axis),
				("Move Vertical", InputActionType.Axis),
				("Pan Cam Horizontal", InputActionType.Axis),
				("Pan Cam Vertical", InputActionType.Axis),
				("Toggle Map", InputActionType.Button),
				("Toggle Outline", InputActionType.Button),
				("Toggle Follow Mode", InputActionType.Button),
				("Open Settings", InputActionType.Button),
				("Open Main Menu", InputActionType.Button),
				("Open Help", InputActionType.Button),
				("Overwatch", InputActionType.Button),
				("Center on Character", InputActionType.Button),
				("Next Character", InputActionType.Button),
				("Previous Character", InputActionType.Button),
				("UIShoulderNext", InputActionType.Button),
				("UIShoulderPrevious", InputActionType.Button),
				("UITriggerNext", InputActionType.Button),
				("UITriggerPrevious", InputActionType.Button),
				("Toggle Debug", InputActionType.Button),
				("Debug Hide Glyphs", InputActionType.Button),
				("Debug End Objective", InputActionType.Button),
				("Debug Kill", InputActionType.Button),
				("Debug Kill All", InputActionType.Button),
				("Debug Kill All But One", InputActionType.Button),
				("Debug Unlock All", InputActionType.Button),
			};

			readonly List<InputAction> actions = new List<InputAction>();
			readonly Dictionary<string, InputAction> byName = new Dictionary<string, InputAction>();

			internal MappingHelper()
			{
				foreach ((string name, InputActionType type) in table)
				{
					InputAction action = new InputAction(actions.Count, name, type);
					actions.Add(action);
					byName[name] = action;
				}
			}

			public InputAction GetAction(string actionName)
			{
				if (actionName != null && byName.TryGetValue(actionName, out InputAction action))
				{
					return action;
				}
				return null;
			}
		}

		public sealed class ControllerHelper
		{
			/// <summary>
			/// Joysticks exist here only once ReInput.Feed.ConnectJoystick adds them, unlike
			/// Rewired, which fills the list from the connected hardware.
			/// </summary>
			internal readonly List<Joystick> joysticks = new List<Joystick>();

			public Keyboard Keyboard { get; } = new Keyboard();
			public Mouse Mouse { get; } = new Mouse();
			public IList<Joystick> Joysticks => joysticks.AsReadOnly();
			public int joystickCount => joysticks.Count;
		}

		// Fed by the host (or a test) with the player's input; the state moves on once a frame (Time.frameCount).
		public static class Feed
		{
			static Player Target => players.GetPlayer(0);

			/// <summary>Down for exactly one frame: pressed and held in the next frame, released the frame after.</summary>
			public static bool Press(string action, Controller from = null) => Target.feed(action, ButtonOp.Press, from);

			/// <summary>Held from the next frame until Release.</summary>
			public static bool Hold(string action, Controller from = null) => Target.feed(action, ButtonOp.Hold, from);

			public static bool Release(string action, Controller from = null) => Target.feed(action, ButtonOp.Release, from);

			/// <summary>Axis value kept until set again (0 to let go).</summary>
			public static bool SetAxis(string action, float value, Controller from = null) => Target.feedAxis(action, value, from);

			public static bool IsKnown(string action) => mapping.GetAction(action) != null;

			/// <summary>Binds an action to an element of a controller type's maps (the maps loaded now and later), as the
			/// Input Manager's editor would; glyphs and key names are read from these bindings.</summary>
			public static bool Bind(ControllerType controllerType, string action, int elementIdentifierId, string elementIdentifierName)
			{
				InputAction inputAction = mapping.GetAction(action);
				if (inputAction == null)
				{
					return false;
				}
				bindings.Add((controllerType, new ActionElementMap(inputAction, elementIdentifierId, elementIdentifierName)));
				foreach (Player player in players.AllPlayers)
				{
					foreach (ControllerMap map in player.controllers.maps.GetAllMaps(controllerType))
					{
						map.elementMaps.Add(bindings[bindings.Count - 1].map);
					}
				}
				return true;
			}

			internal static readonly List<(ControllerType type, ActionElementMap map)> bindings = new List<(ControllerType, ActionElementMap)>();

			/// <summary>Lets go of every action and axis of every player and disconnects the joysticks (between tests).</summary>
			public static void Reset()
			{
				foreach (Joystick joystick in new List<Joystick>(controllers.joysticks))
				{
					DisconnectJoystick(joystick);
				}
				foreach (Player player in players.AllPlayers)
				{
					player.reset();
				}
			}

			public static Joystick ConnectJoystick(string name, Guid hardwareTypeGuid, int motors = 2)
			{
				int id = 0;
				while (controllers.joysticks.Exists(j => j.id == id))
				{
					id++;
				}
				Joystick joystick = new Joystick(id, name, hardwareTypeGuid, motors);
				controllers.joysticks.Add(joystick);
				foreach (Player player in players.AllPlayers)
				{
					player.controllers.maps.LoadMap(ControllerType.Joystick, id, 0, 0, true);
				}
				ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
				return joystick;
			}

			public static void DisconnectJoystick(Joystick joystick)
			{
				ControllerStatusChangedEventArgs args = new ControllerStatusChangedEventArgs(joystick);
				ControllerPreDisconnectEvent?.Invoke(args);
				controllers.joysticks.Remove(joystick);
				foreach (Player player in players.AllPlayers)
				{
					player.controllers.forget(joystick);
				}
				ControllerDisconnectedEvent?.Invoke(args);
			}
		}
	}

	internal enum ButtonOp
	{
		Press,
		Hold,
		Release
	}
}
