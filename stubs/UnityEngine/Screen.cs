// Stand-in for Unity's Screen, Resolution, Cursor, CursorLockMode, CursorMode and FullScreenMode (UnityEngine).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;

		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		static int w = 1920, h = 1080;
		static bool full = true;

		/// <summary>The resolutions the "monitor" offers; the host may replace them.</summary>
		public static Resolution[] resolutions { get; set; } =
		{
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		};

		public static int width => w;
		public static int height => h;
		public static bool fullScreen { get => full; set => full = value; }
		/// <summary>
		/// The refresh rate is always 60 and the size is whatever was last set, where Unity reports
		/// the display's mode.
		/// </summary>
		public static Resolution currentResolution => new Resolution { width = w, height = h, refreshRate = 60 };

		/// <summary>
		/// Unity applies a resolution change when the current frame ends; here width, height and
		/// fullScreen change at once.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			w = width;
			h = height;
			full = fullscreen;
		}
	}

	public enum CursorLockMode
	{
		None = 0,
		Locked = 1,
		Confined = 2
	}

	public enum CursorMode
	{
		Auto = 0,
		ForceSoftware = 1
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }

		/// <summary>The last cursor texture set (null = system cursor), its hotspot and mode.</summary>
		public static object CurrentTexture { get; private set; }
		public static Vector2 CurrentHotspot { get; private set; }
		public static CursorMode CurrentMode { get; private set; }

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			CurrentTexture = texture;
			CurrentHotspot = hotspot;
			CurrentMode = cursorMode;
		}
	}
}
