/*
 * Coordinates the home screen's tab, navigation bar, stamina display and manual popup: Init
 * creates all four and Term releases them. Each Update first turns a decided tab button into a
 * mode change and highlights that mode's tab, then pushes the scene's shared display and operate
 * flags into each part and updates it. The stamina part is refreshed only through UpdateStamina,
 * with its numbers read from StaminaData. Modes and tab button ids are converted both ways through
 * one static table, falling back to its first entry. Update must come after Init and not after
 * Term, because ProcOperate uses homeTab_ and homeStamina_ without null checks.
 */
using System;
using solritor;

namespace Pelrania
{
	public class HomeScene
	{
		/// <summary>
		/// モード。
		/// </summary>
		public enum MODE
		{
			/// <summary>
			/// アドベンチャー。
			/// </summary>
			ADVENTURE,

			/// <summary>
			/// タイムライン。
			/// </summary>
			TIMELINE,

			/// <summary>
			/// フォロー。
			/// </summary>
			FOLLOW,

			/// <summary>
			/// インベントリ。
			/// </summary>
			INVENTORY,

			/// <summary>
			/// その他。
			/// </summary>
			MISC,

			/// <summary>
			/// モード数。
			/// </summary>
			NUM,
		};

		/// <summary>
		/// モード別のボタンIDのデータ。
		/// </summary>
		private struct ModeBtnInfo
		{
			/// <summary>
			/// モード。
			/// </summary>
			public MODE	mode;

			/// <summary>
			/// ボタンID。
			/// </summary>
			public HomeTab.BTN_ID	btnId;

			/// <summary>
			/// コンストラクタ。
			/// </summary>
			public ModeBtnInfo( MODE _mode, HomeTab.BTN_ID _btnId )
			{
				mode = _mode;
				btnId = _btnId;
			}
		};

		/// <summary>
		/// モード別のボタンIDのデータのリスト。
		/// </summary>
		private static ModeBtnInfo[]	g_modeBtnInfoList = new ModeBtnInfo[]
		{
			new ModeBtnInfo( MODE.ADVENTURE,	HomeTab.BTN_ID.ADVENTURE ),
			new ModeBtnInfo( MODE.TIMELINE,		HomeTab.BTN_ID.TIMELINE ),
			new ModeBtnInfo( MODE.FOLLOW,		HomeTab.BTN_ID.FOLLOW ),
			new ModeBtnInfo( MODE.INVENTORY,	HomeTab.BTN_ID.INVENTORY ),
			new ModeBtnInfo( MODE.MISC,			HomeTab.BTN_ID.MISC ),
		};

		/// <summary>
		/// 表示ON/OFF。
		/// </summary>
		private bool	isDisp_;

		/// <summary>
		///操作ON/OFF。
		/// </summary>
		private bool	isOperate_;

		/// <summary>
		/// 表示ON/OFF（体力）。
		/// </summary>
		private bool	isStaminaDisp_;

		/// <summary>
		/// モード。
		/// </summary>
		private MODE	mode_;

		/// <summary>
		/// ホーム用タブ。
		/// </summary>
		private HomeTab	homeTab_;

		/// <summary>
		/// ホーム用ナビゲーションバー。
		/// </summary>
		private HomeNaviBar	homeNaviBar_;

		/// <summary>
		/// ホーム用体力。
		/// </summary>
		private HomeStamina	homeStamina_;

		/// <summary>
		/// 説明ポップアップ。
		/// </summary>
		private ManualPopup	manualPopup_;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public HomeScene()
		{}

		/// <summary>
		/// 更新。
		/// </summary>
		public void Update()
		{
			// ProcOperate runs first so that a mode change and the tab pressed states from this
			// frame are already set when the parts update.
			ProcOperate();
			UpdateHomeTab();
			UpdateHomeNaviBar();
			UpdateManualPopup();
		}

		/// <summary>
		/// 体力の更新。
		/// </summary>
		public void UpdateStamina()
		{
			// The stamina part is not refreshed by Update; it changes only when this method is
			// called.
			UpdateHomeStamina();
		}

		/// <summary>
		/// 初期化。
		/// </summary>
		public void Init()
		{
			homeTab_ = new HomeTab();
			Debug.Assert( homeTab_ != null );
			homeNaviBar_ = new HomeNaviBar();
			Debug.Assert( homeNaviBar_ != null );
			// These values last only until the first Update, where UpdateHomeNaviBar overwrites
			// them with isDisp_ and isOperate_.
			homeNaviBar_.SetDisp( true );
			homeNaviBar_.SetOperate( true );
			homeStamina_ = new HomeStamina();
			Debug.Assert( homeStamina_ != null );
			manualPopup_ = new ManualPopup();
			Debug.Assert( manualPopup_ != null );

			// The scene starts hidden and inoperable; the parts receive these flags on their next
			// update, so SetDisp and SetOperate must be called to show them.
			isDisp_ = false;
			isOperate_ = false;
			isStaminaDisp_ = false;
			// With ADVENTURE as the start mode, the first ProcOperate marks the ADVENTURE tab as
			// pressed.
			mode_ = MODE.ADVENTURE;
		}

		/// <summary>
		/// 終了。
		/// </summary>
		public void Term()
		{
			// Parts are released in reverse creation order; each reference is set to null after
			// PreDestroy, so a second Term call does nothing.
			if ( manualPopup_ != null ) {
				manualPopup_.PreDestroy();
				manualPopup_ = null;
			}
			if ( homeStamina_ != null ) {
				homeStamina_.PreDestroy();
				homeStamina_ = null;
			}
			if ( homeNaviBar_ != null ) {
				homeNaviBar_.PreDestroy();
				homeNaviBar_ = null;
			}
			if ( homeTab_ != null ) {
				homeTab_.PreDestroy();
				homeTab_ = null;
			}
		}

		/// <summary>
		/// 表示状態の変更。
		/// </summary>
		/// <param name="isDisp">表示状態。</param>
		public void SetDisp( bool isDisp )
		{
			isDisp_ = isDisp;
		}

		/// <summary>
		/// 操作状態の変更。
		/// </summary>
		/// <param name="isOperate">操作状態。</param>
		public void SetOperate( bool isOperate )
		{
			isOperate_ = isOperate;
		}

		/// <summary>
		/// 表示状態の変更（体力）。
		/// </summary>
		/// <param name="isStaminaDisp">表示状態。</param>
		public void SetStaminaDisp( bool isStaminaDisp )
		{
			isStaminaDisp_ = isStaminaDisp;
		}

		/// <summary>
		/// モードの取得。
		/// </summary>
		/// <returns>モード。</returns>
		public MODE GetMode()
		{
			return this.mode_;
		}

		/// <summary>
		/// ホーム用タブの取得。
		/// </summary>
		/// <returns>ホーム用タブ。</returns>
		public HomeTab GetHomeTab()
		{
			return this.homeTab_;
		}

		/// <summary>
		/// ホーム用ナビゲーションバーの取得。
		/// </summary>
		/// <returns>ホーム用ナビゲーションバー。</returns>
		public HomeNaviBar GetHomeNaviBar()
		{
			return this.homeNaviBar_;
		}

		/// <summary>
		/// ホーム用体力の取得。
		/// </summary>
		/// <returns>ホーム用体力。</returns>
		public HomeStamina GetHomeStamina()
		{
			return this.homeStamina_;
		}

		/// <summary>
		/// 説明ポップアップの取得。
		/// </summary>
		/// <returns>説明ポップアップ。</returns>
		public ManualPopup GetManualPopup()
		{
			return this.manualPopup_;
		}

		/// <summary>
		/// パーツが操作中かの判定。
		/// </summary>
		/// <returns>判定結果。</returns>
		public bool IsOperating()
		{
			// Reports true if the tab, the navigation bar or the stamina part is operating; the
			// manual popup is not consulted.
			if ( homeTab_ != null ) {
				if ( homeTab_.IsOperating() == true ) {
					return true;
				}
			}
			if ( homeNaviBar_ != null ) {
				if ( homeNaviBar_.IsOperating() == true ) {
					return true;
				}
			}
			if ( homeStamina_ != null ) {
				if ( homeStamina_.IsOperating() == true ) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// 操作処理。
		/// </summary>
		private void ProcOperate()
		{
			bool	isOperateReq = false;

			//	ボタン。
			for ( int i = 0;
					i < 5;
					i++ ) {

				// Checks the five tab ids 0 to 4, one per table entry. For example, if the mode is
				// ADVENTURE and TIMELINE is decided, the buttons are reset, the sound plays
				// because 1 differs from 0, and the mode becomes TIMELINE.
				if ( homeTab_.IsButtonDecide( (HomeTab.BTN_ID)i ) == true ) {
					homeTab_.ResetAllButton();
					isOperateReq = true;

					// The sound plays only when the decided tab differs from the current mode's
					// tab; deciding the already active tab stays silent.
					if ( i != (int)GetModeBtnId( mode_ ) ) {
						SoundManager.Play( "SD_KACHI01" );
					}
					mode_ = GetBtnIdMode( (HomeTab.BTN_ID)i );
				}
			}
			// Stamina buttons are checked only when no tab button was decided in this frame.
			if ( isOperateReq == true ) {
				//	ボタン操作を検知した。
			} else {
				for ( int i = 0;
						i < 1;
						i++ ) {
					// Only stamina button 0 is polled; a decision just resets the part's buttons.
					if ( homeStamina_.IsButtonDecide( (HomeStamina.BTN_ID)i ) == true ) {
						homeStamina_.ResetAllButton();
						isOperateReq = true;
					}
				}
			}

			// Only the current mode's tab is marked as pressed; for example, in FOLLOW mode only
			// the FOLLOW tab is pressed and the other four are released.
			HomeTab.BTN_ID		selectBtnId = GetModeBtnId( mode_ );

			for ( int i = 0;
					i < 5;
					i++ ) {
				homeTab_.SetButtonPress( (HomeTab.BTN_ID)i, ( i == (int)selectBtnId ) );
			}
		}

		/// <summary>
		/// ホーム用タブの更新。
		/// </summary>
		private void UpdateHomeTab()
		{
			if ( homeTab_ != null ) {
				homeTab_.SetDisp( this.isDisp_ );
				homeTab_.SetOperate( this.isOperate_ );
				homeTab_.Update();
			}
		}

		/// <summary>
		/// ホーム用ナビゲーションバーの更新。
		/// </summary>
		private void UpdateHomeNaviBar()
		{
			if ( homeNaviBar_ != null ) {
				homeNaviBar_.SetDisp( this.isDisp_ );
				homeNaviBar_.SetOperate( this.isOperate_ );
				homeNaviBar_.Update();
			}
		}

		/// <summary>
		/// ホーム用体力の更新。
		/// </summary>
		private void UpdateHomeStamina()
		{
			if ( homeStamina_ != null ) {
				// Both flags are needed; for example, if the scene is shown but isStaminaDisp_ is
				// false, the stamina part is hidden and cannot be operated.
				bool	isDisp = ( this.isDisp_ == true && this.isStaminaDisp_ == true );
				bool	isOperate = ( this.isOperate_ == true && this.isStaminaDisp_ == true );

				homeStamina_.SetDisp( isDisp );
				homeStamina_.SetOperate( isOperate );
				// Stamina values are read from StaminaData only while the part is shown.
				if ( isDisp == true ) {
					//	表示中。
					int		maxStamina = StaminaData.GetMaxStamina();
					int		nowStamina;
					TimeSpan	timeLeft;

					StaminaData.GetCurrentStaminaAndTimeLeft( out nowStamina, out timeLeft );
					homeStamina_.SetStamina( nowStamina );
					homeStamina_.SetMaxStamina( maxStamina );
					homeStamina_.SetTimeLeft( timeLeft );
				}
				// Update runs even when the part is hidden, so it still receives the hidden state.
				homeStamina_.Update();
			}
		}

		/// <summary>
		/// 説明ポップアップの更新。
		/// </summary>
		private void UpdateManualPopup()
		{
			// The popup follows the scene's display and operate flags, not the stamina flag.
			if ( manualPopup_ != null ) {
				manualPopup_.SetDisp( this.isDisp_ );
				manualPopup_.SetOperate( this.isOperate_ );
				manualPopup_.Update();
			}
		}

		/// <summary>
		/// モードからボタンIDを割り出し。
		/// </summary>
		/// <param name="mode">モード。</param>
		/// <returns>ボタンID。</returns>
		private HomeTab.BTN_ID GetModeBtnId( MODE mode )
		{
			// Linear search by mode; a mode with no entry returns the first entry's button.
			var	num = g_modeBtnInfoList.Length;

			for ( int i = 0; i < num; i++ ) {
				if ( g_modeBtnInfoList[i].mode == mode ) {
					return g_modeBtnInfoList[i].btnId;
				}
			}

			return g_modeBtnInfoList[0].btnId;
		}

		/// <summary>
		/// ボタンIDからモードを割り出し。
		/// </summary>
		/// <param name="btnId">ボタンID。</param>
		/// <returns>モード。</returns>
		private MODE GetBtnIdMode( HomeTab.BTN_ID btnId )
		{
			// Reverse of GetModeBtnId; a button id with no entry yields the first entry's mode,
			// ADVENTURE.
			var	num = g_modeBtnInfoList.Length;

			for ( int i = 0; i < num; i++ ) {
				if ( g_modeBtnInfoList[i].btnId == btnId ) {
					return g_modeBtnInfoList[i].mode;
				}
			}

			return g_modeBtnInfoList[0].mode;
		}
	};
};
