using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part: runs the scene's messages frame by frame as Unity does and turns
/// text commands into mouse and key input on named objects.
/// </summary>
public class Host
{
	const BindingFlags anyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	const int dragSteps = 5;

	static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

	HashSet<GameObject> built;
	HashSet<GameObject> awoken = new HashSet<GameObject>();
	HashSet<Component> started = new HashSet<Component>();
	HashSet<string> reported = new HashSet<string>();
	List<string> keys = new List<string>();
	List<(GameObject, string)> mouseMessages = new List<(GameObject, string)>();
	// The monitor the pointer is kept on (point), or null.
	GameObject pointed;
	int frame;

	public static readonly (string name, Func<int> id)[] buffers = {
		("mainBuffer", () => Computer.mainBuffer),
		("landMenuBuffer", () => Computer.landMenuBuffer),
		("statsBuffer", () => Computer.statsBuffer),
		("finderBuffer", () => Computer.finderBuffer),
		("zeppMenuBuffer", () => Computer.zeppMenuBuffer),
	};

	public TextWriter errors = Console.Error;

	/// <summary>Builds the scene and wakes it, as a scene load does.</summary>
	public Host()
	{
		Time.reset();
		Application.quitRequested = false;
		Input.mousePosition = Vector3.zero;
		Scene.build();
		built = new HashSet<GameObject>(GameObject.sceneObjects);
		wakeUp();
	}

	public int getFrame()
	{
		return frame;
	}

	//================================ frame loop
	public void tick()
	{
		Input.setKeys(keys);
		keys = new List<string>();
		wakeUp();
		foreach (GameObject go in GameObject.sceneObjects.ToArray())
			if (go.activeInHierarchy)
				foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
					if (mb.enabled && started.Add(mb))
						send(mb, "Start");
		broadcast("FixedUpdate");
		// Mouse messages come between FixedUpdate and Update, as in Unity.
		List<(GameObject, string)> queued = mouseMessages;
		mouseMessages = new List<(GameObject, string)>();
		foreach ((GameObject go, string message) in queued)
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
				send(mb, message);
		broadcast("Update");
		broadcast("OnRenderObject");
		Time.advance();
		frame++;
	}

	// Awake for scene objects once active; Instantiate already woke the clones.
	void wakeUp()
	{
		foreach (GameObject go in GameObject.sceneObjects.ToArray())
		{
			if (awoken.Contains(go) || (built.Contains(go) && !go.activeInHierarchy))
				continue;
			awoken.Add(go);
			if (built.Contains(go))
				foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
					send(mb, "Awake");
		}
	}

	void broadcast(string message)
	{
		foreach (GameObject go in GameObject.sceneObjects.ToArray())
			if (go.activeInHierarchy)
				foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
					if (mb.enabled && started.Contains(mb))
						send(mb, message);
	}

	/// <summary>
	/// Calls a message method by name, private or inherited. A script exception is reported once
	/// per place and the frame goes on, as in Unity.
	/// </summary>
	public void send(MonoBehaviour mb, string message)
	{
		MethodInfo m = findMessage(mb.GetType(), message);
		if (m == null)
			return;
		try
		{
			m.Invoke(mb, null);
		}
		catch (TargetInvocationException e)
		{
			Exception inner = e.InnerException;
			while (inner is TargetInvocationException && inner.InnerException != null)
				inner = inner.InnerException;
			string where = inner.GetType().Name + " in " + mb.GetType().Name + "." + message + ": " + inner.Message;
			if (reported.Add(where + inner.StackTrace))
				errors.WriteLine("frame " + frame + ": " + where + "\n" + inner.StackTrace);
		}
	}

	static MethodInfo findMessage(Type type, string message)
	{
		if (messages.TryGetValue((type, message), out MethodInfo found))
			return found;
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			found = t.GetMethod(message, anyInstance, null, Type.EmptyTypes, null);
			if (found != null)
				break;
		}
		messages[(type, message)] = found;
		return found;
	}

	//================================ commands
	/// <summary>
	/// Runs one command line. Returns false on "quit".
	/// </summary>
	public bool run(string command, TextWriter output)
	{
		string[] args = command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (args.Length == 0 || args[0].StartsWith("#"))
			return true;
		switch (args[0])
		{
			case "quit":
				return false;
			case "wait":
				int n = 1;
				if (args.Length > 1 && !int.TryParse(args[1], out n))
					break;
				wait(n);
				return true;
			case "key":
				if (args.Length < 2)
					break;
				keys.Add(args[1]);
				tick();
				return true;
			case "show":
				show(output);
				return true;
			case "click":
			case "drag":
				float dx = 0, dy = 0;
				if (args.Length < 2 || (args[0] == "drag" && (args.Length < 4 || !float.TryParse(args[2], out dx) || !float.TryParse(args[3], out dy))))
					break;
				GameObject go = findObject(args[1]);
				if (go == null)
				{
					output.WriteLine("unknown object: " + args[1]);
					return true;
				}
				if (args[0] == "click")
					click(go);
				else
					drag(go, dx, dy);
				return true;
			case "point":
				int row = 0;
				if (args.Length < 3 || !int.TryParse(args[2], out row))
					break;
				GameObject monitor = findObject(args[1]);
				if (monitor == null || monitor.GetComponent<MonitorComp>() == null || Camera.main == null)
				{
					output.WriteLine("no monitor in view: " + args[1]);
					return true;
				}
				point(monitor, row);
				return true;
		}
		output.WriteLine("unknown command: " + command.Trim());
		return true;
	}

	// The game's own "quit" (start menu) ends the session too.
	public bool isQuitRequested()
	{
		return Application.quitRequested;
	}

	public void wait(int n)
	{
		for (int i = 0; i < n; i++)
			tick();
	}

	// On the monitor the pointer is kept on, only down and up; a covered button is hit only while
	// its cover is open (nearer its off limit), else the click lands on the cover.
	public void click(GameObject go)
	{
		if (Scene.covers.TryGetValue(go.name, out string coverName))
		{
			BigSwitchComp cover = findObject(coverName).GetComponent<BigSwitchComp>();
			if (Mathf.Abs(cover.getRot() - cover.limitOn) < Mathf.Abs(cover.getRot() - cover.limitOff))
				go = cover.gameObject;
		}
		bool kept = go == pointed;
		if (!kept)
		{
			leave();
			mouse(go, "OnMouseEnter");
			tick();
		}
		mouse(go, "OnMouseDown");
		wait(2);
		mouse(go, "OnMouseUp");
		tick();
		if (!kept)
		{
			mouse(go, "OnMouseExit");
			tick();
		}
	}

	// Press at the screen centre, move by (dx, dy) pixels over a few frames, release.
	public void drag(GameObject go, float dx, float dy)
	{
		leave();
		Vector3 start = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
		Input.mousePosition = start;
		mouse(go, "OnMouseEnter");
		tick();
		mouse(go, "OnMouseDown");
		tick();
		for (int i = 1; i <= dragSteps; i++)
		{
			Input.mousePosition = start + new Vector3(dx, dy, 0) * ((float)i / dragSteps);
			mouse(go, "OnMouseDrag");
			tick();
		}
		mouse(go, "OnMouseUp");
		tick();
		mouse(go, "OnMouseExit");
		Input.mousePosition = start;
		tick();
	}

	/// <summary>
	/// Puts the pointer on the middle of row N of a monitor, as the cockpit camera sees its collider,
	/// and keeps it there: the monitor picks that row and the menu redraws it within three frames.
	/// </summary>
	public void point(GameObject monitor, int row)
	{
		int width = 0, height = 0;
		Computer.getInstance().getBufferRenderSize(Computer.getBufferId(monitor.GetComponent<MonitorComp>().computerTextBufferName), ref width, ref height);
		Bounds b = monitor.GetComponent<BoxCollider>().bounds;
		Vector3 at = Camera.main.WorldToScreenPoint(b.center + new Vector3(0, b.extents.y * (1f - 2f * (row + 0.5f) / height), 0));
		if (monitor != pointed)
		{
			leave();
			mouse(monitor, "OnMouseEnter");
			pointed = monitor;
		}
		Input.mousePosition = new Vector3(at.x, at.y, 0);
		wait(3);
	}

	// The pointer leaves the monitor it was kept on and rests at the screen centre again.
	void leave()
	{
		if (pointed == null)
			return;
		mouse(pointed, "OnMouseExit");
		pointed = null;
		Input.mousePosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
	}

	// Sent in the next frame; mouse messages reach disabled scripts too, as in Unity.
	void mouse(GameObject go, string message)
	{
		mouseMessages.Add((go, message));
	}

	/// <summary>
	/// A scene object by name, inactive ones included (an active one wins); "name#2" picks the
	/// second of several with that name.
	/// </summary>
	public static GameObject findObject(string name)
	{
		int index = 1;
		int hash = name.LastIndexOf('#');
		if (hash > 0 && int.TryParse(name.Substring(hash + 1), out index))
			name = name.Substring(0, hash);
		List<GameObject> found = GameObject.sceneObjects.FindAll(go => go.name == name);
		if (index == 1 && found.Exists(go => go.activeInHierarchy))
			return found.Find(go => go.activeInHierarchy);
		return index >= 1 && index <= found.Count ? found[index - 1] : null;
	}

	public void show(TextWriter output)
	{
		Computer computer = Computer.getInstance();
		foreach ((string name, Func<int> id) in buffers)
		{
			output.WriteLine("=== " + name + (computer.isBufferEnabled(id()) ? "" : " (off)") + " ===");
			string[] lines = computer.getBufferLines(id());
			int n = lines.Length;
			while (n > 0 && lines[n - 1].Trim() == "")
				n--;
			for (int i = 0; i < n; i++)
				output.WriteLine(lines[i]);
		}
		// The radar monitor is drawn, not written: its text form is the pawn and the contacts.
		Transform pawn = GameObject.Find("mapPlayerPawn").transform;
		List<string> inSight = RadarComp.getInstance().getVisibleMapObjects().ConvertAll(m => m.name);
		output.WriteLine(string.Format(CultureInfo.InvariantCulture, "=== radar{0} === pawn ({1:F2}, {2:F2}) heading {3:F0}, in sight: {4}",
			RadarComp.getInstance().isSwitchedOn() ? "" : " (off)", pawn.position.x, pawn.position.y, pawn.localEulerAngles.z,
			inSight.Count == 0 ? "none" : string.Join(", ", inSight)));
		// The finder arrow, while drawn with a fix: the distance and the angle it points at (left positive, as the heading).
		FinderCameraDraw arrow = GameObject.Find("finderCamera").GetComponent<FinderCameraDraw>();
		float distance = drawn(arrow, "distance"), angle = drawn(arrow, "angle");
		if (arrow.enabled && distance < 999f)
			output.WriteLine(string.Format(CultureInfo.InvariantCulture, "=== finder arrow === distance {0:F2}, angle {1:F0}",
				distance, drawn(arrow, "side") >= 0f ? angle : -angle));
		// The chapter card, while its text shows.
		Text title = GameObject.Find("titleText").GetComponent<Text>();
		if (title.text != "" && title.color.a > 0f)
			output.WriteLine("=== chapter card ===\n" + title.text);
		// The lamps and gauges: each lit LED by its object's name (a second one on the object with its
		// index), then each gauge above zero; they are read by the lamps' light, so a dark cockpit shows none.
		List<string> lit = new List<string>(), gauges = new List<string>();
		foreach (GameObject go in GameObject.sceneObjects)
		{
			LedComp[] leds = go.GetComponents<LedComp>();
			for (int i = 0; i < leds.Length; i++)
				if (leds[i].enabled || isLit(leds[i].ledObject, leds[i].materialId))
					lit.Add(go.name + (i > 0 ? "[" + i + "]" : ""));
			LevelIndicatorComp bar = go.GetComponent<LevelIndicatorComp>();
			if (bar != null && bar.bar.localScale.y > 0)
				gauges.Add(go.name + " " + (bar.bar.localScale.y * bar.valueMax).ToString("0.#", CultureInfo.InvariantCulture));
			LedsLevelIndicatorComp row = go.GetComponent<LedsLevelIndicatorComp>();
			int on = row == null ? 0 : Array.FindAll(row.leds, i => isLit(row.indicator, i)).Length;
			if (on > 0)
				gauges.Add(go.name + " " + on + "/" + row.leds.Length);
		}
		output.WriteLine("=== cockpit === " + (lit.Count == 0 ? "dark" :
			"lit: " + string.Join(", ", lit) + "; gauges: " + (gauges.Count == 0 ? "none" : string.Join(", ", gauges))));
	}

	static bool isLit(GameObject go, int materialId)
	{
		Color c = go.GetComponent<Renderer>().materials[materialId].GetColor("_EmissionColor");
		return c.r + c.g + c.b > 0;
	}

	// The arrow's private value as FinderComp last set it.
	static float drawn(FinderCameraDraw arrow, string field)
	{
		return (float)typeof(FinderCameraDraw).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(arrow);
	}
}
