// Stand-in for the Unity engine (UnityEngine): Input, fed by the host once per tick.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static HashSet<string> held = new HashSet<string>(), previous = new HashSet<string>();

		public static Vector3 mousePosition { get; set; }
		public static float scrollWheel;

		public static void setKeys(IEnumerable<string> keys)
		{
			previous = held;
			held = new HashSet<string>(keys);
		}

		public static bool GetKey(string name) => held.Contains(name);
		public static bool GetKeyDown(string name) => held.Contains(name) && !previous.Contains(name);
		public static bool GetKeyUp(string name) => !held.Contains(name) && previous.Contains(name);
		/// <summary>
		/// Every axis except the scroll wheel reads 0 here; Unity reads each configured axis.
		/// </summary>
		public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scrollWheel : 0f;
	}
}
