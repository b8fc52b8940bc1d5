// Stand-in for the A* Pathfinding Project's Int3 (Pathfinding): integer coordinates at 1000 units a world unit.
using System;
using UnityEngine;

namespace Pathfinding
{
	public struct Int3 : IEquatable<Int3>
	{
		public const int Precision = 1000;
		public const float FloatPrecision = 1000f;

		public int x;
		public int y;
		public int z;

		public Int3(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Int3(Vector3 position)
		{
			x = (int)Math.Round(position.x * FloatPrecision);
			y = (int)Math.Round(position.y * FloatPrecision);
			z = (int)Math.Round(position.z * FloatPrecision);
		}

		public static explicit operator Int3(Vector3 ob) => new Int3(ob);

		public static explicit operator Vector3(Int3 ob) => new Vector3(ob.x / FloatPrecision, ob.y / FloatPrecision, ob.z / FloatPrecision);

		public static Int3 operator +(Int3 lhs, Int3 rhs) => new Int3(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);

		public static Int3 operator -(Int3 lhs, Int3 rhs) => new Int3(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);

		public static bool operator ==(Int3 lhs, Int3 rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;

		public static bool operator !=(Int3 lhs, Int3 rhs) => !(lhs == rhs);

		public bool Equals(Int3 other) => this == other;

		public override bool Equals(object obj) => obj is Int3 other && this == other;

		public override int GetHashCode() => x * 73856093 ^ y * 19349663 ^ z * 83492791;

		public override string ToString() => "( " + x + ", " + y + ", " + z + ")";
	}
}
