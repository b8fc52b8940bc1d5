// Stand-in for Unity's 2D physics queries and colliders (UnityEngine): Physics2D, Collider2D, BoxCollider2D, CircleCollider2D, Rigidbody2D, RaycastHit2D.
// Queries are answered from the enabled colliders of active objects (axis-aligned, from transform position, scale, offset and size);
// trigger and mouse messages are sent once a frame from the engine loop's OnFrame hook.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public Vector2 offset;
		public bool isTrigger;

		/// <summary>
		/// Trigger and mouse messages start only after this type is first used, and then run once
		/// per engine frame, whereas Unity steps 2D physics and sends trigger messages on its fixed
		/// timestep.
		/// </summary>
		static Collider2D()
		{
			EngineLoop.OnFrame += Physics2D.FrameUpdate;
		}

		// The shape's centre in world space.
		protected Vector2 worldCenter
		{
			get
			{
				Vector3 s = transform.lossyScale;
				Vector3 p = transform.position;
				return new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
			}
		}

		protected Vector2 worldScale
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Vector2(Mathf.Abs(s.x), Mathf.Abs(s.y));
			}
		}

		// Half the shape's world size; a bare collider is a point.
		internal virtual Vector2 worldExtents { get { return Vector2.zero; } }

		// World bounds: x/y from the shape, z at the transform with no depth (as Unity's 2D colliders).
		public Bounds bounds
		{
			get
			{
				Vector2 c = worldCenter;
				Vector2 e = worldExtents;
				return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(e.x * 2f, e.y * 2f, 0f));
			}
		}

		internal bool IsLive { get { return this && enabled && gameObject.activeInHierarchy; } }

		public bool OverlapPoint(Vector2 point)
		{
			return IsLive && Contains(point);
		}

		internal virtual bool Contains(Vector2 point)
		{
			Vector2 c = worldCenter, e = worldExtents;
			return point.x >= c.x - e.x && point.x <= c.x + e.x && point.y >= c.y - e.y && point.y <= c.y + e.y;
		}

		internal virtual bool OverlapsBox(Vector2 min, Vector2 max)
		{
			Vector2 c = worldCenter, e = worldExtents;
			return c.x - e.x <= max.x && c.x + e.x >= min.x && c.y - e.y <= max.y && c.y + e.y >= min.y;
		}

		internal virtual bool OverlapsCircle(Vector2 center, float radius)
		{
			Vector2 c = worldCenter, e = worldExtents;
			float dx = Mathf.Max(Mathf.Abs(center.x - c.x) - e.x, 0f);
			float dy = Mathf.Max(Mathf.Abs(center.y - c.y) - e.y, 0f);
			return dx * dx + dy * dy <= radius * radius;
		}

		internal bool Overlaps(Collider2D other)
		{
			if (other is CircleCollider2D circle)
				return OverlapsCircle(circle.Center, circle.WorldRadius);
			Vector2 c = other.worldCenter, e = other.worldExtents;
			return OverlapsBox(c - e, c + e);
		}

		// Distance along the ray (direction normalised) to where it enters the shape (0 when it starts inside), or -1.
		internal virtual float RayEntry(Vector2 origin, Vector2 direction, float maxDistance)
		{
			Vector2 c = worldCenter, e = worldExtents;
			float tmin = 0f, tmax = maxDistance;
			for (int axis = 0; axis < 2; axis++)
			{
				float o = axis == 0 ? origin.x : origin.y;
				float d = axis == 0 ? direction.x : direction.y;
				float lo = (axis == 0 ? c.x - e.x : c.y - e.y);
				float hi = (axis == 0 ? c.x + e.x : c.y + e.y);
				if (Mathf.Abs(d) < 1e-8f)
				{
					if (o < lo || o > hi)
						return -1f;
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				if (t1 > t2)
				{
					float t = t1;
					t1 = t2;
					t2 = t;
				}
				tmin = Mathf.Max(tmin, t1);
				tmax = Mathf.Min(tmax, t2);
				if (tmin > tmax)
					return -1f;
			}
			return tmin;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		/// <summary>
		/// Boxes and offsets ignore the transform's rotation here, so every shape stays
		/// axis-aligned, whereas Unity's BoxCollider2D and collider offsets turn with the object.
		/// </summary>
		internal override Vector2 worldExtents
		{
			get
			{
				Vector2 s = worldScale;
				return new Vector2(size.x * s.x / 2f, size.y * s.y / 2f);
			}
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal Vector2 Center { get { return worldCenter; } }
		internal float WorldRadius { get { Vector2 s = worldScale; return radius * Mathf.Max(s.x, s.y); } }

		internal override Vector2 worldExtents { get { float r = WorldRadius; return new Vector2(r, r); } }

		internal override bool Contains(Vector2 point)
		{
			return (point - worldCenter).sqrMagnitude <= WorldRadius * WorldRadius;
		}

		internal override bool OverlapsBox(Vector2 min, Vector2 max)
		{
			Vector2 c = worldCenter;
			float dx = Mathf.Max(Mathf.Max(min.x - c.x, c.x - max.x), 0f);
			float dy = Mathf.Max(Mathf.Max(min.y - c.y, c.y - max.y), 0f);
			return dx * dx + dy * dy <= WorldRadius * WorldRadius;
		}

		internal override bool OverlapsCircle(Vector2 center, float radius)
		{
			float r = WorldRadius + radius;
			return (center - worldCenter).sqrMagnitude <= r * r;
		}

		internal override float RayEntry(Vector2 origin, Vector2 direction, float maxDistance)
		{
			Vector2 m = origin - worldCenter;
			float r = WorldRadius;
			float c = m.x * m.x + m.y * m.y - r * r;
			if (c <= 0f)
				return 0f;
			float b = m.x * direction.x + m.y * direction.y;
			float disc = b * b - c;
			if (b > 0f || disc < 0f)
				return -1f;
			float t = -b - (float)Math.Sqrt(disc);
			return t <= maxDistance ? t : -1f;
		}
	}

	/// <summary>
	/// Velocity is only stored: nothing in this stub moves the object by it or applies gravity,
	/// unlike Unity's Rigidbody2D.
	/// </summary>
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
		public float fraction { get; internal set; }

		// A hit converts to true when it found a collider.
		public static implicit operator bool(RaycastHit2D hit)
		{
			return hit.collider != null;
		}
	}

	public static class Physics2D
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static bool queriesHitTriggers = true;

		// The enabled colliders of active objects whose layer is in the mask, in scene order.
		static List<Collider2D> colliders(int layerMask)
		{
			List<Collider2D> result = new List<Collider2D>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
				if (c.IsLive && (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger))
					result.Add(c);
			return result;
		}

		// ---- rays ----

		static List<RaycastHit2D> cast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			float length = direction.magnitude;
			if (length < 1e-8f)
			{
				// A ray with no direction finds the colliders at its origin.
				foreach (Collider2D c in colliders(layerMask))
					if (c.Contains(origin))
						hits.Add(new RaycastHit2D { collider = c, point = origin, distance = 0f, fraction = 0f });
				return hits;
			}
			Vector2 dir = direction / length;
			foreach (Collider2D c in colliders(layerMask))
			{
				float t = c.RayEntry(origin, dir, distance);
				if (t >= 0f)
					hits.Add(new RaycastHit2D { collider = c, point = origin + dir * t, distance = t, fraction = float.IsInfinity(distance) ? 0f : t / distance });
			}
			return hits.OrderBy(h => h.distance).ToList();
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = cast(origin, direction, distance, layerMask);
			return hits.Count > 0 ? hits[0] : new RaycastHit2D();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return cast(origin, direction, distance, layerMask).ToArray();
		}

		// Fills results from the start (the rest keep what they held) and returns the count.
		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return fill(cast(origin, direction, distance, layerMask), results);
		}

		public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask = DefaultRaycastLayers)
		{
			return fill(linecast(start, end, layerMask), results);
		}

		static List<RaycastHit2D> linecast(Vector2 start, Vector2 end, int layerMask)
		{
			Vector2 d = end - start;
			return cast(start, d, d.magnitude, layerMask);
		}

		static int fill<T>(List<T> found, T[] results)
		{
			int n = Math.Min(found.Count, results.Length);
			for (int i = 0; i < n; i++)
				results[i] = found[i];
			return n;
		}

		// ---- overlaps ----

		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			return colliders(layerMask).FirstOrDefault(c => c.Contains(point));
		}

		public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask = DefaultRaycastLayers)
		{
			return fill(colliders(layerMask).Where(c => c.Contains(point)).ToList(), results);
		}

		// The box between two opposite corners.
		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
		{
			Vector2 min = new Vector2(Mathf.Min(pointA.x, pointB.x), Mathf.Min(pointA.y, pointB.y));
			Vector2 max = new Vector2(Mathf.Max(pointA.x, pointB.x), Mathf.Max(pointA.y, pointB.y));
			return colliders(layerMask).Where(c => c.OverlapsBox(min, max)).ToArray();
		}

		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			return colliders(layerMask).FirstOrDefault(c => c.OverlapsCircle(point, radius));
		}

		// ---- per-frame messages ----

		// Pairs (in creation order of instance id) whose shapes overlap and of which one is a trigger.
		static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

		static Collider2D hovered;
		static Collider2D pressed;
		static bool mouseWasDown;

		internal static void FrameUpdate()
		{
			updateTriggers();
			updateMouse();
		}

		static void send(Collider2D to, string message, Collider2D other)
		{
			if (to)
				to.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}

		// OnTriggerEnter2D / OnTriggerExit2D to both objects when a trigger starts or stops touching another collider
		// (also when one of them is disabled, deactivated or destroyed).
		static void updateTriggers()
		{
			List<Collider2D> live = colliders(AllLayers);
			HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
			foreach (Collider2D trigger in live)
			{
				// No Rigidbody2D is needed for a pair to count here, unlike Unity, which sends
				// trigger messages only when at least one of the two has one; OnCollisionEnter2D
				// and OnCollisionExit2D are never sent for non-trigger colliders.
				if (!trigger.isTrigger)
					continue;
				foreach (Collider2D other in live)
				{
					if (other == trigger || other.gameObject == trigger.gameObject || !trigger.Overlaps(other))
						continue;
					now.Add(trigger.GetInstanceID() < other.GetInstanceID() ? (trigger, other) : (other, trigger));
				}
			}
			foreach ((Collider2D a, Collider2D b) in touching.ToList())
				if (!now.Contains((a, b)))
				{
					touching.Remove((a, b));
					send(a, "OnTriggerExit2D", b);
					send(b, "OnTriggerExit2D", a);
				}
			foreach ((Collider2D a, Collider2D b) in now)
				if (touching.Add((a, b)))
				{
					send(a, "OnTriggerEnter2D", b);
					send(b, "OnTriggerEnter2D", a);
				}
		}

		// OnMouseEnter/Exit/Down/Up for the collider under the mouse (through Camera.main), as Unity's mouse messages.
		static void updateMouse()
		{
			Camera cam = Camera.main;
			Collider2D over = null;
			if (cam != null)
			{
				Vector3 world = cam.ScreenToWorldPoint(Input.mousePosition);
				over = OverlapPoint(world, DefaultRaycastLayers);
			}
			if (!hovered)
				hovered = null;
			if (over != hovered)
			{
				if (hovered != null)
					hovered.gameObject.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
				hovered = over;
				if (over != null)
					over.gameObject.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
			}
			// Only enter, exit, down and up are sent; Unity also sends OnMouseOver each frame the
			// mouse stays over a collider, OnMouseDrag each frame the button stays held after
			// OnMouseDown, and OnMouseUpAsButton on release over the same collider.
			bool down = Input.GetMouseButton(0);
			if (down && !mouseWasDown && over != null)
			{
				pressed = over;
				over.gameObject.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
			}
			else if (!down && mouseWasDown && pressed != null)
			{
				if (pressed)
					pressed.gameObject.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
				pressed = null;
			}
			mouseWasDown = down;
		}
	}
}
