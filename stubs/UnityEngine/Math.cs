// Stand-in for the Unity engine: the math types that the game calls, handed on to System.Numerics.
using System;
using System.Collections.Generic;
using N = System.Numerics;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public static Vector3 back => new Vector3(0, 0, -1);

		public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
		public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;
		public static Vector3 operator -(Vector3 a, Vector3 b) => (N.Vector3)a - (N.Vector3)b;
		public static Vector3 operator *(Vector3 a, float d) => (N.Vector3)a * d;

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => N.Vector3.Lerp(a, b, Math.Clamp(t, 0f, 1f));

		// Turns the direction along the arc from a to b and lerps the length.
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
		{
			t = Math.Clamp(t, 0f, 1f);
			float la = ((N.Vector3)a).Length(), lb = ((N.Vector3)b).Length();
			if (la < 1e-6f || lb < 1e-6f)
			{
				return Lerp(a, b, t);
			}
			N.Vector3 da = (N.Vector3)a / la, db = (N.Vector3)b / lb;
			float angle = MathF.Acos(Math.Clamp(N.Vector3.Dot(da, db), -1f, 1f));
			if (angle < 1e-4f)
			{
				return Lerp(a, b, t);
			}
			return (da * MathF.Sin((1 - t) * angle) + db * MathF.Sin(t * angle)) / MathF.Sin(angle) * Mathf.Lerp(la, lb, t);
		}

		public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		const float Deg = MathF.PI / 180;

		Quaternion(N.Quaternion q)
		{
			x = q.X;
			y = q.Y;
			z = q.Z;
			w = q.W;
		}

		N.Quaternion Num => new N.Quaternion(x, y, z, w);

		public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

		public static Quaternion AngleAxis(float angle, Vector3 axis) => new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis), angle * Deg));

		// The engine's order: about z, then x, then y.
		public static Quaternion Euler(Vector3 e) => AngleAxis(e.y, new Vector3(0, 1, 0)) * AngleAxis(e.x, Vector3.right) * AngleAxis(e.z, Vector3.forward);

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => new Quaternion(N.Quaternion.Lerp(a.Num, b.Num, Math.Clamp(t, 0f, 1f)));

		internal static Quaternion Inverse(Quaternion q) => new Quaternion(N.Quaternion.Inverse(q.Num));

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.Num * b.Num);
		public static Vector3 operator *(Quaternion q, Vector3 v) => N.Vector3.Transform(v, q.Num);

		// Angles in [0, 360) such that Euler(eulerAngles) gives this rotation back.
		public Vector3 eulerAngles
		{
			get
			{
				float m12 = 2 * (y * z - w * x);
				float ex = MathF.Asin(Math.Clamp(-m12, -1f, 1f)), ey, ez = 0;
				if (MathF.Abs(m12) < 0.9999f)
				{
					ey = MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
					ez = MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
				}
				else
				{
					ey = MathF.Atan2(2 * (w * y - x * z), 1 - 2 * (y * y + z * z));
				}
				return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
			}
		}

		static float Wrap(float radians) => (radians / Deg % 360 + 360) % 360;
	}

	public static class Mathf
	{
		public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
		public static float Abs(float f) => MathF.Abs(f);
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();

		public static int Range(int min, int max) => random.Next(min, max);
	}

	// Evaluates straight between its keys, sorted by time, and holds the end values outside them.
	public class AnimationCurve
	{
		readonly List<(float time, float value)> keys = new List<(float, float)>();

		public int length => keys.Count;

		public int AddKey(float time, float value)
		{
			int i = keys.FindIndex(k => k.time >= time);
			if (i >= 0 && keys[i].time == time)
			{
				return -1;
			}
			i = i < 0 ? keys.Count : i;
			keys.Insert(i, (time, value));
			return i;
		}

		public void RemoveKey(int index) => keys.RemoveAt(index);

		public float Evaluate(float time)
		{
			int i = keys.FindIndex(k => k.time >= time);
			if (keys.Count == 0 || i == 0)
			{
				return keys.Count == 0 ? 0 : keys[0].value;
			}
			if (i < 0)
			{
				return keys[^1].value;
			}
			var (t0, v0) = keys[i - 1];
			var (t1, v1) = keys[i];
			// Unity evaluates between keys along each key's tangents, giving a smooth curve; this
			// stub interpolates in a straight line, so values between keys differ.
			return v0 + (v1 - v0) * (time - t0) / (t1 - t0);
		}
	}
}
