// Stand-in for UnityEngine's 3D colliders (Collider, BoxCollider, MeshCollider) and Bounds: real ray tests in world space; no physics simulation.
namespace UnityEngine
{
	public abstract class Collider : Component
	{
		public bool enabled = true;

		// Tests the ray in the collider's local space (inverse of position, rotation, lossyScale).
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Transform t = transform;
			Quaternion inv = Quaternion.Inverse(t.rotation);
			Vector3 s = t.lossyScale;
			// a flat (zero) axis is kept thin rather than dropped, as a flat collider still takes rays
			if (s.x == 0f) s.x = 1e-4f;
			if (s.y == 0f) s.y = 1e-4f;
			if (s.z == 0f) s.z = 1e-4f;
			Vector3 o = Div(inv * (ray.origin - t.position), s);
			Vector3 d = Div(inv * ray.direction, s);
			float k;
			if (!enabled || !LocalRaycast(o, d, out k) || k < 0f) return false;
			Vector3 p = t.position + t.rotation * Vector3.Scale(o + d * k, s);
			float dist = Vector3.Distance(ray.origin, p);
			if (dist > maxDistance) return false;
			hitInfo.point = p;
			hitInfo.distance = dist;
			hitInfo.collider = this;
			return true;
		}

		static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }

		// The world-space box around the shape (the host uses it to find a collider on screen).
		public Bounds bounds
		{
			get
			{
				Vector3[] pts = LocalPoints();
				if (pts.Length == 0) return new Bounds(transform.position, Vector3.zero);
				Transform t = transform;
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				foreach (Vector3 lp in pts) {
					Vector3 p = t.position + t.rotation * Vector3.Scale(lp, t.lossyScale);
					min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
					max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		protected abstract Vector3[] LocalPoints();

		// k: the hit as o + d * k, nearest first.
		protected abstract bool LocalRaycast(Vector3 o, Vector3 d, out float k);
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

		public Vector3 extents { get { return size * 0.5f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		protected override Vector3[] LocalPoints()
		{
			Vector3[] c = new Vector3[8];
			for (int i = 0; i < 8; i++) {
				c[i] = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) != 0 ? 1f : -1f, (i & 2) != 0 ? 1f : -1f, (i & 4) != 0 ? 1f : -1f));
			}
			return c;
		}

		// Slab test against the box.
		protected override bool LocalRaycast(Vector3 o, Vector3 d, out float k)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
				float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
				float c = i == 0 ? center.x : i == 1 ? center.y : center.z;
				float h = (i == 0 ? size.x : i == 1 ? size.y : size.z) * 0.5f;
				if (di == 0f) {
					if (oi < c - h || oi > c + h) { k = 0f; return false; }
					continue;
				}
				float t1 = (c - h - oi) / di, t2 = (c + h - oi) / di;
				tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
				tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
			}
			// A ray starting inside the box hits where it leaves it.
			k = tmin >= 0f ? tmin : tmax;
			return tmin <= tmax && tmax >= 0f;
		}
	}

	public class MeshCollider : Collider
	{
		Mesh mesh_;
		Vector3[] verts_;
		int[] tris_;

		// Like Unity, the mesh's shape is taken when it is assigned.
		public Mesh sharedMesh
		{
			get { return mesh_; }
			set { mesh_ = value; verts_ = value ? value.vertices : null; tris_ = value ? value.triangles : null; }
		}

		protected override Vector3[] LocalPoints() { return verts_ ?? new Vector3[0]; }

		// Two-sided ray/triangle test (Moller-Trumbore), nearest hit.
		protected override bool LocalRaycast(Vector3 o, Vector3 d, out float k)
		{
			k = float.PositiveInfinity;
			if (verts_ == null || tris_ == null) return false;
			for (int i = 0; i + 2 < tris_.Length; i += 3) {
				Vector3 a = verts_[tris_[i]], e1 = verts_[tris_[i + 1]] - a, e2 = verts_[tris_[i + 2]] - a;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (det == 0f) continue;
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(d, q) / det;
				if (v < 0f || u + v > 1f) continue;
				float t = Vector3.Dot(e2, q) / det;
				if (t >= 0f && t < k) k = t;
			}
			return k != float.PositiveInfinity;
		}
	}
}
