using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 呼び出しパラメータ (拠点帰還型)
	/// </summary>
	public class DialogTownReturnDungeonParam
	{
		// ジャッジ類
		public bool isTravel = false;				// 移動中
		/// <summary>
		/// Read with isWin; isWin is only meaningful once the run has finished.
		/// </summary>
		public bool isFinish = false;				// 終了した
		public bool isWin = false;					// 勝利したか

		// 拠点ID
		public string townID = null;

		/// <summary>
		/// コンストラクタ (デフォルトおよび指定値)
		/// </summary>
		public DialogTownReturnDungeonParam()
		{
		}
	}
}
