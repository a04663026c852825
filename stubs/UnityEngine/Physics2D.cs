// Stand-in for UnityEngine's 2D physics parts (Collider2D, BoxCollider2D, Rigidbody2D): they keep their settings and nothing
// moves by physics; once a frame Step sends the trigger messages of boxes that begin or stop overlapping.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public bool isTrigger;
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		internal static readonly List<BoxCollider2D> all_ = new List<BoxCollider2D>();
		internal static HashSet<KeyValuePair<BoxCollider2D, BoxCollider2D>> touching_ = new HashSet<KeyValuePair<BoxCollider2D, BoxCollider2D>>();

		public BoxCollider2D() { all_.Add(this); }

		bool Live { get { return !destroyed_ && enabled && go_ != null && go_.activeInHierarchy; } }

		// The box in world x/y: size scaled by the object's scale, centred on its position (no rotation).
		Rect Box()
		{
			Vector3 p = transform.position, s = transform.lossyScale;
			Vector2 w = new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y));
			return new Rect(p.x - w.x / 2f, p.y - w.y / 2f, w.x, w.y);
		}

		// As Unity's physics step before Update: a pair of boxes, one a trigger and one with a Rigidbody2D, gets
		// OnTriggerEnter2D when they begin to overlap and OnTriggerExit2D when they stop (each object's behaviours,
		// with the other's collider).
		internal static void Step()
		{
			all_.RemoveAll(c => c.destroyed_);
			BoxCollider2D[] live = all_.Where(c => c.Live).ToArray();
			HashSet<KeyValuePair<BoxCollider2D, BoxCollider2D>> now = new HashSet<KeyValuePair<BoxCollider2D, BoxCollider2D>>();
			for (int i = 0; i < live.Length; i++) {
				for (int j = i + 1; j < live.Length; j++) {
					BoxCollider2D a = live[i], b = live[j];
					if (a.go_ != b.go_ && (a.isTrigger || b.isTrigger) && (a.GetComponent<Rigidbody2D>() != null || b.GetComponent<Rigidbody2D>() != null) && a.Box().Overlaps(b.Box())) {
						now.Add(new KeyValuePair<BoxCollider2D, BoxCollider2D>(a, b));
					}
				}
			}
			foreach (KeyValuePair<BoxCollider2D, BoxCollider2D> p in now.Where(p => !touching_.Contains(p)).ToArray()) Send(p, "OnTriggerEnter2D");
			foreach (KeyValuePair<BoxCollider2D, BoxCollider2D> p in touching_.Where(p => !now.Contains(p)).ToArray()) Send(p, "OnTriggerExit2D");
			touching_ = now;
		}

		static void Send(KeyValuePair<BoxCollider2D, BoxCollider2D> p, string message)
		{
			Tell(p.Key, message, p.Value);
			Tell(p.Value, message, p.Key);
		}

		static void Tell(BoxCollider2D c, string message, Collider2D other)
		{
			if (c.destroyed_ || c.go_ == null) return;
			foreach (Component mb in c.go_.comps_.ToArray()) {
				if (mb is MonoBehaviour && ((MonoBehaviour)mb).Live) MonoBehaviour.Send(mb, message, other);
			}
		}
	}

	public class Rigidbody2D : Component
	{
		public float gravityScale = 1f;
		public bool fixedAngle;
	}
}
