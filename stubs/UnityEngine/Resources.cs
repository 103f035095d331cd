// Stand-in for the Unity engine (UnityEngine): Resources.Load (host-registered prefabs, text files, blank art placeholders) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public static class Resources
	{
		static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();

		// Takes the object (and its children) out of the scene and serves it as a prefab.
		public static void addPrefab(string name, GameObject prefab)
		{
			remove(prefab.transform);
			prefabs[name] = prefab;
		}

		static void remove(Transform t)
		{
			GameObject.sceneObjects.Remove(t.gameObject);
			foreach (Transform ch in t.children) remove(ch);
		}

		public static void clear() { prefabs.Clear(); loaded.Clear(); }

		public static Object Load(string path) => prefabs.TryGetValue(path, out GameObject go) ? go : Load<TextAsset>(path);

		public static T Load<T>(string path) where T : Object
		{
			if (prefabs.TryGetValue(path, out GameObject go)) return go as T;
			if (typeof(T) == typeof(GameObject)) return null;
			if (loaded.TryGetValue((typeof(T), path), out Object o)) return (T)o;
			// Unity returns null for any asset it cannot find, but here every type other than
			// TextAsset and GameObject always yields an object: a 1x1 Texture2D for texture types,
			// otherwise a new default instance.
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (typeof(T) == typeof(TextAsset))
			{
				string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
				string found = File.Exists(file + ".json") ? file + ".json" : File.Exists(file + ".txt") ? file + ".txt" : null;
				if (found == null) return null;
				o = new TextAsset(File.ReadAllText(found));
			}
			else if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Texture)) o = new Texture2D(1, 1) { name = name };
			else o = (Object)Activator.CreateInstance(typeof(T), true);
			o.name = name;
			loaded[(typeof(T), path)] = o;
			return (T)o;
		}
	}
}
