// Stand-in for Unity's Resources (UnityEngine): assets read from a folder of text and JSON files (ScriptableObjects, animator controllers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Reads assets from <see cref="Root"/> (default: "Resources" next to the program). A path has no extension.
	/// A TextAsset is any file whose path without extension matches. An asset of a ScriptableObject type is a ".json" file: the
	/// instance is made with ScriptableObject.CreateInstance, its serialized fields (public or [SerializeField], base classes too,
	/// [field: SerializeField] backing fields by property name, [FormerlySerializedAs] names) are set by name; a field of an
	/// asset type holds that asset's Resources path; art and prefab fields (Sprite, Texture, AudioClip, GameObject, ...) stay null.
	/// Loaded assets are cached by path, so references are shared.
	/// </summary>
	public static class Resources
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static string root;
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The folder the assets are read from.</summary>
		public static string Root
		{
			get => root ?? Path.Combine(AppContext.BaseDirectory, "Resources");
			set { root = value; cache.Clear(); }
		}

		/// <summary>Forgets the loaded assets (tests).</summary>
		public static void ClearCache() { cache.Clear(); }

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

		public static Object Load(string path, Type systemTypeInstance)
		{
			path = Normalize(path);
			foreach (string file in FilesFor(path))
			{
				Object asset = LoadFile(file, systemTypeInstance);
				if (asset != null && systemTypeInstance.IsInstanceOfType(asset)) return asset;
			}
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

		/// <summary>Every asset in the folder (recursively) or the file at that path whose type is assignable to the type asked for.</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			path = Normalize(path);
			List<Object> result = new List<Object>();
			string dir = path.Length == 0 ? Root : Path.Combine(Root, path);
			IEnumerable<string> files = Directory.Exists(dir)
				? Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.Ordinal)
				: FilesFor(path);
			foreach (string file in files)
			{
				Object asset = LoadFile(file, systemTypeInstance);
				if (asset != null && systemTypeInstance.IsInstanceOfType(asset)) result.Add(asset);
			}
			return result.ToArray();
		}

		static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

		static IEnumerable<string> FilesFor(string path)
		{
			string full = Path.Combine(Root, path);
			string dir = Path.GetDirectoryName(full);
			string name = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
			return Directory.GetFiles(dir, name + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.Ordinal);
		}

		static string KeyOf(string file)
		{
			string rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
			return rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
		}

		// A file is a TextAsset when text is asked for (or it is not JSON); a JSON file is a ScriptableObject when its type fits.
		static Object LoadFile(string file, Type wanted)
		{
			bool json = file.EndsWith(".json", StringComparison.OrdinalIgnoreCase);
			string key = KeyOf(file);
			if (json && typeof(RuntimeAnimatorController).IsAssignableFrom(wanted))
				return LoadAnimatorController(file, key);
			if (typeof(TextAsset).IsAssignableFrom(wanted) || !json)
			{
				if (!wanted.IsAssignableFrom(typeof(TextAsset))) return null;
				string textKey = "text:" + key + Path.GetExtension(file);
				if (!cache.TryGetValue(textKey, out Object t))
				{
					t = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
					cache[textKey] = t;
				}
				return t;
			}
			if (cache.TryGetValue(key, out Object cached))
				return wanted.IsInstanceOfType(cached) ? cached : null;
			return LoadScriptableObject(file, key, wanted);
		}

		// An animator controller's states and transitions (see RuntimeAnimatorController).
		static Object LoadAnimatorController(string file, string key)
		{
			if (cache.TryGetValue(key, out Object cached))
				return cached as RuntimeAnimatorController;
			RuntimeAnimatorController controller = RuntimeAnimatorController.FromJson(File.ReadAllText(file));
			controller.name = Path.GetFileNameWithoutExtension(file);
			cache[key] = controller;
			return controller;
		}

		// The JSON may name its type in "$type" (a class name); otherwise the asked type is used if it is concrete.
		static Object LoadScriptableObject(string file, string key, Type wanted)
		{
			JObject json;
			try
			{
				json = JObject.Parse(File.ReadAllText(file));
			}
			catch (Exception ex)
			{
				Debug.LogError("Resources: cannot read " + file + ": " + ex.Message);
				return null;
			}
			Type type = ResolveType(json, wanted);
			if (type == null) return null;
			ScriptableObject so = ScriptableObject.CreateUnregistered(type);
			so.name = Path.GetFileNameWithoutExtension(file);
			cache[key] = so;
			Populate(so, type, json);
			Cloner.FillSerializedDefaults(so, 0, true);
			ScriptableObject.Register(so);
			return so;
		}

		static Type ResolveType(JObject json, Type wanted)
		{
			string typeName = (string)json["$type"];
			if (typeName != null)
			{
				Type t = FindType(typeName);
				if (t == null) Debug.LogError("Resources: unknown asset type " + typeName);
				return t != null && typeof(ScriptableObject).IsAssignableFrom(t) ? t : null;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(wanted) && wanted != typeof(ScriptableObject) && !wanted.IsAbstract && !wanted.IsInterface) return wanted;
			return null;
		}

		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

		static Type FindType(string name)
		{
			if (typeCache.TryGetValue(name, out Type t)) return t;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
				t = types.FirstOrDefault(x => x.FullName == name) ?? types.FirstOrDefault(x => x.Name == name);
				if (t != null) break;
			}
			typeCache[name] = t;
			return t;
		}

		/// <summary>Sets an object's serialized fields from a JSON object, by field name (also by property name for backing fields).</summary>
		internal static void Populate(object target, Type type, JObject json)
		{
			foreach (FieldInfo f in SerializedFields(type))
			{
				JToken token = TokenFor(json, f);
				if (token == null) continue;
				try
				{
					f.SetValue(target, Convert(token, f.FieldType));
				}
				catch (Exception ex)
				{
					Debug.LogError("Resources: field " + type.Name + "." + f.Name + ": " + ex.Message);
				}
			}
		}

		static JToken TokenFor(JObject json, FieldInfo f)
		{
			string name = f.Name;
			if (name.StartsWith("<") && name.EndsWith(">k__BackingField")) name = name.Substring(1, name.IndexOf('>') - 1);
			JToken token = json[name];
			if (token != null) return token;
			foreach (Serialization.FormerlySerializedAsAttribute old in f.GetCustomAttributes<Serialization.FormerlySerializedAsAttribute>())
				if ((token = json[old.oldName]) != null) return token;
			return null;
		}

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			Stack<Type> chain = new Stack<Type>();
			for (Type t = type; t != null && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType) chain.Push(t);
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(Flags))
					if (!f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						yield return f;
		}

		// JSON value -> field value: assets by path, nested serializable classes field by field, lists/arrays element-wise,
		// everything else through Newtonsoft.
		static object Convert(JToken token, Type type)
		{
			if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (!IsLoadableAssetType(type) || token.Type != JTokenType.String) return null;
				return Load((string)token, type);
			}
			if (type.IsArray)
			{
				Type et = type.GetElementType();
				JArray arr = token as JArray ?? new JArray(token);
				Array a = Array.CreateInstance(et, arr.Count);
				for (int i = 0; i < arr.Count; i++) a.SetValue(Convert(arr[i], et), i);
				return a;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				JArray arr = token as JArray ?? new JArray(token);
				foreach (JToken e in arr) list.Add(Convert(e, et));
				return list;
			}
			if (type.IsEnum && token.Type == JTokenType.String) return Enum.Parse(type, (string)token, true);
			if (token is JObject obj && IsPlainSerializable(type))
			{
				object value = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null || type.IsValueType
					? Activator.CreateInstance(type, true)
					: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				Populate(value, type, obj);
				return value;
			}
			return token.ToObject(type);
		}

		static bool IsPlainSerializable(Type t) =>
			!t.IsPrimitive && t != typeof(string) && !(t.Namespace == "UnityEngine" && t.IsValueType) && (t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && !t.IsEnum)) && !t.IsGenericType;

		/// <summary>Assets that Resources can give here: text and ScriptableObjects (art and prefabs are not written).</summary>
		static bool IsLoadableAssetType(Type t) => typeof(ScriptableObject).IsAssignableFrom(t) || typeof(TextAsset).IsAssignableFrom(t);
	}
}
