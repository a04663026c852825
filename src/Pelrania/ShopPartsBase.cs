/*
 * Holds shared display, operate, gray-out and highlight state for shop parts as a plain class with
 * overridable accessors. The static GetBaseColor maps those three appearance values to one color,
 * and the instance overload feeds it the object's own fields.
 */
using UnityEngine; 


namespace Pelrania
{
	//------------------------------------
	// 店の部品の基底クラス
	//------------------------------------
	public class ShopPartsBase
	{
		// 操作系
		protected bool isDisp_;
		protected bool isOperate_;




		//------------
		// 描画関係
		//------------
		protected bool isGrayOut_;			// グレーアウト
		protected bool isHighlight_;		// 強調表示
		protected int highlightType_;		// 強調表示のタイプ



		//--------------
		// コンストラクタ
		//--------------
		public ShopPartsBase()
		{
			isDisp_ = true;						// 表示
			isOperate_ = true;					// 操作

			isGrayOut_ = false;					// 色関係の初期化
			isHighlight_ = false;
			highlightType_ = 0;
		}





		//------------------------
		// メソッド
		//------------------------

		// 表示設定(通常時)
		public virtual void SetDisp( bool isDisp )
		{
			// Routes through the two-argument overload, so a subclass overriding only that one
			// covers both calls.
			this.SetDisp( isDisp, false );
		}

		// 表示設定(即座に表示する時)
		public virtual void SetDisp( bool isDisp, bool isImmediately )
		{
			// The base version ignores isImmediately and only stores the flag.
			this.isDisp_ = isDisp;

		}


		// 表示状態を返す
		public virtual bool IsDisp()
		{
			return isDisp_;

		}



		// 操作設定
		public virtual void SetOperate( bool isOperate )
		{
			this.isOperate_ = isOperate;

		}


		// 操作状態を返す
		public virtual bool IsOperate()
		{
			return isOperate_;

		}




		// グレーアウトを設定
		public virtual void SetGrayOut( bool isGrayOut )
		{
			this.isGrayOut_ = isGrayOut;
		}
		// グレーアウト取得
		public virtual bool IsGrayOut()
		{
			return this.isGrayOut_;
		}


		// 強調表示を設定		
		public virtual void SetHighlight( bool isHighlight )
		{
			this.isHighlight_ = isHighlight;
		}
		// 強調表示の状態を返す
		public virtual bool IsHighlight()
		{
			return this.isHighlight_;
		}


		// 強調表示のタイプを設定		
		public virtual void SetHighlightType( int highlightType )
		{
			this.highlightType_ = highlightType;
		}

		// 強調表示のタイプを取得
		public virtual int GetHighlightType()
		{
			return highlightType_;
		}




		// 基本のベースカラーを取得
		public virtual Color GetBaseColor()
		{
			// Uses the current fields, so the result follows any earlier SetGrayOut, SetHighlight
			// and SetHighlightType calls.
			return GetBaseColor( this.isGrayOut_, this.isHighlight_, this.highlightType_ );
		}

		// 与えられた状態で、ベースカラーを計算して返す
		public static Color GetBaseColor( bool isGrayOut, bool isHighlight, int highlightType )
		{
			Color	color;

			// Gray-out wins over plain highlight; when both are set, a gray-out highlight color is
			// chosen.
			if ( isGrayOut ) {

				// グレーアウト
				if ( isHighlight ) {
					// グレーアウトしてハイライト

					if ( highlightType == 0 ) {
						// Only highlightType 0 picks variant 0; any other value, such as 1 or -1,
						// picks variant 1.
						color = GameConst.GRAY_OUT_HIGHLIGHT0_COLOR;
					}
					else {
						color = GameConst.GRAY_OUT_HIGHLIGHT1_COLOR;
					}
				}
				else {
					color = GameConst.GRAY_OUT_COLOR;
				}


			}
			else if ( isHighlight ) {
				// ハイライト
				if ( highlightType == 0 ) {
					// Same rule as under gray-out: 0 gives variant 0, anything else gives variant
					// 1.
					color = GameConst.HIGHLIGHT0_COLOR;
				}
				else {
					color = GameConst.HIGHLIGHT1_COLOR;
				}
			}
			else {
				// 通常
				color = Color.white;
			}

			return color;
		}

	};
}
