using UnityEngine;

//============================
public static class GameUtils
{
	// Linear map of v from [from1, to1] onto [from2, to2], not clamped.
	public static float remap(float v, float from1, float to1, float from2, float to2)
	{
		return from2 + (v - from1) * (to2 - from2) / (to1 - from1);
	}

	// Direction of v in the XY plane, in degrees 0..360, clockwise from +y.
	public static float Angle360(Vector3 v)
	{
		float angle = Mathf.Atan2(v.x, v.y) * Mathf.Rad2Deg;
		return angle < 0 ? angle + 360f : angle;
	}

	// Text between the first start and the next end; "" when either is missing.
	public static string GetSubstring(string start, string end, string text)
	{
		int from = text.IndexOf(start);
		if (from < 0)
			return "";
		from += start.Length;
		int to = text.IndexOf(end, from);
		return to < 0 ? "" : text.Substring(from, to - from);
	}

	// Orthogonal projection of p on the infinite line through lineA and lineB.
	public static Vector3 ProjectPoint(Vector3 p, Vector3 lineA, Vector3 lineB)
	{
		Vector3 dir = (lineB - lineA).normalized;
		return lineA + dir * Vector3.Dot(p - lineA, dir);
	}
}
