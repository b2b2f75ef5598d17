// Stands in for the Unity engine: renderers, materials, meshes, sprites, textures, lights. Nothing is drawn.
using System.Collections.Generic;
namespace UnityEngine {
public class Renderer : Component {
	bool m_Enabled = true; Material[] m_Materials = new Material[0]; int m_InstancedFor;
	public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	public int sortingOrder { get; set; }
	// As in Unity, a renderer's first use of material(s) gives it its own copies of the shared materials.
	Material[] Instanced() {
		if (m_InstancedFor != GetInstanceID()) { m_Materials = System.Array.ConvertAll(m_Materials, m => m != null ? new Material(m) { name = m.name + " (Instance)" } : null); m_InstancedFor = GetInstanceID(); }
		return m_Materials;
	}
	public Material[] materials { get { return (Material[])Instanced().Clone(); } set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_InstancedFor = GetInstanceID(); } }
	public Material material {
		get { if (Instanced().Length == 0) m_Materials = new[] { new Material((Shader)null) }; return m_Materials[0]; }
		set { if (Instanced().Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
	}
}
public class MeshRenderer : Renderer {}
public class SkinnedMeshRenderer : Renderer {}
/// <summary>
/// Positions, colours and widths are only stored and cannot be read back, and nothing is drawn.
/// Unity's LineRenderer exposes them through GetPosition and its start and end colour and width
/// properties.
/// </summary>
public class LineRenderer : Renderer {
	Vector3[] m_Positions = new Vector3[2]; Color m_StartColor = Color.white, m_EndColor = Color.white; float m_StartWidth = 1f, m_EndWidth = 1f;
	public bool useWorldSpace { get; set; } = true;
	public void SetVertexCount(int count) { System.Array.Resize(ref m_Positions, count); }
	public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
	public void SetColors(Color start, Color end) { m_StartColor = start; m_EndColor = end; }
	public void SetWidth(float start, float end) { m_StartWidth = start; m_EndWidth = end; }
}
public class MeshFilter : Component {
	Mesh m_Mesh;
	public Mesh mesh { get { return m_Mesh ?? (m_Mesh = new Mesh()); } set { m_Mesh = value; } }
}
public class Mesh : Object {
	Vector3[] m_Vertices = new Vector3[0];
	public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
}
public class Material : Object {
	readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
	readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
	readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>(), m_Scales = new Dictionary<string, Vector2>();
	Material() {}
	public Material(Shader shader) { this.shader = shader; }
	public Material(Material source) { shader = source.shader; color = source.color; m_Floats = new Dictionary<string, float>(source.m_Floats); m_Colors = new Dictionary<string, Color>(source.m_Colors); m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets); m_Scales = new Dictionary<string, Vector2>(source.m_Scales); }
	public Shader shader { get; set; }
	public Color color { get; set; } = Color.white;
	public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
	public Vector2 mainTextureScale { get { return m_Scales.TryGetValue("_MainTex", out var v) ? v : Vector2.one; } set { m_Scales["_MainTex"] = value; } }
	public void SetColor(string name, Color value) { if (name == "_Color") color = value; else m_Colors[name] = value; }
	public void SetFloat(string name, float value) { m_Floats[name] = value; }
	public void SetInt(string name, int value) { m_Floats[name] = value; }
	public void SetTextureOffset(string name, Vector2 offset) { m_Offsets[name] = offset; }
	public Vector2 GetTextureOffset(string name) { return m_Offsets.TryGetValue(name, out var v) ? v : Vector2.zero; }
}
public class Texture : Object {
	public virtual int width { get; set; }
	public virtual int height { get; set; }
}
public class Texture2D : Texture {
	Texture2D() {}
	/// <summary>
	/// Only the size is kept and no pixel data exists, unlike Unity's Texture2D, whose pixels can
	/// be written and read back.
	/// </summary>
	public Texture2D(int width, int height) { this.width = width; this.height = height; }
}
public class Sprite : Object {
	public Texture2D texture { get; private set; }
	public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { name = texture != null ? texture.name : "", texture = texture }; }
}
public class Light : Behaviour {
	public Color color { get; set; } = Color.white;
}
}
