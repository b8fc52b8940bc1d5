// Stand-in for Unity's ScriptableObject and TextAsset (UnityEngine).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		static readonly List<ScriptableObject> live = new List<ScriptableObject>();

		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Cloner.FillSerializedDefaults(so);
			so.name = "";
			Register(so);
			return so;
		}

		// Awake and OnEnable, as Unity does when a ScriptableObject is created or loaded.
		internal static void Register(ScriptableObject so)
		{
			live.Add(so);
			Messages.Call(so, "Awake");
			Messages.Call(so, "OnEnable");
		}

		/// <summary>Creates the instance without Awake/OnEnable, for the Resources loader to fill fields first.</summary>
		internal static ScriptableObject CreateUnregistered(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);

		internal static IEnumerable<ScriptableObject> Live() => live.ToArray();
		internal static void Forget(ScriptableObject so) { live.Remove(so); }
		internal static void ClearLive() { live.Clear(); }
	}

	public class TextAsset : Object
	{
		readonly string content;
		readonly byte[] data;

		public TextAsset() : this("") { }

		public TextAsset(string text)
		{
			content = text ?? "";
			data = Encoding.UTF8.GetBytes(content);
		}

		internal TextAsset(byte[] bytes)
		{
			data = bytes;
			content = Encoding.UTF8.GetString(bytes);
			if (content.Length > 0 && content[0] == '\uFEFF') content = content.Substring(1);
		}

		public string text => content;
		public override string ToString() => content;
	}
}
