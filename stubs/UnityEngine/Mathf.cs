// Stand-in for the Unity engine (UnityEngine): Mathf and Random as Unity defines them.
using System;

namespace UnityEngine
{
	/// <summary>
	/// This is only part of Unity's Mathf: members such as Max, Cos, Sqrt, Pow and Approximately
	/// are absent here.
	/// </summary>
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs(float f) => Math.Abs(f);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Sign(float f) => f >= 0f ? 1f : -1f;
		// half to even, as Unity
		public static float Round(float f) => (float)Math.Round(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);

		public static float DeltaAngle(float current, float target)
		{
			float d = Repeat(target - current, 360f);
			if (d > 180f) d -= 360f;
			return d;
		}

		public static float LerpAngle(float a, float b, float t)
		{
			float d = Repeat(b - a, 360f);
			if (d > 180f) d -= 360f;
			return a + d * Clamp01(t);
		}

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			if (Math.Abs(target - current) <= maxDelta) return target;
			return current + Sign(target - current) * maxDelta;
		}

		public static float SmoothStep(float from, float to, float t)
		{
			t = Clamp01(t);
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * (1f - t);
		}

		public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime) =>
			SmoothDamp(current, current + DeltaAngle(current, target), ref currentVelocity, smoothTime, float.PositiveInfinity, Time.deltaTime);

		static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			smoothTime = Math.Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime;
			float x = omega * deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float change = current - target;
			float originalTo = target;
			float maxChange = maxSpeed * smoothTime;
			change = Clamp(change, -maxChange, maxChange);
			target = current - change;
			float temp = (currentVelocity + omega * change) * deltaTime;
			currentVelocity = (currentVelocity - omega * temp) * exp;
			float output = target + (change + temp) * exp;
			if (originalTo - current > 0f == output > originalTo)
			{
				output = originalTo;
				currentVelocity = (output - originalTo) / deltaTime;
			}
			return output;
		}
	}

	public static class Random
	{
		/// <summary>
		/// This draws from an unseeded System.Random and has no InitState, so a sequence cannot be
		/// repeated by seed as it can with Unity's Random.
		/// </summary>
		static readonly System.Random rng = new System.Random();

		// max inclusive
		public static float Range(float min, float max) => min + (max - min) * (float)(rng.Next(0, int.MaxValue) / (double)(int.MaxValue - 1));

		// max exclusive; min > max gives (max, min], min == max gives min
		public static int Range(int min, int max)
		{
			if (min < max) return rng.Next(min, max);
			if (min > max) return min - rng.Next(0, min - max);
			return min;
		}
	}
}
