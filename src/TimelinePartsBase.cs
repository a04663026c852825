/// <summary>
/// Base for list parts that holds the shared display and operate flags, both true by default; the
/// two-argument SetDisp only stores the flag, and subclasses override it to pass the flag to their
/// child widgets.
/// </summary>
public class TimelinePartsBase {
    protected bool isDisp_;
    protected bool isOperate_;

    public TimelinePartsBase() {
        // protectedメンバ変数は勝手に初期化
        isDisp_ = true;
        isOperate_ = true;
    }

    // 表示するかどうか
    public virtual void SetDisp(bool isDisp) {
        SetDisp(isDisp, false);
    }

    // 表示するかどうか
    //     isImmediately: すぐに見た目を反映するかどうか
    public virtual void SetDisp(bool isDisp, bool isImmediately) {
        isDisp_ = isDisp;
    }

    public virtual void SetOperate(bool isOperate) {
        isOperate_ = isOperate;
    }
}
