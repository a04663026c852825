/*
 * Owns the single running sequence object and switches between sequences. Start creates and
 * initialises the first sequence at once. JumpSequence only records the target and its parameter;
 * the next Update then terminates the current sequence and initialises the new one, passing it the
 * ID it came from. A second request before that Update overwrites the first. CreateSeqObj maps
 * each SEQID to its concrete class.
 */
namespace Pelrania
{
	/// <summary>
	/// シーケンスマネージャ
	/// 切り替え要求は次の Update で実行する
	/// </summary>
	public class SequenceMng
	{
		static private SequenceMng instance_;

		private SequenceObj current_;
		private bool  isJumpRequest_;
		private SEQID nextSeqID_;
		private int   nextParam_;

		/// <summary>
		/// Repeated calls keep the existing instance.
		/// </summary>
		static public void Create() { if (instance_ == null) { instance_ = new SequenceMng(); } }

		// 実行中のシーケンスは終了処理をせずに手放す (GameMain.Term は UI・メッセージ等のマネージャを先に破棄し、それらが持つ表示物も消えている)
		static public void Destroy()
		{
			instance_ = null;
		}

		static public SequenceMng GetInstance() { return instance_; }

		/// <summary>
		/// 最初のシーケンスを開始
		/// </summary>
		public void Start(SEQID seqID, int param)
		{
			current_ = CreateSeqObj(seqID);
			// The first sequence receives its own ID as the previous one, since nothing ran before
			// it.
			current_.OnInit(seqID, param);
		}

		/// <summary>
		/// シーケンス切り替え要求 (from は要求元)
		/// </summary>
		public void JumpSequence(SequenceObj from, SEQID to, int param = 0)
		{
			isJumpRequest_ = true;
			nextSeqID_ = to;
			nextParam_ = param;
		}

		public void Update()
		{
			if (!isJumpRequest_) { return; }
			// Cleared before the switch, so a jump requested from inside OnTerm or OnInit is kept
			// and runs on the following Update.
			isJumpRequest_ = false;

			// Falls back to the target ID when nothing is running, for example a jump requested
			// before Start.
			SEQID prevSeqID = nextSeqID_;
			if (current_ != null) {
				prevSeqID = current_.GetSeqID();
				// false marks a normal end, not an abort.
				current_.OnTerm(false);
			}
			current_ = CreateSeqObj(nextSeqID_);
			current_.OnInit(prevSeqID, nextParam_);
		}

		public SequenceObj GetCurrentSequence() { return current_; }

		/// <summary>
		/// 実行中のシーケンスを取得 (実行中でなければ null)
		/// </summary>
		static public SequenceObj GetSeqObj(SEQID seqID)
		{
			// Returns null instead of another sequence when the requested one isn't running, and
			// also before Create or Start.
			if (instance_ == null || instance_.current_ == null || instance_.current_.GetSeqID() != seqID) { return null; }
			return instance_.current_;
		}

		//-------------------------------------------------------------------------
		// シーケンスIDごとのオブジェクト
		//-------------------------------------------------------------------------
		static public TownSeqObj GetTownSeqObj() { return GetSeqObj(SEQID.TOWN) as TownSeqObj; }

		static private SequenceObj CreateSeqObj(SEQID seqID)
		{
			switch (seqID) {
			case SEQID.TITLE:       return new TitleSeqObj(seqID);
			case SEQID.PROLOGUE:    return new PrologueSeqObj(seqID);
			case SEQID.TOWN:        return new TownSeqObj(seqID);
			case SEQID.AVATAR_EDIT: return new AvatarEditSeqObj(seqID);
			case SEQID.MAIN:        return new MainSeqObj(seqID);
			case SEQID.ASSET_VIEW:  return new AssetViewSeqObj(seqID);
			case SEQID.AVATAR_VIEW: return new AvatarViewSeqObj(seqID);
			case SEQID.EFFECT_VIEW: return new EffectViewSeqObj(seqID);
			case SEQID.ENEMY_VIEW:  return new EnemyViewSeqObj(seqID);
			case SEQID.ENEMY_ENCYC: return new EnemyEncycSeqObj(seqID);
			case SEQID.ITEM_VIEW:   return new ItemViewSeqObj(seqID);
			case SEQID.SKILL_ENCYC: return new SkillEncycSeqObj(seqID);
			}
			// Any SEQID without a case above ends here, so each new enum member needs a case.
			throw new System.ArgumentException("SEQID " + seqID);
		}
	}
}
