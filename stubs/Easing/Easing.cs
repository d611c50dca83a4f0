// Stand-in for the easing-functions plugin (namespace Easing) the game calls: the Circular, Quartic and
// Sinusoidal curves it uses, mapping a ratio k (0 at the start, 1 at the end) to the eased ratio.
// Only the curves the game calls; no clamping of k.
using System;

namespace Easing
{
	public static class Circular
	{
		public static float easeOut(float k)
		{
			return (float)Math.Sqrt(1f - (k - 1f) * (k - 1f));
		}
	}

	public static class Quartic
	{
		public static float easeIn(float k)
		{
			return k * k * k * k;
		}

		public static float easeOut(float k)
		{
			return 1f - easeIn(k - 1f);
		}

		public static float easeInOut(float k)
		{
			return k < 0.5f ? 8f * easeIn(k) : 1f - 8f * easeIn(k - 1f);
		}
	}

	public static class Sinusoidal
	{
		public static float easeOut(float k)
		{
			return (float)Math.Sin(k * Math.PI / 2);
		}

		public static float easeInOut(float k)
		{
			return 0.5f * (1f - (float)Math.Cos(k * Math.PI));
		}
	}
}
