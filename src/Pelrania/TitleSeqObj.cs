/*
 * Runs the title screen as a sequence: OnInit builds and starts a TitleScene, Update drives it
 * each frame and, once the scene is no longer busy, jumps from the current sequence to the
 * prologue or the town, and OnTerm tears the scene down. scene_ exists only between OnInit and
 * OnTerm, so Update needs OnInit to have run first.
 */
namespace Pelrania
{
	/// <summary>
	/// タイトルシーケンスオブジェクト.
	/// </summary>
	public class TitleSeqObj : SequenceObj
	{

		/// <summary>
		/// シーン
		/// </summary>
		private TitleScene				scene_;


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public	TitleSeqObj( SEQID seqID )
		{
			Init( seqID );
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		private void	Init( SEQID seqID )
		{
			seqID_		= seqID;
			isPause_	= false;
			isDisp_		= true;
			isOperate_	= true;
		}

		/// <summary>
		/// 終了.
		/// </summary>
		private void	Term()
		{
		}

		/// <summary>
		/// 更新.
		/// </summary>
		public override void Update()
		{
			// The flags are pushed every frame, so changes made to isDisp_ or isOperate_ reach the
			// scene on the next Update.
			scene_.SetDisp( isDisp_ );
			scene_.SetOperate( isOperate_ );
			scene_.Update();

			if( !scene_.IsBusy() )
			{
				if( GameSave.IsPlayerIDValid() )
				{
					// ダンジョン放置中からの再開かどうか
					bool isWasDungeonLoaded = DungeonMng.GetInstance().IsDungeonLoaded;
					bool isTownMove = false;
					bool isDungeonMove = false;
					// Only a dungeon that was still loaded can set a town or dungeon move; with
					// none loaded, both stay false.
					if( isWasDungeonLoaded )
					{
						// 放置してなかったらタウンへ戻る
						if( !DungeonMng.GetInstance().IsAuto() )
						{
							isTownMove = true;
						}
						// 再開ダンジョンの移動情報が残っているなら
						else
						{
							string dungeonID = DungeonMng.GetInstance().GetDungeonID();
							if( TownDataHelper.IsTravelInfoExistByDungeonID( dungeonID ) )
							{
								isDungeonMove = true;
							}
						}
					}
					// インベントリがあふれたかどうか
					bool isLostByInventory = false;
					if( InventoryData.Inventory.IsUsedSlotOver() )
					{
						isLostByInventory = true;
					}

					// The branches are tried in order, so the first flag that is set picks the
					// town parameter: 5 for a loaded dungeon without auto, then 1 for auto with
					// travel info, then 4 for an overfull inventory, else 0. For example, auto
					// with travel info plus an overfull inventory still passes 1.
					if( isTownMove )			SequenceMng.GetInstance().JumpSequence( SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TOWN, 5 );
					else if( isDungeonMove )	SequenceMng.GetInstance().JumpSequence( SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TOWN, 1 );
					else if( isLostByInventory )SequenceMng.GetInstance().JumpSequence( SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TOWN, 4 );
					else						SequenceMng.GetInstance().JumpSequence( SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TOWN, 0 );
				}
				else
				{
					// Without a valid player ID, the town checks are skipped entirely.
					SequenceMng.GetInstance().JumpSequence( SequenceMng.GetInstance().GetCurrentSequence(), SEQID.PROLOGUE, 0 );
				}
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void OnInit( SEQID prevSeqID, int param )
		{
			// The flags set to true here are replaced by the object's own flags on the first
			// Update.
			FadeMng.GetInstance().Reset();

			scene_ = new TitleScene();
			scene_.Init();
			scene_.SetUIEnable( true );
			scene_.SetDisp( true );
			scene_.SetOperate( true );
			scene_.Start();
		}

		/// <summary>
		/// 終了
		/// </summary>
		public override void OnTerm( bool isAbort )
		{
			scene_.Term();
			// After this, Update must not run until OnInit creates a new scene.
			scene_ = null;
		}

		/// <summary>
		/// 戻った時処理
		/// </summary>
		public override void OnReturn( SEQID retSeqID, int param )
		{
		}

		/// <summary>
		/// タイトルシーンを取得する
		/// </summary>
		public TitleScene GetTitleScene(){
			return scene_;
		}
	}
}
