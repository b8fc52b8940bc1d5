// Stand-in for Unity's Input and KeyCode (UnityEngine): state the host sets, read by the game.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		KeypadEnter = 271,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	/// <summary>
	/// Keyboard and mouse state. The host (or a test) sets it: <see cref="SetKey"/>, <see cref="SetMouseButton"/>, mousePosition,
	/// axes. "Down"/"Up" are true in the frame after the state changed (cleared by EngineLoop at the end of each step).
	/// </summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
		static readonly bool[] mouseHeld = new bool[3];
		static readonly bool[] mouseDown = new bool[3];
		static readonly bool[] mouseUp = new bool[3];
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static bool hooked;

		public static Vector3 mousePosition { get; set; }
		public static Vector2 mouseScrollDelta { get; set; }
		public static string inputString { get; set; } = "";

		static void Hook()
		{
			if (hooked) return;
			hooked = true;
			EngineLoop.OnLateFrame += ClearFrame;
		}

		// Down/up edges last one frame.
		static void ClearFrame()
		{
			down.Clear();
			up.Clear();
			for (int i = 0; i < 3; i++) mouseDown[i] = mouseUp[i] = false;
			mouseScrollDelta = Vector2.zero;
			inputString = "";
		}

		/// <summary>Presses or releases a key (host/tests).</summary>
		public static void SetKey(KeyCode key, bool pressed)
		{
			Hook();
			if (pressed && held.Add(key)) down.Add(key);
			else if (!pressed && held.Remove(key)) up.Add(key);
		}

		/// <summary>Presses or releases a mouse button 0-2 (host/tests).</summary>
		public static void SetMouseButton(int button, bool pressed)
		{
			Hook();
			if (pressed && !mouseHeld[button]) mouseDown[button] = true;
			if (!pressed && mouseHeld[button]) mouseUp[button] = true;
			mouseHeld[button] = pressed;
		}

		/// <summary>Sets a named axis value (host/tests).</summary>
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

		/// <summary>Releases everything (tests).</summary>
		public static void ResetState()
		{
			held.Clear();
			ClearFrame();
			for (int i = 0; i < 3; i++) mouseHeld[i] = false;
			axes.Clear();
			mousePosition = Vector3.zero;
		}

		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetMouseButton(int button) => mouseHeld[button];
		public static bool GetMouseButtonUp(int button) => mouseUp[button];
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
	}
}
