// Stand-in for UnityEngine.Mesh and MeshFilter: mesh data is held (arrays copied in and out, as Unity does); nothing is drawn.
namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] vertices_ = new Vector3[0];
		Vector2[] uv_ = new Vector2[0];
		Color[] colors_ = new Color[0];
		int[] triangles_ = new int[0];

		public Vector3[] vertices { get { return (Vector3[])vertices_.Clone(); } set { vertices_ = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
		public Vector2[] uv { get { return (Vector2[])uv_.Clone(); } set { uv_ = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
		public Color[] colors { get { return (Color[])colors_.Clone(); } set { colors_ = value != null ? (Color[])value.Clone() : new Color[0]; } }
		public int[] triangles { get { return (int[])triangles_.Clone(); } set { triangles_ = value != null ? (int[])value.Clone() : new int[0]; } }

		public void Clear() { vertices_ = new Vector3[0]; uv_ = new Vector2[0]; colors_ = new Color[0]; triangles_ = new int[0]; }

		// Normals, bounds and GPU layout are for drawing, which the stand-in does not do.
		public void RecalculateNormals() { }
		public void RecalculateBounds() { }
		public void Optimize() { }
		public void MarkDynamic() { }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		// Unity makes a mesh on first use when the filter has none.
		public Mesh mesh
		{
			get { if (!sharedMesh) sharedMesh = new Mesh(); return sharedMesh; }
			set { sharedMesh = value; }
		}
	}
}
