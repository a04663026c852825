/*
 * Shows a battle skill title as a UI message control that each instance registers under its own
 * name on construction and deletes in PreDestroy. Callers set position, size, color, equip slot
 * and equip ID through setters, then must call Update themselves. Update reapplies enable,
 * display, position, scale and color to the control every time. The text is redrawn into the font
 * buffer only when the canvas size, slot or equip ID differs from the values of the last draw.
 */
using System.Text;
using UnityEngine;
using solritor;

namespace Pelrania {
	// スキル名表示
	public class BattleSkillTitleItem : BattlePartsBase {
		private const float MSG_OFS_Z = -0.020000001f;
		public const float MSG_RES_SIZE_Y = 48.0f;
		private static Color g_msgColor = Color.black;
		private static UIMessageBuildInfo[] g_msgInfoList = {
			new UIMessageBuildInfo( "MsgBtSTI", Vector3.zero, Vector2.one, null ),
		};

		/// <summary>
		/// Shared by all instances, so each Init takes the next value and every message control
		/// gets a distinct name; with post-increment the first instance gets suffix 0.
		/// </summary>
		private static int totalIndex_ = 0;
		private string msgModifiedName_;
		private UIMessageCtrl msgCtrl_;
		private TextTagParser parser_;
		private bool isUIEnable_;

		private Vector3 baseDispPos_;
		private Vector2 baseDispSize_;
		private Color dispColor_;
		private PlayerEquipSlot equipSlot_;
		private string equipID_;

		/// <summary>
		/// Values used at the last text draw; SetupMessageDisp compares against these to skip
		/// redrawing when nothing changed.
		/// </summary>
		private Vector2 msgCanvasSize_;
		private PlayerEquipSlot msgEquipSlot_;
		private string msgEquipID_;

		public BattleSkillTitleItem( BattleSkillTitleItem shareItem )
		{
			// 初期化
			Init( shareItem );
		}

		////////////////////////////////////////////////////////////////
		// 描画物を直接破棄します（描画管理が絡んでいるものは呼び出し側で管理してＯＫ）
		public void PreDestroy()
		{
			// 終了処理
			Term();
		}
	
		////////////////////////////////////////////////////////////////
		////////////////////////////////////////////////////////////////
		// ロジック系（登録されていません。各呼び出し部分にて、個別に Update を書いて下さい。）
		public void Update()
		{
			SetupMessageDisp();
		}

		/// <summary>
		/// Applied at once, and also stored so Update reapplies it every call.
		/// </summary>
		public void SetUIEnable( bool isUIEnable )
		{
			isUIEnable_ = isUIEnable;
			if ( msgCtrl_ != null ) {
				msgCtrl_.SetEnable( isUIEnable );
			}
		}

		public override void SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}

		/// <summary>
		/// isImmediately reaches the control only here; Update later calls SetDisp without it.
		/// </summary>
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			isDisp_ = isDisp;
			if ( msgCtrl_ != null ) {
				msgCtrl_.SetDisp( isDisp_, isImmediately );
			}
		}

		////////////////////////////////////////////////////////////////
		// 初期化・終了処理系
		private void Init( BattleSkillTitleItem shareItem )
		{
			int num = totalIndex_ ++;
			isDisp_ = false;
			isUIEnable_ = true;

			// UIMessageオブジェクトの生成
			msgModifiedName_ = g_msgInfoList[ 0 ].name_ + "_" + num;
			UIMessageBuildInfo buildInfo = g_msgInfoList[ 0 ].Clone();
			buildInfo.name_ = msgModifiedName_;
			UIMng.GetInstance().AddMessage( buildInfo );
			// Found by the name just registered; if the lookup returns null, every other method
			// skips the control.
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( msgModifiedName_ );
			if ( msgCtrl_ != null ) {
				msgCtrl_.SetColor( g_msgColor );
			}
			CreateTagParser();

			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			dispColor_ = Color.white;
			equipSlot_ = PlayerEquipSlot.Body;
			equipID_ = string.Empty;

			msgCanvasSize_ = Vector2.zero;
			msgEquipSlot_ = PlayerEquipSlot.Body;
			msgEquipID_ = string.Empty;
		}

		private void Term()
		{
			DestroyTagParser();

			// Nulling after deletion keeps a second Term call from deleting the control again.
			if ( msgCtrl_ != null ) {
				UIMng.GetInstance().DeleteControl( msgCtrl_ );
				msgCtrl_ = null;
			}
		}

		public void SetDispPos( Vector3 dispPos )
		{
			baseDispPos_ = dispPos;
		}

		public void SetDispSize( Vector2 dispSize )
		{
			baseDispSize_ = dispSize;
		}

		public void SetDispColor( Color dispColor )
		{
			dispColor_ = dispColor;
		}

		public void SetEquipSlot( PlayerEquipSlot equipSlot )
		{
			equipSlot_ = equipSlot;
		}

		public void SetEquipID( string equipID )
		{
			equipID_ = equipID;
		}

		private void SetupMessageDisp()
		{
			UIMessageCtrl msgCtrl = msgCtrl_;
			if ( msgCtrl == null ) {
				return;
			}

			// Maps the resource height of 48 onto the requested height, e.g. a size of (200, 24)
			// gives a scale of 0.5; a zero height gives a zero scale.
			float resMng2PokupokuScale = baseDispSize_.y / MSG_RES_SIZE_Y;
			Vector3 dispPos = new Vector3( baseDispPos_.x, baseDispPos_.y, baseDispPos_.z + MSG_OFS_Z );
			Vector3 dispScale = new Vector3( resMng2PokupokuScale, resMng2PokupokuScale, 1.0f );
			// Only the alpha of dispColor_ is used; RGB stays the class-wide black, so
			// SetDispColor works as a fade.
			Color dispColor = new Color( g_msgColor.r, g_msgColor.g, g_msgColor.b, g_msgColor.a * dispColor_.a );
			msgCtrl.SetEnable( isUIEnable_ );
			msgCtrl.SetDisp( isDisp_ );
			msgCtrl.SetPos( dispPos );
			msgCtrl.SetScale( dispScale );
			msgCtrl.SetColor( dispColor );

			// Canvas in unscaled message units: the (200, 24) example gives (400, 48), so the
			// height is always 48 and only the width varies.
			Vector2 canvasSize = baseDispSize_ / resMng2PokupokuScale;

			// Position, scale and color changes alone never trigger a redraw.
			if ( canvasSize != msgCanvasSize_ ||
				 equipSlot_ != msgEquipSlot_ ||
				 equipID_ != msgEquipID_ )
			{
				StringBuilder sb = new StringBuilder();

				TextObj workText;
				TextObj workTextNum;
				solritor.Font font = msgCtrl.GetMessage().GetFont();

				// 描画バッファを消す
				font.ClearDraw();

				// スキル＞「？？？」
				// スキル＞回避率

				// テキストを解析して描画
				// ・<n>タグが使われているため、テキストパースがかかります

				// ※サイズの取得には描画物でないとできない
				// 描画文字幅を取得＞中央寄せに描画したい
				Vector2 size;
				PlayerDataHelper.EquipSlotInfo equipSlotInfo = PlayerDataHelper.SearchEquipSlotInfoByEquipSlot( equipSlot_ );
				EquipmentItemData equipItem = DataLoader.GetData<EquipmentItemData>( equipID_ );

				sb.Length = 0;
				workText = TextMng.GetTextObj( "MES_Battle_SkillWin_Title" );
				// Preset 0 gets the slot name and preset 1 the equipment name, which the parsed
				// title text fills in through its tags.
				workTextNum = TextMng.GetTextObj( "MES_EquipSlot_" + equipSlotInfo.msgName );
				parser_.SetPresetText( 0, workTextNum.GetDispText( 0 ) );
				workTextNum = TextMng.GetTextObj( "MES_Equip_" + equipItem.ID, TextMng.TextSetID.Game );
				parser_.SetPresetText( 1, workTextNum.GetDispText( 0 ) );
				sb.Append( parser_.ParseText( workText.GetDispText( 0 ) ) );
				string dispStr = sb.ToString();
				size = font.GetStringDrawSize( dispStr );
				// Starts at minus half the canvas width and minus half the measured text height.
				font.DrawString( dispStr, new Vector2( canvasSize.x * -0.5f, size.y * -0.5f ), true );

				// Cached only after drawing, so the next Update skips the text unless an input
				// changes.
				msgCanvasSize_ = canvasSize;
				msgEquipSlot_ = equipSlot_;
				msgEquipID_ = equipID_;
			}
		}

		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert( parser_ != null );
		}

		private void DestroyTagParser()
		{
			// The null check and reset let DestroyTagParser run more than once.
			if ( parser_ != null ) {
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
