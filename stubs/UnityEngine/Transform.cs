// Stand-in for UnityEngine.Transform: the parent/child tree and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children_ = new List<Transform>();
		Transform parent_;
		Vector3 pos_ = Vector3.zero;
		Quaternion rot_ = Quaternion.identity;
		Vector3 scale_ = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return pos_; } set { pos_ = value; } }
		public Quaternion localRotation { get { return rot_; } set { rot_ = value; } }
		public Vector3 localScale { get { return scale_; } set { scale_ = value; } }
		public Vector3 localEulerAngles { get { return rot_.eulerAngles; } set { rot_ = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parent_ != null ? parent_.TransformPoint(pos_) : pos_; }
			set { pos_ = parent_ != null ? parent_.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return parent_ != null ? parent_.rotation * rot_ : rot_; }
			set { rot_ = parent_ != null ? Quaternion.Inverse(parent_.rotation) * value : value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Computed as the product of the local scales up the parent chain, ignoring rotation,
		/// unlike Unity, whose lossyScale comes from the world matrix. For example, a child with
		/// scale (1,1,1), rotated 90 degrees about z under a parent scaled (2,1,1), gives (2,1,1)
		/// here, where Unity gives about (1,2,1).
		/// </summary>
		public Vector3 lossyScale { get { return parent_ != null ? Vector3.Scale(parent_.lossyScale, scale_) : scale_; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			p = pos_ + rot_ * Vector3.Scale(scale_, p);
			return parent_ != null ? parent_.TransformPoint(p) : p;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parent_ != null) p = parent_.InverseTransformPoint(p);
			p = Quaternion.Inverse(rot_) * (p - pos_);
			return new Vector3(Div(p.x, scale_.x), Div(p.y, scale_.y), Div(p.z, scale_.z));
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		// Setting the parent keeps the world position, rotation and scale, as Unity's parent property does.
		public Transform parent { get { return parent_; } set { SetParent(value, true); } }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parent_) return;
			bool was = gameObject.activeInHierarchy;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			if (parent_ != null) parent_.children_.Remove(this);
			parent_ = p;
			if (p != null) p.children_.Add(this);
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				scale_ = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			gameObject.ActiveChanged(was);
		}

		internal void CopyLocal(Transform src, Transform p)
		{
			pos_ = src.pos_;
			rot_ = src.rot_;
			scale_ = src.scale_;
			parent_ = p;
			if (p != null) p.children_.Add(this);
		}

		public int childCount { get { return children_.Count; } }
		public Transform GetChild(int index) { return children_[index]; }
		public IEnumerator GetEnumerator() { return children_.ToArray().GetEnumerator(); }

		// A path of child names separated by '/'; inactive children are found too.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children_) {
					if (c.name == part) { next = c; break; }
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}
	}
}
