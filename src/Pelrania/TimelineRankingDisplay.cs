/*
 * Builds and drives a ranking panel for one PlayerData: a background, two message controls holding
 * the battle league text, and a rank icon sprite, all parented under one GameObject. The
 * constructor creates everything through Init, and PreDestroy tears it down through Term. Each
 * Update first derives the panel's position and size from the header and footer bars. If operation
 * is allowed, it hit-tests touches against AtariInfo regions, then updates the background, the
 * messages and the icon, in that order. Message text is redrawn only when the player, its badge
 * list or the canvas size changes, or after Refresh. The redraw also computes the rank icon
 * position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

namespace Pelrania
{
	public class TimelineRankingDisplay : TimelinePartsBase
	{
		/// <summary>
		/// World Z of the panel; the message and icon Z values are derived from it in Update and
		/// the Setup methods.
		/// </summary>
		private const float WIN_POS_Z = -17.0f;

		/// <summary>
		/// Line pitch of both message controls; the Y of every text row below is a multiple of
		/// g_msgPitch.y, so changing it moves all rows.
		/// </summary>
		private static Vector2 g_msgPitch = new Vector2( 0.0f, 80.0f );
		private static Color g_msgColor = Color.black;

		/// <summary>
		/// Templates for the two message controls; Init clones each one and renames the clone per
		/// instance, so these entries are never registered themselves. SetupMessageDisp reads index
		/// 0 and 1 directly, so the list needs at least two entries.
		/// </summary>
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo( "MsgTRK001", Vector3.zero, Vector2.one, null ),
			new UIMessageBuildInfo( "MsgTRK002", Vector3.zero, Vector2.one, null ),
		};
		/// <summary>
		/// Canvas height the text layout is written for; dispScale maps it onto the real panel
		/// height.
		/// </summary>
		private const float MSG_RES_SIZE_Y = 768.0f;
		private const float MSG_DISP_MARGIN_RATIO_X = 0.15f;
		/// <summary>
		/// Used both as the left margin of the label column, at msgSize.x * (0.3 - 0.5) = -0.2 *
		/// msgSize.x, and as the width limit of value strings.
		/// </summary>
		private const float MSG_DISP_MARGIN_RATIO_NARROW_RX = 0.3f;
		private const float MSG_DISP_OFS_RATIO_X = 0.0f;
		private const float MSG_DISP_PADD = 16.0f;

		private const float MANUAL_DISP_OFS_RATIO_X = 0.0f;
		/// <summary>
		/// Vertical offset of the reported touch position as a share of the panel height, e.g. 864
		/// * 0.05 = 43.2.
		/// </summary>
		private const float MANUAL_DISP_OFS_RATIO_Y = 0.05f;

		private const float RANK_ICON_DISP_SIZE_X = 64.0f;
		private const float RANK_ICON_DISP_SIZE_Y = 64.0f;
		private const float RANK_ICON_RES_SIZE_X = 64.0f;
		private const float RANK_ICON_RES_SIZE_Y = 64.0f;

		private const float BADGE_ICON_DISP_SIZE_X = 40.0f;
		private const float BADGE_ICON_DISP_SIZE_Y = 40.0f;
		private const float BADGE_ICON_RES_SIZE_X = 32.0f;
		private const float BADGE_ICON_RES_SIZE_Y = 32.0f;

		public enum SPR_ID
		{
			RANK,			
			NUM,			
		};

		/// <summary>
		/// Counts constructed instances across the class, so each instance gets its own message
		/// control names.
		/// </summary>
		private static int totalIndex_ = 0;

		private GameObject base_ = null;
		private TextTagParser parser_ = null;

		private PlayerData player_ = null;
		private PlayerData msgPlayer_ = null;
		private Vector2 msgCanvasSize_ = Vector2.zero;
		private List<PlayerData.Badge> msgBadges_ = null;
		private string msgModifiedName_ = null;
		private bool isMsgRefresh_ = false;

		/// <summary>
		/// Touch result for the current frame only; Update clears the ID and param before
		/// ProcOperate may set them again.
		/// </summary>
		private string manualItemID_ = null;
		private Vector3 manualPos_ = Vector3.zero;
		private System.Object manualParam_ = null;

		private TimelineRankingBg bg_ = null;
		private UIMessageCtrl[] msgCtrl_ = null;

		private Vector3 baseDispPos_ = Vector3.zero;
		private Vector2 baseDispSize_ = Vector2.zero;
		/// <summary>
		/// Set to -0.2 each Update and scaled per layer, so messages sit at Z + 0.7 * dispRangeZ_
		/// and the rank icon at Z + 0.4 * dispRangeZ_.
		/// </summary>
		private float dispRangeZ_ = 0.0f;

		private solritor.Sprite rankIcon_ = null;
		/// <summary>
		/// Computed only inside the message redraw branch, so it keeps its last value between
		/// redraws and stays zero until the first one.
		/// </summary>
		private Vector3 rankIconHeadPos_ = Vector3.zero;

		private solritor.Sprite badgeIcon_ = null;
		private Vector3 badgeIconHeadPos_ = Vector3.zero;
		private Vector2 badgeIconRegionSize_ = Vector2.zero;		

		private int row_ = 0;
		private int maxCol_ = 0;
		private List<AtariInfo> atariInfoes_ = null;
		/// <summary>
		/// A touchable rectangle centred on pos with full extent size, plus the item ID and param
		/// to report when it is hit.
		/// </summary>
		private struct AtariInfo
		{
			public Vector2 pos;
			public Vector2 size;
			public string itemID;
			public System.Object param;
		}
		//==============================================================================
		//
		//==============================================================================
		public TimelineRankingDisplay()
		{
			// All child objects are built here, so an instance is usable right after construction.
			Init();
		}

		public void PreDestroy()
		{
			// After this the message slots are null, which the loops in SetDisp and SetUIEnable
			// skip.
			Term();			
		}

		public void Update()
		{
			// 基本表示位置・表示サイズを算出.
			baseDispPos_ = GetSuitableDispPos();
			baseDispSize_ = GetSuitableDispSize();
			dispRangeZ_ = -0.2f;

			manualItemID_ = null;
			manualParam_ = null;
			if(isOperate_) {	// 操作可能なら.
				// Runs before the Setup calls so it hit-tests with this frame's baseDispSize_.
				ProcOperate();
			}

			SetupBgDisp();
			// Must come before SetupRankIconDisp because a message redraw is what updates
			// rankIconHeadPos_.
			SetupMessageDisp();
			SetupRankIconDisp();
		}

		public void SetUIEnable( bool isUIEnable )
		{
			if( bg_ != null ) {
				bg_.SetUIEnable( isUIEnable );
			}
			
			// SetupMessageDisp calls SetEnable(true) on both controls every Update, so a false
			// passed here lasts only until the next Update.
			for( int i = 0; i < msgCtrl_.Length; ++i ) {
				if( msgCtrl_[i] != null ) {
					msgCtrl_[i].SetEnable( isUIEnable );
				}
			}
		}

		public GameObject GetGameObject()
		{
			return base_;
		}

		public override void SetDisp( bool isDisp )
		{
			// Forwards with isImmediately false.
			SetDisp( isDisp, false );
		}

		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			// The background is updated again each Update from isDisp_; the messages also get
			// isDisp_ each Update, and are hidden while player_ is null.
			isDisp_ = isDisp;

			if(bg_ != null) {
				bg_.SetDisp( isDisp_, isImmediately );
			}

			for( int i = 0; i < msgCtrl_.Length; ++i ) {
				if( msgCtrl_[i] != null ) {
					msgCtrl_[i].SetDisp( isDisp_, isImmediately );
				}
			}

			if (rankIcon_ != null) {
				rankIcon_.SetDisp(isDisp_, isImmediately);
			}
		}

		public bool IsDisp()
		{
			return isDisp_;
		}

		public bool IsOperating()
		{
			// Always reports operating, whatever isOperate_ holds.
			return true;
		}

		public void SetPlayerData( PlayerData player )
		{
			// Only stores the player; the new text appears on the next Update, whose redraw check
			// sees that player_ differs from msgPlayer_.
			player_ = player;
		}

		public PlayerData GetPlayerData()
		{
			return player_;
		}

		public void Refresh()
		{
			// Forces a redraw on the next Update even if player, badges and canvas size are
			// unchanged, e.g. after the player's values changed in place.
			isMsgRefresh_ = true;
		}

		public string GetManualItemID()
		{
			return manualItemID_;
		}
		
		public Vector3 GetManualPos()
		{
			return manualPos_;
		}
		
		public System.Object GetManualParam()
		{
			return manualParam_;
		}
		//==============================================================================
		//
		//==============================================================================
		private void Init()
		{
			// Post-increment: the first instance uses 0, the next 1, and so on.
			int totalIndex = totalIndex_++;

			player_ = null;
			msgPlayer_ = null;
			msgCanvasSize_ = Vector2.zero;
			isMsgRefresh_ = false;

			manualItemID_ = null;
			manualPos_ = Vector3.zero;
			manualParam_ = null;

			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			dispRangeZ_ = 0.0f;

			// Common parent of the background, messages and icon, so destroying it in Term takes
			// the child objects with it.
			base_ = new GameObject( "TimelineRankingDisplay" );

			// 背景生成.
			bg_ = new TimelineRankingBg();
			solritor.Debug.Assert( bg_ != null );
			if( base_ != null ) {
				bg_.SetParentGameObject( base_ );				
			}

			// メッセージ生成.
			msgCtrl_ = new UIMessageCtrl[g_msgInfoList.Length];
			for( int i = 0; i < msgCtrl_.Length; ++i ) {
				// メッセージビルド情報をコピーして生成したインスタンスに合わせて名前を変更.
				UIMessageBuildInfo msgInfo = g_msgInfoList[i].Clone();
				// For the first instance this gives the template name with "_0" appended; the
				// unique name is required because the control is fetched back by name just below.
				// The field ends up holding the last name built.
				msgModifiedName_ = g_msgInfoList[i].name_ + "_" + totalIndex;
				msgInfo.name_ = msgModifiedName_;
				UIMng.GetInstance().AddMessage( msgInfo );
				// AddMessage registers the control and SearchControlByName returns it; if the
				// lookup fails the slot stays null and the display code skips it.
				msgCtrl_[i] = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( msgModifiedName_ );
				if( msgCtrl_[i] != null ) {
					msgCtrl_[i].SetPitch( g_msgPitch );
					msgCtrl_[i].SetColor( g_msgColor );

					// ペアレント指定.
					if( base_ != null ) {
						msgCtrl_[i].SetParentGameObject( base_ );
					}
				}
			}

			// ランクアイコン生成.
			rankIcon_ = new solritor.Sprite( (int)SPR_ID.RANK );
			solritor.Debug.Assert( rankIcon_ != null );
			rankIcon_.Load( "battleleague_icon/battleleague_rank_icon.uss", string.Empty );
			rankIconHeadPos_ = Vector3.zero;
			if(base_ != null) {
				rankIcon_.SetParentGameObject( base_ );
			}

			// Created empty; entries are read by ProcOperate and cleared at the start of each
			// message redraw.
			atariInfoes_ = new List<AtariInfo>();

			// テキストタグ用パーサ生成.
			CreateTagParser();
		}

		private void Term()
		{
			// Message controls are deleted through UIMng before base_ is destroyed, and the rank
			// icon is released last.
			DestroyTagParser();

			atariInfoes_ = null;
			
			// メッセージ削除.
			for( int i = 0; i < msgCtrl_.Length; ++i ) {
				if( msgCtrl_[i] != null ) {
					UIMng.GetInstance().DeleteControl( msgCtrl_[i] );
					msgCtrl_[i] = null;
				}
			}

			// 背景削除.
			if( bg_ != null ) {
				bg_.PreDestroy();
				bg_ = null;
			}

			if(base_ != null) {
				GameObject.Destroy( base_ );
				base_ = null;
			}

			if (rankIcon_ != null) {
				rankIcon_.PreDestroy(false);
				rankIcon_ = null;
			}
		}
	

		private void ProcOperate()
		{
			// Only acts on a touch, converting the screen point into the world space the regions
			// are stored in.
			if( solritor.Pad.IsTouched() ) {
				Vector2 touchPoint = GameConst.GetWorldPosByScreenPos( solritor.Pad.GetTouchPoint() );

				for( int i = 0; i < atariInfoes_.Count; ++i ) {
					// Half-open test around the centre: a region at (0,0) with size (100,40)
					// accepts x in [-50,50) and y in [-20,20); the first matching entry wins.
					if( touchPoint.x >= (atariInfoes_[i].pos.x + atariInfoes_[i].size.x * -0.5f) &&
						touchPoint.x <  (atariInfoes_[i].pos.x + atariInfoes_[i].size.x *  0.5f) &&
						touchPoint.y >= (atariInfoes_[i].pos.y + atariInfoes_[i].size.y * -0.5f) &&
						touchPoint.y <  (atariInfoes_[i].pos.y + atariInfoes_[i].size.y *  0.5f) ) {
						manualItemID_ = atariInfoes_[i].itemID;
						// The reported position is the touch point shifted by ratios of the panel
						// size: zero in X and 5 percent of the height in Y.
						manualPos_.x  = touchPoint.x + (baseDispSize_.x * MANUAL_DISP_OFS_RATIO_X);
						manualPos_.y  = touchPoint.y + (baseDispSize_.y * MANUAL_DISP_OFS_RATIO_Y);
						manualPos_.z  = 0.0f;
						manualParam_  = atariInfoes_[i].param;
						break;
					}
				}
			}
		}

		private Vector3 GetSuitableDispPos()
		{
			Vector2 headerDispSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 footerDispSize = HomeTab.GetSuitableDispSize();
			
			Vector3 ans = new Vector3();
			ans.x = 0.0f;
			// Centres the panel between header and footer: with header height 100 and footer
			// height 60, y = (60 - 100) * 0.5 = -20.
			ans.y = (footerDispSize.y - headerDispSize.y) * 0.5f;
			ans.z = WIN_POS_Z;
			
			return ans;
		}

		private Vector2 GetSuitableDispSize()
		{
			Vector2 headerDispSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 footerDispSize = HomeTab.GetSuitableDispSize();
			
			Vector2 ans = new Vector2();
			Vector2 resolution = GameConst.GetResolution(); // ここでInfo系機能にアクセスする前に、コンポーネント初期化が必要.
			float resolutionRatio = GameConst.GetResolutionRatio();
			// Screen size in display units minus the bars: resolution 1536x2048 at ratio 2 with
			// bars 100 and 60 gives 768 x (1024 - 160) = 768 x 864.
			ans.x = resolution.x / resolutionRatio;
			ans.y = (resolution.y / resolutionRatio) - ( headerDispSize.y + footerDispSize.y ) ;

			return ans;
		}

		private Vector2 GetMessageSuitableDispSize()
		{
			Vector2 ans = GetSuitableDispSize();
			// Text uses 70 percent of the panel width, e.g. 768 * 0.7 = 537.6; the height is left
			// as is.
			ans.x *= 0.7f;
			return ans;
		}

		private void SetupBgDisp()
		{
			if( bg_ == null ) {
				return;
			}
			
			bg_.SetDisp( isDisp_ );
			bg_.Update();
		}

		private void SetupMessageDisp()
		{
			// Both controls are required; if either is missing nothing is drawn or positioned this
			// frame.
			UIMessageCtrl msgCtrl0 = msgCtrl_[0];
			UIMessageCtrl msgCtrl1 = msgCtrl_[1];
			if( msgCtrl0 == null || msgCtrl1 == null ) {
				return;
			}

			// 表示用スケールを算出.
			float dispScale = baseDispSize_.y / MSG_RES_SIZE_Y;
			
			// 表示位置を算出.
			Vector3 dispPos = new Vector3();
			dispPos.x = baseDispPos_.x + baseDispSize_.x * MSG_DISP_OFS_RATIO_X;
			dispPos.y = baseDispPos_.y;
			dispPos.z = baseDispPos_.z + dispRangeZ_ * 0.7f;
			Vector3 dispScaleV3 = new Vector3( dispScale, dispScale, 1.0f );
			
			Vector2 dispSize = GetMessageSuitableDispSize();
			// Canvas size in unscaled units; its height always comes out as MSG_RES_SIZE_Y (864 /
			// 1.125 = 768), and the width is 537.6 / 1.125 ≈ 477.9 in the example.
			Vector2 msgSize = dispSize / dispScale;
			
			if( player_ != null ) {
				// The badge list is compared by reference, so swapping in a new list triggers a
				// redraw but changing the same list in place does not; Refresh covers that case.
				if( player_ != msgPlayer_ || player_.Badges != msgBadges_ || isMsgRefresh_ || msgSize != msgCanvasSize_ ) {
					StringBuilder sb = new StringBuilder();
					
					// メッセージ更新.
					{					
						solritor.Font font;
						
						// 上
						font = msgCtrl0.GetMessage().GetFont();
						// The upper control holds only the title and the lower one everything
						// else; each is cleared before drawing so old strings don't remain.
						font.ClearDraw();
						
						// Regions are dropped on every redraw, so touch targets must be added
						// during the redraw to stay active.
						atariInfoes_.Clear();
						Vector2 pos;
						Vector2 ds;
						// Half the gap between the 80 pitch and a 32 unit text height: (80 - 32) *
						// 0.5 = 24.
						float offsetY = (g_msgPitch.y - 32.0f) * 0.5f; // PETテキスト高さ分下げる
						
						{
							const int sizeTitle = 120;
							sb.Length = 0;
							sb.Append("<size=" + sizeTitle + ">");
							sb.Append(TextMng.GetTextObj("MES_Spot_BattleLeague").GetDispText(0));
							sb.Append("</size>");
							string orgString = sb.ToString();
							string dispString;
							
							// Every string is measured, passed with its width and a width limit to
							// GetSizeReducedString, then measured again, because placement uses
							// the width of the string actually drawn.
							ds = font.GetStringDrawSize(orgString);
							dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * 0.64f);
							ds = font.GetStringDrawSize(dispString);
							
							// Centred horizontally; vertically at the canvas top, -384 + 0.8 + 24
							// = -359.2 for a 768 canvas, with Y growing down the canvas.
							pos = new Vector2(-ds.x * 0.5f, msgSize.y * -0.5f + g_msgPitch.y * 0.01f + offsetY);
							
							font.SetEdge(true);
							font.SetEdgeColor(UnityEngine.Color.white);
							
							
							font.DrawString(dispString, pos, true);
						}
						
						// 下
						font = msgCtrl1.GetMessage().GetFont();
						font.ClearDraw();
						
						// The rank enum is zero-based while the shown value is one-based, so enum
						// value 0 is shown as "(1/10)".
						int rankValue = (int)player_.GetRank() + 1;
						
						{
							const int sizeTitle = 100;
							const int sizeText = 100;
							
							// ランク.
							{
								int sizeTitleTemp = sizeTitle;
								
								sb.Length = 0;
								sb.Append("<size=" + sizeTitleTemp + ">");
								sb.Append( TextMng.GetTextObj("MES_Snapshot_RankingDetailRank").GetDispText(0) + "：");
								sb.Append("</size>");
								string orgString = sb.ToString();
								string dispString;
								
								ds = font.GetStringDrawSize(orgString);
								dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * 0.2f);
								ds = font.GetStringDrawSize(dispString);
								// Rank label at x = -0.2 * msgSize.x, on the row at pitch 1.3:
								// -384 + 104 + 24 = -256.
								pos = new Vector2(msgSize.x * (MSG_DISP_MARGIN_RATIO_NARROW_RX - 0.5f), msgSize.y * -0.5f + g_msgPitch.y * 1.3f + offsetY);
								
								font.DrawString(dispString, pos, true);	
							}

							{
								int sizeTextTemp = sizeText;

								sb.Length = 0;
								sb.Append("<size=" + sizeTextTemp + ">");
								sb.Append(TextMng.GetTextObj("MES_Rank_" + player_.GetRank().ToString()).GetDispText(0));
								sb.Append("</size>");
								string orgString = sb.ToString();
								string dispString;
								
								ds = font.GetStringDrawSize(orgString);
								dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * MSG_DISP_MARGIN_RATIO_NARROW_RX);
								ds = font.GetStringDrawSize(dispString);
								// Anchored by its width: with msgSize.x 477.9 the left edge is
								// 179.2 - 1.1 * width, so longer names start further left.
								pos = new Vector2(msgSize.x * 0.375f + ds.x * -1.1f, msgSize.y * -0.5f + g_msgPitch.y * 1.3f + offsetY);
								
								font.DrawString(dispString, pos, true);
							}

							// Right end of the drawn rank name, where the "(n/10)" suffix starts.
							Vector2 rankNameEndPos = new Vector2(pos.x + ds.x, pos.y);

							{
								int sizeTextTemp = 50;

								sb.Length = 0;
								sb.Append("<size=" + sizeTextTemp + ">");
								// The denominator is fixed at 10 whatever the rank enum holds.
								sb.Append("(" + rankValue + "/" + 10 + ")");
								sb.Append("</size>");
								string orgString = sb.ToString();
								string dispString;
								
								ds = font.GetStringDrawSize(orgString);
								dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * 0.1f);
								ds = font.GetStringDrawSize(dispString);
								// Smaller text, so it sits at pitch 1.4 instead of 1.3 to line up
								// low with the rank name.
								pos = new Vector2(rankNameEndPos.x, msgSize.y * -0.5f + g_msgPitch.y * 1.4f + offsetY);
								
								font.DrawString(dispString, pos, true);
							}
						}
						
						// ワールドランキング.
						{
							const int sizeTitle = 100;
							const int sizeText = 100;
							
							{
								int sizeTitleTemp = sizeTitle;								
								
								sb.Length = 0;
								sb.Append("<size=" + sizeTitleTemp + ">");
								sb.Append( TextMng.GetTextObj("MES_Snapshot_RankingDetailWorldRanking").GetDispText(0) + "：");
								sb.Append("</size>");
								string orgString = sb.ToString();
								string dispString;
								
								ds = font.GetStringDrawSize(orgString);
								dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * 0.325f);
								ds = font.GetStringDrawSize(dispString);
								pos = new Vector2(msgSize.x * (MSG_DISP_MARGIN_RATIO_NARROW_RX - 0.5f), msgSize.y * -0.5f + g_msgPitch.y * 1.9f + offsetY);
								
								font.DrawString(dispString, pos, true);							
							}
							
							{
								int ranking = player_.GetRanking(BattleLeagueData.BPKind.Total);

								int sizeTextTemp = sizeText;
								
								sb.Length = 0;
								sb.Append("<size=" + sizeTextTemp + ">");
								// Zero is shown as a dash; any other value, negatives included, is
								// shown with the ranking suffix.
								if(ranking != 0) {
									sb.Append(ranking + "位");
								} else {
									sb.Append(" － ");
								}
								sb.Append("</size>");
								string orgString = sb.ToString();
								string dispString;
								
								ds = font.GetStringDrawSize(orgString);
								dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * MSG_DISP_MARGIN_RATIO_NARROW_RX);
								ds = font.GetStringDrawSize(dispString);
								pos = new Vector2(msgSize.x * 0.375f + ds.x * -0.7f, msgSize.y * -0.5f + g_msgPitch.y * 1.9f + offsetY);
								
								font.DrawString(dispString, pos, true);
							}

							// 総合バトルポイント.
							{
								int totalBattlePoint = player_.GetBattlePoint(BattleLeagueData.BPKind.Total);
								
								// テキスト.
								{
									int sizeTitleTemp = 80;
									
									sb.Length = 0;
									sb.Append("<size=" + sizeTitleTemp + ">");
									sb.Append(TextMng.GetTextObj( "MES_Snapshot_RankingDetailTotalBattlePoint" ).GetDispText(0));
									sb.Append("</size>");
									string orgString = sb.ToString();
									string dispString;
									
									ds = font.GetStringDrawSize(orgString);
									dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * 0.5f);
									ds = font.GetStringDrawSize(dispString);
									pos = new Vector2(msgSize.x * -0.43f, msgSize.y * -0.5f + g_msgPitch.y * 2.5f + offsetY);
									
									font.DrawString(dispString, pos, true);
								}
								
								// バトルポイント値.
								{
									int sizeTextTemp = 90;
									
									sb.Length = 0;
									sb.Append("<size=" + sizeTextTemp + ">");
									sb.Append(totalBattlePoint);
									sb.Append("</size>");
									string orgString = sb.ToString();
									string dispString;
									
									ds = font.GetStringDrawSize(orgString);
									dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * 0.5f);
									ds = font.GetStringDrawSize(dispString);
									// The total point value is centred horizontally below its
									// label.
									pos = new Vector2(ds.x * -0.5f, msgSize.y * -0.5f + g_msgPitch.y * 3.0f + offsetY);
									
									font.DrawString(dispString, pos, true);
									
									Vector2 ds0 = ds;
									Vector2 pos0 = pos;
									
									// PET.
									{
										int sizeTitleTemp = 60;
										
										sb.Length = 0;
										sb.Append("<size=" + sizeTitleTemp + ">");
										sb.Append("BP");
										sb.Append("</size>");
										string orgString2 = sb.ToString();
										string dispString2;
										
										ds = font.GetStringDrawSize(orgString2);
										dispString2 = TimelineDataHelper.GetSizeReducedString(orgString2, ds.x, msgSize.x * 0.2f);
										ds = font.GetStringDrawSize(dispString2);
										// The BP unit is drawn right after the value, at pos0.x +
										// ds0.x, slightly lower (pitch 3.05) to fit its smaller
										// size.
										Vector2 pos2 = new Vector2(pos0.x + ds0.x, msgSize.y * -0.5f + g_msgPitch.y * 3.05f + offsetY);
										
										font.DrawString(dispString2, pos2, true);
									}
								}
							}
						}
						
						{
							const int sizeTitle = 90;
							
							// ランクアイコン表示位置.
							rankIconHeadPos_ = new Vector2(msgSize.x * -0.35f * dispScale, baseDispPos_.y + -(msgSize.y * -0.5f + g_msgPitch.y * 1.5f + offsetY + MSG_DISP_PADD) * dispScale);
							
							// テキスト.
							{
								int sizeTextTemp = sizeTitle;
								
								sb.Length = 0;
								sb.Append("<size=" + sizeTextTemp + ">");
								sb.Append( TextMng.GetTextObj("MES_Snapshot_RankingDetailRecordTitle").GetDispText(0));
								sb.Append("</size>");
								string orgString = sb.ToString();
								string dispString;
								
								ds = font.GetStringDrawSize(orgString);
								dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * 0.5f);
								ds = font.GetStringDrawSize(dispString);
								pos = new Vector2(msgSize.x * -0.43f, msgSize.y * -0.5f + g_msgPitch.y * 4.4f + offsetY);
								
								font.DrawString(dispString, pos, true);							
							}
							
							{
								// 今週のワールドランキング.
								{								
									// テキスト.
									{
										int sizeTitleTemp = sizeTitle;
										
										sb.Length = 0;
										sb.Append("<size=" + sizeTitleTemp + ">");
										sb.Append( TextMng.GetTextObj("MES_Snapshot_RankingDetailThisWeekWorldRanking").GetDispText(0) + "：");
										sb.Append("</size>");
										string orgString = sb.ToString();
										string dispString;
										
										ds = font.GetStringDrawSize(orgString);
										dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * 0.5f);
										ds = font.GetStringDrawSize(dispString);
										pos = new Vector2(msgSize.x * -0.44f, msgSize.y * -0.5f + g_msgPitch.y * 4.9f + offsetY);
										
										font.DrawString(dispString, pos, true);
									}
									
									{
										int ranking = player_.GetRanking(BattleLeagueData.BPKind.ThisWeek);

										int sizeTextTemp = sizeTitle;
										
										sb.Length = 0;
										sb.Append("<size=" + sizeTextTemp + ">");
										// Unlike the total ranking, only positive values are
										// shown; zero and negatives become a dash.
										sb.Append(ranking > 0 ? ranking + TextMng.GetTextObj("MES_Snapshot_RankingDetailRankingUnit").GetDispText(0) : " － ");
										sb.Append("</size>");
										string orgString = sb.ToString();
										string dispString;
										
										ds = font.GetStringDrawSize(orgString);
										dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * MSG_DISP_MARGIN_RATIO_NARROW_RX);
										ds = font.GetStringDrawSize(dispString);
										pos = new Vector2(msgSize.x * 0.39f + ds.x * -0.7f, msgSize.y * -0.5f + g_msgPitch.y * 5.05f + offsetY);
										
										font.DrawString(dispString, pos, true);
									}																
								}
								
								// このランクでの総合バトルポイント.
								{
									// テキスト.
									{
										int sizeTitleTemp = sizeTitle;
										
										sb.Length = 0;
										sb.Append("<size=" + sizeTitleTemp + ">");
										sb.Append(TextMng.GetTextObj("MES_Snapshot_RankingDetailThisWeekBattlePoint").GetDispText(0) + "：");
										sb.Append("</size>");
										string orgString = sb.ToString();
										string dispString;
										
										ds = font.GetStringDrawSize(orgString);
										dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * 0.4f);
										ds = font.GetStringDrawSize(dispString);
										pos = new Vector2(msgSize.x * -0.3f, msgSize.y * -0.5f + g_msgPitch.y * 5.5f + offsetY);
										
										font.DrawString(dispString, pos, true);
									}
									
									{
										int sizeTextTemp = sizeTitle;
										
										int point = player_.GetBattlePoint(BattleLeagueData.BPKind.ThisWeek);

										sb.Length = 0;
										sb.Append("<size=" + sizeTextTemp + ">");
										sb.Append(point);
										sb.Append("</size>");
										string orgString = sb.ToString();
										string dispString;
										
										ds = font.GetStringDrawSize(orgString);
										dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * MSG_DISP_MARGIN_RATIO_NARROW_RX);
										ds = font.GetStringDrawSize(dispString);
										pos = new Vector2(msgSize.x * 0.39f + ds.x * -1.0f, msgSize.y * -0.5f + g_msgPitch.y * 5.5f + offsetY);										
										
										font.DrawString(dispString, pos, true);

										Vector2 ds0 = ds;
										Vector2 pos0 = pos;			
										
										// PET.
										{
											int sizeTitleTemp = 60;
											
											sb.Length = 0;
											sb.Append("<size=" + sizeTitleTemp + ">");
											sb.Append("BP");
											sb.Append("</size>");
											string orgString2 = sb.ToString();
											string dispString2;
											
											ds = font.GetStringDrawSize(orgString2);
											// The BP width limit here reuses
											// MANUAL_DISP_OFS_RATIO_Y, i.e. 5 percent of the
											// canvas width.
											dispString2 = TimelineDataHelper.GetSizeReducedString(orgString2, ds.x, msgSize.x * MANUAL_DISP_OFS_RATIO_Y);
											ds = font.GetStringDrawSize(dispString2);
											Vector2 pos2 = new Vector2(pos0.x + ds0.x, msgSize.y * -0.5f + g_msgPitch.y * 5.55f + offsetY);
											
											font.DrawString(dispString2, pos2, true);
										}
									}
								}
								
								// このランクでの前回順位.
								{
									// テキスト.
									{
										int sizeTitleTemp = sizeTitle;
										
										sb.Length = 0;
										sb.Append("<size=" + sizeTitleTemp + ">");
										sb.Append(TextMng.GetTextObj("MES_Snapshot_RankingDetailLastWeekWorldRanking").GetDispText(0) + "：");
										sb.Append("</size>");
										string orgString = sb.ToString();
										string dispString;
										
										ds = font.GetStringDrawSize(orgString);
										dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * 0.5f);
										ds = font.GetStringDrawSize(dispString);
										pos = new Vector2(msgSize.x * -0.44f, msgSize.y * -0.5f + g_msgPitch.y * 6.0f + offsetY);
										
										font.DrawString(dispString, pos, true);
									}
									
									{
										int sizeTextTemp = sizeTitle;
										
										int ranking = player_.GetRanking(BattleLeagueData.BPKind.LastWeek);
										
										sb.Length = 0;
										sb.Append("<size=" + sizeTextTemp + ">");
										// Same rule as this week: positive rankings get the unit
										// text, anything else is a dash.
										sb.Append(ranking > 0 ? ranking.ToString() + TextMng.GetTextObj("MES_Snapshot_RankingDetailRankingUnit").GetDispText(0) : " － ");
										sb.Append("</size>");
										string orgString = sb.ToString();
										string dispString;
										
										ds = font.GetStringDrawSize(orgString);
										dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * MSG_DISP_MARGIN_RATIO_NARROW_RX);
										ds = font.GetStringDrawSize(dispString);
										pos = new Vector2(msgSize.x * 0.39f + ds.x * -0.7f, msgSize.y * -0.5f + g_msgPitch.y * 6.15f + offsetY);
										
										font.DrawString(dispString, pos, true);
									}																
								}
								
								// このランクでの前回総合バトルポイント.
								{
									// テキスト.
									{
										int sizeTitleTemp = sizeTitle;
										
										sb.Length = 0;
										sb.Append("<size=" + sizeTitleTemp + ">");
										sb.Append(TextMng.GetTextObj("MES_Snapshot_RankingDetailLastWeekBattlePoint").GetDispText(0) + "：");
										sb.Append("</size>");
										string orgString = sb.ToString();
										string dispString;
										
										ds = font.GetStringDrawSize(orgString);
										dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * 0.4f);
										ds = font.GetStringDrawSize(dispString);
										pos = new Vector2(msgSize.x * -0.3f, msgSize.y * -0.5f + g_msgPitch.y * 6.6f + offsetY);
										
										font.DrawString(dispString, pos, true);
									}
									
									{
										int sizeTextTemp = sizeTitle;
										
										int point = player_.GetBattlePoint(BattleLeagueData.BPKind.LastWeek);
										
										sb.Length = 0;
										sb.Append("<size=" + sizeTextTemp + ">");
										sb.Append(point);
										sb.Append("</size>");
										string orgString = sb.ToString();
										string dispString;
										
										ds = font.GetStringDrawSize(orgString);
										dispString = TimelineDataHelper.GetSizeReducedString(orgString, ds.x, msgSize.x * MSG_DISP_MARGIN_RATIO_NARROW_RX);
										ds = font.GetStringDrawSize(dispString);
										// Right-aligned so its right edge sits at 0.397 *
										// msgSize.x.
										pos = new Vector2(msgSize.x * 0.397f + ds.x * -1.0f, msgSize.y * -0.5f + g_msgPitch.y * 6.6f + offsetY);										
										
										font.DrawString(dispString, pos, true);

										Vector2 ds0 = ds;
										Vector2 pos0 = pos;			
										
										// PET.
										{
											int sizeTitleTemp = 60;
											
											sb.Length = 0;
											sb.Append("<size=" + sizeTitleTemp + ">");
											sb.Append("BP");
											sb.Append("</size>");
											string orgString2 = sb.ToString();
											string dispString2;
											
											ds = font.GetStringDrawSize(orgString2);
											dispString2 = TimelineDataHelper.GetSizeReducedString(orgString2, ds.x, msgSize.x * MANUAL_DISP_OFS_RATIO_Y);
											ds = font.GetStringDrawSize(dispString2);
											Vector2 pos2 = new Vector2(pos0.x + ds0.x, msgSize.y * -0.5f + g_msgPitch.y * 6.65f + offsetY);
											
											font.DrawString(dispString2, pos2, true);
										}
									}
								}
							}
						}
					}
					
					// Recording what was drawn lets the next Update skip the redraw until one of
					// these inputs changes.
					msgPlayer_ = player_;
					msgCanvasSize_ = msgSize;
					msgBadges_ = player_.Badges;

					isMsgRefresh_ = false;
				}
			}
			
			// 表示指定.
			msgCtrl0.SetEnable( true );
			// Display also requires a player, so with none the controls are hidden but still
			// positioned.
			msgCtrl0.SetDisp( isDisp_ && player_ != null );
			msgCtrl0.SetPos( dispPos );
			msgCtrl0.SetScale( dispScaleV3 );
			msgCtrl1.SetEnable( true );
			msgCtrl1.SetDisp( isDisp_ && player_ != null);
			msgCtrl1.SetPos( dispPos );
			msgCtrl1.SetScale( dispScaleV3 );
		}

		private BattleLeagueData.Rank GetRank()
		{
			return player_.GetRank();
		}

		private void SetupRankIconDisp()
		{
			if(rankIcon_ != null && player_ != null) {
				// The icon is placed in front of the base Z by 0.4 * dispRangeZ_: -17 + (-0.2 *
				// 0.4) = -17.08, while the messages use -17.14.
				rankIcon_.SetPos( new Vector3( rankIconHeadPos_.x, rankIconHeadPos_.y, baseDispPos_.z + dispRangeZ_ * 0.4f ) );
				rankIcon_.SetScale( GetRankIconSize() );
				// The rank enum's name picks the animation, so the sprite data needs an animation
				// named after each rank.
				rankIcon_.SetAnimNo( player_.GetRank().ToString() );
				rankIcon_.Update();
			}
		}

		private void SetupBadgeIconDisp()
		{
		}

		public Vector2 GetRankIconSize()
		{
			Vector2 rate = new Vector2(RANK_ICON_DISP_SIZE_X, RANK_ICON_DISP_SIZE_Y);
			// The size tier follows MyPlayer from PlayerMng, not player_.
			switch (PlayerMng.GetInstance().MyPlayer.GetRank())
			{
				case BattleLeagueData.Rank.Noble:
				case BattleLeagueData.Rank.Baron:
				case BattleLeagueData.Rank.Lord:
				case BattleLeagueData.Rank.Royal:
				case BattleLeagueData.Rank.King:
				case BattleLeagueData.Rank.Tycoon:
					// These ranks divide the icon by 1.5: 64 / 96 ≈ 0.667; Emperor uses 1.8 (≈
					// 0.556), and all other ranks 1.3 (≈ 0.769).
					rate *= 1.5f;
					break;
				case BattleLeagueData.Rank.Emperor:
					rate *= 1.8f;
					break;
				default:
					rate *= 1.3f;
					break;
			}

			float overSizeScale = 1.0f;
			// ランク画像がスマートフォンでオーバーフロー防止処理
			float maxSizeX = GameConst.GetResolution().x * 0.1f / GameConst.GetResolutionRatio();
			if(RANK_ICON_DISP_SIZE_X > maxSizeX){
				overSizeScale = maxSizeX / RANK_ICON_DISP_SIZE_X;
			}

			
			// Display size divided by the tier size, so larger ranks get a smaller scale,
			// presumably because their artwork is drawn larger.
			Vector2 rankIconScale = new Vector2(RANK_ICON_DISP_SIZE_X / rate.x, RANK_ICON_DISP_SIZE_Y / rate.y);
			rankIconScale *= overSizeScale;
			return rankIconScale;
		}

		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert( parser_ != null );
		}

		private void DestroyTagParser()
		{
			if( parser_ != null ) {
				// Released before its reference is dropped; the null check keeps a second call
				// harmless.
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	};
}
