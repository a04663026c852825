/*
 * Holds a display flag and an operate flag, both true after construction, whose setters subclasses
 * override to drive their controls.
 */
using UnityEngine;
using solritor;

// 基本操作用クラス

public class AvatarEditPartsBase {
	protected bool isDisp_;		// 表示かどうかのフラグ
	protected bool isOperate_;	// 操作かどうかのフラグ

	// コンストラクタ.
	public AvatarEditPartsBase() {
		isDisp_ = true;
		isOperate_ = true;
	}

	// 表示/非表示設定
	public virtual void SetDisp(bool isDisp) {
		SetDisp(isDisp, false);
	}

	// 表示/非表示設定
	public virtual void SetDisp(bool isDisp, bool isImmediately) {
		// The base version ignores isImmediately and only records the flag.
		isDisp_ = isDisp;
	}

	// 操作/非操作設定
	public virtual void SetOperate(bool isOperate) {
		isOperate_ = isOperate;
	}
}
