// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class Object
	{
		string _name;
		public string name
		{
			get => this is Component c && c.gameObject != null ? c.gameObject.name : _name;
			set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else _name = value; }
		}

		public override string ToString() => name;

		public static Object Instantiate(Object original) => Cloner.instantiate(original, null, false);
		public static Object Instantiate(Object original, Transform parent) => Cloner.instantiate(original, parent, true);
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.instantiate(original, null, false);

		internal Object cloneRaw() => (Object)MemberwiseClone();

		// Takes a GameObject and its children out of the scene, or a component off its object.
		public static void Destroy(Object obj)
		{
			// Removal happens at once and calls no OnDestroy, whereas Unity destroys at the end of
			// the frame. A destroyed object also keeps comparing unequal to null here, since this
			// Object has no Unity-style == override. A Transform argument removes its whole
			// object, where Unity refuses to destroy a Transform and logs an error.
			if (obj is Component c && !(obj is Transform)) { c.gameObject.components.Remove(c); return; }
			GameObject go = obj is Transform t ? t.gameObject : obj as GameObject;
			if (go == null) return;
			go.transform.setParent(null, false);
			List<Transform> all = new List<Transform> { go.transform };
			for (int i = 0; i < all.Count; i++) all.AddRange(all[i].children);
			foreach (Transform tr in all) GameObject.sceneObjects.Remove(tr.gameObject);
		}
	}

	// Instantiate: MemberwiseClone of the hierarchy, then fields pointing inside the original are remapped to the clones.
	static class Cloner
	{
		const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object instantiate(Object original, Transform parent, bool hasParent)
		{
			GameObject root = original is Component oc ? oc.gameObject : original as GameObject;
			if (root == null) return original.cloneRaw();
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var objs = new List<GameObject>();
			collect(root.transform, objs);
			var clones = new List<Object>();
			foreach (GameObject go in objs)
			{
				// Every field, public or private, is copied. Unity's Instantiate carries over only
				// serialized fields and leaves the others at their initial values.
				Object c = go.cloneRaw();
				map[go] = c; clones.Add(c);
				foreach (Component comp in go.components) { Object cc = comp.cloneRaw(); map[comp] = cc; clones.Add(cc); }
			}
			foreach (Object c in clones) remapFields(c, map);
			foreach (Object c in clones) if (c is Component cc) cc.onCloned();
			// The clone keeps the original's name, where Unity appends "(Clone)".
			Transform t = ((GameObject)map[root]).transform;
			if (hasParent) { t.rawParent = null; t.setParent(parent, false); }
			else t.setParent(null, true);
			var newObjs = new List<GameObject>();
			foreach (GameObject go in objs) newObjs.Add((GameObject)map[go]);
			GameObject.sceneObjects.AddRange(newObjs);
			// Awake goes to every cloned object, active or not, and no OnEnable or Start follows,
			// unlike Unity.
			foreach (GameObject go in newObjs) go.SendMessage("Awake");
			return (Object)map[original];
		}

		static void collect(Transform t, List<GameObject> objs)
		{
			objs.Add(t.gameObject);
			foreach (Transform ch in t.children) collect(ch, objs);
		}

		static void remapFields(object o, Dictionary<object, object> map)
		{
			for (Type t = o.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(all))
				{
					if (f.FieldType.IsValueType && !f.FieldType.IsGenericType) continue;
					object v = f.GetValue(o), n = remap(v, map);
					if (!ReferenceEquals(v, n)) f.SetValue(o, n);
				}
		}

		static object remap(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string) return v;
			if (map.TryGetValue(v, out object m)) return m;
			if (v is Array a)
			{
				var na = (Array)a.Clone();
				if (!a.GetType().GetElementType().IsValueType)
					for (int i = 0; i < na.Length; i++) na.SetValue(remap(na.GetValue(i), map), i);
				return na;
			}
			Type t = v.GetType();
			if (!t.IsGenericType) return v;
			Type g = t.GetGenericTypeDefinition();
			if (g == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) nl.Add(e is Object ? remap(e, map) : e);
				return nl;
			}
			if (g == typeof(Dictionary<,>) || g == typeof(HashSet<>)) return Activator.CreateInstance(t, v);
			return v;
		}
	}

	public class GameObject : Object
	{
		public static List<GameObject> sceneObjects = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		bool active = true;

		public Transform transform { get; private set; }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public GameObject gameObject => this;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			sceneObjects.Add(this);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in sceneObjects)
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// Only the flag changes; no OnEnable or OnDisable is called, unlike Unity.
		/// </summary>
		public void SetActive(bool value) { active = value; }

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type t)
		{
			var c = (Component)Activator.CreateInstance(t, true);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T r) return r;
			return default;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components) if (c.GetType().Name == type) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var l = new List<T>();
			foreach (Component c in components) if (c is T r) l.Add(r);
			return l.ToArray();
		}

		// Calls a no-argument method (any visibility, also declared on a base class) on every MonoBehaviour.
		public void SendMessage(string methodName)
		{
			// A method that no component has is skipped silently here, whereas Unity's default
			// RequireReceiver option logs an error.
			foreach (Component c in components.ToArray())
			{
				if (!(c is MonoBehaviour)) continue;
				for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					if (m == null) continue;
					try { m.Invoke(c, null); }
					catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
					break;
				}
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(string type) => gameObject.GetComponent(type);
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		internal virtual void onCloned() { }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// Toggling enabled here calls no OnEnable or OnDisable, unlike Unity.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour { }

	public class Transform : Component
	{
		internal Transform rawParent;
		internal List<Transform> children = new List<Transform>();
		Vector3 localPos, localScl = new Vector3(1f, 1f, 1f);
		Quaternion localRot = Quaternion.identity;

		public Transform parent { get => rawParent; set => setParent(value, true); }

		internal void setParent(Transform p, bool keepWorld)
		{
			Vector3 pos = position, ls = lossyScale;
			Quaternion rot = rotation;
			rawParent?.children.Remove(this);
			rawParent = p;
			p?.children.Add(this);
			if (!keepWorld) return;
			position = pos;
			rotation = rot;
			if (p == null) { localScl = ls; return; }
			Vector3 ps = p.lossyScale;
			localScl = new Vector3(ps.x != 0f ? ls.x / ps.x : localScl.x, ps.y != 0f ? ls.y / ps.y : localScl.y, ps.z != 0f ? ls.z / ps.z : localScl.z);
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public Vector3 localPosition { get => localPos; set => localPos = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value; }
		public Vector3 localScale { get => localScl; set => localScl = value; }
		public Vector3 localEulerAngles
		{
			get { Vector3 e = localRot.eulerAngles; return new Vector3(wrap(e.x), wrap(e.y), wrap(e.z)); }
			set => localRot = Quaternion.Euler(value);
		}
		static float wrap(float a)
		{
			a %= 360f;
			if (a < 0f) a += 360f;
			return a >= 360f ? 0f : a;
		}

		public Vector3 position
		{
			get => rawParent == null ? localPos : rawParent.TransformPoint(localPos);
			set => localPos = rawParent == null ? value : rawParent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => rawParent == null ? localRot : rawParent.rotation * localRot;
			set => localRot = rawParent == null ? value : Quaternion.Inverse(rawParent.rotation) * value;
		}

		// Length of each local axis in world space (exact while the parent chain adds no shear).
		public Vector3 lossyScale => rawParent == null ? localScl : new Vector3(axis(new Vector3(localScl.x, 0f, 0f)), axis(new Vector3(0f, localScl.y, 0f)), axis(new Vector3(0f, 0f, localScl.z)));
		float axis(Vector3 v) => (rawParent.TransformPoint(localRot * v) - rawParent.TransformPoint(Vector3.zero)).magnitude * Math.Sign(v.x + v.y + v.z);

		public Vector3 up => rotation * new Vector3(0f, 1f, 0f);
		public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);
		public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

		internal Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPos + localRot * Vector3.Scale(localScl, p);
			return rawParent == null ? v : rawParent.TransformPoint(v);
		}

		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = rawParent == null ? p : rawParent.InverseTransformPoint(p);
			v = Quaternion.Inverse(localRot) * (v - localPos);
			return new Vector3(div(v.x, localScl.x), div(v.y, localScl.y), div(v.z, localScl.z));
		}

		static float div(float a, float b) => b != 0f ? a / b : 0f;
	}
}
