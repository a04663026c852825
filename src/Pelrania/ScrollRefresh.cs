/*
 * Shows an indicator icon at one end of a scroll list that slides and fades in as the list is
 * pulled past that end. Init registers a uniquely named sprite with UIMng and looks its control up
 * by that name. Callers then set the mode and display parameters, and each Update recomputes
 * visibility, position, scale and alpha from them. After PreDestroy the control reference is null,
 * so every method does nothing.
 */
using UnityEngine;

namespace Pelrania
{
	public class ScrollRefresh : CommonPartsBase  // スクロールリフレッシュ（スクロールリスト等の要素更新インジケータ）
	{
		public enum Mode		// モード
		{
			UpperEnd,			// スクロールリストの上端に位置
			LowerEnd,			// スクロールリストの下端に位置

			Num					// モード数
		}

		const float		ICON_DISP_SIZE_X		= 40f;		// アイコン表示サイズ[実ピクセル]
		const float		ICON_DISP_SIZE_Y		= 40f;		// アイコン表示サイズ[実ピクセル]
		const float		ICON_RES_SIZE_X			= 64f;		// アイコンリソースサイズ[実ピクセル]
		const float		ICON_RES_SIZE_Y			= 64f;		// アイコンリソースサイズ[実ピクセル]

		/// <summary>
		/// Template copied by each instance; only the name and share name of the copy are changed.
		/// </summary>
		static UISpriteBuildInfo[]			g_iconInfoList = new UISpriteBuildInfo[] {
															// 作成するアイコン描画情報
			new UISpriteBuildInfo(										// アイコンスプライト描画情報
				"IcoSR", Vector3.zero, Vector2.one													// オブジェクト名, 描画位置, 描画拡縮
				, "more", "common/button_01.uss", string.Empty		// パーツ画像名, パーツ画像資源名
				),
		};

		/// <summary>
		/// Shared by all instances and never reset, so each instance gets a distinct suffix for its
		/// sprite name.
		/// </summary>
		private static int		totalIndex_		= 0;			// 作成カウンタ

		Mode					mode_;						// モード
		string					icoModifiedName_;			// アイコン名
		UISpriteCtrl			icoCtrl_;					// アイコンコントローラ
		float					posYBtm_;					// 位置Y下端
		float					posYTop_;					// 位置Y上端
		float					posZ_;						// 位置Z
		float					scrlRatio_;					// スクロールに対する位置比率

		public ScrollRefresh(ScrollRefresh shareScrollRefresh = null)	// Constructor
		{
			Init(shareScrollRefresh);
		}

		//======================================================================================================
		public void PreDestroy()		// Destructor
		{
			Term();
		}

		//======================================================================================================
 
		public void Update()			// 更新
		{
			SetupIconDisp();
		}

		public void SetUIEnable( bool isUIEnable )		// UIの使用有効化
		{
			if( icoCtrl_ != null ) icoCtrl_.SetEnable( isUIEnable );
		}

		public override void SetDisp( bool isDisp )		// 表示
		{
			SetDisp( isDisp, false );
		}
		public override void SetDisp( bool isDisp, bool isImmediately )		// 表示
		{
			isDisp_ = isDisp;
			if( icoCtrl_ != null ) icoCtrl_.SetDisp( isDisp_, isImmediately );
		}
		public void SetParentGameObject( GameObject parentObj )
		{
			if( icoCtrl_ != null ) icoCtrl_.SetParentGameObject( parentObj );
		}

		public void SetMode( Mode mode )			// モードのセット
		{
			mode_ = mode;
		}

		public Mode GetMode()						// モードの取得
		{
			return mode_;
		}

		public void ClearDispParam()				// 表示パラメータのクリア
		{
			SetDispParam( 0f, 0f, 0f, 0f );
		}
		public void SetDispParam( float posYBtm, float posYTop, float posZ, float scrlRatio )	// 表示パラメータのセット
		{
			posYBtm_ = posYBtm;
			posYTop_ = posYTop;
			posZ_ = posZ;
			// Clamped to 0..1 so the interpolated position stays between the two Y limits and
			// alpha never exceeds 1.
			scrlRatio_ = Mathf.Clamp( scrlRatio, 0f, 1f );
		}

		//======================================================================================================

		private void Init( ScrollRefresh shareScrollRefresh )		// 初期化
		{
			int index = totalIndex_++;			// 通し番号を取得

			// アイコン生成
			icoModifiedName_ = g_iconInfoList[0].name_ + "_" + index;
			UISpriteBuildInfo icoInfo = g_iconInfoList[0].Clone();	// 描画情報コピー作成
			icoInfo.name_ = icoModifiedName_;						// ユニークになるように名称を変更する
			// Given another instance, this sprite's share name is set to that instance's sprite
			// name.
			if( shareScrollRefresh != null ) icoInfo.shareName_ = shareScrollRefresh.icoModifiedName_;
																	// (共有元があるなら指定する)
			UIMng.GetInstance().AddSprite( icoInfo );
			icoCtrl_ = (UISpriteCtrl)UIMng.GetInstance().SearchControlByName( icoModifiedName_ );

			// その他初期化
			mode_ = Mode.UpperEnd;		// スクロールリスト上端で初期化
			ClearDispParam();			// 表示パラメータクリア
		}

		private void Term()			// 解放
		{
			if( icoCtrl_ != null ) {
				UIMng.GetInstance().DeleteControl( icoCtrl_ );
				icoCtrl_ = null;
			}
		}

		private void SetupIconDisp()			// アイコン表示のセットアップ
		{
			if( icoCtrl_ == null ) return;

			// ClearDispParam zeroes every parameter, which fails both range and ratio checks, so
			// the icon stays hidden until real parameters are set.
			bool bDisp = isDisp_								// 画像表示要求があり
				&& (posYTop_ > posYBtm_ )						// 表示可能範囲が確保できていて
				&& (scrlRatio_ > 0f);							// スクロールの位置比率が有効
			icoCtrl_.SetEnable( true );							// 常に更新を掛ける
			icoCtrl_.SetDisp( bDisp );

			if( bDisp ) {				// 表示パラメータが更新される場合
				icoCtrl_.SetPos( GetIconSuitableDispPos() );				// 適切な表示位置
				icoCtrl_.SetScale( GetIconSuitableDispScale() );
				// Alpha ramps linearly over the first half of the ratio: 0.25 gives 0.5, and
				// anything from 0.5 up is fully opaque.
				float alpha = (scrlRatio_ >= 0.5f) 				// スクロールが半分以上動いていたら
					? 1f : scrlRatio_ / 0.5f;					// 表示させる
				icoCtrl_.SetColor( new Color( 1f, 1f, 1f, alpha ) );
			}
		}

		private Vector3 GetIconSuitableDispPos()				// 適切なアイコン表示位置
		{
			Vector3 ret;

			switch( mode_ ) {
			case Mode.UpperEnd :		// 上端
			default :
				// Moves from the top limit toward the bottom as the ratio grows: with top 100,
				// bottom 0 and ratio 0.25, the icon sits at 75.
				ret.y = posYTop_ + (posYBtm_ - posYTop_) * scrlRatio_;
				break;
			case Mode.LowerEnd :		// 下端
				ret.y = posYBtm_ + (posYTop_ - posYBtm_) * scrlRatio_;
				break;
			}

			ret.x = 0f;
			ret.z = posZ_;

			return ret;
		}

		Vector3 GetIconSuitableDispScale()		// 適切なアイコン表示拡縮率
		{
			// Scales the 64-pixel source image down to 40 pixels, giving 0.625 on X and Y.
			return new Vector3(
				  (ICON_DISP_SIZE_X / ICON_RES_SIZE_X)
				, (ICON_DISP_SIZE_Y / ICON_RES_SIZE_Y)
				, 1f
				);
		}
	}
}
