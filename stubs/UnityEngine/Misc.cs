// Stand-in for Unity's LayerMask, Gizmos, MissingReferenceException and CrashReportHandler (UnityEngine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers, then the game's own layers from 8 up.
		static readonly string[] names = BuildNames();

		static string[] BuildNames()
		{
			string[] n = new string[32];
			n[0] = "Default";
			n[1] = "TransparentFX";
			n[2] = "Ignore Raycast";
			n[4] = "Water";
			n[5] = "UI";
			string[] game = { "WallCollision", "CeilingCollision", "DoorCollision", "DoorBlockCollision", "Environment" };
			for (int i = 0; i < game.Length; i++) n[8 + i] = game[i];
			return n;
		}

		int mask;

		public static implicit operator int(LayerMask m) => m.mask;
		public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

		public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";

		public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(names, layerName);

		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (string n in layerNames)
			{
				int l = NameToLayer(n);
				if (l >= 0) m |= 1 << l;
			}
			return m;
		}
	}

	/// <summary>Editor drawing: nothing is drawn, the colour and matrix are kept.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public class UnityException : Exception
	{
		public UnityException() { }
	}

	public class MissingReferenceException : Exception
	{
		public MissingReferenceException() { }
		public MissingReferenceException(string message) : base(message) { }
	}
}

namespace UnityEngine.CrashReportHandler
{
	public static class CrashReportHandler
	{
		/// <summary>
		/// Values are only held in this dictionary and nothing reads them back, whereas Unity
		/// attaches this metadata to the crash reports it sends.
		/// </summary>
		static readonly Dictionary<string, string> metadata = new Dictionary<string, string>();

		public static void SetUserMetadata(string key, string value)
		{
			if (value == null) metadata.Remove(key);
			else metadata[key] = value;
		}
	}
}
