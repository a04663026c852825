using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 街アバターの立ち位置.
	/// </summary>
	public static class AvatarPos
	{
		private const int TRY_MAX = 100;

		/// <summary>
		/// A random walkable point of the town background; the avatar's own position when none is found.
		/// </summary>
		public static Vector3 GetRandom(AvatarController avatar)
		{
			Vector3 pos = avatar.transform.localPosition;
			GameObject go = GameObject.Find("ScrollBg_");
			ScrollBg bg = go ? go.GetComponent<ScrollBg>() : null;
			TownAtariMng atari = TownAtariMng.GetInstance();
			if (!bg || atari == null) {
				return pos;
			}
			Vector2 size = bg.GetBgSize() * 0.5f;
			for (int i = 0; i < TRY_MAX; i++) {
				Vector3 p = new Vector3(Random.Range(-size.x, size.x), Random.Range(-size.y, size.y), pos.z);
				if (!atari.IsAtari(p.x, p.y)) {
					return p;
				}
			}
			return pos;
		}
	}
}
