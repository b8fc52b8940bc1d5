// Stand-in for Rewired's controllers (Rewired): Controller, Joystick, Keyboard, Mouse, ControllerType and the status event args.
using System;
using UnityEngine;

namespace Rewired
{
	public enum ControllerType
	{
		Keyboard = 0,
		Mouse = 1,
		Joystick = 2,
		Custom = 20
	}

	public abstract class Controller
	{
		protected Controller(int id, string name, ControllerType type)
		{
			this.id = id;
			this.name = name;
			this.type = type;
		}

		public int id { get; }
		public string name { get; }
		public ControllerType type { get; }
	}

	public sealed class Keyboard : Controller
	{
		internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard)
		{
		}
	}

	public sealed class Mouse : Controller
	{
		internal Mouse() : base(0, "Mouse", ControllerType.Mouse)
		{
		}
	}

	public sealed class Joystick : Controller
	{
		readonly float[] motorLevels;
		readonly float[] motorUntil;

		internal Joystick(int id, string name, Guid hardwareTypeGuid, int motors) : base(id, name, ControllerType.Joystick)
		{
			this.hardwareTypeGuid = hardwareTypeGuid;
			motorLevels = new float[motors];
			motorUntil = new float[motors];
		}

		public Guid hardwareTypeGuid { get; }
		public bool supportsVibration => motorLevels.Length > 0;
		public int vibrationMotorCount => motorLevels.Length;

		// Runs a motor at a level (0..1) for a duration in seconds (0 or less: until changed).
		public void SetVibration(int motorIndex, float motorLevel, float duration)
		{
			if (motorIndex < 0 || motorIndex >= motorLevels.Length)
			{
				return;
			}
			// The level and end time are only stored, so no controller vibrates in this stub,
			// unlike Rewired, which drives the joystick's motors.
			motorLevels[motorIndex] = Mathf.Clamp01(motorLevel);
			motorUntil[motorIndex] = duration > 0f ? Time.time + duration : float.MaxValue;
		}
	}

	public sealed class ControllerStatusChangedEventArgs : EventArgs
	{
		internal ControllerStatusChangedEventArgs(Controller controller)
		{
			controllerId = controller.id;
			controllerType = controller.type;
			name = controller.name;
		}

		public int controllerId { get; }
		public ControllerType controllerType { get; }
		public string name { get; }
	}
}
