using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 呼び出しパラメータ (入場スポット型)
	/// </summary>
	public class DialogTownEnterSpotParam
	{
		/// <summary>
		/// The empty constructor leaves spotType at the enum default; the two-argument one sets it.
		/// </summary>
		public SpotType spotType;							// スポット種別
		public string spotName = null;						// スポット名
		public bool isLimited = false;						// 期間限定
		/// <summary>
		/// Set to move on to the dungeon instead of just entering the spot.
		/// </summary>
		public bool isTravel = false;						// ダンジョンへ移動する

		/// <summary>
		/// コンストラクタ (デフォルトおよび指定値)
		/// </summary>
		public DialogTownEnterSpotParam()
		{
		}
		/// <summary>
		/// Applies the standard setup with both flags cleared.
		/// </summary>
		public DialogTownEnterSpotParam(SpotType _spotType, string _spotName)
		{
			// ダイアログ標準設定を適用
			spotType = _spotType;
			spotName = _spotName;
			isLimited = false;
			isTravel = false;
		}
	}
}
