// Stand-in for UnityEngine.Camera: holds its settings and maps screen <-> world for real (orthographic or perspective); renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		static readonly List<Camera> all_ = new List<Camera>();

		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
		public RenderTexture targetTexture;

		public Camera() { all_.Add(this); }

		// The enabled camera tagged "MainCamera" on an active object.
		public static Camera main
		{
			get
			{
				all_.RemoveAll(c => !c);
				foreach (Camera c in all_) {
					if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}

		public int pixelWidth { get { return targetTexture ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture ? targetTexture.height : Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		/// <summary>
		/// This stub draws nothing; Unity renders the camera's view at once.
		/// </summary>
		public void Render() { }

		// Half extents of the view at distance z in front of the camera.
		Vector2 HalfView(float z)
		{
			float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Quaternion r = transform.rotation;
			Vector2 hv = HalfView(p.z);
			float vx = p.x / pixelWidth * 2f - 1f, vy = p.y / pixelHeight * 2f - 1f;
			return transform.position + r * new Vector3(vx * hv.x, vy * hv.y, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			Vector2 hv = HalfView(l.z);
			return new Vector3((l.x / hv.x + 1f) * 0.5f * pixelWidth, (l.y / hv.y + 1f) * 0.5f * pixelHeight, l.z);
		}

		// The ray starts on the near plane and runs through the screen point.
		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 o = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			return new Ray(o, orthographic ? transform.rotation * Vector3.forward : o - transform.position);
		}
	}

	public struct Ray
	{
		Vector3 origin_, direction_;

		public Ray(Vector3 origin, Vector3 direction) { origin_ = origin; direction_ = direction.normalized; }

		public Vector3 origin { get { return origin_; } set { origin_ = value; } }
		public Vector3 direction { get { return direction_; } set { direction_ = value.normalized; } }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider ? collider.transform : null; } }
	}
}
