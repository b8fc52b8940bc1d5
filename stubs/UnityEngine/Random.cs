// Stand-in for Unity's Random (UnityEngine): reproducible after InitState.
using System;

namespace UnityEngine
{
	public static class Random
	{
		// xorshift128, seeded like Unity's InitState (so a seed gives a repeatable sequence).
		static uint s0, s1, s2, s3;

		static Random() { InitState(System.Environment.TickCount); }

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		/// <summary>A float in [0, 1], both ends included.</summary>
		public static float value => (Next() & 0x7FFFFFu) / 8388607f;

		/// <summary>A float in [min, max], both ends included.</summary>
		public static float Range(float min, float max) => min + (max - min) * value;

		/// <summary>An int in [min, max), the max excluded (min if they are equal).</summary>
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (max < min) return max + (int)(Next() % (uint)(min - max)) + 1;
			return min + (int)(Next() % (uint)(max - min));
		}
	}
}
