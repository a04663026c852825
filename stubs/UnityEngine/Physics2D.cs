// Stand-in for UnityEngine's 2D physics parts (Collider2D, BoxCollider2D, Rigidbody2D): they keep their settings; nothing is simulated.
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public bool isTrigger;
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
	}

	public class Rigidbody2D : Component
	{
		public float gravityScale = 1f;
		public bool fixedAngle;
	}
}
