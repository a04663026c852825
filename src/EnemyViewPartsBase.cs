/*
 * Holds the display and operation flags shared by enemy view parts. Both start true and change
 * only through the two setters. Derived classes such as EnemyViewMenu combine them with their own
 * state when deciding what to show and whether to accept input.
 */
using UnityEngine;

/*
 ****************************************
 * クラスの定義
 ****************************************
 */
// 敵図鑑パーツのベースクラスです.
public class EnemyViewPartsBase
{
    //***************************************************************
    // 内部変数
    //***************************************************************
    protected bool isDisp_;     // 表示判定.
    protected bool isOperate_;  // 操作判定.

    //***************************************************************
    // メソッド
    //***************************************************************
    // コンストラクタ.
    public EnemyViewPartsBase()
    {
        // 初期化.
        isDisp_ = true;
        isOperate_ = true;
    }

    // 表示判定設定.
    public void SetDisp(bool isDisp)
    {
        isDisp_ = isDisp;
    }

    // 操作判定設定.
    public void SetOperate(bool isOperate)
    {
        isOperate_ = isOperate;
    }
}
