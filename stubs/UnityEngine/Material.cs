// Stand-in for Unity's Material, MaterialPropertyBlock, Shader and Mesh (UnityEngine): values kept by name, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	// Named shader values (colours, floats, vectors, textures), shared by Material, MaterialPropertyBlock and Shader's globals.
	internal class ShaderValues
	{
		public readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void Set(string name, object value) { values[name] = value; }

		public T Get<T>(string name, T fallback)
		{
			return values.TryGetValue(name, out object v) && v is T t ? t : fallback;
		}

		public void CopyFrom(ShaderValues other)
		{
			values.Clear();
			foreach (KeyValuePair<string, object> kv in other.values)
				values[kv.Key] = kv.Value;
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
		static readonly List<string> propertyNames = new List<string>();
		static readonly ShaderValues globals = new ShaderValues();
		static readonly HashSet<string> keywords = new HashSet<string>();

		// The same name always gets the same id, as in Unity.
		public static int PropertyToID(string name)
		{
			if (!propertyIds.TryGetValue(name, out int id))
			{
				id = propertyNames.Count;
				propertyNames.Add(name);
				propertyIds[name] = id;
			}
			return id;
		}

		public static void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { keywords.Remove(keyword); }

		public static void SetGlobalVector(string name, Vector4 value) { globals.Set(name, value); }
		public static void SetGlobalTexture(string name, Texture value) { globals.Set(name, value); }
		public static void SetGlobalColor(string name, Color value) { globals.Set(name, value); }
		public static void SetGlobalFloat(string name, float value) { globals.Set(name, value); }
	}

	public class Material : Object
	{
		internal readonly ShaderValues values = new ShaderValues();

		public Shader shader;

		// A copy of the source material's shader and values.
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			values.CopyFrom(source.values);
		}

		// The main colour ("_Color").
		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public void SetColor(string name, Color value) { values.Set(name, value); }
		public Color GetColor(string name) { return values.Get(name, Color.white); }
	}

	// Per-renderer values laid over its material.
	public class MaterialPropertyBlock
	{
		internal readonly ShaderValues values = new ShaderValues();

		public void SetColor(string name, Color value) { values.Set(name, value); }
		public void SetFloat(string name, float value) { values.Set(name, value); }
		public void SetTexture(string name, Texture value) { values.Set(name, value); }
		public void Clear() { values.values.Clear(); }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0];
	}
}
