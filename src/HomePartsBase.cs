using UnityEngine;

/// <summary>
/// Base for home-screen parts; every part starts visible and operable until told otherwise.
/// </summary>
public class HomePartsBase
{
	/// <summary>
	/// パーツ表示。
	/// </summary>
	protected bool	isDisp_;

	/// <summary>
	/// パーツ操作。
	/// </summary>
	protected bool	isOperate_;

	/// <summary>
	/// コンストラクタ。
	/// </summary>
	public HomePartsBase()
	{
		isDisp_ = true;
		isOperate_ = true;
	}

	/// <summary>
	/// パーツ表示を変更。
	/// </summary>
	/// <param name="isDisp">パーツ表示。</param>
	public void SetDisp( bool isDisp )
	{
		isDisp_ = isDisp;
	}

	/// <summary>
	/// パーツ操作を変更。
	/// </summary>
	/// <param name="isOperate">パーツ操作。</param>
	public void SetOperate( bool isOperate )
	{
		isOperate_ = isOperate;
	}
}

/* EOF */
