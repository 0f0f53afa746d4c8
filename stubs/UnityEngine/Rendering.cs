// Stand-in for the game engine's rendering, animation and audio data. Nothing is drawn or played:
// meshes, materials and textures are plain data, and the speaker prints a line per sound.
using System;
using System.Collections;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine.Rendering {
	public enum CullMode { Off = 0, Front = 1, Back = 2 }
}

namespace UnityEngine {
	public class Mesh : Object {
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector3[] m_Normals = new Vector3[0];
		private Vector2[] m_Uv = new Vector2[0];
		private List<int[]> subMeshes = new List<int[]> { new int[0] };
		public Bounds bounds;

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = (Vector2[])value.Clone(); } }
		public int vertexCount { get { return m_Vertices.Length; } }

		public int subMeshCount {
			get { return subMeshes.Count; }
			set {
				while(subMeshes.Count < value)
					subMeshes.Add(new int[0]);
				if(value < subMeshes.Count)
					subMeshes.RemoveRange(value, subMeshes.Count - value);
			}
		}
		//all submeshes together; setting it leaves one submesh
		public int[] triangles {
			get {
				List<int> all = new List<int>();
				foreach(int[] s in subMeshes)
					all.AddRange(s);
				return all.ToArray();
			}
			set { subMeshes = new List<int[]> { (int[])value.Clone() }; }
		}
		public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }
		public void SetTriangles(int[] triangles, int submesh) { subMeshes[submesh] = (int[])triangles.Clone(); }

		public void RecalculateBounds() {
			if(m_Vertices.Length == 0) {
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach(Vector3 v in m_Vertices)
				b.Encapsulate(v);
			bounds = b;
		}

		//area-weighted face normals summed at each vertex
		public void RecalculateNormals() {
			Vector3[] sum = new Vector3[m_Vertices.Length];
			int[] tris = triangles;
			for(int i = 0; i + 2 < tris.Length; i += 3) {
				Vector3 n = Vector3.Cross(m_Vertices[tris[i + 1]] - m_Vertices[tris[i]], m_Vertices[tris[i + 2]] - m_Vertices[tris[i]]);
				sum[tris[i]] += n;
				sum[tris[i + 1]] += n;
				sum[tris[i + 2]] += n;
			}
			for(int i = 0; i < sum.Length; i++)
				sum[i] = sum[i].normalized;
			m_Normals = sum;
		}
	}

	public class MeshFilter : Component {
		[SerializeField]
		private Mesh m_Mesh;
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
	}

	public class Renderer : Component {
		[SerializeField]
		private Material[] m_Materials = new Material[0];
		private bool instanced;

		public Material[] sharedMaterials {
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = (Material[])value.Clone(); instanced = false; }
		}
		public Material sharedMaterial {
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { sharedMaterials = new Material[] { value }; }
		}
		/// <summary>
		/// The first use makes this renderer's own copies of its materials; later uses give the
		/// same copies.
		/// </summary>
		public Material[] materials {
			get { MakeOwnCopies(); return (Material[])m_Materials.Clone(); }
		}
		public Material material {
			get { MakeOwnCopies(); return m_Materials.Length > 0 ? m_Materials[0] : null; }
		}
		private void MakeOwnCopies() {
			if(instanced)
				return;
			for(int i = 0; i < m_Materials.Length; i++) {
				if(m_Materials[i] != null)
					m_Materials[i] = new Material(m_Materials[i]);
			}
			instanced = true;
		}

		internal virtual Mesh RenderedMesh() {
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter == null ? null : filter.sharedMesh;
		}

		//the world-space box of the mesh under this transform
		public Bounds bounds {
			get {
				Mesh mesh = RenderedMesh();
				if(mesh == null)
					return new Bounds(transform.position, Vector3.zero);
				Bounds local = mesh.bounds;
				Bounds world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				for(int i = 0; i < 8; i++) {
					Vector3 corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer {
		[SerializeField]
		private Mesh m_Mesh;
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
		internal override Mesh RenderedMesh() { return m_Mesh; }
	}

	public class Shader : Object {
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();

		//one shared shader per name
		public static Shader Find(string name) {
			Shader shader;
			// An unknown name creates a new shader in this stub, so Find never gives null, unlike
			// Unity, which returns null when no shader of that name exists.
			if(!shaders.TryGetValue(name, out shader)) {
				shader = new Shader { name = name };
				shaders[name] = shader;
			}
			return shader;
		}
		public static void SetGlobalFloat(string name, float value) { globalFloats[name] = value; }
		public static float GetGlobalFloat(string name) {
			float v;
			return globalFloats.TryGetValue(name, out v) ? v : 0f;
		}
	}

	public class Material : Object {
		public Shader shader;
		private Dictionary<string, float> floats = new Dictionary<string, float>();
		private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		private Dictionary<string, Color> colors = new Dictionary<string, Color>();
		private HashSet<string> keywords = new HashSet<string>();

		public Material(Shader shader) {
			this.shader = shader;
			colors["_Color"] = Color.white;
		}
		public Material(Material source) {
			name = source.name;
			shader = source.shader;
			CopyPropertiesFromMaterial(source);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		/// <summary>
		/// This stub answers only from properties that were set on this material or copied into it,
		/// whereas Unity's HasProperty asks the material's shader.
		/// </summary>
		public bool HasProperty(string name) { return floats.ContainsKey(name) || textures.ContainsKey(name) || colors.ContainsKey(name); }
		public float GetFloat(string name) {
			float v;
			return floats.TryGetValue(name, out v) ? v : 0f;
		}
		public void SetFloat(string name, float value) { floats[name] = value; }
		public void SetInt(string name, int value) { floats[name] = value; }
		public Texture GetTexture(string name) {
			Texture t;
			return textures.TryGetValue(name, out t) ? t : null;
		}
		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public Color GetColor(string name) {
			Color c;
			return colors.TryGetValue(name, out c) ? c : Color.clear;
		}
		public void SetColor(string name, Color value) { colors[name] = value; }
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

		//every property and keyword of the source replaces this material's own
		public void CopyPropertiesFromMaterial(Material source) {
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
			colors = new Dictionary<string, Color>(source.colors);
			keywords = new HashSet<string>(source.keywords);
		}
	}

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture {
		private Color32[] pixels;
		public Texture2D(int width, int height) {
			Reinitialize(width, height);
		}
		internal void Reinitialize(int width, int height) {
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
		}
		public void SetPixels32(Color32[] colors) {
			if(colors.Length != pixels.Length)
				throw new ArgumentException("Array size must be at least width*height");
			pixels = (Color32[])colors.Clone();
		}
		/// <summary>
		/// Empty in this stub; in Unity, Apply uploads the changed pixels to the graphics card.
		/// </summary>
		public void Apply() { }

		//decodes an image of any format StbImageSharp reads into this texture, resizing it; bottom row first, as the engine keeps them
		internal bool LoadImage(byte[] data) {
			ImageResult image;
			try {
				image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
			}
			catch(Exception) {
				return false;
			}
			Color32[] decoded = new Color32[image.Width * image.Height];
			for(int y = 0; y < image.Height; y++) {
				for(int x = 0; x < image.Width; x++) {
					int i = ((image.Height - 1 - y) * image.Width + x) * 4;
					decoded[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
				}
			}
			Reinitialize(image.Width, image.Height);
			pixels = decoded;
			return true;
		}
	}

	public class RenderTexture : Texture {
		/// <summary>
		/// The depth argument is ignored in this stub; in Unity it sets the bits of the depth
		/// buffer.
		/// </summary>
		public RenderTexture(int width, int height, int depth) {
			this.width = width;
			this.height = height;
		}
	}

	public class Camera : Behaviour { }

	public class Light : Behaviour {
		public float intensity = 1f;
	}

	public static class RenderSettings {
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public class AnimationState {
		public string name;
		public float speed = 1f;
	}

	//enumerates its AnimationStates
	public class Animation : Behaviour, IEnumerable {
		private List<AnimationState> states = new List<AnimationState>();
		internal AnimationState AddState(string name) {
			AnimationState state = new AnimationState { name = name };
			states.Add(state);
			return state;
		}
		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return states.GetEnumerator(); }
	}

	public class Animator : Behaviour {
		public float speed = 1f;
		[SerializeField]
		private List<string> triggerEvents = new List<string>();
		[SerializeField]
		private List<string> intoView = new List<string>(), outOfView = new List<string>();

		/// <summary>
		/// The stand-in's own call for the scene: a trigger runs a method of this object's
		/// components, as an animation clip's event does.
		/// </summary>
		public void AddTriggerEvent(string trigger, string methodName) {
			triggerEvents.Add(trigger + "/" + methodName);
		}
		/// <summary>
		/// The stand-in's own call for the scene: a trigger's clip moves this object's window into
		/// view (its children active) or out of it (inactive), before the clip's events run.
		/// </summary>
		public void AddTriggerClip(string trigger, bool shows) {
			(shows ? intoView : outOfView).Add(trigger);
		}
		/// <summary>
		/// The trigger acts at once in this stub, running its window change and events inside this
		/// call. Unity's Animator only records the trigger for its state machine, which uses it in
		/// a later update.
		/// </summary>
		public void SetTrigger(string trigger) {
			if(intoView.Contains(trigger) || outOfView.Contains(trigger)) {
				foreach(Transform child in transform)
					child.gameObject.SetActive(intoView.Contains(trigger));
			}
			foreach(string each in triggerEvents.ToArray()) {
				if(!each.StartsWith(trigger + "/"))
					continue;
				foreach(Component c in gameObject.components.ToArray())
					Engine.Send(c, each.Substring(trigger.Length + 1));
			}
		}
	}

	public struct Keyframe {
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	//straight lines between keys, flat outside them
	public class AnimationCurve {
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		/// <summary>
		/// Unity interpolates between keys along their tangents, so its values between keys can
		/// differ from this stub's linear ones.
		/// </summary>
		public float Evaluate(float time) {
			if(keys.Length == 0)
				return 0f;
			if(time <= keys[0].time)
				return keys[0].value;
			for(int i = 1; i < keys.Length; i++) {
				if(time <= keys[i].time)
					return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
			}
			return keys[keys.Length - 1].value;
		}
	}

	public class AudioClip : Object { }

	//the speaker's stand-in: one line per sound
	public class AudioSource : Behaviour {
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) {
			Console.WriteLine("[sound] " + (clip == null ? "(no clip)" : clip.name) + " " + volumeScale.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
	}
}
