// Stand-in for csDelaunay's small value types (Vector2f, Rectf, LR).
using System;

namespace csDelaunay
{
	public struct Vector2f
	{
		public float x, y;
		public Vector2f(float x, float y) { this.x = x; this.y = y; }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
		public static Vector2f operator -(Vector2f a, Vector2f b) { return new Vector2f(a.x - b.x, a.y - b.y); }
	}

	public struct Rectf
	{
		public float x, y, width, height;
		public Rectf(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public enum LR { LEFT, RIGHT }
}
