// Stand-in for Unity's Object (UnityEngine): names, Unity's null rule, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId;
		int instanceId;
		string objectName = "";

		// Given on first use, so objects made without a constructor (clones of stand-in assets) get one too.
		int Id => instanceId != 0 ? instanceId : (instanceId = ++nextInstanceId);

		// Set once the object has really been destroyed (after the end-of-frame pass or DestroyImmediate).
		internal bool isDestroyed;
		// Set by Destroy until the end of the frame.
		internal bool destroyPending;

		public virtual string name
		{
			get { return objectName ?? ""; }
			set { objectName = value ?? ""; }
		}

		public int GetInstanceID() => Id;

		public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
		public override bool Equals(object other) => other is Object o ? this == o : (other == null && IsNull(this));
		public override int GetHashCode() => Id;

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.isDestroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		// ---- Instantiate ----

		public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);

		// ---- Destroy ----

		public static void Destroy(Object obj) => Destroy(obj, 0f);

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			if (t > 0f) { EngineLoop.ScheduleDelayedDestroy(obj, t); return; }
			if (obj.destroyPending) return;
			obj.destroyPending = true;
			EngineLoop.ScheduleDestroy(obj);
		}

		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			EngineLoop.DestroyNow(obj);
		}

		// Internal hook: called once when the object is really destroyed (after callbacks).
		internal virtual void OnDestroyedInternal() { isDestroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			GameObject go = target as GameObject ?? (target as Component)?.gameObjectOf;
			if (go == null) return;
			go.transformComponent.root.gameObjectOf.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene);
		}

		// ---- Find ----

		public static T FindObjectOfType<T>() => FindObjectsOfTypeInternal(typeof(T)).OfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() => FindObjectsOfTypeInternal(typeof(T)).OfType<T>().ToArray();
		public static Object FindObjectOfType(Type type) => FindObjectsOfTypeInternal(type).FirstOrDefault();
		public static Object[] FindObjectsOfType(Type type) => FindObjectsOfTypeInternal(type).ToArray();

		// Objects of active GameObjects (components, or the GameObjects themselves), then live ScriptableObjects.
		static IEnumerable<Object> FindObjectsOfTypeInternal(Type type)
		{
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.ComponentList())
					if (type.IsInstanceOfType(c) && c) yield return c;
			}
			foreach (ScriptableObject so in ScriptableObject.Live())
				if (type.IsInstanceOfType(so)) yield return so;
		}
	}
}
