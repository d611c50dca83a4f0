// Stand-in for Unity's Random: one seeded generator (xorshift) whose whole state is the seed, so that
// saving and restoring Random.seed continues a sequence as in Unity. Float ranges include their max,
// int ranges exclude it. Not Unity's own generator: the same seed gives other numbers than in Unity.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint state = (uint)Guid.NewGuid().GetHashCode() | 1u;

		public static int seed
		{
			get { return (int)state; }
			set { state = value == 0 ? 0x9E3779B9u : (uint)value; }
		}

		static uint Next()
		{
			state ^= state << 13;
			state ^= state >> 17;
			state ^= state << 5;
			return state;
		}

		// Uniform in [0, 1], both ends included.
		static float Unit() { return (Next() >> 8) / 16777215f; }

		public static float Range(float min, float max) { return min + (max - min) * Unit(); }

		/// <summary>From min up to max excluded (min when they are equal).</summary>
		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			if (max < min)
				return max + 1 + (int)(Next() % (uint)(min - max));
			return min + (int)(Next() % (uint)(max - min));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = Unit() * 2 * Math.PI;
				float r = (float)Math.Sqrt(Unit());
				return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}
}
