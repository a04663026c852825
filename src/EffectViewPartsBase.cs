/*
 * Holds the two per-part flags, shown and accepting input, that viewer parts derive from. Both
 * start true in the constructor and change only through SetDisp and SetOperate, and subclasses
 * read the protected fields when they apply them to their own controls.
 */
using UnityEngine;

//------------------------------------------------------------------------------
//!
//! 演出ビューワパーツベースクラス.
//!
//------------------------------------------------------------------------------
public class EffectViewPartsBase
{
	protected bool		isDisp_;
	protected bool		isOperate_;

	//------------------------------------------------------------------------------
	//!
	//! コンストラクタ.
	//!
	//------------------------------------------------------------------------------
	public EffectViewPartsBase()
	{
		isDisp_		= true;
		isOperate_	= true;
	}

	//------------------------------------------------------------------------------
	//!
	//! 個別の表示/非表示.
	//!
	//------------------------------------------------------------------------------
	public void SetDisp(bool isDisp)
	{
		isDisp_		= isDisp;
	}

	//------------------------------------------------------------------------------
	//!
	//! 個別の操作許可/拒否.
	//!
	//------------------------------------------------------------------------------
	public void SetOperate(bool isOperate)
	{
		isOperate_		= isOperate;
	}
}
