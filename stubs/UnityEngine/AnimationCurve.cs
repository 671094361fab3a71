// Stand-in for UnityEngine's AnimationCurve, Keyframe and WrapMode: a curve of keys evaluated by cubic
// Hermite interpolation from each key's tangents, with the wrap modes before the first and after the last key.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	[Serializable]
	public struct Keyframe
	{
		[SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent;
		// A key added by AddKey(time, value): its tangents follow its neighbours (smooth).
		[SerializeField] internal bool autoTangents;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; autoTangents = false;
		}
		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; autoTangents = false; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; autoTangents = false; } }
	}

	[Serializable]
	public partial class AnimationCurve
	{
		[SerializeField] List<Keyframe> m_Keys = new List<Keyframe>();
		[SerializeField] WrapMode m_PreWrapMode = WrapMode.ClampForever;
		[SerializeField] WrapMode m_PostWrapMode = WrapMode.ClampForever;

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}
		public static AnimationCurve Constant(float timeStart, float timeEnd, float value) { return Linear(timeStart, value, timeEnd, value); }

		// The keys in time order; setting them replaces the curve.
		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set { m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToList(); }
		}
		public int length { get { return m_Keys.Count; } }
		public Keyframe this[int index] { get { return m_Keys[index]; } }
		public WrapMode preWrapMode { get { return m_PreWrapMode; } set { m_PreWrapMode = value; } }
		public WrapMode postWrapMode { get { return m_PostWrapMode; } set { m_PostWrapMode = value; } }

		// Adds a key with smooth tangents; -1 when a key already stands at that time.
		public int AddKey(float time, float value)
		{
			int index = AddKey(new Keyframe(time, value) { autoTangents = true });
			if (index >= 0) UpdateAutoTangents(index);
			return index;
		}
		public int AddKey(Keyframe key)
		{
			if (m_Keys.Any(k => k.time == key.time)) return -1;
			int index = m_Keys.FindIndex(k => k.time > key.time);
			if (index < 0) index = m_Keys.Count;
			m_Keys.Insert(index, key);
			return index;
		}
		// Replaces the key at the index; the result is the key's index in the re-sorted curve (-1 if another key has its time).
		public int MoveKey(int index, Keyframe key)
		{
			if (m_Keys.Where((k, i) => i != index).Any(k => k.time == key.time)) return -1;
			m_Keys.RemoveAt(index);
			return AddKey(key);
		}
		public void RemoveKey(int index) { m_Keys.RemoveAt(index); UpdateAutoTangents(Mathf.Min(index, m_Keys.Count - 1)); }

		// Gives the key smooth tangents: the slope between its neighbours (a flat end at the first and last key).
		public void SmoothTangents(int index, float weight)
		{
			if (index < 0 || index >= m_Keys.Count) return;
			var k = m_Keys[index];
			float slope = 0f;
			if (index > 0 && index < m_Keys.Count - 1)
			{
				var a = m_Keys[index - 1]; var b = m_Keys[index + 1];
				slope = b.time != a.time ? (b.value - a.value) / (b.time - a.time) : 0f;
			}
			bool auto = k.autoTangents;
			k.inTangent = slope; k.outTangent = slope; k.autoTangents = auto;
			m_Keys[index] = k;
		}

		void UpdateAutoTangents(int around)
		{
			for (int i = around - 1; i <= around + 1; i++)
				if (i >= 0 && i < m_Keys.Count && m_Keys[i].autoTangents) SmoothTangents(i, 0f);
		}

		public float Evaluate(float time)
		{
			if (m_Keys.Count == 0) return 0f;
			if (m_Keys.Count == 1) return m_Keys[0].value;
			var first = m_Keys[0]; var last = m_Keys[m_Keys.Count - 1];
			float start = first.time, end = last.time, span = end - start;
			if (time < start) time = Wrap(time, start, span, m_PreWrapMode);
			else if (time > end) time = Wrap(time, start, span, m_PostWrapMode);
			if (time <= start) return first.value;
			if (time >= end) return last.value;
			int i = m_Keys.FindIndex(k => k.time > time);
			return Hermite(m_Keys[i - 1], m_Keys[i], time);
		}

		static float Wrap(float time, float start, float span, WrapMode mode)
		{
			if (span <= 0f) return start;
			if (mode == WrapMode.Loop) return start + Mathf.Repeat(time - start, span);
			if (mode == WrapMode.PingPong) return start + Mathf.PingPong(time - start, span);
			return Mathf.Clamp(time, start, start + span);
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
