// Stand-in for Unity's message dispatch (UnityEngine): calls methods by name through reflection, any visibility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Finds and calls Unity message methods (Awake, Update, OnTriggerEnter2D, SendMessage targets, ...) by name.</summary>
	public static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo> noArgCache = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>The parameterless method of that name on the type or its bases (most derived first), or null.</summary>
		public static MethodInfo FindNoArg(Type type, string name)
		{
			if (noArgCache.TryGetValue((type, name), out MethodInfo cached)) return cached;
			MethodInfo found = null;
			for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
					if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) { found = m; break; }
			noArgCache[(type, name)] = found;
			return found;
		}

		/// <summary>A method of that name taking the value (or nothing) on the type or its bases.</summary>
		public static MethodInfo FindMethod(Type type, string name, object value, bool preferArg)
		{
			MethodInfo noArg = null;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null : ps[0].ParameterType.IsInstanceOfType(value)))
					{
						if (preferArg || value != null) return m;
					}
					else if (ps.Length == 0 && noArg == null) noArg = m;
				}
			return noArg;
		}

		/// <summary>Calls the method; an exception is logged through Debug.LogException. An IEnumerator result runs as a coroutine.</summary>
		public static object Invoke(object target, MethodInfo m, object value)
		{
			try
			{
				object r = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { value } : null);
				if (r is IEnumerator e && target is MonoBehaviour mb && mb.gameObjectOf.activeInHierarchy)
					return Coroutines.Start(mb, e, null);
				return r;
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException ?? ex, target as Object);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex, target as Object);
			}
			return null;
		}

		/// <summary>Calls a parameterless message (Awake, Start, ...) if the object has it. Returns true if it did.</summary>
		public static bool Call(object target, string name)
		{
			MethodInfo m = FindNoArg(target.GetType(), name);
			if (m == null) return false;
			Invoke(target, m, null);
			return true;
		}

		/// <summary>SendMessage to every MonoBehaviour of an active GameObject. Returns true if any received it.</summary>
		public static bool Send(GameObject go, string name, object value, bool preferArg)
		{
			if (go == null || !go.activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in new List<Component>(go.ComponentList()))
			{
				if (!(c is MonoBehaviour) || c.isDestroyed) continue;
				MethodInfo m = FindMethod(c.GetType(), name, value, preferArg);
				if (m == null) continue;
				received = true;
				Invoke(c, m, value);
			}
			return received;
		}
	}
}
