// Stand-in for the Unity engine (UnityEngine): renderers, materials, textures, lights, cameras, particle systems (values stored, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		// Long enough for the material indices the scripts use; each entry is this renderer's own instance.
		Material[] mats = newMaterials(12);
		public bool enabled { get; set; } = true;
		public Material material { get => mats[0]; set => mats[0] = value; }
		public Material[] materials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }

		static Material[] newMaterials(int n)
		{
			var a = new Material[n];
			for (int i = 0; i < n; i++) a[i] = new Material((Shader)null);
			return a;
		}

		internal override void onCloned()
		{
			mats = (Material[])mats.Clone();
			for (int i = 0; i < mats.Length; i++) if (mats[i] != null) mats[i] = new Material(mats[i]);
		}
	}

	public class MeshRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { }

	public class Shader : Object
	{
		/// <summary>
		/// Always gives a new Shader with the requested name here, while Unity's Shader.Find gives
		/// null when no shader of that name exists.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader { get; set; }

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			props = new Dictionary<string, object>(source.props);
		}

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => props.TryGetValue("_MainTex", out object t) ? (Texture)t : null; set => props["_MainTex"] = value; }

		public void SetColor(string propertyName, Color color) { props[propertyName] = color; }
		public Color GetColor(string propertyName) =>
			props.TryGetValue(propertyName, out object c) ? (Color)c : propertyName == "_Color" ? new Color(1f, 1f, 1f, 1f) : new Color(0f, 0f, 0f, 1f);
		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { props[propertyName] = texture; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { props[propertyName + "_ST.offset"] = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { props[propertyName + "_ST.scale"] = scale; }
		public void SetFloatArray(string propertyName, float[] values) { props[propertyName] = values.Clone(); }
		public void SetVectorArray(string propertyName, Vector4[] values) { props[propertyName] = values.Clone(); }
		public bool SetPass(int pass) => true;
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height)
		{
			pixels = new Color[width * height];
			this.width = width;
			this.height = height;
		}

		// Out-of-range coordinates repeat (default wrap mode).
		int index(int x, int y)
		{
			x %= width; if (x < 0) x += width;
			y %= height; if (y < 0) y += height;
			return y * width + x;
		}

		public Color GetPixel(int x, int y) => pixels[index(x, y)];
		public void SetPixel(int x, int y, Color color) { pixels[index(x, y)] = color; }
		/// <summary>
		/// Does nothing here because pixels are read straight from the array, while in Unity Apply
		/// uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply(bool updateMipmaps = true) { }
	}

	public class RenderTexture : Texture
	{
		/// <summary>
		/// The depth argument is ignored and no buffer is allocated here, while Unity creates a
		/// depth buffer of that bit count.
		/// </summary>
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
	}

	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public RenderTexture targetTexture { get; set; }
		public Color backgroundColor { get; set; }

		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.sceneObjects)
				{
					if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		// Pinhole mapping, 60 degree vertical field of view, screen centre on the view axis; z = depth along forward.
		const float tanHalfFov = 0.57735027f;

		/// <summary>
		/// The mapping is always perspective, so orthographicSize never affects it here, while
		/// Unity uses the camera's own projection settings.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float k = tanHalfFov * p.z / (Screen.height * 0.5f);
			var v = new Vector3((p.x - Screen.width * 0.5f) * k, (p.y - Screen.height * 0.5f) * k, p.z);
			return transform.position + transform.rotation * v;
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float k = v.z != 0f ? (Screen.height * 0.5f) / (tanHalfFov * v.z) : 0f;
			return new Vector3(Screen.width * 0.5f + v.x * k, Screen.height * 0.5f + v.y * k, v.z);
		}
	}

	public class ParticleSystem : Component
	{
		bool playing;
		float rate = 10f, simSpeed = 1f;

		public bool isPlaying => playing;
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		/// <summary>
		/// Nothing is removed here because no particles are ever simulated, while Unity's Clear
		/// removes all live particles.
		/// </summary>
		public void Clear() { }

		public EmissionModule emission => new EmissionModule(this);
		public MainModule main => new MainModule(this);

		public struct MinMaxCurve
		{
			public float constant;
			public MinMaxCurve(float constant) { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
			public MinMaxCurve rateOverTime { get => ps.rate; set => ps.rate = value.constant; }
		}

		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }
			public float simulationSpeed { get => ps.simSpeed; set => ps.simSpeed = value; }
		}
	}
}
