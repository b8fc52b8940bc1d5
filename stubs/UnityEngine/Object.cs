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

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);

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
