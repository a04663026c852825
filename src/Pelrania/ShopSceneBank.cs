/*
 * Runs the bank screen, where the player buys gold through the billing service. ProcStart loads
 * the common town asset bundle and sets the Bank_Prepare step. ProcMain then moves one step per
 * frame: from prepare to the gold list, to a confirm dialog, to the purchase, and back to the
 * list. SetupStep builds the UI for each step. All of them share step_, subStep_, selectItemID_,
 * stockList_ and dlgWin_. The back button either leaves the scene or cancels the dialog.
 */
using UnityEngine;


namespace Pelrania
{
public class ShopSceneBank : ShopSceneBase
{
	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public ShopSceneBank()
	{
	}

	/// <summary>
	/// 開始処理.
	/// </summary>
	protected override void ProcStart()
	{
		shopID_ = ShopDataHelper.GetShopID( townType_, spotType_ );

		ChangeStep( ShopSceneBase.Step.Bank_Prepare );
		
		FadeMng.GetInstance().SetFadeRatio( -1.0f );
		
		// The state stays WaitLoad until the bundle's callback switches it to Load, so loading
		// goes on only once the common town bundle is in memory.
		ChangeState( State.WaitLoad );
		
		DataLoader.LoadAssetBundleIntoMemory( "town_Common", () => {
			ChangeState( State.Load );
		});
	}

	/// <summary>
	/// メイン処理.
	/// </summary>
	protected override void ProcMain()
	{
		switch( step_ )
		{
			case Step.Bank_Prepare: //!< 銀行:準備.
				scrollInfo_.Clear();
				SetupStep( Step.Bank_GoldQuantity );
				break;
			case Step.Bank_GoldQuantity: //!< 銀行:G購入数指定.
				// The decide flag is reset at once, so one selection moves the step only one time.
				// The chosen product ID is kept in selectItemID_ for the confirm dialog and the
				// purchase.
				if( stockList_.IsDecide() )
				{
					stockList_.ResetDecide();
					SoundManager.Play( "KET01", null, 0.0f );

					selectItemID_ = stockList_.GetResultItemID();
					
					SetupStep( Step.Bank_GoldBuyConfirm );
				}
				break;
			case Step.Bank_GoldBuyConfirm: //!< 銀行:G購入確認.
				if( dlgWin_.IsDialogEnd() )
				{
					// Only a YesNo dialog ended with Decide goes on to the purchase. Any other
					// ending returns to the gold list.
					if( dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo
					&&  dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide )
					{
						SetupStep( Step.Bank_GoldBuyExecute );
					} else
					{
						SetupStep( Step.Bank_GoldQuantity );
					}
				}
				break;
			case Step.Bank_GoldBuyExecute: //!< 銀行:G購入の実行.
				switch( subStep_ )
				{
					// Sub-step 0 starts the purchase only when the saved player ID is valid;
					// otherwise it jumps straight to 10. Sub-step 1 moves to 10 on the next frame,
					// and 10 returns to the gold list.
					case 0:
						// 「プレイヤーID」が有効な場合
						if( GameSave.IsPlayerIDValid() )
						{
							// 購入プロセス開始
							BillingServiceLocator.GetService().Purchase( selectItemID_ );
			
							ChangeSubStep( 1 );
						} else
						{
							ChangeSubStep( 10 );
						}
						break;
					case 1:
						ChangeSubStep( 10 );
						break;
					case 10:
						SetupStep( Step.Bank_GoldQuantity );
						break;
				}
				break;
		}
	
		// The base class processing runs each frame after the bank steps.
		base.ProcMain();
	}




	/// <summary>
	/// ボタン:戻る.
	/// </summary>
	public override void DoHomeNaviBarButtonCommand( HomeNaviBar.BTN_ID id )
	{
		// Only the back button is handled here, as in the base class; the bank takes no other button.
		if( id != HomeNaviBar.BTN_ID.RETURN )
		{
			return;
		}
			
		// On the gold list the back button leaves the scene. On the confirm dialog it cancels the
		// dialog and returns to the list.
		switch( step_ )
		{
			case Step.Bank_GoldQuantity: //!< 銀行:G購入数指定.
				ChangeState( State.Leave );
				break;
			case Step.Bank_GoldBuyConfirm: //!< 銀行:G購入確認.
				dlgWin_.CancelDialog();
				SetupStep( Step.Bank_GoldQuantity );
				break;
		}
		
		base.DoHomeNaviBarButtonCommand( id );
	}
	
	


	/// <summary>
	/// ステップ変更設定.
	/// </summary>
	protected override void SetupStep( Step step )
	{
		switch( step )
		{
			case Step.TopMenu:
				banner_.SetBannerMessageMode( ShopBanner.BannerMessageMode.None ); 
	
				// メニュー作成
				menu_.SetupShopInfo( townType_, spotType_ );
				break;
			
			case Step.Bank_Prepare: //!< 銀行:準備.
				break;
			case Step.Bank_GoldQuantity: //!< 銀行:G購入数指定.
				banner_.SetBannerMessageMode( ShopBanner.BannerMessageMode.Bank_GoldQuantity ); 
			
				stockList_.SetupMode( ShopStockList.Mode.Bank_GoldQuantity,
									  townType_, spotType_,
									  null, null, null, null, null, null,
									  1, 0, 0
									  );
				break;
			case Step.Bank_GoldBuyConfirm: //!< 銀行:G購入確認.
				StartBuyGoldConfirmDialog();
				break;
			case Step.Bank_GoldBuyExecute: //!< 銀行:G購入の実行.
				break;
		}
	
		// The bank UI is set up before the base class setup, and step_ changes only at the end.
		base.SetupStep( step );
	
		ChangeStep( step );
	}
	
	/// <summary>
	/// Gの購入の確認ダイアログ開始.
	/// </summary>
	private void StartBuyGoldConfirmDialog()
	{
		// The product name fills preset text slot 0 of the message before the dialog starts.
		// Position and look are set only after StartDialog.
		var productName = BillingServiceLocator.GetService().GetProductName( selectItemID_ );
		
		dlgWin_.SetPresetText( 0, productName );
	
		DialogWindow.DlgType dialogType = DialogWindow.DlgType.YesNo;
		string commonMes = "MES_Bank_Confirm_BuyGold";

		dlgWin_.SetFullWidth( true );
		dlgWin_.StartDialog( dialogType,
							commonMes,
							null,
							null, null,
							string.Empty,
							string.Empty,
							0,
							0,
							true,
							true
		);
		
		dlgWin_.SetPos( new Vector3(  0.0f, -400.0f, 0.0f ) );
		dlgWin_.SetTailAlign( DialogWindow.TailAlign.Bottom );
		dlgWin_.SetTailDisp( false );
		dlgWin_.SetForefront( true );
		dlgWin_.SetTransparent( false );
		dlgWin_.SetEnterType( DialogWindow.EnterType.Upward );
	}
}
}
