using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 呼び出しパラメータ (プレイヤー選択型)
	/// </summary>
	public class DialogTownPlayerParam
	{
		// プレイヤー名
		public string playerName = null;

		// ジョブ・レベル
		public PlayerJob job;
		/// <summary>
		/// Stays 0 unless the caller sets it; neither constructor sets a level.
		/// </summary>
		public int level = 0;

		// ジャッジ類
		public bool isMyself = false;				// 自身情報
		public bool isLimited = false;				// 制限中
		public bool isInParty = false;				// 編成中
		/// <summary>
		/// The flag name and its comment do not match; use only what callers set here.
		/// </summary>
		public bool isFullMember = false;			// 要修復
		public bool isCostOver = false;				// コスト超過

		/// <summary>
		/// コンストラクタ (デフォルトおよび指定値)
		/// </summary>
		public DialogTownPlayerParam()
		{
		}
		/// <summary>
		/// Defaults to the Warrior job and clears every flag; the empty constructor leaves job at
		/// the enum default.
		/// </summary>
		public DialogTownPlayerParam(string _playerName)
		{
			// ダイアログ標準設定を適用
			playerName = _playerName;
			job = PlayerJob.Warrior;
			level = 0;
			isMyself = false;
			isLimited = false;
			isInParty = false;
			isFullMember = false;
			isCostOver = false;
		}
	}
}
