// Stand-in for UnityEngine's AnimationCurve and Keyframe: a curve of keys evaluated by cubic Hermite
// interpolation from each key's tangents, held at the first and last key's value outside them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		[SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
		}
		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	[Serializable]
	public partial class AnimationCurve
	{
		[SerializeField] List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		// A straight line between two keys.
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		// The keys in time order; setting them replaces the curve.
		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set { m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToList(); }
		}
		public int length { get { return m_Keys.Count; } }

		// Adds a key with smooth tangents; -1 when a key already stands at that time.
		public int AddKey(float time, float value)
		{
			int index = AddKey(new Keyframe(time, value));
			if (index >= 0) SmoothTangents(index);
			return index;
		}
		int AddKey(Keyframe key)
		{
			if (m_Keys.Any(k => k.time == key.time)) return -1;
			int index = m_Keys.FindIndex(k => k.time > key.time);
			if (index < 0) index = m_Keys.Count;
			m_Keys.Insert(index, key);
			return index;
		}
		// Gives the key smooth tangents: the slope to its neighbour at either end, else the mean of the slopes
		// of the segments on its left and right.
		void SmoothTangents(int index)
		{
			if (m_Keys.Count < 2) return;
			float Slope(int a, int b) { float dt = m_Keys[b].time - m_Keys[a].time; return dt != 0f ? (m_Keys[b].value - m_Keys[a].value) / dt : 0f; }
			float slope = index == 0 ? Slope(0, 1)
				: index == m_Keys.Count - 1 ? Slope(index - 1, index)
				: 0.5f * Slope(index - 1, index) + 0.5f * Slope(index, index + 1);
			var k = m_Keys[index];
			k.inTangent = slope; k.outTangent = slope;
			m_Keys[index] = k;
		}

		public float Evaluate(float time)
		{
			if (m_Keys.Count == 0) return 0f;
			if (m_Keys.Count == 1) return m_Keys[0].value;
			var first = m_Keys[0]; var last = m_Keys[m_Keys.Count - 1];
			if (time <= first.time) return first.value;
			if (time >= last.time) return last.value;
			int i = m_Keys.FindIndex(k => k.time > time);
			return Hermite(m_Keys[i - 1], m_Keys[i], time);
		}

		static float Hermite(Keyframe a, Keyframe b, float time)
		{
			float dt = b.time - a.time;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f, h10 = s3 - 2f * s2 + s, h01 = -2f * s3 + 3f * s2, h11 = s3 - s2;
			return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
		}
	}
}
