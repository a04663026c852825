/*
 * Builds and drives a battle window that lists up to twelve skills, grouped as three equipment
 * slots of four positions each, with a title line above them and a manual line below. SetupSkill
 * reads an actor's action table into skillInfo_, gives each skill a vertical span measured in
 * item-height units, and fills in the two messages. Update then turns those spans into screen
 * positions every frame, fades the window in over WIN_FADE_TIME frames, and pushes position, size,
 * color and visibility to the window frame, its tail and each skill item. The window sits against
 * the left screen edge, or the right edge for an opponent, follows a tail whose height is set
 * through SetTailPosY, and is clamped between the navigation bar and the home tab. The constructor
 * creates and registers the UI controls, and PreDestroy releases them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// スキルウィンドウ.
	/// </summary>
	public class BattleSkillWindow : BattlePartsBase
	{
		// 定数宣言 //////////////////////////////////////////////////////
		// ウィンドウボタン ///////////////////////////
		public enum BTN_ID					// ボタンID
		{
			WIN,							// ウィンドウ
			TAIL,							// 尻尾
			/// <summary>
			/// NUM sizes btnInfoes_, and twice NUM sizes winColors_. WIN and TAIL must stay in the
			/// same order as the entries of g_infoList, because Init looks up controls by matching
			/// index.
			/// </summary>
			NUM,							// ボタン数
		};

		// メッセージ ///////////////////////////
		private enum MSG_ID					// メッセージID
		{
			/// <summary>
			/// These values index msgInfoes_, g_msgInfoList and skillInfo_.msgPrims. SetupSkill
			/// writes msgPrims[0] and msgPrims[1] directly, so PLAYER_TITLE must stay 0 and MANUAL
			/// must stay 1.
			/// </summary>
			PLAYER_TITLE,					// プレイヤー肩書き
			MANUAL,							// マニュアル
			NUM,
		};

		// ウィンドウサイズ ///////////////////////////
		private const float ITEM_MARGIN_X = 16.0f;							// アイテム余白横サイズ(px)
		/// <summary>
		/// Like every pixel constant here, the margins are divided by the resolution ratio and
		/// multiplied by the DPI ratio before use.
		/// </summary>
		private const float ITEM_MARGIN_Y = 12.0f;							// アイテム余白縦サイズ(px)

		// Z座標 ///////////////////////////
		private const float WIN_POS_Z = -16.5f;								// Z座標-ウィンドウ(窓+尻尾)
		private const float TAIL_POS_Z = -16.52f;							// Z座標-尻尾
		private const float ITEM_BASE_POS_Z = -16.54f;						// Z座標-アイテム基本
		private const float MSG_POS_Z = -16.54f;							// Z座標-メッセージ

		// 表示 ///////////////////////////
		public const int WIN_FADE_TIME = 4;									// ウィンドウフェード時間
		/// <summary>
		/// This is the window width as a fraction of screen width. Update also uses it as the alpha
		/// factor for two of the four window colors.
		/// </summary>
		public const float WIN_DISP_RATIO_X = 0.625f;						// 窓表示横サイズ比率
		public const float TAIL_DISP_OFS_X = 8.375f;						// 尻尾表示横オフセット(px)
		public const float TAIL_DISP_SIZE_X = 32.0f;						// 尻尾表示横サイズ(px)
		public const float TAIL_DISP_SIZE_Y = 32.0f;						// 尻尾表示縦サイズ(px)
		public const float ITEM_DISP_SIZE_Y = 64.0f;						// アイテム表示縦サイズ(px)
		public const float TITLE_ITEM_DISP_LINE_SIZE = 0.625f;				// タイトルアイテム表示行サイズ
		public const float ITEM_DISP_LINE_SIZE = 1.0f;						// アイテム表示行サイズ
		public const float ITEM_MARGIN_DISP_LINE_SIZE = 0.1f;				// アイテム余白表示行サイズ
		public const float MSG_DISP_RATIO_X = 0.9f;							// メッセージ表示横サイズ比率
		/// <summary>
		/// A message's display height divided by this value gives the text scale. SetupSkill uses
		/// the same ratio to convert widths back for fitting text.
		/// </summary>
		public const float MSG_RES_SIZE_Y = 48.0f;							// メッセージ解像度縦サイズ(px)
		/// <summary>
		/// The title's 0.8 lines plus the manual's 0.5 lines make the 1.3 lines returned by
		/// GetMessageTotalDispLineNum.
		/// </summary>
		public const float PLAYER_TITLE_MSG_DISP_LINE_SIZE = 0.8f;			// プレイヤー肩書きメッセージ表示行サイズ
		public const float MANUAL_MSG_DISP_LINE_SIZE = 0.5f;				// マニュアルメッセージ表示行サイズ

		// 構造体宣言 //////////////////////////////////////////////////////
		// 位置 ///////////////////////////
		private struct IntVec2
		{
			/// <summary>
			/// In SetupSkill, x holds the slot row and y holds the position within that slot in
			/// skillInfo_.prims.
			/// </summary>
			public IntVec2(int x0, int y0) { x=x0; y=y0; }
			public int x;
			public int y;
		};

		// ボタン情報 ///////////////////////////
		private struct BtnInfo
		{
			public BtnInfo(bool _isDisp, bool _isOperate) { isDisp=_isDisp; isOperate=_isOperate; btnCtrl=null; }
			public bool isDisp;								// 表示フラグ
			public bool isOperate;							// 操作可能フラグ
			public UIWindowButtonCtrl btnCtrl;				// ウィンドウボタンコントローラ
		};

		// メッセージ情報 ///////////////////////////
		private struct MsgInfo
		{
			public MsgInfo(bool _isDisp, bool _isOperate) { isDisp=_isDisp; isOperate=_isOperate; msgCtrl=null; }
			public bool isDisp;								// 表示フラグ
			public bool isOperate;							// 操作可能フラグ
			public UIMessageCtrl msgCtrl;					// メッセージコントローラ
		};

		// スキル情報 ///////////////////////////
		private struct SkillTitlePrim
		{
			public void Clear() { equipID=string.Empty; lineTop=0.0f; lineNum=0.0f; }
			public string equipID;							// 装備ID
			/// <summary>
			/// Measured in item heights from the top of the window's inner margin. Update
			/// multiplies it by the item display height.
			/// </summary>
			public float lineTop;							// 行位置
			public float lineNum;							// 行数
		};
		private struct SkillPrim
		{
			public void Clear() { skillID=string.Empty; restTurnNum=0; isUndecidable=false; lineTop=0.0f; lineNum=0.0f; }
			public string skillID;							// スキルID
			public int restTurnNum;							// 残りターン数
			/// <summary>
			/// Set when SetupSkill is called with the undecidable flag, or when the skill is not
			/// selectable for the actor.
			/// </summary>
			public bool isUndecidable;						// 選択不可フラグ
			public float lineTop;							// 行位置
			public float lineNum;							// 行数
		};

		// メッセージ情報 ///////////////////////////
		private struct MsgPrim
		{
			public void Clear() { lineTop=0.0f; lineNum=0.0f; }
			public float lineTop;							// 行位置
			public float lineNum;							// 行数
		};

		// スキル情報 ///////////////////////////
		private struct SkillInfo
		{
			/// <summary>
			/// Indexed by the slot value cast to int, not by g_equipSlotOrderList.
			/// </summary>
			public SkillTitlePrim[] titlePrims;				// タイトル側
			/// <summary>
			/// Dimensioned [slot, position] as [3,4]. An empty skillID marks an unused cell, and
			/// both Update and SetDisp hide the matching item.
			/// </summary>
			public SkillPrim[,] prims;						// アイテム側
			public MsgPrim[] msgPrims;						// メッセージ
			/// <summary>
			/// Total height in lines, from the top of the title through the bottom of the manual.
			/// GetSuitableDispSize multiplies it by the item height.
			/// </summary>
			public float wholeLineNum;						// 全体行数
		};

		// 変数宣言 //////////////////////////////////////////////////////
		// 情報 ///////////////////////////
		private static UIWindowButtonBuildInfo[] g_infoList = 
		{														// ウィンドウボタンビルド情報リスト
			new UIWindowButtonBuildInfo("WinBSWi", Vector3.zero, Vector2.zero, GameConst.CommonDialogWinUvs, false, "common/button_01", string.Empty),
			new UIWindowButtonBuildInfo("WinBSTa", Vector3.zero, Vector2.zero, GameConst.CommonDialogTailLRUvs, false, "common/button_01", "WinBSWi"),
		};

		/// <summary>
		/// The alpha of this color is multiplied by the current fade alpha in Update.
		/// </summary>
		private static Color g_msgColor = Color.black;			// 色-メッセージ
		private static UIMessageBuildInfo[] g_msgInfoList = 
		{														// メッセージビルド情報リスト
			new UIMessageBuildInfo("MsgBSPl", Vector3.zero, Vector2.one, string.Empty),
			new UIMessageBuildInfo("MsgBSMa", Vector3.zero, Vector2.one, string.Empty),
		};

		/// <summary>
		/// Sets the order in which slots are scanned when SetupSkill groups identical skill IDs for
		/// layout.
		/// </summary>
		private static PlayerEquipSlot[] g_equipSlotOrderList = 
		{
			PlayerEquipSlot.RightHand, PlayerEquipSlot.LeftHand, PlayerEquipSlot.Body,
		};

		// 共通 ///////////////////////////
		private BattleSkillTitleItem[] skillTitleItems_;		// スキルタイトルアイテム
		private BattleSkillItem[] skillItems_;					// スキルアイテム
		private TextTagParser parser_;							// テキストタグパーサー
		private BtnInfo[] btnInfoes_;							// ボタン情報
		private MsgInfo[] msgInfoes_;							// メッセージ情報
		private SkillInfo skillInfo_;							// スキル情報
		/// <summary>
		/// ITEM_NUM is TITLE_ITEM_NUM times four. Button index 4*slot+position runs from 0 to 11.
		/// </summary>
		private const int TITLE_ITEM_NUM = 3;					// タイトルアイテム数
		private const int ITEM_NUM = 12;						// アイテム数
		private const int SKILL_STD = 8;						// スキル基準数
		/// <summary>
		/// GetItemSuitableDispSize sizes items as if at least this many skills were shown, so a
		/// short list does not make the items grow.
		/// </summary>
		private const int SKILL_MIN = 8;						// スキル最低数
		private bool isOpponent_;								// 相手フラグ

		// 表示 ///////////////////////////
		private float tailPosY_;								// 尻尾位置縦
		/// <summary>
		/// Ranges from 0 to WIN_FADE_TIME. It rises by one each Update while the window is shown
		/// and drops to 0 as soon as it is hidden.
		/// </summary>
		private int fadeCount_;									// フェードカウント
		private Color dispColor_;								// 表示色
		/// <summary>
		/// Holds two entries per BTN_ID and is handed whole to the window control's SetColor each
		/// frame.
		/// </summary>
		private Color[] winColors_;								// 色-ウィンドウ

		// メソッド宣言 //////////////////////////////////////////////////////
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public BattleSkillWindow() : base()
		{
			// Init creates and registers all controls, so every other method expects a constructed
			// instance.
			Init();
		}

		/// <summary>
		/// 解体前処理.
		/// </summary>
		public void PreDestroy()
		{
			// Term unregisters the shared UI lists and nulls the arrays. No other method may be
			// called after this.
			Term();
		}

		/// <summary>
		/// 更新.
		/// </summary>
		public void Update()
		{
			// Showing the window again restarts the fade from zero, because hiding it resets the
			// count immediately.
			if(isDisp_) { fadeCount_++; if(fadeCount_ > WIN_FADE_TIME) { fadeCount_ = WIN_FADE_TIME; } }
			else { fadeCount_ = 0; }
			// The alpha is fadeCount_ / 4. For example, the second shown frame gives 2/4 = 0.5,
			// and from the fourth frame on the alpha stays at 1.
			dispColor_ = new Color(1.0f, 1.0f, 1.0f, 1.0f * fadeCount_ / WIN_FADE_TIME);
			// The colors are rebuilt from dispColor_ every frame, so the scaling below never
			// builds up over frames.
			for(int i=0 ; i<(int)BTN_ID.NUM*2 ; i++) { winColors_[i] = dispColor_; }
			if(isOpponent_)
			{
				// An opponent window scales entries 2 and 3 by 0.625, while a player window scales
				// entries 0 and 1 instead.
				winColors_[(int)BTN_ID.NUM+(int)BTN_ID.WIN].a *= WIN_DISP_RATIO_X;
				winColors_[(int)BTN_ID.NUM+(int)BTN_ID.TAIL].a *= WIN_DISP_RATIO_X;
			}
			else
			{
				winColors_[(int)BTN_ID.WIN].a *= WIN_DISP_RATIO_X;
				winColors_[(int)BTN_ID.TAIL].a *= WIN_DISP_RATIO_X;
			}

			// The frame and tail are placed before the items, and the items then use the same
			// GetSuitableDispPos(true) result.
			SetupDisp();

			// 座標、サイズはアクティブなボタンのみでしか表示側の再計算を行えない。
			// 値の更新によるUpdateForButton内で次フレームの座標、サイズ値計算をしているので、
			// 非アクティブの間は値の更新を行うことが出来ず変わらないまま。
			Vector3 winPos = GetSuitableDispPos(true);
			Vector2 winSize = GetSuitableDispSize();
			Vector3 pos; Vector2 size;
			Vector2 itemSize = GetItemSuitableDispSize(GetSkillNum());
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			// スキルタイトルアイテム ///////////////////////////
			if(skillTitleItems_ != null)
			{
				for(int i=0 ; i<TITLE_ITEM_NUM ; i++)
				{
					// A title is shown only when its slot has at least one skill ID. Otherwise its
					// position and data are left as they were.
					int skillNum = GetSlotSkillNum((PlayerEquipSlot)i);
					bool skillTitleDisp = (skillNum > 0);
					if(skillTitleDisp)
					{
						float top = skillInfo_.titlePrims[i].lineTop;
						float num = skillInfo_.titlePrims[i].lineNum;
						pos.x = winPos.x;
						// This is the window's top edge, minus the scaled margin, minus (top +
						// num/2) item heights, which gives the vertical center of the span. For
						// example, top 0.9 and num 1 puts the center 1.4 item heights below the
						// margin.
						pos.y = winPos.y + winSize.y * 0.5f + -ITEM_MARGIN_Y / resRatio * dpiRatio + itemSize.y * -(top + num * 0.5f);
						pos.z = ITEM_BASE_POS_Z;
						// The title spans the window width minus the scaled side margin on both
						// sides.
						size.x = winSize.x - ITEM_MARGIN_X / resRatio * dpiRatio * 2.0f;
						size.y = itemSize.y * num;
						skillTitleItems_[i].SetDispPos(pos);
						skillTitleItems_[i].SetDispSize(size);
						skillTitleItems_[i].SetDispColor(dispColor_);
						skillTitleItems_[i].SetEquipSlot((PlayerEquipSlot)i);
						skillTitleItems_[i].SetEquipID(skillInfo_.titlePrims[i].equipID);
					}
					// Visibility and input are set on every pass, even for hidden entries, so an
					// emptied slot is switched off.
					skillTitleItems_[i].SetDisp(isDisp_ && skillTitleDisp);
					skillTitleItems_[i].SetOperate(isOperate_ && skillTitleDisp);
					skillTitleItems_[i].Update();
				}
			}

			// スキルアイテム ///////////////////////////
			if(skillItems_ != null)
			{
				for(int i=0 ; i<TITLE_ITEM_NUM ; i++)
				{
					for(int j=0 ; j<4 ; j++)
					{
						// Maps slot i and position j to the flat button index. For example, slot
						// 1, position 2 gives index 6.
						int index = 4 * i + j;
						string skillID = skillInfo_.prims[i,j].skillID;
						// An empty ID hides the button. Its previous position and data stay until
						// it is filled again.
						bool skillDisp = (skillID != string.Empty);
						if(skillDisp)
						{
							float top = skillInfo_.prims[i,j].lineTop;
							float num = skillInfo_.prims[i,j].lineNum;
							// Left window edge plus the margin plus half the item width. Because
							// item width equals window width minus both margins, this works out to
							// the window's center.
							pos.x = winPos.x + winSize.x * -0.5f + ITEM_MARGIN_X / resRatio * dpiRatio + itemSize.x * 0.5f;
							pos.y = winPos.y + winSize.y * 0.5f + -ITEM_MARGIN_Y / resRatio * dpiRatio + itemSize.y * -(top + num * 0.5f);
							pos.z = ITEM_BASE_POS_Z;
							size.x = itemSize.x;
							size.y = itemSize.y * num;
							skillItems_[index].SetDispPos(pos);
							skillItems_[index].SetDispSize(size);
							skillItems_[index].SetDispColor(dispColor_);
							skillItems_[index].SetSkillID(skillID);
							skillItems_[index].SetRestTurnNum(skillInfo_.prims[i,j].restTurnNum);
							skillItems_[index].SetUndecidable(skillInfo_.prims[i,j].isUndecidable);
							// Skills that BattleUty classifies as induction effects use the simple
							// item mode, and all others use normal mode.
							if(BattleUty.IsInductionEffectSkillID(skillID)) { skillItems_[index].SetMode(BattleSkillItem.Mode.Simple); }
							else { skillItems_[index].SetMode(BattleSkillItem.Mode.Normal); }
						}
						// Visibility is the window flag ANDed with whether the cell holds a skill,
						// so a hidden window hides every item.
						skillItems_[index].SetDisp(isDisp_ && skillDisp);
						skillItems_[index].SetOperate(isOperate_ && skillDisp);
						skillItems_[index].Update();
					}
				}
			}

			// メッセージ ///////////////////////////
			if(msgInfoes_ != null)
			{
				for(int i=0 ; i<(int)MSG_ID.NUM ; i++)
				{
					UIMessageCtrl msgCtrl = msgInfoes_[i].msgCtrl;
					if(msgCtrl != null)
					{
						// Both messages follow the tail, using the same window position as the
						// items.
						pos = GetMessageSuitableDispPos((MSG_ID)i, true);
						size = GetMessageSuitableDispSize((MSG_ID)i);
						// For example, a display height of 24 gives a scale of 24 / 48 = 0.5 on x
						// and y.
						float resYRatio = size.y / MSG_RES_SIZE_Y;
						// The black base color is kept, and only its alpha follows the fade.
						Color color = new Color(g_msgColor.r, g_msgColor.g, g_msgColor.b, g_msgColor.a * dispColor_.a);
						// Enables the message each frame, which undoes a SetUIEnable(false) on the
						// messages.
						msgCtrl.SetEnable(true);
						msgCtrl.SetDisp(isDisp_);
						msgCtrl.SetPos(pos);
						msgCtrl.SetScale(new Vector3(resYRatio, resYRatio, 1.0f));
						msgCtrl.SetColor(color);
					}
				}
			}
		}

		/// <summary>
		/// UI操作可能設定.
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			// ウィンドウボタン ///////////////////////////
			UIWindowButtonCtrl winCtrl = null;
			UIWindowButtonCtrl tailCtrl = null;
			// Missing button info or controls are skipped, so this can run in any state where the
			// arrays exist.
			if(btnInfoes_ != null)
			{
				winCtrl = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
				tailCtrl = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
			}
			if(winCtrl != null) winCtrl.SetEnable(isUIEnable);
			if(tailCtrl != null) tailCtrl.SetEnable(isUIEnable);

			// スキルタイトルアイテム ///////////////////////////
			if(skillTitleItems_ != null)
			{
				for(int i=0 ; i<TITLE_ITEM_NUM ; i++)
				{
					if(skillTitleItems_[i] != null)
					{
						skillTitleItems_[i].SetUIEnable(isUIEnable);
					}
				}
			}

			// スキルアイテム ///////////////////////////
			if(skillItems_ != null)
			{
				for(int i=0 ; i<ITEM_NUM ; i++)
				{
					if(skillItems_[i] != null)
					{
						skillItems_[i].SetUIEnable(isUIEnable);
					}
				}
			}

			// メッセージ ///////////////////////////
			if(msgInfoes_ != null)
			{
				for(int i=0 ; i<(int)MSG_ID.NUM ; i++)
				{
					if(msgInfoes_[i].msgCtrl != null)
					{
						msgInfoes_[i].msgCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}

		/// <summary>
		/// 表示設定.
		/// </summary>
		/// <param name="isDisp">表示フラグ</param>
		public override void SetDisp(bool isDisp)
		{
			// The single-flag overload always uses the non-immediate transition.
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// 表示設定.
		/// </summary>
		/// <param name="isDisp">表示フラグ</param>
		/// <param name="isImmediately">即時フラグ</param>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			// The flag is stored first, because Update reads isDisp_ to drive the fade and the
			// item visibility.
			isDisp_ = isDisp;

			// ボタン ///////////////////////////
			UIWindowButtonCtrl winCtrl = null;
			UIWindowButtonCtrl tailCtrl = null;
			if(btnInfoes_ != null)
			{
				winCtrl = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
				tailCtrl = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
			}
			if(winCtrl != null) winCtrl.SetDisp(isDisp_, isImmediately);
			if(tailCtrl != null) tailCtrl.SetDisp(isDisp_, isImmediately);

			// スキルタイトルアイテム ///////////////////////////
			if(skillTitleItems_ != null)
			{
				for(int i=0 ; i<TITLE_ITEM_NUM ; i++)
				{
					// Uses the same rule as Update: a title stays hidden when its slot has no
					// skills.
					int skillNum = GetSlotSkillNum((PlayerEquipSlot)i);
					bool skillTitleDisp = (skillNum > 0);
					if(skillTitleItems_[i] != null)
					{
						skillTitleItems_[i].SetDisp(isDisp_ && skillTitleDisp, isImmediately);
					}
				}
			}

			// スキルアイテム ///////////////////////////
			if(skillItems_ != null)
			{
				for(int i=0 ; i<TITLE_ITEM_NUM ; i++)
				{
					for(int j=0 ; j<4 ; j++)
					{
						int index = 4 * i + j;
						string skillID = skillInfo_.prims[i,j].skillID;
						// A cell with an empty skill ID stays hidden even when the window is
						// shown.
						bool skillDisp = (skillID != string.Empty);
						if(skillItems_[index] != null)
						{
							skillItems_[index].SetDisp(isDisp_ && skillDisp, isImmediately);
						}
					}
				}
			}

			// メッセージ ///////////////////////////
			if(msgInfoes_ != null)
			{
				for(int i=0 ; i<(int)MSG_ID.NUM ; i++)
				{
					if(msgInfoes_[i].msgCtrl != null)
					{
						msgInfoes_[i].msgCtrl.SetDisp(isDisp_, isImmediately);
					}
				}
			}
		}

		/// <summary>
		/// 操作中判定.
		/// </summary>
		/// <returns>判定結果</returns>
		public bool IsOperating()
		{
			// ボタン ///////////////////////////
			UIWindowButtonCtrl winCtrl = null;
			UIWindowButtonCtrl tailCtrl = null;
			if(btnInfoes_ != null)
			{
				winCtrl = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
				tailCtrl = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
			}
			// Reports true as soon as the frame, the tail or any skill button is being operated.
			// Title items are not checked.
			if(winCtrl != null && winCtrl.IsOperating()) { return true; }
			if(tailCtrl != null && tailCtrl.IsOperating()) { return true; }

			// スキルアイテム ///////////////////////////
			if(skillItems_ != null)
			{
				for(int i=0 ; i<ITEM_NUM ; i++)
				{
					if(skillItems_[i] != null && skillItems_[i].IsButtonOperating()) { return true; }
				}
			}

			return false;
		}

		/// <summary>
		/// スキルアイテムボタン数取得.
		/// </summary>
		/// <returns>ボタン数</returns>
		public int GetSkillItemButtonNum()
		{
			// Always 12, matching the valid index range 0 to 11 of the per-button accessors below.
			return ITEM_NUM;
		}

		/// <summary>
		/// スキルアイテム全ボタンリセット.
		/// </summary>
		public void ResetSkillItemAllButton()
		{
			if(skillItems_ != null)
			{
				for(int i=0 ; i<ITEM_NUM ; i++)
				{
					if(skillItems_[i] != null)
					{
						skillItems_[i].ResetButton();
					}
				}
			}
		}

		/// <summary>
		/// スキルアイテムボタン決定判定.
		/// </summary>
		/// <returns>判定結果</returns>
		/// <param name="index">インデックス</param>
		public bool IsSkillItemButtonDecide(int index)
		{
			// An out-of-range index or a missing item gives false rather than an exception. The
			// other per-index accessors return empty or 0 the same way.
			if(skillItems_ != null && index>=0 && index<ITEM_NUM && skillItems_[index] != null)
			{
				return skillItems_[index].IsButtonDecide();
			}
			return false;
		}

		/// <summary>
		/// スキルアイテム長押し判定.
		/// </summary>
		/// <returns>判定結果</returns>
		/// <param name="index">インデックス</param>
		public bool IsSkillItemButtonLongTouch(int index)
		{
			if(skillItems_ != null && index>=0 && index<ITEM_NUM && skillItems_[index] != null)
			{
				return skillItems_[index].IsButtonLongTouch();
			}
			return false;
		}

		/// <summary>
		/// スキルアイテムボタンスキルID取得.
		/// </summary>
		/// <returns>スキルID</returns>
		/// <param name="index">インデックス</param>
		public string GetSkillItemButtonSkillID(int index)
		{
			if(skillItems_ != null && index>=0 && index<ITEM_NUM && skillItems_[index] != null)
			{
				return skillItems_[index].GetSkillID();
			}
			return string.Empty;
		}

		/// <summary>
		/// スキルアイテムボタン残りターン数取得.
		/// </summary>
		/// <returns>残りターン数</returns>
		/// <param name="index">インデックス</param>
		public int GetSkillItemButtonRestTurnNum(int index)
		{
			if(skillItems_ != null && index >= 0 && index < ITEM_NUM && skillItems_[index] != null)
			{
				return skillItems_[index].GetRestTurnNum();
			}
			return 0;
		}

		/// <summary>
		/// スキルアイテムボタンスキルインデックス取得.
		/// </summary>
		/// <returns>スキルインデックス</returns>
		/// <param name="index">インデックス</param>
		public int GetSkillItemButtonSkillIndex(int index)
		{
			// The button index is also the skill index. SetupSkill places action key k at slot
			// k/4, position k%4, which is button 4*(k/4)+k%4 = k for keys 0 to 11.
			return index;
		}

		/// <summary>
		/// スキルアイテムボタン表示サイズ取得.
		/// </summary>
		/// <returns>ボタン表示サイズ</returns>
		public Vector2 GetSkillItemButtonDispSize()
		{
			// Passes no skill count, so the height is sized for SKILL_STD skills rather than the
			// current count.
			return GetItemSuitableDispSize();
		}

		/// <summary>
		/// スキルセットアップ.
		/// </summary>
		/// <param name="actor">アクター</param>
		/// <param name="isUndecidable">選択不可フラグ</param>
		/// <param name="isOpponent">相手フラグ</param>
		public void SetupSkill(IBattleActor actor, bool isUndecidable = false, bool isOpponent = false)
		{
			// Returns before touching anything when there is no actor or the layout arrays are
			// gone, for example after Term. In that case the previous layout is kept.
			if(actor == null) { return; }
			if(skillInfo_.titlePrims == null) { return; }
			if(skillInfo_.prims == null) { return; }
			if(skillInfo_.msgPrims == null) { return; }

			// This is null for any actor that is not a PlayerData. Equipment IDs then stay empty,
			// and the title falls back to the enemy name or to nothing.
			PlayerData player = actor as PlayerData;

			// スキル情報セットアップ
			float totalLineTop = 0.0f;
			MsgPrim msgPrim = new MsgPrim();
			for(int i=0 ; i<TITLE_ITEM_NUM ; i++)
			{
				skillInfo_.titlePrims[i].Clear();
				// The equipment for slot value i is stored under the same index, so titlePrims
				// follows the slot value order.
				skillInfo_.titlePrims[i].equipID = player != null ? player.GetEquip((PlayerEquipSlot)i).EquipmentID : string.Empty;
				for(int j=0 ; j<4 ; j++)
				{
					skillInfo_.prims[i,j].Clear();
				}
			}
			for(int i=0 ; i<(int)MSG_ID.NUM ; i++)
			{
				skillInfo_.msgPrims[i].Clear();
			}
			msgPrim.Clear(); msgPrim.lineTop = totalLineTop; msgPrim.lineNum = PLAYER_TITLE_MSG_DISP_LINE_SIZE; totalLineTop += msgPrim.lineNum;
			skillInfo_.msgPrims[0] = msgPrim;
			int[] skillCount = new int[TITLE_ITEM_NUM];
			solritor.Debug.Assert(skillCount != null);
			for(int i=0 ; i<TITLE_ITEM_NUM ; i++)
			{
				skillCount[i] = 0;
			}
			// Each action key is split into a slot and a position. For example, key 6 becomes slot
			// 1, position 2.
			foreach(KeyValuePair<int, ActionInfo> pair in actor.GetActionStatus().ActionInfos)
			{
				int key = pair.Key;
				int slot = key / 4;
				int index = key % 4;
				// Keys of 12 and above fall outside the three slots and are ignored. Each slot
				// also takes at most four entries.
				if(slot >= TITLE_ITEM_NUM) { continue; }
				if(skillCount[slot] >= 4) { continue; }
				// The stored ID is the one BattleUty returns for the action's skill ID, and it is
				// also the ID used for the selectability check.
				string skillID = BattleUty.GetSkillData(pair.Value.SkillID).ID;
				skillInfo_.prims[slot,index].skillID = skillID;
				skillInfo_.prims[slot,index].restTurnNum = pair.Value.RestTurnNum;
				// The caller's flag forces every skill to be undecidable. Otherwise each skill is
				// checked against the actor individually.
				skillInfo_.prims[slot,index].isUndecidable = (isUndecidable || BattleUty.IsSelectableSkillID(skillID, actor) == false);
				skillCount[slot]++;
			}
			skillCount = null;
			Dictionary<string, List<IntVec2> > skillDic = new Dictionary<string, List<IntVec2> >();
			for(int i=0 ; i<TITLE_ITEM_NUM ; i++)
			{
				// Slots are scanned right hand, left hand, then body. A skill ID that appears in
				// several slots collects all of its cells in one list.
				PlayerEquipSlot equipSlot = g_equipSlotOrderList[i];	// 装備スロットを入れ替える
				int skillNum = GetSlotSkillNum(equipSlot);
				if(skillNum > 0)
				{
					for(int j=0 ; j<4 ; j++)
					{
						string skillID = skillInfo_.prims[(int)equipSlot,j].skillID;
						if(skillID != string.Empty)
						{
							// The first time an ID is seen it gets a new list. Later cells with
							// the same ID are added to that list, so they are laid out one after
							// another.
							if(skillDic.ContainsKey(skillID) == false)
							{
								skillDic.Add(skillID, new List<IntVec2>());
							}
							skillDic[skillID].Add(new IntVec2((int)equipSlot, j));
						}
					}
				}
			}
			// Each skill takes 1.2 lines: a 0.1 gap, 1.0 line of item, then 0.1 more. For example,
			// two skills after the title get lineTop 0.9 and 2.1, and the cursor ends at 3.2.
			foreach(KeyValuePair<string, List<IntVec2> > pair in skillDic)
			{
				List<IntVec2> intVecList = pair.Value;
				foreach(IntVec2 intVec in intVecList)
				{
					totalLineTop += ITEM_MARGIN_DISP_LINE_SIZE;
					skillInfo_.prims[intVec.x, intVec.y].lineTop = totalLineTop;
					skillInfo_.prims[intVec.x, intVec.y].lineNum = 1.0f;
					totalLineTop += 1.1f;
				}
			}
			// The manual follows the last skill with 0.5 lines. With the two-skill example it
			// starts at 3.2, giving a whole height of 3.7 lines.
			msgPrim.Clear(); msgPrim.lineTop = totalLineTop; msgPrim.lineNum = MANUAL_MSG_DISP_LINE_SIZE; totalLineTop += msgPrim.lineNum;
			skillInfo_.msgPrims[1] = msgPrim;

			// メッセージセットアップ
			if(msgInfoes_ != null)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				string msgStr = null;
				for(int i=0 ; i<(int)MSG_ID.NUM ; i++)
				{
					UIMessageCtrl msgCtrl = msgInfoes_[i].msgCtrl;
					if(msgCtrl != null)
					{
						Vector2 msgDispSize = GetMessageSuitableDispSize((MSG_ID)i);
						// For example, a message display size of 540 x 24 gives yRatio 0.5. The
						// line width in the message's own 48-pixel scale is then 1080, which is
						// what the text is fitted to.
						float yRatio = msgDispSize.y / MSG_RES_SIZE_Y;
						solritor.Font font = msgCtrl.GetMessage().GetFont();
						Vector2 lineSize = msgDispSize / yRatio;
						sb.Length = 0;
						switch((MSG_ID)i)
						{
						case MSG_ID.PLAYER_TITLE:
							if(player != null)
							{
								// プレイヤー肩書き
								parser_.SetPresetText(0, player.Name);
								// Presets 0 to 2 hold the name, the localized job name and the
								// current job level. They are then substituted into the
								// player-title template text.
								parser_.SetPresetText(1, TextMng.GetTextObj("MES_Job_" + player.Job.ToString()).GetDispText(0));
								parser_.SetPresetText(2, player.GetCurrentJobLevel().ToString());
								sb.Append(parser_.ParseText(TextMng.GetTextObj("MES_Dialog_Town_PlayerTitle").GetDispText(0)));
							}
							else if(actor is EnemyData)
							{
								// An actor that is neither a player nor an enemy leaves the title
								// empty.
								sb.Append((actor as EnemyData).GetDispName());
							}
							break;
						case MSG_ID.MANUAL:
							// マニュアル
							sb.Append(TextMng.GetTextObj("MES_Battle_SkillWin_Manual").GetDispText(0));
							break;
						}
						msgStr = sb.ToString();
						Vector2 drawSize = font.GetStringDrawSize(msgStr);
						// The measured text width is compared with the available line width, and
						// the string returned by GetSizeReducedString is the one displayed.
						msgStr = TimelineDataHelper.GetSizeReducedString(msgStr, drawSize.x, lineSize.x);
						msgCtrl.StartMessage(msgStr);
						msgCtrl.SetColor(g_msgColor);
					}
				}
			}

			// Setting the total height changes GetSuitableDispSize, so the window resizes on the
			// next Update.
			skillInfo_.wholeLineNum = totalLineTop;

			// The side is stored last. Message text and sizes above do not depend on it, and
			// positions pick it up in Update.
			isOpponent_ = isOpponent;
		}

		/// <summary>
		/// スロットスキル数取得.
		/// </summary>
		/// <returns>スロットスキル数</returns>
		/// <param name="slot">スロット</param>
		public int GetSlotSkillNum(PlayerEquipSlot slot)
		{
			// The slot value is used directly as the row, so only the values 0 to 2 are valid.
			if(skillInfo_.prims == null) { return 0; }
			int slotSkillNum = 0;
			for(int i=0 ; i<4 ; i++)
			{
				// Counts the non-empty IDs in the slot's four positions, giving a result from 0 to
				// 4.
				if(skillInfo_.prims[(int)slot,i].skillID != string.Empty) { slotSkillNum++; }
			}
			return slotSkillNum;
		}

		/// <summary>
		/// スキル数取得.
		/// </summary>
		/// <returns>スキル数</returns>
		public int GetSkillNum()
		{
			if(skillInfo_.prims == null) { return 0; }
			int skillNum = 0;
			for(int i=0 ; i<TITLE_ITEM_NUM ; i++)
			{
				int slotSkillNum = GetSlotSkillNum((PlayerEquipSlot)i);
				skillNum += slotSkillNum;
			}
			return skillNum;
		}

		/// <summary>
		/// スキル最大表示行数取得.
		/// </summary>
		/// <returns>行数</returns>
		public static float GetSkillMaxDispLineNum()
		{
			// Twelve skills give 14.4 lines.
			return GetSkillTotalDispLineNum(ITEM_NUM);
		}

		/// <summary>
		/// スキル全体表示行数取得.
		/// </summary>
		/// <returns>行数</returns>
		/// <param name="skillNum">スキル数</param>
		public static float GetSkillTotalDispLineNum(int skillNum)
		{
			// 1.2 lines per skill, matching the 0.1 + 1.0 + 0.1 spacing that SetupSkill uses. For
			// example, eight skills give 9.6 lines.
			return 1.2f * skillNum;
		}

		/// <summary>
		/// メッセージ全体表示行数取得.
		/// </summary>
		/// <returns>行数</returns>
		public static float GetMessageTotalDispLineNum()
		{
			// This is the title's 0.8 lines plus the manual's 0.5 lines.
			return 1.3f;
		}

		/// <summary>
		/// 全体行数取得.
		/// </summary>
		/// <returns>全体行数</returns>
		public float GetWholeLineNum()
		{
			return skillInfo_.wholeLineNum;
		}

		/// <summary>
		/// 尻尾位置縦設定.
		/// </summary>
		/// <param name="tailPosY">位置</param>
		public void SetTailPosY(float tailPosY)
		{
			// Stores the value unclamped. GetTailSuitableDispPos applies the limits each time it
			// is read.
			tailPosY_ = tailPosY;
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		private void Init()
		{
			// 共通 ///////////////////////////
			isDisp_ = false;
			// Input starts enabled, and Update passes isOperate_ to every control and item.
			isOperate_ = true;

			// ボタン管理 ///////////////////////////
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for(int i=0 ; i<(int)BTN_ID.NUM ; i++)
			{
				// Only the control reference differs between entries. It is filled in below once
				// the UI list has been registered.
				btnInfoes_[i] = new BtnInfo(true, true);
			}

			// メッセージ管理 ///////////////////////////
			msgInfoes_ = new MsgInfo[(int)MSG_ID.NUM];
			for(int i=0 ; i<(int)MSG_ID.NUM ; i++)
			{
				msgInfoes_[i] = new MsgInfo(true, true);
			}

			// スキル情報 ///////////////////////////
			skillInfo_.titlePrims = new SkillTitlePrim[TITLE_ITEM_NUM];
			solritor.Debug.Assert(skillInfo_.titlePrims != null);
			// The second dimension is fixed at four positions per slot, matching the loops
			// throughout this class.
			skillInfo_.prims = new SkillPrim[TITLE_ITEM_NUM,4];
			solritor.Debug.Assert(skillInfo_.prims != null);
			skillInfo_.msgPrims = new MsgPrim[(int)MSG_ID.NUM];
			solritor.Debug.Assert(skillInfo_.msgPrims != null);
			for(int i=0 ; i<TITLE_ITEM_NUM ; i++)
			{
				skillInfo_.titlePrims[i].Clear();
				for(int j=0 ; j<4 ; j++)
				{
					skillInfo_.prims[i,j].Clear();
				}
			}
			for(int i=0 ; i<(int)MSG_ID.NUM ; i++)
			{
				skillInfo_.msgPrims[i].Clear();
			}
			skillInfo_.wholeLineNum = 0.0f;

			// スキルアイテム ///////////////////////////
			skillItems_ = new BattleSkillItem[ITEM_NUM];
			solritor.Debug.Assert(skillItems_ != null);
			for(int i=0 ; i<ITEM_NUM ; i++)
			{
				// Item 0 is built with null, and items 1 to 11 each receive item 0 in their
				// constructor.
				if(i == 0) { skillItems_[i] = new BattleSkillItem(null); }
				else { skillItems_[i] = new BattleSkillItem(skillItems_[0]); }
				solritor.Debug.Assert(skillItems_[i] != null);
				skillItems_[i].SetMode(BattleSkillItem.Mode.Normal);
			}

			// 色 ///////////////////////////
			winColors_ = new Color[(int)BTN_ID.NUM*2];
			solritor.Debug.Assert(winColors_ != null);	
			for(int i=0 ; i<(int)BTN_ID.NUM*2 ; i++)
			{
				winColors_[i] = Color.white;
			}

			// UIウィジェット生成 ///////////////////////////
			UIMng.GetInstance().AddWindowButtonList(g_infoList);
			for(int i=0 ; i<(int)BTN_ID.NUM ; i++)
			{
				// Controls are found by the fixed names in the static build list. If a search
				// fails, the control reference stays null.
				UIWindowButtonCtrl ctrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
				if(ctrl != null) { btnInfoes_[i].btnCtrl = ctrl; }
			}
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			for(int i=0 ; i<(int)MSG_ID.NUM ; i++)
			{
				UIMessageCtrl ctrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
				if(ctrl != null) { msgInfoes_[i].msgCtrl = ctrl; }
			}
			// The parser is needed by SetupSkill to build the player title.
			CreateTagParser();

			// 共通 ///////////////////////////
			isOpponent_ = false;

			// 表示 ///////////////////////////
			tailPosY_ = 0.0f;
			fadeCount_ = 0;
			dispColor_ = Color.white;
		}

		/// <summary>
		/// 終了化.
		/// </summary>
		private void Term()
		{
			// UIウィジェット破棄 ///////////////////////////
			DestroyTagParser();
			// The UI lists are removed with the same static build lists that Init registered.
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
			UIMng.GetInstance().DeleteWindowButtonList(g_infoList);

			// 色 ///////////////////////////
			winColors_ = null;

			// スキルアイテム ///////////////////////////
			if(skillItems_ != null)
			{
				for(int i=0 ; i<ITEM_NUM ; i++)
				{
					// Each item gets PreDestroy before its reference is dropped.
					if(skillItems_[i] != null) { skillItems_[i].PreDestroy(); skillItems_[i] = null; }
				}
				skillItems_ = null;
			}

			// スキルタイトルアイテム ///////////////////////////
			if(skillTitleItems_ != null)
			{
				for(int i=0 ; i<TITLE_ITEM_NUM ; i++)
				{
					if(skillTitleItems_[i] != null) { skillTitleItems_[i].PreDestroy(); skillTitleItems_[i] = null; }
				}
				skillTitleItems_ = null;
			}

			// スキル情報 ///////////////////////////
			if(skillInfo_.prims != null)
			{
				skillInfo_.prims = null;
			}
			if(skillInfo_.titlePrims != null)
			{
				skillInfo_.titlePrims = null;
			}

			// メッセージ管理 ///////////////////////////
			if(msgInfoes_ != null)
			{
				msgInfoes_ = null;
			}

			// ボタン管理 ///////////////////////////
			if(btnInfoes_ != null)
			{
				btnInfoes_ = null;
			}
		}

		/// <summary>
		/// 表示設置位置取得.
		/// </summary>
		/// <returns>位置</returns>
		private Vector3 GetSuitableDispPos()
		{
			// Gives the window position without following the tail. GetTailSuitableDispPos uses
			// this overload, which keeps it from calling back into itself.
			return GetSuitableDispPos(false);
		}

		/// <summary>
		/// 表示設置位置取得.
		/// </summary>
		/// <returns>位置</returns>
		/// <param name="isFollowTail">尻尾に追従する</param>
		private Vector3 GetSuitableDispPos(bool isFollowTail)
		{
			Vector2 navBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 homeTabSize = HomeTab.GetSuitableDispSize();
			Vector2 size = GetSuitableDispSize();
			Vector3 pos;
			Vector2 resolution = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();

			// Only y differs between the two branches. The tail's x is derived from the
			// non-following position, and this matches because x is computed identically in both.
			if(isFollowTail)
			{
				Vector2 tailSize = (Vector2)GetTailSuitableDispPos();
				// The center sits half a window in from the screen edge. For example, if the
				// screen width divided by resRatio is 1000 and the window is 625 wide, a player
				// window centers at -500 + 312.5 = -187.5.
				if(isOpponent_) { pos.x = resolution.x * 0.5f / resRatio + size.x * -0.5f; }
				else { pos.x = resolution.x * -0.5f / resRatio + size.x * 0.5f; }
				pos.y = tailSize.y;
				pos.z = WIN_POS_Z;
			}
			else
			{
				if(isOpponent_) { pos.x = resolution.x * 0.5f / resRatio + size.x * -0.5f; }
				else { pos.x = resolution.x * -0.5f / resRatio + size.x * 0.5f; }
				// Centers the window in the space left between the navigation bar height and the
				// home tab height.
				pos.y = (navBarSize.y - homeTabSize.y) * -0.5f;
				pos.z = WIN_POS_Z;
			}

			// Keeps the whole window below the navigation bar and above the home tab, checking the
			// upper limit first.
			float maxPos = resolution.y * 0.5f / resRatio - (navBarSize.y + size.y * 0.5f);
			if(pos.y > maxPos) { pos.y = maxPos; }
			float minPos = resolution.y * -0.5f / resRatio + (homeTabSize.y + size.y * 0.5f);
			if(pos.y < minPos) { pos.y = minPos; }

			return pos;
		}

		/// <summary>
		/// 表示合わせサイズ取得.
		/// </summary>
		/// <returns>サイズ</returns>
		private Vector2 GetSuitableDispSize()
		{
			// サイズが動的に変わるパターンがある(ウィンドウボタン半径最小の都合)ので毎回計算で。
			Vector2 navBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 homeTabSize = HomeTab.GetSuitableDispSize();
			// Item height depends on the current skill count, so the window height shrinks with
			// the items on small screens.
			Vector2 itemSize = GetItemSuitableDispSize(GetSkillNum());
			float wholeLineNum = GetWholeLineNum();
			Vector2 size;
			Vector2 resolution = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			size.x = resolution.x * WIN_DISP_RATIO_X / resRatio;
			// The total line height plus the scaled top and bottom margins. For example, 3.7 lines
			// at 64 pixels plus two 12-pixel margins gives 260.8 when both ratios are 1.
			size.y = itemSize.y * wholeLineNum + ITEM_MARGIN_Y / resRatio * dpiRatio * 2.0f;

			// Caps the height at the space between the navigation bar and the home tab.
			float maxYSize = resolution.y / resRatio - (navBarSize.y + homeTabSize.y);
			if(size.y > maxYSize) { size.y = maxYSize; }

			return size;
		}

		/// <summary>
		/// 尻尾表示設置位置取得.
		/// </summary>
		/// <returns>位置</returns>
		private Vector3 GetTailSuitableDispPos()
		{
			Vector2 navBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 homeTabSize = HomeTab.GetSuitableDispSize();
			Vector3 windowPos = GetSuitableDispPos();
			Vector2 windowSize = GetSuitableDispSize();
			Vector2 tailSize = GetTailSuitableDispSize();
			Vector3 pos;
			Vector2 resolution = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			// Places the tail past the window's inner screen-facing edge by a scaled 8.375 pixels:
			// the right edge for a player, the left edge for an opponent.
			if(isOpponent_) { pos.x = windowPos.x + windowSize.x * -0.5f + TAIL_DISP_OFS_X / resRatio * dpiRatio * -1.0f; }
			else { pos.x = windowPos.x + windowSize.x * 0.5f + TAIL_DISP_OFS_X / resRatio * dpiRatio; }
			pos.y = tailPosY_;
			pos.z = TAIL_POS_Z;

			// Clamps the tail with an extra scaled 18 pixels away from the navigation bar and the
			// home tab.
			float maxPos = resolution.y * 0.5f / resRatio - (navBarSize.y + 18.0f / resRatio * dpiRatio + tailSize.y * 0.5f);
			if(pos.y > maxPos) { pos.y = maxPos; }
			float minPos = resolution.y * -0.5f / resRatio + (homeTabSize.y + 18.0f / resRatio * dpiRatio + tailSize.y * 0.5f);
			if(pos.y < minPos) { pos.y = minPos; }

			return pos;
		}

		/// <summary>
		/// 尻尾表示合わせサイズ取得.
		/// </summary>
		/// <returns>サイズ</returns>
		private Vector2 GetTailSuitableDispSize()
		{
			Vector2 size;
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			// The tail has a fixed 32 x 32 pixel size, scaled like the other pixel constants.
			size.x = TAIL_DISP_SIZE_X / resRatio * dpiRatio;
			size.y = TAIL_DISP_SIZE_Y / resRatio * dpiRatio;

			return size;
		}

		/// <summary>
		/// アイテム表示合わせサイズ取得.
		/// </summary>
		/// <returns>サイズ</returns>
		/// <param name="skillNum">スキル数</param>
		public static Vector2 GetItemSuitableDispSize(int skillNum = -1)
		{
			// サイズが動的に変わるパターンがある(ウィンドウボタン半径最小の都合)ので毎回計算で。
			Vector2 navBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 homeTabSize = HomeTab.GetSuitableDispSize();
			Vector2 itemSize;
			Vector2 resolution = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			// Item width is the window width minus the scaled side margins on both sides.
			itemSize.x = resolution.x * WIN_DISP_RATIO_X / resRatio - ITEM_MARGIN_X / resRatio * dpiRatio * 2.0f;
			itemSize.y = ITEM_DISP_SIZE_Y / resRatio * dpiRatio;

			float wholeLineNum = GetMessageTotalDispLineNum();
			// Counts at least SKILL_MIN skills, and a negative count uses SKILL_STD. For example,
			// three skills count as eight, giving 1.3 + 9.6 = 10.9 lines.
			if(skillNum >= 0) { wholeLineNum += GetSkillTotalDispLineNum(Mathf.Max(skillNum, SKILL_MIN)); }
			else { wholeLineNum += GetSkillTotalDispLineNum(SKILL_STD); }
			float maxYSize = resolution.y / resRatio - (navBarSize.y + homeTabSize.y + ITEM_MARGIN_Y / resRatio * dpiRatio * 2.0f);
			// If 10.9 lines of 64 pixels do not fit between the bars, the item height becomes the
			// available height divided by 10.9.
			if(itemSize.y * wholeLineNum > maxYSize && wholeLineNum > 0.0f) { itemSize.y = maxYSize / wholeLineNum; }

			return itemSize;
		}

		/// <summary>
		/// メッセージ表示設置位置取得.
		/// </summary>
		/// <returns>位置</returns>
		/// <param name="id">ID</param>
		/// <param name="isFollowTail">尻尾に追従する</param>
		private Vector3 GetMessageSuitableDispPos(MSG_ID id, bool isFollowTail)
		{
			Vector3 bgPos = GetSuitableDispPos(isFollowTail);
			Vector2 bgSize = GetSuitableDispSize();
			Vector2 itemSize = GetItemSuitableDispSize(GetSkillNum());
			float lineTop = skillInfo_.msgPrims[(int)id].lineTop;
			float lineNum = skillInfo_.msgPrims[(int)id].lineNum;
			Vector3 pos;
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			pos.x = bgPos.x;
			// Uses the same top-edge formula as the items, so the messages line up with the spans
			// SetupSkill assigned.
			pos.y = bgPos.y + bgSize.y * 0.5f + -ITEM_MARGIN_Y / resRatio * dpiRatio + itemSize.y * -(lineTop + lineNum * 0.5f);
			pos.z = MSG_POS_Z;

			return pos;
		}

		/// <summary>
		/// メッセージ表示合わせサイズ取得.
		/// </summary>
		/// <returns>サイズ</returns>
		/// <param name="id">ID</param>
		private Vector2 GetMessageSuitableDispSize(MSG_ID id)
		{
			Vector2 bgSize = GetSuitableDispSize();
			Vector2 itemSize = GetItemSuitableDispSize(GetSkillNum());
			float lineNum = skillInfo_.msgPrims[(int)id].lineNum;
			Vector2 size;

			// The text box is 90 percent of the window width, and its height is the message's line
			// count times the item height.
			size.x = bgSize.x * MSG_DISP_RATIO_X;
			size.y = itemSize.y * lineNum;

			return size;
		}

		/// <summary>
		/// 表示セットアップ.
		/// </summary>
		private void SetupDisp()
		{
			// ウィンドウ ///////////////////////////
			SetupWindowDisp();
		}

		/// <summary>
		/// ウィンドウ表示セットアップ.
		/// </summary>
		private void SetupWindowDisp()
		{
			// ウィンドウボタン管理 ///////////////////////////
			UIWindowButtonCtrl winCtrl = null;
			UIWindowButtonCtrl tailCtrl = null;
			if(btnInfoes_ != null)
			{
				winCtrl = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
				tailCtrl = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
			}
			// Both the frame and the tail are re-enabled every frame, with visibility and input
			// taken from isDisp_ and isOperate_.
			winCtrl.SetEnable(true);
			winCtrl.SetDisp(isDisp_);
			winCtrl.SetInput(isOperate_);
			tailCtrl.SetEnable(true);
			tailCtrl.SetDisp(isDisp_);
			tailCtrl.SetInput(isOperate_);

			// 表示位置
			Vector3 winPos = GetSuitableDispPos(true);
			Vector2 winSize = GetSuitableDispSize();
			winCtrl.SetPos(winPos);
			winCtrl.SetSize(winSize);
			// The frame receives all four window colors, while the tail below receives only the
			// single faded color.
			winCtrl.SetColor(winColors_);

			// 表示位置
			tailCtrl.SetPos(GetTailSuitableDispPos());
			tailCtrl.SetSize(GetTailSuitableDispSize());
			tailCtrl.SetColor(dispColor_);
			// Picks animation 0 for an opponent and animation 1 for a player, for both the off and
			// on states.
			if(isOpponent_)
			{
				tailCtrl.SetOffAnimNo(0);
				tailCtrl.SetOnAnimNo(0);
			}
			else
			{
				tailCtrl.SetOffAnimNo(1);
				tailCtrl.SetOnAnimNo(1);
			}

			// 決定されていたらリセット
			if(winCtrl.IsDecide()) { winCtrl.Reset(); }
			if(tailCtrl.IsDecide()) { tailCtrl.Reset(); }
		}

		/// <summary>
		/// テキストタグパーサー生成.
		/// </summary>
		private void CreateTagParser()
		{
			// Called once from Init. DestroyTagParser below releases it during Term.
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}

		/// <summary>
		/// テキストタグパーサー破棄.
		/// </summary>
		private void DestroyTagParser()
		{
			// Guarded by a null check, so a repeated call does nothing.
			if(parser_ != null) { parser_.PreDestroy(); parser_ = null; }
		}
	}
}
