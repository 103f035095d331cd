// Stand-in for the Unity engine (UnityEngine): Time, Debug, Application, Cursor, GL, Screen, QualitySettings, attributes.
using System;

namespace UnityEngine
{
	public static class Time
	{
		public static float fixedDeltaTime => 0.02f;
		/// <summary>
		/// Always the fixed 0.02 s step; outside FixedUpdate, Unity gives the duration of the last
		/// frame instead.
		/// </summary>
		public static float deltaTime => fixedDeltaTime;
		public static float time { get; private set; }
		// host: once per tick
		public static void advance() { time += fixedDeltaTime; Screen.endFrame(); }
		// tests
		public static void reset() { time = 0f; }
	}

	public static class Debug
	{
		public static void Log(object message) => Console.Error.WriteLine(message);
		public static void LogWarning(object message) => Console.Error.WriteLine("warning: " + message);
		public static void LogError(object message) => Console.Error.WriteLine("error: " + message);
		public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
	}

	public static class Application
	{
		public static bool isEditor => false;
		// Quit only marks the request; the host ends its loop on it.
		public static bool quitRequested;
		public static void Quit() { quitRequested = true; }
	}

	public enum CursorMode { Auto, ForceSoftware }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		/// <summary>
		/// Ignores all its arguments here; Unity replaces the cursor image.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}

	// immediate-mode drawing: nothing is drawn
	public static class GL
	{
		public const int TRIANGLES = 4, QUADS = 7;
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex(Vector3 v) { }
		public static void Color(Color c) { }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

	public static class Screen
	{
		static Resolution cur = new Resolution { width = 1280, height = 720, refreshRate = 60 }, next = cur;
		static FullScreenMode mode = FullScreenMode.Windowed, nextMode = FullScreenMode.Windowed;

		public static int width => cur.width;
		public static int height => cur.height;
		public static Resolution currentResolution => cur;
		/// <summary>
		/// A fixed two-entry list, whereas Unity lists the display's supported modes.
		/// </summary>
		public static Resolution[] resolutions => new[] {
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
		public static bool fullScreen
		{
			get => mode != FullScreenMode.Windowed;
			set => nextMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
		}
		public static FullScreenMode fullScreenMode { get => mode; set => nextMode = value; }
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
		{
			next = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : 60 };
			fullScreen = fullscreen;
		}
		// As in Unity, a requested change takes effect when the frame ends (Time.advance).
		internal static void endFrame() { cur = next; mode = nextMode; }
	}

	public static class QualitySettings
	{
		static int level = 2;
		public static string[] names => new[] { "Low", "Medium", "High" };
		public static int GetQualityLevel() => level;
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = index; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }
}
