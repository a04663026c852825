/*
 * Static front for job-related power data. Create makes a single PlayerPowerMngImpl, and the
 * static LoadData, UnloadData, IsDataLoaded, GetPowerSetData and GetPowerData calls forward to it.
 * Create must run before any of those calls, because they use the instance without a null check.
 * Destroy only drops the reference and does not unload data.
 */
using UnityEngine;

//======================================================
// プレイヤーパワーマネージャ
//======================================================
namespace Pelrania
{
	//--------------------------------
	// プレイヤーパワーデータマネージャ
	// ・プレイヤーの職業に関わるパワー
	//--------------------------------
	public class PlayerPowerMng
	{
 		//-------------------------------------------------------------
		//シングルトンオブジェクト制御
		//-------------------------------------------------------------
		private static PlayerPowerMngImpl impl_ = null;

		//------------------
		//生成
		//------------------
		public PlayerPowerMng()
		{
		}


		//------------------
		//生成
		//------------------
		public static void Create()
		{
			// A repeated Create logs an error and keeps the existing instance.
			if (impl_ != null)
			{
				solritor.Debug.Error("シングルトンオブジェクトPlayerPowerMngImplを多重生成");
				return;
			}

			impl_ = new PlayerPowerMngImpl();
		}
		
		//------------------
		//破棄
		//------------------
		public static void Destroy()
		{
			if (impl_ == null)
			{
				return;
			}

			impl_ = null;
		}

		//------------------
		//インスタンス取得
		//------------------
		public static PlayerPowerMngImpl GetImplement()
		{
			return impl_;
		}

		//---------------------------------------------
		//private関数
		//---------------------------------------------
		private void Init()
		{
		}

		private void Term()
		{
		}

		//-------------------------------------------------------------
		//シングルトンオブジェクト利用
		//-------------------------------------------------------------

		//-----------------------------
		//データ追加
		//-----------------------------
		public static void LoadData()
		{
			impl_.LoadData();
		}

		//-----------------------------
		//データ消去
		//-----------------------------
		public static void UnloadData()
		{
			impl_.UnloadData();
		}

		//-----------------------------
		//ロード済みチェック
		//-----------------------------
		public static bool IsDataLoaded()
		{
			// Like the other forwarding calls, this throws NullReferenceException if called before
			// Create or after Destroy.
			return impl_.IsDataLoaded();
		}

		//-----------------------------
		//ジョブセットデータの取得
		//-----------------------------
		public static PlayerPowerSetData GetPowerSetData(PlayerJob job)
		{
			return impl_.GetPowerSetData(job);
		}

		//-----------------------------
		//レベル別のパワーデータの取得
		//-----------------------------
		public static PlayerPowerData GetPowerData(PlayerJob job, int level)
		{
			// The job and level are passed on unchanged, so the implementation decides how an
			// out-of-range level is handled.
			return impl_.GetPowerData(job, level);
		}

	}
}
