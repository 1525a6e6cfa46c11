// Plain stand-in of the Unity engine: renderers, sprites, materials, meshes, animators, particles
// and gizmos. There is no renderer: each keeps the state the scripts set and draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Assets
	{
		private static readonly List<WeakReference<Object>> all = new List<WeakReference<Object>>();

		internal static void Add(Object o)
		{
			all.Add(new WeakReference<Object>(o));
		}

		internal static Object[] All(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (WeakReference<Object> w in all)
			{
				Object o;
				if (w.TryGetTarget(out o) && type.IsInstanceOfType(o) && !o.destroyed)
				{
					found.Add(o);
				}
			}
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(result);
			return result;
		}
	}

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }

		internal Texture(int width, int height)
		{
			this.width = width;
			this.height = height;
			Assets.Add(this);
		}
	}

	// A blank sprite, on a blank texture of its own: what the host gives where the game had art.
	public class Sprite : Object
	{
		internal readonly Texture texture = new Texture(32, 32);

		internal Sprite(string name)
		{
			this.name = name;
		}
	}

	public class Font : Object
	{
	}

	public class RuntimeAnimatorController : Object
	{
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			Shader s;
			if (!shaders.TryGetValue(name, out s))
			{
				s = new Shader { name = name };
				shaders[name] = s;
			}
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			properties = new Dictionary<string, object>(source.properties);
		}

		public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
		public void SetColor(string propertyName, Color value) { properties[propertyName] = value; }
		public void SetVector(string propertyName, Vector4 value) { properties[propertyName] = value; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder;
		public Material[] sharedMaterials = new Material[] { new Material(Shader.Find("Sprites/Default")) };
		private bool materialInstanced;

		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { sharedMaterials = new Material[] { value }; materialInstanced = false; }
		}

		// As in Unity, reading the material makes this renderer its own copy.
		public Material material
		{
			get
			{
				if (!materialInstanced && sharedMaterial != null)
				{
					sharedMaterials[0] = new Material(sharedMaterial);
					materialInstanced = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; materialInstanced = true; }
		}

		public Bounds bounds
		{
			get { return new Bounds(transform.position, transform.lossyScale); }
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		public bool useWorldSpace = true;
		internal Vector3[] positions = new Vector3[0];
		internal Color startColor = Color.white, endColor = Color.white;
		internal float startWidth = 1f, endWidth = 1f;

		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Vector3[] normals = new Vector3[0];
		internal readonly List<int[]> triangles = new List<int[]>();

		public int subMeshCount
		{
			get { return triangles.Count; }
			set
			{
				while (triangles.Count < value) triangles.Add(new int[0]);
				while (triangles.Count > value) triangles.RemoveAt(triangles.Count - 1);
			}
		}

		public void SetTriangles(int[] indices, int submesh)
		{
			triangles[submesh] = indices;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			get { return sharedMesh ?? (sharedMesh = new Mesh()); }
			set { sharedMesh = value; }
		}
	}

	public class TextMesh : Component
	{
		public string text = string.Empty;
		public float characterSize = 1f;
		public Color color = Color.white;
		public Font font;
	}

	public class ParticleSystem : Component
	{
		internal bool isPlaying;

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;
		public RuntimeAnimatorController runtimeAnimatorController;
		internal readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		internal string state;

		public static int StringToHash(string name)
		{
			int h = 17;
			foreach (char c in name) h = h * 31 + c;
			return h;
		}

		public void SetBool(int id, bool value) { bools[id] = value; }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }

		public bool GetBool(int id)
		{
			bool v;
			return bools.TryGetValue(id, out v) && v;
		}

		public void Play(string stateName) { state = stateName; }
		public void Play(string stateName, int layer, float normalizedTime) { state = stateName; }
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay,
		ScreenSpaceCamera,
		WorldSpace,
	}

	// An orthographic camera looking down +z from its position.
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public int cullingMask = -1;

		public static Camera main
		{
			get
			{
				GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
				return go != null ? go.GetComponent<Camera>() : null;
			}
		}

		private float Aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = transform.localToWorldMatrix.inverse.MultiplyPoint(position);
			return new Vector3((local.x / (orthographicSize * Aspect) + 1f) * Screen.width * 0.5f,
				(local.y / orthographicSize + 1f) * Screen.height * 0.5f, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 local = new Vector3((position.x / (Screen.width * 0.5f) - 1f) * orthographicSize * Aspect,
				(position.y / (Screen.height * 0.5f) - 1f) * orthographicSize, position.z);
			return transform.localToWorldMatrix.MultiplyPoint(local);
		}
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera;
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public float scaleFactor = 1f;

		public static void ForceUpdateCanvases()
		{
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static Matrix4x4 matrix { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
	}

	public static class GUI
	{
		public static void Label(Rect position, string text, GUIStyle style) { }
	}
}
