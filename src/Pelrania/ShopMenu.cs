/*
 * Builds and drives a vertical menu of up to five select buttons for a shop screen, each button
 * paired with a text label. Construction registers the button and message controls with the UI
 * manager and caches them per slot. SetupShopInfo or SetupBazaarFilterInfo then fills each slot's
 * label and its synthesis type, slot index, state or item ID, and sets how many slots are in use.
 * Update, run each frame, reapplies visibility, input, layout and colour to every cached control,
 * and restarts a label only when its text or canvas size has changed. Callers poll IsButtonDecide
 * and the getters to learn what was chosen. After PreDestroy unregisters the controls and drops
 * the slot array, public methods skip all per-slot work and the getters return fallbacks.
 */
using System ;
using System.Collections.Generic ;
using UnityEngine ;


namespace Pelrania {
public class ShopMenu : ShopPartsBase {

	/// <summary>
	/// Values double as indices into btnInfoes_, g_infoList and g_msgInfoList. NUM (5) is the slot
	/// count and is not itself a valid slot.
	/// </summary>
	public enum BTN_ID : int {
		SELECT_00 = 0 ,
		SELECT_01 ,
		SELECT_02 ,
		SELECT_03 ,
		SELECT_04 ,

		NUM ,
	} ;

	/// <summary>
	/// Each button and its label share x and y and differ only by these two z depths.
	/// </summary>
	private const float BTN_POS_Z = -10.27f ;
	private const float MSG_POS_Z = -10.29f ;

	/// <summary>
	/// Margin in reference pixels on each side of a label inside its button, scaled by resolution
	/// ratio and DPI in GetMessageSuitableDispSize.
	/// </summary>
	private const float BTN_INSIDE_MARGIN_X = 32.0f ;
	/// <summary>
	/// Fraction of canvas width given to every button, e.g. a 1080-wide canvas at ratio 1 gives
	/// 756.
	/// </summary>
	private const float BTN_DISP_RATIO_X = 0.7f ;
	/// <summary>
	/// Preferred button height before DPI scaling and before the per-count cap in
	/// GetButtonSuitableDispSize.
	/// </summary>
	private const float BTN_DISP_SIZE_Y = 64.0f ;

	/// <summary>
	/// Labels are laid out on a canvas of this fixed height and then scaled by displayed height
	/// divided by this value.
	/// </summary>
	private const float MSG_RES_SIZE_Y = 64.0f ;

	/// <summary>ボタン情報のデータ構造</summary>
	private struct BtnInfo {
		/// <summary>
		/// Per-slot visibility, ANDed with the menu-wide isDisp_ and, in SetupButtonDisp, with the
		/// slot-in-use test.
		/// </summary>
		public bool isDisp ;
		/// <summary>
		/// ANDed with the menu-wide isOperate_ to decide whether the button accepts input.
		/// </summary>
		public bool isOperate ;
		/// <summary>
		/// When true, the label uses the highlighted colour just as if the button had focus.
		/// </summary>
		public bool isPress ;
		public UIWindowButtonCtrl btnCtrl ;
		public UIMessageCtrl msgCtrl ;
		public SynthesisType synthType ; // ButtonIDからも取得できるが参照性向上の為データとして持つ。(BtnInfo[] の インデックスと BTN_ID が 一致するのは前提なので同じ)
		/// <summary>
		/// 1-based as built by SetupShopInfo, so the constructor's 0 never matches a listed entry
		/// and the first setup always writes the slot.
		/// </summary>
		public int synthSlotIndex ;
		public SynthesisState synthState ;
		/// <summary>
		/// Set only by SetupBazaarFilterInfo.
		/// </summary>
		public string itemID ;
		/// <summary>
		/// text is the wanted label, msgText the label last passed to StartMessage, and
		/// msgCanvasSize the canvas size used then; SetupButtonDisp compares them to decide when to
		/// restart the message.
		/// </summary>
		public string text ;
		public string msgText ;
		public Vector2 msgCanvasSize ;

		/// <summary>コンストラクタ</summary>
		public BtnInfo( bool _isDisp , bool _isOperate , bool _isPress ) {
			this.isDisp = _isDisp ;
			this.isOperate = _isOperate ;
			this.isPress = _isPress ;
			this.btnCtrl = null ;
			this.msgCtrl = null ;
			this.synthType = SynthesisType.Alchemy ;
			this.synthSlotIndex = 0 ;
			this.synthState = SynthesisState.None ;
			this.itemID = null ;
			this.text = null ;
			this.msgText = null ;
			this.msgCanvasSize = Vector2.zero ;
		}
	}

	/// <summary>UIウィンドウボタンのビルド情報リスト</summary>
	private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[] {
		new UIWindowButtonBuildInfo( "WinSMSel00" , Vector3.zero , Vector2.zero , GameConst.CommonAffirmativeButtonUvs , true , 0 , 1 , 2 , "common/button_01" , string.Empty ) ,
		new UIWindowButtonBuildInfo( "WinSMSel01" , Vector3.zero , Vector2.zero , GameConst.CommonAffirmativeButtonUvs , true , 0 , 1 , 2 , "common/button_01" , "WinSMSel00" ) ,
		new UIWindowButtonBuildInfo( "WinSMSel02" , Vector3.zero , Vector2.zero , GameConst.CommonAffirmativeButtonUvs , true , 0 , 1 , 2 , "common/button_01" , "WinSMSel00" ) ,
		new UIWindowButtonBuildInfo( "WinSMSel03" , Vector3.zero , Vector2.zero , GameConst.CommonAffirmativeButtonUvs , true , 0 , 1 , 2 , "common/button_01" , "WinSMSel00" ) ,
		new UIWindowButtonBuildInfo( "WinSMSel04" , Vector3.zero , Vector2.zero , GameConst.CommonAffirmativeButtonUvs , true , 0 , 1 , 2 , "common/button_01" , "WinSMSel00" ) ,
	} ;

	/// <summary>UIメッセージのビルド情報リスト</summary>
	private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] {
		new UIMessageBuildInfo( "MsgSMSel00" , Vector3.zero , Vector2.zero , string.Empty ) ,
		new UIMessageBuildInfo( "MsgSMSel01" , Vector3.zero , Vector2.zero , string.Empty ) ,
		new UIMessageBuildInfo( "MsgSMSel02" , Vector3.zero , Vector2.zero , string.Empty ) ,
		new UIMessageBuildInfo( "MsgSMSel03" , Vector3.zero , Vector2.zero , string.Empty ) ,
		new UIMessageBuildInfo( "MsgSMSel04" , Vector3.zero , Vector2.zero , string.Empty ) ,
	} ;

	
	/// <summary>
	/// Number of slots in use. Slots at or above it are hidden, and it sets both the vertical
	/// spacing and the height cap of every button.
	/// </summary>
	private int buttonNum_ ;
	/// <summary>
	/// One entry per BTN_ID. It becomes null in Term, which every public method checks before
	/// touching slots.
	/// </summary>
	private BtnInfo[] btnInfoes_ = default( BtnInfo[] ) ;


	/// <summary>コンストラクタ</summary>
	public ShopMenu() {
		// Controls are registered at construction, so no separate setup call is needed before
		// Update.
		this.Init() ;
	}

	/// <summary>強制破棄の前処理</summary>
	public void PreDestroy() {
		this.Term() ;
	}

	/// <summary>更新の前処理</summary>
	public void Update() {
		// Must run every frame because it reasserts all control state. It also resets decided
		// buttons, so IsButtonDecide has to be polled before Update within a frame.
		this.SetupButtonDisp() ;
	}


	/// <summary>UIの有効無効の設定</summary>
	/// <param name="isUIEnable">有効フラグ</param>
	public void SetUIEnable( bool isUIEnable ) {
		if( this.btnInfoes_ != null ) {
			for( int index = 0 ; index < (int)BTN_ID.NUM ; index ++ ) {
				UIWindowButtonCtrl btnCtrl = this.btnInfoes_[index].btnCtrl ;
				if( btnCtrl != null ) {
					btnCtrl.SetEnable( isUIEnable ) ;
				}
				UIMessageCtrl msgCtrl = this.btnInfoes_[index].msgCtrl ;
				if( msgCtrl != null ) {
					msgCtrl.SetEnable( isUIEnable ) ;
				}
			}
		}
	}

	/// <summary>表示状態を設定</summary>
	public override void SetDisp( bool isDisp ){
		// Defaults to a non-immediate change.
		this.SetDisp( isDisp , false );
	}

	/// <summary>表示状態を設定</summary>
	/// <param name="isDisp">表示フラグ</param>
	/// <param name="isImmediately">機能を即時反映するかどうか</param>
	public override void SetDisp( bool isDisp , bool isImmediately ){
		this.isDisp_ = isDisp ;
		if( this.btnInfoes_ != null ) {
			for( int index = 0 ; index < (int)BTN_ID.NUM ; index ++ ) {
				UIWindowButtonCtrl btnCtrl = this.btnInfoes_[index].btnCtrl ;
				if( btnCtrl != null ) {
					// Only the menu and slot flags are used here; slots at or above buttonNum_ are
					// hidden again on the next Update.
					btnCtrl.SetDisp( ( this.isDisp_ && this.btnInfoes_[index].isDisp ) , isImmediately ) ;
				}
				UIMessageCtrl msgCtrl = this.btnInfoes_[index].msgCtrl ;
				if( msgCtrl != null ) {
					msgCtrl.SetDisp( ( this.isDisp_ && this.btnInfoes_[index].isDisp ) , isImmediately ) ;
				}
			}
		}
	}

	/// <summary>選択ボタンが操作中かどうか</summary>
	/// <returns>選択ボタンが操作中ならば真</returns>
	public bool IsOperating() {
		if( this.btnInfoes_ != null ) {
			for( int index = 0 ; index < (int)BTN_ID.NUM ; index ++ ) {
				UIWindowButtonCtrl btnCtrl = this.btnInfoes_[index].btnCtrl ;
				if( btnCtrl != null ) {
					// Returns as soon as any one button reports it is operating.
					if( btnCtrl.IsOperating() ) {
						return true ;
					}
				}
			}
		}
		return false ;
	}

	/// <summary>全ボタンを初期位置に戻す</summary>
	public void ResetAllButton() {
		if( this.btnInfoes_ != null ) {
			for( int index = 0 ; index < (int)BTN_ID.NUM ; index ++ ) {
				UIWindowButtonCtrl btnCtrl = this.btnInfoes_[index].btnCtrl ;
				if( btnCtrl != null ) {
					btnCtrl.Reset() ;
				}
			}
		}
	}


	/// <summary>ボタンの表示状態を設定</summary>
	/// <param name="id">ボタンID</param>
	/// <param name="isDisp">表示フラグ</param>
	public void SetButtonDisp( BTN_ID id , bool isDisp ) {
		if( this.btnInfoes_ != null ) {
			// The flag is only stored; SetupButtonDisp applies it on the next Update.
			this.btnInfoes_[(int)id].isDisp = isDisp ;
		}
	}

	/// <summary>ボタンの操作状態を設定</summary>
	/// <param name="id">ボタンID</param>
	/// <param name="isOperate">操作フラグ</param>
	public void SetButtonOperate( BTN_ID id , bool isOperate ) {
		if( this.btnInfoes_ != null ) {
			// Stored only; the next Update passes it to SetInput together with isOperate_.
			this.btnInfoes_[(int)id].isOperate = isOperate ;
		}
	}

	/// <summary>ボタンが決定状態かどうか</summary>
	/// <param name="id">ボタンID</param>
	/// <returns>決定状態ならば真</returns>
	public bool IsButtonDecide( BTN_ID id ) {
		if( this.btnInfoes_ != null ) {
			// id must be SELECT_00 to SELECT_04, since it indexes the five-element array directly.
			UIWindowButtonCtrl btnCtrl = this.btnInfoes_[(int)id].btnCtrl ;
			if( btnCtrl != null ) {
				return btnCtrl.IsDecide() ;
			}
		}
		return false ;
	}

	/// <summary>ボタンの合成タイプを取得</summary>
	/// <param name="id">ボタンID</param>
	/// <returns>ボタンの合成タイプ</returns>
	public SynthesisType GetButtonSynthesisType( BTN_ID id ) {
		if( this.btnInfoes_ != null ) {
			// Holds whatever the last SetupShopInfo stored. The goods shop and bazaar setups leave
			// these synthesis fields untouched.
			return this.btnInfoes_[(int)id].synthType ;
		}
		return SynthesisType.Alchemy ; // 仮初期値として、錬金を返す
	}

	/// <summary>ボタンの合成スロットインデックスを取得</summary>
	/// <param name="id">ボタンID</param>
	/// <returns>ボタンの合成スロットインデックス</returns>
	public int GetButtonSynthesisSlotIndex( BTN_ID id ) {
		if( this.btnInfoes_ != null ) {
			return this.btnInfoes_[(int)id].synthSlotIndex ;
		}
		return 1 ; // 仮初期値として、ボタンごとに一緒にしてる値を返す
	}

	/// <summary>ボタンの合成スロット状態を取得</summary>
	/// <param name="id">ボタンID</param>
	/// <returns>ボタンの合成スロット状態</returns>
	public SynthesisState GetButtonSynthesisState( BTN_ID id ) {
		if( this.btnInfoes_ != null ) {
			return this.btnInfoes_[(int)id].synthState ;
		}
		return SynthesisState.None ; // 仮初期値として、ボタンなしを返す
	}

	/// <summary>ボタンのアイテムIDを取得</summary>
	/// <param name="id">ボタンID</param>
	/// <returns>ボタンのアイテムID</returns>
	public string GetButtonItemID( BTN_ID id ) {
		if( this.btnInfoes_ != null ) {
			return this.btnInfoes_[(int)id].itemID ;
		}
		return null ;
	}


	/// <summary>ショップ表示準備</summary>
	/// <param name="townType">街の種別</param>
	/// <param name="spotType">施設の種別</param>
	public void SetupShopInfo( TownType townType , SpotType spotType ) {
		// Goods shop and bazaar use a fixed two-button layout and return early. Every other spot
		// type goes through the synthesis list below.
		if( spotType == SpotType.GoodsShop ) {
			this.SetupGoodsShopInfo( townType , spotType ) ;
			return ;
		}
		else if( spotType == SpotType.Bazaar ) {
			this.SetupBazaarInfo( townType , spotType ) ;
			return ;
		}

		// どの合成を表示するかのリストを作成
		List<KeyValuePair<SynthesisType,int>> targetSynthesisList ;
		{
			targetSynthesisList = new List<KeyValuePair<SynthesisType,int>>() ;
			solritor.Debug.Assert( targetSynthesisList != null ) ;

			TownDataHelper.TownInfo townInfo ;
			townInfo = TownDataHelper.SearchTownInfoByTownType( townType ) ;

			// Each pair is (synthesis type, 1-based slot index). Spot types other than Alchemist
			// and Blacksmith leave the list empty, so buttonNum_ becomes 0 and Update hides every
			// slot.
			switch( spotType ) {
			case SpotType.Alchemist :
				// For example, alchemySlotNum 3 gives (Alchemy,1), (Alchemy,2), (Alchemy,3).
				for( int indexCnt = 0 ; indexCnt < townInfo.alchemySlotNum ; indexCnt ++ ) {
					targetSynthesisList.Add( new KeyValuePair<SynthesisType,int>( SynthesisType.Alchemy , (1 + indexCnt) ) ) ;
				}
				break ;

			case SpotType.Blacksmith :
				// Four fixed entries. Polish is added as a fifth only when both conditions below
				// hold, which exactly fills the five slots.
				targetSynthesisList.Add( new KeyValuePair<SynthesisType,int>( SynthesisType.Synthesis , 1 ) ) ;
				targetSynthesisList.Add( new KeyValuePair<SynthesisType,int>( SynthesisType.Strengthen , 1 ) ) ;
				targetSynthesisList.Add( new KeyValuePair<SynthesisType,int>( SynthesisType.Downgrade , 1 ) ) ;
				targetSynthesisList.Add( new KeyValuePair<SynthesisType,int>( SynthesisType.Fusion , 1 ) ) ;
				if( TownDataHelper.TownList.Contains( "town_Hojhogg" ) == true ) {
					// ホジョッグの街以降から、強化調整出来る
					if( townType == TownType.Darban || townType == TownType.Hojhogg ) {
						targetSynthesisList.Add( new KeyValuePair<SynthesisType,int>( SynthesisType.Polish , 1 ) ) ;
					}
				}
				break ;
			}
		}

		// Clamps to the slot count, e.g. an alchemySlotNum of 7 gives 5 and the last two entries
		// get no button.
		this.buttonNum_ = Mathf.Min( targetSynthesisList.Count , (int)BTN_ID.NUM ) ;

		string shopID ;
		shopID = ShopDataHelper.GetShopID( townType , spotType ) ;
		// buttonNum_ is already updated even when this block is skipped (no shop ID or menu
		// hidden), so the layout changes while labels keep their old values.
		if( this.btnInfoes_ != null &&
			shopID != null &&
			this.isDisp_ ) {
			for( int index = 0 ; index < this.buttonNum_ ; index ++ ) {
				// このループ内に来ない場合があるが、それは btnInfoes_ のほうに空きがあるのに対して targetSynthesisList のほうに空きがない時
				// その場合は、残りのボタンを非表示にして処理する必要があるが、結果的にここの処理のあとに btnInfoes_ の表示設定を行い btnInfoes_ が空いている
				// ボタンについては非表示になるため明示的な非表示処理はない
				SynthesisType valueSynthesisType = targetSynthesisList[index].Key ;
				int valueSlotIndex = targetSynthesisList[index].Value ;
				// The state is queried on every call, so a label switches as soon as its slot
				// moves to Processing or Processed.
				SynthesisState valueSynthesisState = ShopDataHelper.GetShopSlotSynthesisState( townType , spotType , valueSynthesisType , valueSlotIndex ) ;
				if( valueSynthesisType != this.btnInfoes_[index].synthType ||
					valueSlotIndex != this.btnInfoes_[index].synthSlotIndex ||
					valueSynthesisState != this.btnInfoes_[index].synthState ) {
					// 情報に違いがあった場合のみボタンにその情報を適用(このチェックがないと毎フレーム適用してしまう)
					string keyName = null ;
					string btnTextBody = string.Empty ;
					// For every type the state picks one of three text keys: Processing,
					// Processed, or the plain key for any other state.
					switch( valueSynthesisType ) {
					case SynthesisType.Alchemy :
						if( valueSynthesisState == SynthesisState.Processing ) {
							keyName = "MES_Blacksmith_Menu_Alchemy_Processing" ;
						}
						else if( valueSynthesisState == SynthesisState.Processed ) {
							keyName = "MES_Blacksmith_Menu_Alchemy_Processed" ;
						}
						else {
							keyName = "MES_Blacksmith_Menu_Alchemy" ;
						}
						break ;
					case SynthesisType.Synthesis :
						if( valueSynthesisState == SynthesisState.Processing ) {
							keyName = "MES_Blacksmith_Menu_Make_Processing" ;
						}
						else if( valueSynthesisState == SynthesisState.Processed ) {
							keyName = "MES_Blacksmith_Menu_Make_Processed" ;
						}
						else {
							keyName = "MES_Blacksmith_Menu_Make" ;
						}
						break ;
					case SynthesisType.Strengthen :
						if( valueSynthesisState == SynthesisState.Processing ) {
							keyName = "MES_Blacksmith_Menu_Enhance_Processing" ;
						}
						else if( valueSynthesisState == SynthesisState.Processed ) {
							keyName = "MES_Blacksmith_Menu_Enhance_Processed" ;
						}
						else {
							keyName = "MES_Blacksmith_Menu_Enhance" ;
						}
						break ;
					case SynthesisType.Downgrade :
						if( valueSynthesisState == SynthesisState.Processing ) {
							keyName = "MES_Blacksmith_Menu_Decline_Processing" ;
						}
						else if( valueSynthesisState == SynthesisState.Processed ) {
							keyName = "MES_Blacksmith_Menu_Decline_Processed" ;
						}
						else {
							keyName = "MES_Blacksmith_Menu_Decline" ;
						}
						break ;
					case SynthesisType.Fusion :
						if( valueSynthesisState == SynthesisState.Processing ) {
							keyName = "MES_Blacksmith_Menu_Synthesize_Processing" ;
						}
						else if( valueSynthesisState == SynthesisState.Processed ) {
							keyName = "MES_Blacksmith_Menu_Synthesize_Processed" ;
						}
						else {
							keyName = "MES_Blacksmith_Menu_Synthesize" ;
						}
						break ;
					case SynthesisType.Polish :
						if( valueSynthesisState == SynthesisState.Processing ) {
							keyName = "MES_Blacksmith_Menu_Polish_Processing" ;
						}
						else if( valueSynthesisState == SynthesisState.Processed ) {
							keyName = "MES_Blacksmith_Menu_Polish_Processed" ;
						}
						else {
							keyName = "MES_Blacksmith_Menu_Polish" ;
						}
						break ;
					}

					// keyName stays null only for a type missing from the switch, which leaves the
					// label empty.
					if( keyName != null ) {
						btnTextBody = TextMng.GetTextObj( keyName ).GetDispText() ;
					}

					this.btnInfoes_[index].synthType = valueSynthesisType ;
					this.btnInfoes_[index].synthSlotIndex = valueSlotIndex ;
					this.btnInfoes_[index].synthState = valueSynthesisState ;
					// Only the stored text changes here. SetupButtonDisp sees that text differs
					// from msgText and restarts the message.
					this.btnInfoes_[index].text = btnTextBody ;
				}
			}
		}
	}

	private void SetupGoodsShopInfo( TownType townType , SpotType spotType ) {
		if( this.btnInfoes_ == null ) {
			return ;
		}

		// Slot 0 is Buy and slot 1 is Sell. Slots 2–4 are hidden through buttonNum_, and the
		// synthesis fields are not touched.
		this.buttonNum_ = 2 ;

		for( int index = 0 ; index < this.buttonNum_ ; index ++ ) {
			string keyName = null ;
			string btnTextBody = string.Empty ;
			if( index == 0 ) {
				keyName = "MES_GoodsShop_Menu_Buy" ;
			}
			else {
				keyName = "MES_GoodsShop_Menu_Sell" ;
			}

			if( keyName != null ) {
				btnTextBody = TextMng.GetTextObj( keyName ).GetDispText() ;
			}

			this.btnInfoes_[index].text = btnTextBody ;
		}
	}

	private void SetupBazaarInfo( TownType townType , SpotType spotType ) {
		if( this.btnInfoes_ == null ) {
			return ;
		}

		// Slot 0 is Bid and slot 1 is Offer, with the remaining slots hidden through buttonNum_.
		this.buttonNum_ = 2 ;

		for( int index = 0 ; index < this.buttonNum_ ; index ++ ) {
			string keyName = null ;
			string btnTextBody = string.Empty ;
			if( index == 0 ) {
				keyName = "MES_Bazaar_Menu_Bid" ;
			}
			else {
				keyName = "MES_Bazaar_Menu_Offer" ;
			}

			if( keyName != null ) {
				btnTextBody = TextMng.GetTextObj( keyName ).GetDispText() ;
			}

			this.btnInfoes_[index].text = btnTextBody ;
		}
	}

	/// <summary>
	/// Fills all five slots with item category filters and stores a category name in itemID, which
	/// GetButtonItemID hands back for the chosen slot.
	/// </summary>
	public void SetupBazaarFilterInfo( TownType townType , SpotType spotType ) {
		if( this.btnInfoes_ == null ) {
			return ;
		}

		this.buttonNum_ = 5 ;

		for( int index = 0 ; index < this.buttonNum_ ; index ++ ) {
			string keyNameText = null ;
			string keyNameItem = null ;
			string btnTextBody = string.Empty ;
			if( index == 0 ) {
				keyNameText = "MES_ItemSubCategory_Weapon" ;
				keyNameItem = "Weapon" ;
			}
			else if( index == 1 ) {
				keyNameText = "MES_ItemSubCategory_Shield" ;
				keyNameItem = "Shield" ;
			}
			else if( index == 2 ) {
				keyNameText = "MES_ItemSubCategory_Armor" ;
				keyNameItem = "Armor" ;
			}
			else if( index == 3 ) {
				keyNameText = "MES_ItemCategory_Consumable" ;
				keyNameItem = "Consumable" ;
			}
			else {
				keyNameText = "MES_ItemCategory_Ingredient" ;
				keyNameItem = "Ingredient" ;
			}

			if( keyNameText != null ) {
				btnTextBody = TextMng.GetTextObj( keyNameText ).GetDispText() ;
			}

			this.btnInfoes_[index].itemID = keyNameItem ;
			this.btnInfoes_[index].text = btnTextBody ;
		}
	}

	/// <summary>初期化</summary>
	private void Init() {
		// Starts hidden but operable; nothing shows until SetDisp(true).
		this.isDisp_ = false ;
		this.isOperate_ = true ;

		this.buttonNum_ = (int)BTN_ID.NUM ;
		this.btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM] ;
		for( int index = 0 ; index < (int)BTN_ID.NUM ; index ++ ) {
			this.btnInfoes_[index] = new BtnInfo( true , true , false ) ;
		}

		// Registration must come before the name lookups, which find controls by the names just
		// added. A slot whose lookup fails keeps a null control and is skipped by every loop.
		UIMng.GetInstance().AddWindowButtonList( g_infoList ) ;
		for( int index = 0 ; index < (int)BTN_ID.NUM ; index ++ ) {
			UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( g_infoList[index].name_ ) ;
			if( btnCtrl != null ) {
				this.btnInfoes_[index].btnCtrl = btnCtrl ;
			}
		}

		UIMng.GetInstance().AddMessageList( g_msgInfoList ) ;
		for( int index = 0 ; index < (int)BTN_ID.NUM ; index ++ ) {
			UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( g_msgInfoList[index].name_ ) ;
			if( msgCtrl != null ) {
				this.btnInfoes_[index].msgCtrl = msgCtrl ;
			}
			// Both text and msgText start empty, so no message is started until a label is
			// assigned.
			this.btnInfoes_[index].text = string.Empty ;
			this.btnInfoes_[index].msgText = string.Empty ;
		}
	}

	/// <summary>終了処理</summary>
	private void Term() {
		// Unregisters both control lists. Nulling the array then turns every later public call
		// into a no-op or a fallback return.
		UIMng.GetInstance().DeleteMessageList( g_msgInfoList ) ;
		UIMng.GetInstance().DeleteWindowButtonList( g_infoList ) ;

		if( this.btnInfoes_ != null ) {
			this.btnInfoes_ = null ;
		}
	}

	/// <summary>ボタン表示の設定</summary>
	private void SetupButtonDisp() {
		if( this.btnInfoes_ == null ) {
			return ;
		}

		for( int index = 0 ; index < (int)BTN_ID.NUM ; index ++ ) {
			UIWindowButtonCtrl btnCtrl = this.btnInfoes_[index].btnCtrl ;
			UIMessageCtrl msgCtrl = this.btnInfoes_[index].msgCtrl ;
			// Both controls are required; a slot missing either one is left untouched.
			if( btnCtrl == null || msgCtrl == null ) {
				continue ;
			}

			// The index < buttonNum_ test hides unused slots, e.g. slots 2–4 after a goods shop
			// setup.
			bool isDisp = ( this.isDisp_ && this.btnInfoes_[index].isDisp && ( index >= 0 && index < this.buttonNum_ ) ) ;
			bool isActive = ( ( UIMng.GetInstance().GetFocusControl() == btnCtrl ) || this.btnInfoes_[index].isPress ) ;

			// SetEnable(true) is applied here every frame, so a SetUIEnable(false) lasts only
			// until the next Update. Input follows the menu flag set by SetOperate and the slot
			// flag set by SetButtonOperate.
			bool isOperate = ( this.isOperate_ && this.btnInfoes_[index].isOperate ) ;
			btnCtrl.SetEnable( true ) ;
			btnCtrl.SetDisp( isDisp ) ;
			btnCtrl.SetInput( isOperate ) ;
			Vector3 btnPos = this.GetButtonSuitableDispPos( (BTN_ID)index ) ;
			Vector2 btnSize = this.GetButtonSuitableDispSize( (BTN_ID)index ) ;
			btnCtrl.SetPos( btnPos ) ;
			btnCtrl.SetSize( btnSize ) ;

			// A decided state lasts only until this point, so the next decision needs a fresh
			// press.
			if( btnCtrl.IsDecide() ) {
				btnCtrl.Reset() ;
			}

			Vector3 msgPos = this.GetMessageSuitableDispPos( (BTN_ID)index ) ;
			Vector2 msgSize = this.GetMessageSuitableDispSize( (BTN_ID)index ) ;
			// For example, a message size of (692, 32) gives zoom 0.5 and a canvas of (1384, 64),
			// so text is always laid out at a height of 64.
			float zoomFactor = msgSize.y / MSG_RES_SIZE_Y ;
			Vector2 msgCvsSize = msgSize / zoomFactor ;

			msgCtrl.SetEnable( true ) ;
			msgCtrl.SetDisp( isDisp ) ;
			msgCtrl.SetPos( msgPos ) ;
			msgCtrl.SetScale( new Vector3( zoomFactor , zoomFactor , 1.0f ) ) ;
			msgCtrl.SetColor( isActive ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR ) ;

			// The message restarts only when the label or the canvas size changed, which avoids
			// restarting it every frame.
			if( this.btnInfoes_[index].text != this.btnInfoes_[index].msgText || msgCvsSize != this.btnInfoes_[index].msgCanvasSize ) {
				solritor.Font fontObj = msgCtrl.GetMessage().GetFont() ;
				string fixedMsgText = this.btnInfoes_[index].text ;
				// Measures the full label so it can be shortened against the canvas width computed
				// above.
				Vector2 strDrawSize = fontObj.GetStringDrawSize( fixedMsgText ) ;
				// ボタン文字テキストが枠を突き破らないように、サイズ、「…」の入った文字列を取得しUIコントロールに設定
				fixedMsgText = TimelineDataHelper.GetSizeReducedString( fixedMsgText , strDrawSize.x , msgCvsSize.x ) ;

				msgCtrl.StartMessage( fixedMsgText ) ;
				// Records the raw text, not the shortened one, so the comparison with text stays
				// stable on later frames.
				this.btnInfoes_[index].msgText = this.btnInfoes_[index].text ;
				this.btnInfoes_[index].msgCanvasSize = msgCvsSize ;
			}
		}
	}

	/// <summary>ボタンの好適な表示位置を取得</summary>
	/// <param name="id">ボタンID</param>
	/// <returns>ボタンの好適な表示位置</returns>
	private Vector3 GetButtonSuitableDispPos( BTN_ID id ) {
		// The usable span runs from below the navigation bar and banner down to above the tab bar.
		Vector2 hnaviSize = HomeNaviBar.GetSuitableDispSize() ;
		Vector2 htabSize = HomeTab.GetSuitableDispSize() ;

		Vector2 banrSize = ShopBanner.GetSuitableDispSize() ;
		Vector3 dispPos ;
		Vector2 cvsResol = GameConst.GetResolution() ;
		float baseResol = GameConst.GetResolutionRatio() ;

		float topPos = cvsResol.y * 0.5f / baseResol - ( hnaviSize.y + banrSize.y ) ;
		float bottomPos = cvsResol.y * -0.5f / baseResol + htabSize.y ;

		dispPos.x = 0.0f ;
		// Spaces the buttons evenly inside the span, with slot 0 nearest topPos. For example,
		// topPos 400, bottomPos -400 and buttonNum_ 2 give y ≈ 133.3 for slot 0 and ≈ -133.3 for
		// slot 1.
		dispPos.y = topPos + ( bottomPos - topPos ) * ( 1 + (int)id ) / ( 1 + this.buttonNum_ ) ;
		dispPos.z = BTN_POS_Z ;

		return dispPos ;
	}

	/// <summary>ボタンの好適な表示大きさを取得</summary>
	/// <param name="id">ボタンID</param>
	/// <returns>ボタンの好適な表示大きさ</returns>
	private Vector2 GetButtonSuitableDispSize( BTN_ID id ) {
		Vector2 dispSize ;
		Vector2 cvsResol = GameConst.GetResolution() ;
		float baseResol = GameConst.GetResolutionRatio() ;
		float dpiRatio = GameConst.GetDpiRatio() ;
		// 画面から最大ボタン数を導き出して、できるだけボタンを大きくなるようにしている(画面サイズ、最大ボタン数)
		dispSize.x = cvsResol.x * BTN_DISP_RATIO_X / baseResol ;
		dispSize.y = BTN_DISP_SIZE_Y / baseResol * dpiRatio ;

		Vector2 hnaviSize = HomeNaviBar.GetSuitableDispSize() ;
		Vector2 htabSize = HomeTab.GetSuitableDispSize() ;
		// The height cap uses a span that excludes the banner, unlike the position span.
		float topPos = cvsResol.y * 0.5f / baseResol - hnaviSize.y ;
		float bottomPos = cvsResol.y * -0.5f / baseResol + htabSize.y ;

		// Divides the span into buttonNum_ + 2 parts, e.g. 800 / 7 ≈ 114.3 for five buttons. A
		// preferred height of 128 would be cut to 114.3, while 64 is kept.
		float baseHeightSize = Mathf.Abs( bottomPos - topPos ) / ( 2.0f + this.buttonNum_ ) ;
		if( dispSize.y > baseHeightSize ) {
			dispSize.y = baseHeightSize ;
		}
		return dispSize ;
	}

	/// <summary>ボタンのメッセージの好適な表示位置を取得</summary>
	/// <param name="id">ボタンID</param>
	/// <returns>ボタンのメッセージの好適な表示位置</returns>
	private Vector3 GetMessageSuitableDispPos( BTN_ID id ) {
		Vector3 dispPos ;
		{
			Vector3 btnPos = this.GetButtonSuitableDispPos( id ) ;
			dispPos.x = btnPos.x ;
			dispPos.y = btnPos.y ;
			// The label is centred on its button and differs only in depth.
			dispPos.z = MSG_POS_Z ;
		}
		return dispPos ;
	}

	/// <summary>ボタンのメッセージの好適な表示大きさを取得</summary>
	/// <param name="id">ボタンID</param>
	/// <returns>ボタンのメッセージの好適な表示大きさ</returns>
	private Vector2 GetMessageSuitableDispSize( BTN_ID id ) {
		Vector2 dispSize ;
		{
			Vector2 btnSize = this.GetButtonSuitableDispSize( id ) ;
			float baseResol = GameConst.GetResolutionRatio() ;
			float dpiRatio = GameConst.GetDpiRatio() ;
			// 左右のマージン(BTN_INSIDE_MARGIN_X)を除いた幅を、文字が最大幅を占める様に計算
			dispSize.x = btnSize.x - BTN_INSIDE_MARGIN_X * 2.0f / baseResol * dpiRatio ;
			dispSize.y = btnSize.y ;
		}
		return dispSize ;
	}

};
}
