// Stand-in for Unity's GameObject (UnityEngine).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformComponent;
		bool active = true;
		string tagName = "Untagged";
		int layerIndex;
		internal Scene sceneOf;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, null) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			sceneOf = SceneManager.SceneForNewObjects();
			bool wantsRect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
			transformComponent = wantsRect ? new RectTransform() : new Transform();
			transformComponent.gameObjectOf = this;
			this.components.Add(transformComponent);
			EngineLoop.RegisterGameObject(this);
			if (components != null)
				foreach (Type t in components)
					if (!typeof(Transform).IsAssignableFrom(t))
						AddComponent(t);
		}

		public GameObject gameObject => this;
		public Transform transform => isDestroyed ? throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.") : transformComponent;
		public Scene scene => transformComponent.parent == null ? sceneOf : transformComponent.root.gameObjectOf.sceneOf;

		internal void MoveToScene(Scene s) { sceneOf = s; }

		internal IReadOnlyList<Component> ComponentList() => components;

		// ---- tag / layer ----

		public string tag { get => tagName; set => tagName = value ?? "Untagged"; }
		public bool CompareTag(string tag) => tagName == tag;
		/// <summary>
		/// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
		/// other values.
		/// </summary>
		public int layer { get => layerIndex; set => layerIndex = value; }
		public bool isStatic { get; set; }

		// ---- active state ----

		public bool activeSelf => active;
		/// <summary>
		/// A destroyed object reads false here instead of throwing MissingReferenceException as
		/// Unity does.
		/// </summary>
		public bool activeInHierarchy => !isDestroyed && active && (transform.parent == null || transform.parent.gameObjectOf.activeInHierarchy);

		internal void SetActiveRaw(bool value) { active = value; }

		public void SetActive(bool value)
		{
			// Calling this on a destroyed object silently does nothing, whereas Unity throws
			// MissingReferenceException.
			if (active == value || isDestroyed) return;
			bool before = activeInHierarchy;
			active = value;
			EngineLoop.ActivationChanged(this, before);
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType == typeof(RectTransform) && !(transformComponent is RectTransform))
				{
					ReplaceTransform(new RectTransform());
					return transformComponent;
				}
				return transformComponent;
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null)
						AddComponent(t);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Cloner.FillSerializedDefaults(c);
			AttachComponent(c);
			EngineLoop.ComponentAdded(c);
			return c;
		}

		internal void AttachComponent(Component c)
		{
			c.gameObjectOf = this;
			components.Add(c);
		}

		internal void ReplaceTransform(Transform replacement)
		{
			Transform old = transformComponent;
			replacement.gameObjectOf = this;
			replacement.CopyFrom(old);
			components[components.IndexOf(old)] = replacement;
			transformComponent = replacement;
			old.isDestroyed = true;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T t && !c.isDestroyed) return t;
			return default;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.isDestroyed) return c;
			return null;
		}

		public T[] GetComponents<T>() => components.Where(c => !c.isDestroyed).OfType<T>().ToArray();

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			foreach (GameObject go in SelfAndDescendants(includeInactive))
			{
				T t = go.GetComponent<T>();
				if (t != null) return t;
			}
			return default;
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			foreach (GameObject go in SelfAndDescendants(includeInactive))
				list.AddRange(go.GetComponents<T>());
			return list.ToArray();
		}

		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

		public T GetComponentInParent<T>(bool includeInactive)
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (!includeInactive && !t.gameObjectOf.activeInHierarchy) continue;
				T c = t.gameObjectOf.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}

		// Depth-first, this object first; inactive branches skipped unless asked for.
		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform child in transform.ChildList().ToArray())
				foreach (GameObject go in child.gameObjectOf.SelfAndDescendants(includeInactive))
					yield return go;
		}

		// ---- messages ----

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.Send(this, methodName, value, true);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in SelfAndDescendants(false).ToList())
				received |= Messages.Send(go, methodName, parameter, true);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		// ---- static finds (active objects only, as in Unity) ----

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.Contains('/'))
			{
				string[] parts = name.TrimStart('/').Split('/');
				foreach (GameObject root in EngineLoop.AllGameObjects())
				{
					if (root.transformComponent.parent != null || root.name != parts[0] || !root.activeInHierarchy) continue;
					Transform t = root.transformComponent.Find(string.Join("/", parts.Skip(1)));
					if (parts.Length == 1) return root;
					if (t != null && t.gameObjectOf.activeInHierarchy) return t.gameObjectOf;
				}
				return null;
			}
			return EngineLoop.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		/// <summary>
		/// A tag name that is not defined simply matches nothing in this stub, unlike Unity, which
		/// throws a UnityException for it; FindGameObjectsWithTag below behaves the same way.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => EngineLoop.AllGameObjects().FirstOrDefault(g => g.tagName == tag && g.activeInHierarchy);
		public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.AllGameObjects().Where(g => g.tagName == tag && g.activeInHierarchy).ToArray();
	}
}
