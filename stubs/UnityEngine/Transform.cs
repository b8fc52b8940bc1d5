// Stand-in for Unity's Transform (UnityEngine): hierarchy and local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		readonly List<Transform> children = new List<Transform>();
		Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		protected internal Transform() { }

		internal List<Transform> ChildList() => children;

		internal virtual void CopyFrom(Transform other)
		{
			localPos = other.localPos;
			localRot = other.localRot;
			localScl = other.localScl;
			parentTransform = other.parentTransform;
			if (parentTransform != null)
			{
				int i = parentTransform.children.IndexOf(other);
				if (i >= 0) parentTransform.children[i] = this;
			}
			children.AddRange(other.children);
			foreach (Transform c in children) c.parentTransform = this;
			other.children.Clear();
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parentTransform)) return;
			if (p != null && p.IsChildOf(this))
			{
				Debug.LogError("Cannot make a transform a child of itself or of one of its children.");
				return;
			}
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			if (parentTransform == null) gameObject.sceneOf = gameObject.scene;
			parentTransform?.children.Remove(this);
			parentTransform = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				localScl = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
			}
			EngineLoop.ActivationChanged(gameObject, wasActive);
		}

		static float Div(float a, float b) => b == 0f ? a : a / b;

		// Used by Instantiate: no world-position keeping, no activation callbacks.
		internal void SetParentRaw(Transform p)
		{
			parentTransform?.children.Remove(this);
			parentTransform = p;
			if (p != null) p.children.Add(this);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null) t = t.parentTransform;
				return t;
			}
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		/// <summary>
		/// This enumerates a copy of the child list, so reparenting children during a foreach
		/// visits every original child, whereas Unity walks the live list by index.
		/// </summary>
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t.parentTransform)
				if (ReferenceEquals(t, p)) return true;
			return false;
		}

		public int GetSiblingIndex() => parentTransform != null ? parentTransform.children.IndexOf(this) : SiblingsAtRoot().IndexOf(this);

		List<Transform> SiblingsAtRoot() => EngineLoop.AllGameObjects().Where(g => g.transformComponent.parent == null && g.scene == gameObject.scene).Select(g => g.transformComponent).ToList();

		public void SetSiblingIndex(int index)
		{
			// On a root transform this does nothing, while Unity reorders the scene's root
			// objects.
			if (parentTransform == null) return;
			List<Transform> list = parentTransform.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public void DetachChildren()
		{
			foreach (Transform c in children.ToList()) c.SetParent(null, true);
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				t = t.children.FirstOrDefault(c => c.gameObjectOf.name == part);
				if (t == null) return null;
			}
			return t;
		}

		// ---- local values ----

		public virtual Vector3 localPosition { get => localPos; set => localPos = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value; }
		public Vector3 localScale { get => localScl; set => localScl = value; }
		public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

		// ---- world values ----

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

		/// <summary>
		/// This multiplies the scales component by component and ignores parent rotation, so it can
		/// differ from Unity's value when a rotated parent is scaled unevenly.
		/// </summary>
		public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);

		public Vector3 right { get => rotation * Vector3.right; set => rotation = FromToRotation(Vector3.right, value); }

		static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			from = from.normalized; to = to.normalized;
			float d = Vector3.Dot(from, to);
			if (d > 0.999999f) return Quaternion.identity;
			Vector3 axis = Vector3.Cross(from, to);
			if (axis.sqrMagnitude < 1e-12f) axis = Math.Abs(from.x) < 0.9f ? Vector3.Cross(from, Vector3.right) : Vector3.Cross(from, Vector3.up);
			return Quaternion.AngleAxis((float)(Math.Acos(Mathf.Clamp(d, -1f, 1f)) * Mathf.Rad2Deg), axis);
		}

		Vector3 ToParent(Vector3 p) => localPosition + localRot * Vector3.Scale(localScl, p);

		Vector3 FromParent(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(localRot) * (p - localPosition);
			return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
		}

		public Vector3 TransformPoint(Vector3 p) => parentTransform == null ? ToParent(p) : parentTransform.TransformPoint(ToParent(p));
		public Vector3 InverseTransformPoint(Vector3 p) => FromParent(parentTransform == null ? p : parentTransform.InverseTransformPoint(p));

		public Matrix4x4 localToWorldMatrix => parentTransform == null ? Matrix4x4.TRS(localPosition, localRot, localScl) : parentTransform.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRot, localScl);

		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRot = localRot * q;
			else rotation = q * rotation;
		}

		public void Rotate(Vector3 axis, float angle) => rotation = rotation * Quaternion.AngleAxis(angle, axis);

		// Unity's old form: rotate about an axis through this transform's own position, angle in radians.
		public void RotateAround(Vector3 axis, float angle) => rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * rotation;
	}

	public enum Space
	{
		World = 0,
		Self = 1
	}
}
