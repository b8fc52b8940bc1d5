// Stand-in for Rewired's mapping data (Rewired): InputAction, InputActionType, AxisRange, ControllerMap and ActionElementMap.
using System.Collections.Generic;

namespace Rewired
{
	public enum InputActionType
	{
		Axis = 0,
		Button = 1
	}

	public enum AxisRange
	{
		Full = 0,
		Positive = 1,
		Negative = 2
	}

	public sealed class InputAction
	{
		internal InputAction(int id, string name, InputActionType type)
		{
			this.id = id;
			this.name = name;
			this.type = type;
		}

		public int id { get; }
		public string name { get; }
		public InputActionType type { get; }
	}

	public sealed class ControllerMap
	{
		internal ControllerMap(int id, ControllerType controllerType, int controllerId, int categoryId, string categoryName, int layoutId, string layoutName)
		{
			this.id = id;
			this.controllerType = controllerType;
			this.controllerId = controllerId;
			this.categoryId = categoryId;
			this.categoryName = categoryName;
			this.layoutId = layoutId;
			this.layoutName = layoutName;
		}

		public int id { get; }
		public ControllerType controllerType { get; }
		public int controllerId { get; }
		public int categoryId { get; }
		public string categoryName { get; }
		public int layoutId { get; }
		public string layoutName { get; }
		/// <summary>
		/// Only stored here; in Rewired, a disabled map's bindings stop feeding its player's
		/// actions.
		/// </summary>
		public bool enabled { get; set; }

		internal readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

		public ActionElementMap GetFirstElementMapWithAction(string actionName)
		{
			return elementMaps.Find(m => m.actionDescriptiveName == actionName);
		}
	}

	// Binds an action to an element (button, key, axis) of a controller map.
	public sealed class ActionElementMap
	{
		internal ActionElementMap(InputAction action, int elementIdentifierId, string elementIdentifierName)
		{
			actionId = action.id;
			actionDescriptiveName = action.name;
			this.elementIdentifierId = elementIdentifierId;
			this.elementIdentifierName = elementIdentifierName;
		}

		public int actionId { get; }
		public string actionDescriptiveName { get; }
		public int elementIdentifierId { get; }
		public string elementIdentifierName { get; }
	}
}

namespace RewiredConsts
{
	// Placeholder: the game imports this namespace (Rewired's generated constants) but uses nothing in it.
	public static class Category
	{
		public const int Default = 0;
		public const int UI = 1;
	}
}
