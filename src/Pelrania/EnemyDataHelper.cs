/*
 * Maps battle model animation types to clip names and loop flags through a fixed five-row table.
 * Lookup returns the first matching row, or the Wait row when the type is absent. The existence
 * check lets a caller tell a real match apart from that fallback.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 敵データヘルパー
	/// </summary>
	public class EnemyDataHelper
	{
		/// <summary>
		/// モデルアニメ情報
		/// </summary>
		public struct ModelAnimInfo
		{
			public BattleModel.AnimType animType;	// アニメの種類
			public string animName;					// モデルのアニメ名
			public bool isLoop;						// ループするのか？
			public ModelAnimInfo(BattleModel.AnimType _animType, string _animName, bool _isLoop) {
				animType = _animType;
				animName = _animName;
				isLoop = _isLoop;
			}
		}
		/// <summary>
		/// Only Wait and Status loop; the other three clips play once.
		/// </summary>
		private static ModelAnimInfo[] g_modelAnimInfoList = new ModelAnimInfo[] {
			new ModelAnimInfo( BattleModel.AnimType.Wait,			"wait_001",		true ),
			new ModelAnimInfo( BattleModel.AnimType.Damage,			"damage_001",	false ),
			new ModelAnimInfo( BattleModel.AnimType.Down,			"down_002",		false ),
			new ModelAnimInfo( BattleModel.AnimType.DownDamage,		"down_003",		false ),
			new ModelAnimInfo( BattleModel.AnimType.Status,			"status_001",	true ),
		};

		/// <summary>
		/// アニメの種類に対応したモデルアニメ情報を検索する
		/// </summary>
		public static ModelAnimInfo SearchModelAnimInfoByAnimType(BattleModel.AnimType animType)
		{
			// Scans in the same order as the existence check below, so the two methods agree on
			// which types are present.
			for (int i = 0; i < g_modelAnimInfoList.Length; i++) {
				if (g_modelAnimInfoList[i].animType == animType) {
					return g_modelAnimInfoList[i];
				}
			}
			// The fallback is the looping wait_001 row.
			return g_modelAnimInfoList[0];
		}

		/// <summary>
		/// アニメの種類に対応したモデルアニメ情報が存在するか
		/// </summary>
		public static bool IsModelAnimInfoExistByAnimType(BattleModel.AnimType animType)
		{
			for (int i = 0; i < g_modelAnimInfoList.Length; i++) {
				if (g_modelAnimInfoList[i].animType == animType) {
					return true;
				}
			}
			return false;
		}
	}
}
