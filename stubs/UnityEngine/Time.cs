// Stand-in for Unity's Time: simulated time that advances by EngineLoop.FixedStep each frame, so timers
// behave the same on every machine. realtimeSinceStartup also advances by the step (not the wall clock).
namespace UnityEngine
{
	public static class Time
	{
		// Kept in double so that many small steps add up without drift.
		internal static double timeValue;
		internal static double realtimeValue;
		internal static int frameCountValue;
		internal static float timeScaleValue = 1f;

		public static float deltaTime { get { return EngineLoop.FixedStep * timeScaleValue; } }
		public static float time { get { return (float)timeValue; } }
		public static int frameCount { get { return frameCountValue; } }
		public static float realtimeSinceStartup { get { return (float)realtimeValue; } }

		public static float timeScale
		{
			get { return timeScaleValue; }
			set { timeScaleValue = value; }
		}
	}
}
