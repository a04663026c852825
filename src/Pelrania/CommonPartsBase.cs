/*
 * Base for common UI parts, with display and operability flags that both start true. The
 * one-argument SetDisp calls the virtual two-argument overload with isImmediately false, so
 * overriding that overload covers both calls.
 */
namespace Pelrania
{
	/// <summary>
	/// 共通パーツ基底
	/// </summary>
	public class CommonPartsBase
	{
		protected bool isDisp_;
		protected bool isOperate_;

		public CommonPartsBase()
		{
			isDisp_ = true;
			isOperate_ = true;
		}

		public virtual void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		// isImmediately: すぐに見た目を反映するかどうか
		public virtual void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
		}

		public bool IsDisp() { return isDisp_; }

		public virtual void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
		}
	}
}
