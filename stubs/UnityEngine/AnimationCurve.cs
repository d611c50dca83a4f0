// Stand-in for Unity's AnimationCurve and Keyframe: keys evaluated by cubic Hermite interpolation with
// the keys' tangents, clamped before the first and after the last key. No wrap modes, no weighted
// tangents, no key editing beyond setting keys.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		float timeValue;
		float valueValue;
		float inTangentValue;
		float outTangentValue;

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			timeValue = time;
			valueValue = value;
			inTangentValue = inTangent;
			outTangentValue = outTangent;
		}

		public float time { get { return timeValue; } }
		internal float value { get { return valueValue; } }
		internal float inTangent { get { return inTangentValue; } }
		internal float outTangent { get { return outTangentValue; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] keyframes = new Keyframe[0];

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		// What the serializer gives an unset curve field: no keys.
		internal AnimationCurve() { }

		/// <summary>A copy of the keys, sorted by time.</summary>
		public Keyframe[] keys
		{
			get { return (Keyframe[])keyframes.Clone(); }
			set
			{
				keyframes = (Keyframe[])value.Clone();
				Array.Sort(keyframes, (a, b) => a.time.CompareTo(b.time));
			}
		}

		/// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		public float Evaluate(float time)
		{
			Keyframe[] k = keyframes;
			if (k.Length == 0)
				return 0f;
			if (time <= k[0].time)
				return k[0].value;
			if (time >= k[k.Length - 1].time)
				return k[k.Length - 1].value;
			int i = 0;
			while (time > k[i + 1].time)
				i++;
			Keyframe a = k[i], b = k[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0f)
				return b.value;
			// An infinite tangent makes the segment a step.
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
				return a.value;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value
				+ (s3 - 2f * s2 + s) * dt * a.outTangent
				+ (-2f * s3 + 3f * s2) * b.value
				+ (s3 - s2) * dt * b.inTangent;
		}
	}
}
