/*
 * Builds and lays out a background as a single window button registered with UIMng. A subclass
 * calls CreateBg with a resource path and a fit type. CreateBg clones the static build template,
 * gives the clone a unique name, registers it, finds the control again by that name and caches its
 * texture size. Each Update call then reapplies the display and input flags and recomputes
 * position and size from the fit type, the screen resolution and the navigation bar, home tab and
 * shop banner sizes. DestroyBg deletes the control and nulls the array, after which the
 * null-checked methods do nothing.
 */
using UnityEngine;

namespace Pelrania
{
	/*
	 * 背景
	 */
	public class BackdropBg : CommonPartsBase
	{
		// 定数定義 --------------------------
		const float BTN_POS_Z = (0.0f);	

		// 列挙定義 --------------------------
		public enum BTN_ID
		{
			/// <summary>
			/// Index 0 of both g_infoList and btnInfoes_; NUM is the array length that every loop
			/// runs to.
			/// </summary>
			BG,		// 背景
		
			NUM
		}

		/// <summary>
		/// Chosen once in CreateBg; it selects the UVs there and the formulas in
		/// GetButtonSuitableDispPos and GetButtonSuitableDispSize.
		/// </summary>
		public enum FIT_TYPE
		{
			FULL,	// 画面いっぱい
			FULL_EXC_HOME,	// ホーム画面の余白以外いっぱい ( 縦の上下にナビバーとホームタブ分の余白、横いっぱい )
			FULL_EXC_HOME_BANNER,	// ホームとリボンバナーの余白以外いっぱい ( 縦の上下にナビバーとホームタブとリボンバナー分の余白、横いっぱい )
			X_FIT,	// 横のサイズをフィットさせて、縦を画像の比率に合わせる
			Y_FIT,	// 縦のサイズを合わせ、横を画像の比率に合わせる
			LONG_FIT,	// 横縦の大きい方のサイズを合わせ、横を画像の比率に合わせる

			Y_FIT_X_MAX_FIT,	// 縦のサイズを合わせ、横を画面サイズと画像比率に合わせて大きいほうのサイズにあわせる

			COMMON_LIST,	// 共通リスト背景( リストビューの背景サイズに合わせてローテーションされます )

			NUM,
		}

		// クラス定義 --------------------------
		private struct BtnInfo
		{
			/// <summary>
			/// ANDed with the class-wide isDisp_ whenever display is applied; CreateBg starts it at
			/// true.
			/// </summary>
			public bool isDisp;
			/// <summary>
			/// ANDed with isOperate_ into SetInput; CreateBg starts it at false, so input stays off
			/// until SetButtonOperate enables it.
			/// </summary>
			public bool isOperate;
			public UIWindowButtonCtrl btnCtrl;
			/// <summary>
			/// Used as the aspect ratio in the size formulas, so a zero component produces a
			/// non-finite size.
			/// </summary>
			public Vector2 btnTexSize;	// ボタンの画像のサイズを保持しておく

			public BtnInfo(bool _isDisp, bool _isOperate)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				btnCtrl = null;
				btnTexSize = Vector2.zero;
			}
		}

		// メンバ定義 --------------------------
		private FIT_TYPE fitType_;
		/// <summary>
		/// Z of every position returned by GetButtonSuitableDispPos.
		/// </summary>
		private float posZ_;
		private float rangeZ_;	// 背景をUIから離している値

		// 自身で位置・サイズを管理するのでボタンの情報定義は使わず、自ら作成する
		static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[]
		{	
			new UIWindowButtonBuildInfo(					"WinBdrBg"							, Vector3.zero			, Vector2.zero		, GameConst.CommonListUvs	, false	, 0	, 0	, 0		, "common/button_01"	, string.Empty ),
		};

		/// <summary>
		/// Null before CreateBg and after DestroyBg, which is why each method checks it first.
		/// </summary>
		private BtnInfo[] btnInfoes_ = null;
		/// <summary>
		/// Shared by all instances and incremented on each CreateBg, so control names come out as
		/// "WinBdrBg_0", "WinBdrBg_1", and so on, and the by-name lookup finds this instance's
		/// control.
		/// </summary>
		static private int totalIndex_ = 0;


		// メソッド定義 ----------------------------
		public BackdropBg() { Init(); }

		public virtual void PreDestroy() { Term(); }
		/// <summary>
		/// Layout and flags reach the control only through this call, so it must keep running after
		/// CreateBg.
		/// </summary>
		public virtual void Update() { SetupButtonDisp(); }

		public virtual void SetUIEnable(bool isUIEnable)
		{
			// ボタン情報生成済みという前提で操作する
			if( btnInfoes_ != null )
			{
				for( int i=0; i<(int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if( btnCtrl != null ) {
						btnCtrl.SetEnable( isUIEnable );
					}
				}
			}
		}

		public override void SetDisp(bool isDisp)
		{
			SetDisp( isDisp, false );
		}

		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			// Stored even when no button exists yet, so SetupButtonDisp can apply it later.
			isDisp_ = isDisp;
			// ボタン情報生成済みという前提で操作する
			if( btnInfoes_ != null )
			{
				for( int i=0; i<(int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if( btnCtrl != null ) {
						// Shown only when both the whole background and this button are marked
						// visible.
						btnCtrl.SetDisp( isDisp_ && btnInfoes_[i].isDisp, isImmediately );
					}
				}
			}
		}

		public virtual void SetParentGameObject( GameObject parentObj )
		{
			// ボタン情報生成済みという前提で操作する
			if( btnInfoes_ != null )
			{
				for( int i=0; i<(int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if( btnCtrl != null ) {
						btnCtrl.SetParentGameObject( parentObj );
					}
				}
			}
		}

		public bool IsOperating()
		{
			// ボタン情報生成済みという前提で操作する
			if( btnInfoes_ != null )
			{
				for( int i=0; i<(int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if( btnCtrl != null ) {
						// Returns at the first control that reports it is being operated.
						if( btnCtrl.IsOperating() == true ) { return true; }
					}
				}
			}
			return false;
		}

		

		public void ResetAllButton()
		{
			// ボタン情報生成済みという前提で操作する
			if( btnInfoes_ != null )
			{
				for( int i=0; i<(int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if( btnCtrl != null ) {
						btnCtrl.Reset();
					}
				}
			}
		}

		public void SetButtonDisp( BTN_ID id, bool isDisp )
		{
			if( btnInfoes_ != null ) {
				// Only records the flag; SetupButtonDisp applies it on the next Update, and before
				// CreateBg the call is ignored.
				btnInfoes_[(int)id].isDisp = isDisp;
			}
		}
		public void SetButtonOperate( BTN_ID id, bool isOperate )
		{
			if( btnInfoes_ != null ) {
				btnInfoes_[(int)id].isOperate = isOperate;
			}
		}
		/// <summary>
		/// SetupButtonDisp resets a decided control, so a decide must be read before that reset
		/// runs.
		/// </summary>
		public bool IsButtonDecide( BTN_ID id ) {
			if( btnInfoes_ != null ) {
				UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
				if( btnCtrl != null ) {
					return btnCtrl.IsDecide();
				}
			}
			return false;
		}


		public void SetPosZ( float posZ ) { posZ_ = posZ; }
		public float GetPosZ() { return posZ_; }

		public void SetRangeZ( float rangeZ ) { rangeZ_ = rangeZ; }
		public float GetRangeZ() { return rangeZ_; }


		private void Init()
		{
			// Both class-wide flags start on; the per-button flags set in CreateBg still gate
			// display and input.
			isDisp_ = true;
			isOperate_ = true;
			SetPosZ(0.0f);
			SetRangeZ(0.0f);
		}
		private void Term()
		{
		}

		protected void CreateBg( string resName , FIT_TYPE fitType )
		{
			// Clears any earlier control so that calling CreateBg again replaces the background
			// instead of leaving the old control registered.
			DestroyBg();

			int serial = totalIndex_++;

			// ボタン情報管理配列作成
			btnInfoes_ = new BtnInfo[ (int)BTN_ID.NUM ];

			// ボタン情報管理配列要素の初期化のみしたものを用意しておく
			for( int i=0; i<(int)BTN_ID.NUM; ++i ) {
				btnInfoes_[ i ] = new BtnInfo( true, false );
			}

			for( int i=0; i<(int)BTN_ID.NUM; ++i )
			{
				// ボタン情報コピー
				UIWindowButtonBuildInfo buildInfo = g_infoList[i].Clone();

				// ボタンを生成
				buildInfo.name_ = g_infoList[i].name_ + "_" + serial;
				// COMMON_LIST keeps the list UVs; every other fit type switches to the full-screen
				// UVs.
				switch( fitType )
				{
				case FIT_TYPE.FULL:
				case FIT_TYPE.FULL_EXC_HOME:
				case FIT_TYPE.FULL_EXC_HOME_BANNER:
				case FIT_TYPE.X_FIT:
				case FIT_TYPE.Y_FIT:
				case FIT_TYPE.LONG_FIT:
				case FIT_TYPE.Y_FIT_X_MAX_FIT:
					buildInfo.uvs_ = GameConst.CommonFullUvs;
					break;
				case FIT_TYPE.COMMON_LIST:
					buildInfo.uvs_ = GameConst.CommonListUvs;
					break;
				}

				// ボタン画像は背景画像
				buildInfo.resPath_ = resName;

				// The control is registered first and then fetched by its unique name; the cast
				// expects a UIWindowButtonCtrl.
				UIMng.GetInstance().AddWindowButton( buildInfo );
				btnInfoes_[i].btnCtrl =  (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(buildInfo.name_);
				
				// 画像のサイズを保持しておく
				btnInfoes_[i].btnTexSize = btnInfoes_[i].btnCtrl.GetTextureSize();
			}

			// Set after the controls are built; only the layout methods read it.
			fitType_ = fitType;
		}

		protected void DestroyBg()
		{
			// ボタン情報生成済みという前提で操作する
			if( btnInfoes_ != null )
			{
				for( int i=0; i<(int)BTN_ID.NUM; ++i )
				{
					if( btnInfoes_[i].btnCtrl != null ) {
						// Removes the control from UIMng and nulls the reference so it is not
						// deleted twice.
						UIMng.GetInstance().DeleteControl( btnInfoes_[i].btnCtrl );
						btnInfoes_[i].btnCtrl = null;
					}
				}
				btnInfoes_ = null;
			}
		}

		private void SetupButtonDisp()
		{
			// ボタン生成前なら何もしない
			if( btnInfoes_ == null ) { return; }

			for( int i=0; i<(int)BTN_ID.NUM; ++i )
			{
				UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				if( btnCtrl == null ) { continue; }
				
				btnCtrl.SetEnable( true );
				btnCtrl.SetDisp( isDisp_ && btnInfoes_[i].isDisp );
				btnCtrl.SetInput( isOperate_ && btnInfoes_[i].isOperate );

				// Recomputed on every call, so the layout follows changes in resolution or bar
				// sizes.
				Vector3 fitPos = GetButtonSuitableDispPos( (BTN_ID)i );
				Vector2 fitSize = GetButtonSuitableDispSize( (BTN_ID)i );
				btnCtrl.SetPos( fitPos );
				btnCtrl.SetSize( fitSize );

				// 操作完了したらリセット
				if( btnCtrl.IsDecide() == true ) {
					// Resetting here makes a decide visible for only one pass.
					btnCtrl.Reset();
				}
			}
		}

		// 配置するときの適切な位置を取得
		public Vector3 GetSuitableDispPos() { return GetButtonSuitableDispPos(BTN_ID.BG); }

		// 配置するときの適切なサイズを取得
		public Vector2 GetSuitableDispSize() { return GetButtonSuitableDispSize(BTN_ID.BG); }

		// 配置するときの適切な位置を取得
		public Vector3 GetButtonSuitableDispPos( BTN_ID id )
		{
			// x and y stay 0 for every fit type except the two that leave room for home bars.
			Vector3 ret = new Vector3( 0.0f, 0.0f, posZ_ );

			// フィット設定ごとに適切な座標を出す
			switch( fitType_ )
			{
			case FIT_TYPE.FULL_EXC_HOME:
				{
					// ナビバーとホームタブのサイズの差の半分だけずらす
					Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
					Vector2 homeTabSize = HomeTab.GetSuitableDispSize();
					// With nav 100 and home tab 140, y = ( 100 - 140 ) * -0.5 = 20.
					ret.y = ( navSize.y - homeTabSize.y ) * -0.5f;
				}
				break;
			case FIT_TYPE.FULL_EXC_HOME_BANNER:
				{
					// 画面いっぱい、ナビバーとホームタブとバナーで余白したサイズにフィットさせる
					Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
					Vector2 homeTabSize = HomeTab.GetSuitableDispSize();
					Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
					// With nav 100, banner 60 and home tab 140, y = ( 160 - 140 ) * -0.5 = -10.
					ret.y = ( navSize.y + bannerSize.y - homeTabSize.y ) * -0.5f;
				}
				break;
			}
					
			return ret;
		}

		// 配置するときの適切なサイズを取得
		public Vector2 GetButtonSuitableDispSize( BTN_ID id )
		{
			Vector2 ret;
			// Dividing the resolution by the ratio gives UI units; for example, 1080x1920 at ratio
			// 1.35 gives 800x1422.2.
			Vector2 reso = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();

			switch( fitType_ )
			{
			// Any unlisted fit type falls through to the full-screen size.
			default:
			case FIT_TYPE.FULL:
			case FIT_TYPE.COMMON_LIST:	// リストビューの背景用に画面を埋める
				ret.x = reso.x / ratio;
				ret.y = reso.y / ratio;
				break;

			case FIT_TYPE.FULL_EXC_HOME:
				{
					// ナビバーとホームタブのサイズ足したものを上下に余白
					Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
					Vector2 homeTabSize = HomeTab.GetSuitableDispSize();
					ret.x = reso.x / ratio;
					// Continuing the example with nav 100 and home tab 140, height = 1422.2 - 240
					// = 1182.2.
					ret.y = ( reso.y / ratio ) - ( navSize.y + homeTabSize.y );
				}
				break;
			case FIT_TYPE.FULL_EXC_HOME_BANNER:
				{
					// ナビバーとホームタブとバナーのサイズ足したものを上下に余白
					Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
					Vector2 homeTabSize = HomeTab.GetSuitableDispSize();
					Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
					ret.x = reso.x / ratio;
					ret.y = ( reso.y / ratio ) - ( navSize.y + homeTabSize.y + bannerSize.y );
				}
				break;
			case FIT_TYPE.X_FIT:
				ret.x = reso.x / ratio;
				// Width fills the screen and height follows the texture; an 800-unit width with a
				// 1024x512 texture gives a height of 400.
				ret.y = ( reso.x / ratio ) * btnInfoes_[ (int)id ].btnTexSize.y / btnInfoes_[ (int)id ].btnTexSize.x;
				break;
			case FIT_TYPE.Y_FIT:
				// Height is fixed at 800 units and width follows the texture, so 1024x512 gives a
				// width of 1600.
				ret.x = 800 * btnInfoes_[ (int)id ].btnTexSize.x / btnInfoes_[ (int)id ].btnTexSize.y;
				ret.y = 800;
				break;

			case FIT_TYPE.Y_FIT_X_MAX_FIT:
				// Takes the wider of the screen width and the aspect-derived width; 800 against
				// 1600 picks 1600.
				if( ( reso.x / ratio ) > ( 800 * btnInfoes_[ (int)id ].btnTexSize.x / btnInfoes_[ (int)id ].btnTexSize.y ) ) {
					ret.x = reso.x / ratio;
				} else {
					ret.x = 800 * btnInfoes_[ (int)id ].btnTexSize.x / btnInfoes_[ (int)id ].btnTexSize.y;
				}
				ret.y = 800;
				break;

			case FIT_TYPE.LONG_FIT:
				// 縦横で画像の比率が違うのでそれぞれ適切な大きい方のサイズに計算する
				if( ( reso.x / btnInfoes_[ (int)id ].btnTexSize.x ) > ( reso.y / btnInfoes_[ (int)id ].btnTexSize.y ) ) {
					// 横幅合わせ
					ret.x = reso.x / ratio;
					ret.y = ( reso.x / ratio ) * btnInfoes_[ (int)id ].btnTexSize.y / btnInfoes_[ (int)id ].btnTexSize.x;
				} else {
					// 縦幅合わせ
					ret.x = 800 * btnInfoes_[ (int)id ].btnTexSize.x / btnInfoes_[ (int)id ].btnTexSize.y;
					ret.y = 800;
				}
				break;
			}

			return ret;
		}
	};
}
