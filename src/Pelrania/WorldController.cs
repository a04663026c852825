/*
 * Keeps the first WorldController to awake as a static instance, so other code can reach the world
 * root object (used as the parent for townsman models) and a shared ScrollBg. Each static accessor
 * returns null or does nothing while no instance exists.
 */
using UnityEngine;

namespace Pelrania
{
	public class WorldController : MonoBehaviour {
		static WorldController instance_ = null;
		ScrollBg	scrollBg_;

		public static GameObject GetGameObject()
		{
			if (!instance_) {
				return null;
			}
			return instance_.gameObject;
		}
		public static void SetScrollBg(ScrollBg scrollBg)
		{
			if (instance_) {
				instance_.scrollBg_ = scrollBg;
			}
		}
		public static ScrollBg GetScrollBg()
		{
			if (!instance_) {
				return null;
			}
			return instance_.scrollBg_;
		}
		public static void UpdateWorld()
		{
			if (!instance_) {
				return;
			}
			instance_._UpdateWorld();
		}
		// Use this for initialization
		void Awake() {
			// Later instances never replace the first one registered.
			if (instance_ == null) {
				instance_ = this;
			}
		}
		void Start()
		{
		}

		void OnDestroy()
		{
			// Only the registered instance clears the static, so destroying a duplicate leaves it
			// in place.
			if (instance_ == this) {
				instance_ = null;
			}
		}
		void Update()
		{
		}
		void _UpdateWorld()
		{
		}
	}
}
