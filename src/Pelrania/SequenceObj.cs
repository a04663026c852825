/*
 * Declares the sequence IDs and the base classes every sequence derives from. SequenceMng calls
 * OnInit when a sequence starts and OnTerm when it switches away. A sequence starts shown and
 * operable; the flags are only stored here, for subclasses to read.
 */
namespace Pelrania
{
	/// <summary>
	/// シーケンスID
	/// </summary>
	public enum SEQID
	{
		TITLE,
		PROLOGUE,
		TOWN,
		AVATAR_EDIT,
		MAIN,
		ASSET_VIEW,
		AVATAR_VIEW,
		EFFECT_VIEW,
		ENEMY_VIEW,
		ENEMY_ENCYC,
		ITEM_VIEW,
		SKILL_ENCYC,
	}

	/// <summary>
	/// シーケンスの最上位基底
	/// </summary>
	public abstract class SequenceTop
	{
		protected SEQID seqID_;

		public SEQID GetSeqID() { return seqID_; }
	}

	/// <summary>
	/// シーケンスオブジェクト基底
	/// </summary>
	public abstract class SequenceObj : SequenceTop
	{
		protected bool isPause_;
		protected bool isDisp_ = true;
		protected bool isOperate_ = true;

		public virtual void Update() {}
		public virtual void OnInit(SEQID prevSeqID, int param) {}	// 開始時
		public virtual void OnTerm(bool isAbort) {}				// 終了時
		public virtual void OnReturn(SEQID retSeqID, int param) {}	// 戻った時

		public void SetDisp(bool isDisp) { isDisp_ = isDisp; }
		public void SetOperate(bool isOperate) { isOperate_ = isOperate; }
	}
}
