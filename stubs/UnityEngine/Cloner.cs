// Stand-in for Unity's Instantiate copying (UnityEngine): clones a GameObject with its children and its components' fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engineAssembly = typeof(Object).Assembly;

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject go)
				return CloneGameObject(go, parent, worldSpace, position, rotation);
			if (original is Component comp)
			{
				GameObject clone = CloneGameObject(comp.gameObjectOf, parent, worldSpace, position, rotation, comp, out Component mapped);
				return mapped ?? (Object)clone;
			}
			return CloneAsset(original);
		}

		static GameObject CloneGameObject(GameObject go, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
			=> CloneGameObject(go, parent, worldSpace, position, rotation, null, out _);

		static GameObject CloneGameObject(GameObject original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation, Component wanted, out Component mapped)
		{
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<(Component from, Component to)> pairs = new List<(Component, Component)>();
			GameObject root = CreateShell(original, map, pairs);
			root.name = original.name + "(Clone)";

			foreach (var (from, to) in pairs)
				if (!(from is Transform))
					CopyFields(from, to, from.GetType(), map, 0);

			Transform rt = root.transformComponent;
			Vector3 worldPos = original.transformComponent.position;
			Quaternion worldRot = original.transformComponent.rotation;
			if (parent != null) rt.SetParentRaw(parent);
			if (position.HasValue)
			{
				rt.position = position.Value;
				rt.rotation = rotation ?? Quaternion.identity;
			}
			else if (parent != null && worldSpace)
			{
				rt.position = worldPos;
				rt.rotation = worldRot;
			}
			EngineLoop.Activate(root);
			mapped = wanted != null && map.TryGetValue(wanted, out object m) ? (Component)m : null;
			return root;
		}

		// Creates the GameObject tree and empty components (no callbacks yet).
		static GameObject CreateShell(GameObject original, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			GameObject clone = new GameObject(original.name);
			if (original.transformComponent is RectTransform) clone.ReplaceTransform(new RectTransform());
			clone.transformComponent.CopyFrom(Detached(original.transformComponent));
			clone.tag = original.tag;
			clone.layer = original.layer;
			clone.isStatic = original.isStatic;
			if (!original.activeSelf) clone.SetActiveRaw(false);
			map[original] = clone;
			map[original.transformComponent] = clone.transformComponent;
			pairs.Add((original.transformComponent, clone.transformComponent));
			foreach (Component c in original.components)
			{
				if (c is Transform || c.isDestroyed) continue;
				Component copy = (Component)NewInstance(c.GetType());
				clone.AttachComponent(copy);
				if (c is Behaviour b) ((Behaviour)copy).SetEnabledRaw(b.enabled);
				map[c] = copy;
				pairs.Add((c, copy));
			}
			foreach (Transform child in original.transformComponent.ChildList())
			{
				GameObject cc = CreateShell(child.gameObjectOf, map, pairs);
				cc.transformComponent.SetParentRaw(clone.transformComponent);
			}
			return clone;
		}

		// A parentless, childless copy of a transform's local values, for CopyFrom.
		static Transform Detached(Transform t)
		{
			Transform d = t is RectTransform ? new RectTransform() : new Transform();
			d.localPosition = t.localPosition;
			d.localRotation = t.localRotation;
			d.localScale = t.localScale;
			if (t is RectTransform r && d is RectTransform dr)
			{
				dr.CopyRectValues(r);
			}
			return d;
		}

		static Object CloneAsset(Object original)
		{
			Object copy = (Object)NewInstance(original.GetType());
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
			CopyFields(original, copy, original.GetType(), map, 0);
			copy.name = original.name + "(Clone)";
			if (copy is ScriptableObject so) ScriptableObject.Register(so);
			return copy;
		}

		// Through the parameterless constructor (field initialisers run), else an uninitialised object.
		static object NewInstance(Type t) => HasDefaultCtor(t) ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

		static bool HasDefaultCtor(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

		// Copies the fields Unity would serialize (public or [SerializeField]) for game types, every field for stand-in types.
		internal static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				bool engineType = t.Assembly == engineAssembly;
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if (f.IsLiteral) continue;
					if (engineType && f.IsInitOnly)
					{
						CopyReadonlyEngineField(f, from, to, map);
						continue;
					}
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!engineType && !IsSerialized(f)) continue;
					object v = f.GetValue(from);
					f.SetValue(to, engineType ? CopyEngineValue(v, map) : CopyValue(v, f.FieldType, map, depth));
				}
			}
		}

		// A stand-in's readonly field: the copy keeps its own collection, filled with the original's items; an object made without
		// its constructor gets the original's value.
		static void CopyReadonlyEngineField(FieldInfo f, object from, object to, Dictionary<object, object> map)
		{
			object src = f.GetValue(from);
			object dst = f.GetValue(to);
			if (dst == null)
			{
				if (src != null) f.SetValue(to, CopyEngineValue(src, map));
				return;
			}
			if (ReferenceEquals(src, dst) || src == null) return;
			if (src is IList sl && dst is IList dl && !(dst is Array))
			{
				dl.Clear();
				foreach (object e in sl) dl.Add(e is Object eo && map.TryGetValue(eo, out object me) ? me : e);
			}
			else if (src is IDictionary sd && dst is IDictionary dd)
			{
				dd.Clear();
				foreach (DictionaryEntry e in sd) dd[e.Key] = e.Value;
			}
		}

		/// <summary>Unity's serializer never leaves a serialized field null: arrays and lists come empty, strings "", serializable
		/// classes as new instances (to a few levels); references to Objects stay null.</summary>
		internal static void FillSerializedDefaults(object target, int depth = 0, bool intoExisting = false)
		{
			// Filling stops after seven levels of nesting (depth 0 to 6). Unity's serializer goes
			// up to ten levels before it stops.
			if (depth > 6) return;
			for (Type t = target.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !IsSerialized(f)) continue;
					object current = f.GetValue(target);
					if (current != null)
					{
						if (!intoExisting) continue;
						// a serializable class already there (e.g. read from an asset's data) gets its own missing fields filled
						if (current is IList items && !(current is string))
						{
							foreach (object item in items)
								if (item != null && !(item is Object) && !item.GetType().IsValueType && !(item is string)) FillSerializedDefaults(item, depth + 1, true);
						}
						else if (!(current is Object) && !(current is string) && !current.GetType().IsValueType) FillSerializedDefaults(current, depth + 1, true);
						continue;
					}
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(target, "");
					else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
					else if (!ft.IsValueType && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					{
						object value = Activator.CreateInstance(ft, true);
						FillSerializedDefaults(value, depth + 1);
						f.SetValue(target, value);
					}
				}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElementType(t.GetGenericArguments()[0]);
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			if (typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) && !(t.IsGenericType && t.Namespace != null && t.Namespace.StartsWith("System"));
		}

		static bool IsElementType(Type t) => !(t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) && IsSerializableType(t);

		static object CopyValue(object v, Type declared, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			Type t = v.GetType();
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
			// A UnityEvent field comes out as a new, empty event, so its listeners are not carried
			// over; Unity's Instantiate copies an event's persistent listeners.
			if (v is Events.UnityEventBase) return Activator.CreateInstance(t, true);
			if (depth > 8) return v;
			if (v is Array arr)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), t.GetElementType(), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				Type et = t.GetGenericArguments()[0];
				foreach (object e in (IList)v) list.Add(CopyValue(e, et, map, depth + 1));
				return list;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t))
			{
				// Plain serializable objects are looked up in the reference map, so two fields
				// that point to one instance end up sharing one copy. Unity's serializer gives
				// each such field its own copy unless the field uses SerializeReference.
				if (map.TryGetValue(v, out object done)) return done;
				object copy = NewInstance(t);
				map[v] = copy;
				CopyFields(v, copy, t, map, depth + 1);
				return copy;
			}
			return v;
		}

		// Stand-in components: shallow copy, but collections are copied (not shared) and references into the clone remapped.
		static object CopyEngineValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string || v is Delegate) return v;
			if (v is Events.UnityEventBase) return Activator.CreateInstance(t, true);
			if (v is Array arr)
			{
				Array copy = (Array)arr.Clone();
				for (int i = 0; i < copy.Length; i++) if (copy.GetValue(i) is Object e && map.TryGetValue(e, out object me)) copy.SetValue(me, i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) list.Add(e is Object eo && map.TryGetValue(eo, out object me) ? me : e);
				return list;
			}
			if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(Dictionary<,>) || t.GetGenericTypeDefinition() == typeof(HashSet<>)))
				return Activator.CreateInstance(t, v);
			return v;
		}
	}
}
