// Stand-in for Unity's Component and Behaviour (UnityEngine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectOf;

		public GameObject gameObject => isDestroyed ? throw Destroyed() : gameObjectOf;
		public Transform transform => isDestroyed ? throw Destroyed() : gameObjectOf?.transformComponent;

		// Unity throws this when a destroyed object is used.
		internal MissingReferenceException Destroyed() => new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");

		public override string name
		{
			get { return gameObjectOf != null ? gameObjectOf.name : base.name; }
			set { if (gameObjectOf != null) gameObjectOf.name = value; else base.name = value; }
		}

		public bool CompareTag(string tag) => gameObject.CompareTag(tag);

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => gameObject.BroadcastMessage(methodName, parameter, options);
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				EngineLoop.EnabledChanged(this);
			}
		}

		internal void SetEnabledRaw(bool value) { enabledFlag = value; }

		public bool isActiveAndEnabled => !isDestroyed && enabledFlag && gameObjectOf != null && gameObjectOf.activeInHierarchy;
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
