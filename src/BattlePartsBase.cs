#region using


using UnityEngine;

#endregion

/// <summary>
/// バトルパーツのベースです
/// </summary>
public class BattlePartsBase
{
	#region variable

	/// <summary>
	/// 表示中フラグ
	/// </summary>
	protected bool isDisp_;
	
	/// <summary>
	/// 操作受付中フラグ
	/// </summary>
	protected bool isOperate_;
	
	#endregion
	
	#region public method

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public BattlePartsBase()
	{
		// Parts start shown and accepting input unless a derived class overrides this.
		isDisp_ = true;
		isOperate_ = true;
	}
	
	/// <summary>
	/// 表示設定
	/// </summary>
	/// <param name="isDisp">表示するかどうか</param>
	public virtual void SetDisp( bool isDisp )
	{
		// The one-argument form always passes false, so by default the change is not applied
		// immediately.
		SetDisp( isDisp, false );
	}

	/// <summary>
	/// 表示設定
	/// </summary>
	/// <param name="isDisp">表示するかどうか</param>
	/// <param name="isImmediately">即座に反映するかどうか</param>
	public virtual void SetDisp( bool isDisp, bool isImmediately )
	{
		// Only the flag is stored here. Derived classes apply the visual change themselves.
		isDisp_ = isDisp;
	}

	/// <summary>
	/// 操作受付対象設定
	/// </summary>
	/// <param name="isOperate">操作受付対象かどうか</param>
	public virtual void SetOperate( bool isOperate )
	{
		isOperate_ = isOperate;
	}

	#endregion
}
