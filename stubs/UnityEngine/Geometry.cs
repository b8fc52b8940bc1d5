// Stand-in for Unity's Rect, Bounds, Ray, Plane and Matrix4x4 (UnityEngine).
using System;

namespace UnityEngine
{
	public struct Rect : IEquatable<Rect>
	{
		/// <summary>
		/// x and y are plain public fields here, while Unity's Rect exposes them as properties over
		/// private storage.
		/// </summary>
		public float x, y;
		float w, h;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; w = width; h = height; }
		public float width { get => w; set => w = value; }
		public float height { get => h; set => h = value; }
		public Vector2 position { get => new Vector2(x, y); set { x = value.x; y = value.y; } }
		public Vector2 size { get => new Vector2(w, h); set { w = value.x; h = value.y; } }
		public Vector2 center { get => new Vector2(x + w / 2f, y + h / 2f); set { x = value.x - w / 2f; y = value.y - h / 2f; } }
		public float xMin { get => Math.Min(x, x + w); set { float oxmax = xMax; x = value; w = oxmax - x; } }
		public float yMin { get => Math.Min(y, y + h); set { float oymax = yMax; y = value; h = oymax - y; } }
		public float xMax { get => Math.Max(x, x + w); set => w = value - x; }
		public float yMax { get => Math.Max(y, y + h); set => h = value - y; }
		public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
		public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.w == b.w && a.h == b.h;
		public static bool operator !=(Rect a, Rect b) => !(a == b);
		public bool Equals(Rect o) => this == o;
		public override bool Equals(object o) => o is Rect r && this == r;
		public override int GetHashCode() => x.GetHashCode() ^ (w.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (h.GetHashCode() >> 1);
		public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, w, h);
	}

	public struct Bounds : IEquatable<Bounds>
	{
		Vector3 c, e;

		public Bounds(Vector3 center, Vector3 size) { c = center; e = size * 0.5f; }

		public Vector3 center { get => c; set => c = value; }
		public Vector3 size { get => e * 2f; set => e = value * 0.5f; }
		public Vector3 extents { get => e; set => e = value; }
		public Vector3 min { get => c - e; set => SetMinMax(value, max); }
		public Vector3 max { get => c + e; set => SetMinMax(min, value); }

		public void SetMinMax(Vector3 min, Vector3 max) { e = (max - min) * 0.5f; c = min + e; }
		public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
		public void Encapsulate(Bounds b) { Encapsulate(b.c - b.e); Encapsulate(b.c + b.e); }
		public bool Contains(Vector3 p) { Vector3 mn = min, mx = max; return p.x >= mn.x && p.x <= mx.x && p.y >= mn.y && p.y <= mx.y && p.z >= mn.z && p.z <= mx.z; }
		public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);
		public bool IntersectRay(Ray ray, out float distance)
		{
			// Slab test.
			double tmin = double.NegativeInfinity, tmax = double.PositiveInfinity;
			Vector3 mn = min, mx = max;
			for (int i = 0; i < 3; i++)
			{
				double o = ray.origin[i], d = ray.direction[i];
				if (Math.Abs(d) < 1e-12)
				{
					if (o < mn[i] || o > mx[i]) { distance = 0; return false; }
					continue;
				}
				double t1 = (mn[i] - o) / d, t2 = (mx[i] - o) / d;
				if (t1 > t2) { double t = t1; t1 = t2; t2 = t; }
				tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
				if (tmin > tmax) { distance = 0; return false; }
			}
			if (tmax < 0) { distance = 0; return false; }
			distance = (float)Math.Max(tmin, 0);
			return true;
		}
		public static bool operator ==(Bounds a, Bounds b) => a.c == b.c && a.e == b.e;
		public static bool operator !=(Bounds a, Bounds b) => !(a == b);
		public bool Equals(Bounds o) => c.Equals(o.c) && e.Equals(o.e);
		public override bool Equals(object o) => o is Bounds b && Equals(b);
		public override int GetHashCode() => c.GetHashCode() ^ (e.GetHashCode() << 2);
		public override string ToString() => "Center: " + c + ", Extents: " + e;
	}

	public struct Ray
	{
		Vector3 o, d;
		public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
		public Vector3 origin { get => o; set => o = value; }
		public Vector3 direction { get => d; set => d = value.normalized; }
		public override string ToString() => "Origin: " + o + ", Dir: " + d;
	}

	public struct Plane
	{
		Vector3 n;
		float dist;

		public Plane(Vector3 inNormal, Vector3 inPoint) { n = inNormal.normalized; dist = -Vector3.Dot(n, inPoint); }
		public Plane(Vector3 inNormal, float d) { n = inNormal.normalized; dist = d; }

		public Vector3 normal { get => n; set => n = value; }
		public Plane flipped => new Plane(-n, -dist);
		public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(n, p) + dist;
		public bool GetSide(Vector3 p) => GetDistanceToPoint(p) > 0f;
		public bool SameSide(Vector3 a, Vector3 b) { float da = GetDistanceToPoint(a), db = GetDistanceToPoint(b); return (da > 0f && db > 0f) || (da <= 0f && db <= 0f); }
		public Vector3 ClosestPointOnPlane(Vector3 p) => p - n * GetDistanceToPoint(p);
		public override string ToString() => "(normal:" + n + ", distance:" + dist + ")";
	}

	public struct Matrix4x4
	{
		public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 cx = q * new Vector3(s.x, 0, 0), cy = q * new Vector3(0, s.y, 0), cz = q * new Vector3(0, 0, s.z);
			return new Matrix4x4
			{
				m00 = cx.x, m10 = cx.y, m20 = cx.z,
				m01 = cy.x, m11 = cy.y, m21 = cy.z,
				m02 = cz.x, m12 = cz.y, m22 = cz.z,
				m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1
			};
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			float[,] A = a.ToArray(), B = b.ToArray(), C = new float[4, 4];
			for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) for (int k = 0; k < 4; k++) C[i, j] += A[i, k] * B[k, j];
			return FromArray(C);
		}

		float[,] ToArray() => new float[,] { { m00, m01, m02, m03 }, { m10, m11, m12, m13 }, { m20, m21, m22, m23 }, { m30, m31, m32, m33 } };
		static Matrix4x4 FromArray(float[,] c) => new Matrix4x4
		{
			m00 = c[0, 0], m01 = c[0, 1], m02 = c[0, 2], m03 = c[0, 3],
			m10 = c[1, 0], m11 = c[1, 1], m12 = c[1, 2], m13 = c[1, 3],
			m20 = c[2, 0], m21 = c[2, 1], m22 = c[2, 2], m23 = c[2, 3],
			m30 = c[3, 0], m31 = c[3, 1], m32 = c[3, 2], m33 = c[3, 3]
		};
	}
}
