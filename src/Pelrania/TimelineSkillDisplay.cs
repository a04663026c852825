/*
 * Shows the details of one SkillData as a panel drawn over a TimelineSkillBg backdrop, with text
 * drawn through a message control's font and a sprite for the skill's category icon. Callers set
 * the skill with SetSkillData and call Update each frame. Update recomputes the area between the
 * home tab and navigation bar, runs touch handling, then positions the backdrop, text and icon.
 * The text is redrawn only when the skill, the canvas size or the Refresh flag changes, and that
 * redraw also rebuilds the touch boxes and the icon anchor read elsewhere. PreDestroy releases the
 * parser, message control, sprite and backdrop.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

namespace Pelrania {

public class TimelineSkillDisplay : TimelinePartsBase {

	public TimelineSkillDisplay() {
		Init();
	}

    public void PreDestroy()
    {
		Term();
    }

	// 更新
	public void Update() {

		// 表示位置の計算
		baseDispPos_ = GetSuitableDispPos();
		baseDispSize_= GetSuitableDispSize();
		// Depth offsets below are fractions of this range: text sits at 0.3 of it (-17.06) and the
		// icon at 0.2 (-17.04).
		dispRangeZ_  = -0.2f;

		// 操作系リセット
		manualItemID_	= null;

		// 操作
		if(isOperate_) {
			// Runs before SetupMessageDisp, so hit tests use the boxes built by the previous
			// redraw; in the first frame the list is still empty and no touch can hit.
			ProcOperate();
		}

		// 背景
		SetupBgDisp();

		// メッセージ
		SetupMessageDisp();

		// カテゴリアイコン
		SetupCategoryIconDisp();
	}

	// UI表示状態
	public void SetUIEnable(bool isUIEnable) {
		// Kept so that SetupMessageDisp re-applies it to the message control on every Update.
		isUIEnable_ = isUIEnable;

		// 背景
		if(bg_ != null) {
			bg_.SetUIEnable(isUIEnable);
		}

		// テキスト
		if(msgCtrl_ != null) {
			msgCtrl_.SetEnable(isUIEnable);
		}
	}

	// 表示
	public override void SetDisp(bool isDisp) {
		SetDisp(isDisp, false);
	}
	public override void SetDisp(bool isDisp, bool isImmediately) {
		isDisp_		= isDisp;

		// 背景
		if(bg_ != null) {
			bg_.SetDisp(isDisp_, isImmediately);
		}

		// テキスト
		if(msgCtrl_ != null) {
			msgCtrl_.SetDisp(isDisp_, isImmediately);
		}

		// カテゴリアイコン
		if(categoryIcon_ != null) {
			// The icon is shown only when the panel is shown and a skill is set.
			categoryIcon_.SetDisp(isDisp_ && IsCategoryIconValid(), isImmediately);
		}
	}
	public bool IsDisp() {
		return isDisp_;
	}

	// スキルデータ
	public void SetSkillData(SkillData skill) {
		skill_ = skill;
	}
	public SkillData GetSkillData() {
		return skill_;
	}

	// リフレッシュ
	public void Refresh() {
		// Forces the next SetupMessageDisp to redraw even when the skill and canvas size are
		// unchanged; the flag is cleared after that redraw.
		isMsgRefresh_ = true;
	}

	// 手動指定された項目ID
	public string GetManualItemID() {
		// Non-null only after the Update in which a touch hit a box, because each Update resets it
		// to null before ProcOperate.
		return manualItemID_;
	}

	// 手動指定された位置
	public Vector3 GetManualPos() {
		// Not reset by Update, so it keeps the position of the last hit.
		return manualPos_;
	}

	//========================================================================
	// 内部
	//========================================================================

	// 初期化
	void Init() {

        // インスタンス作成
        int time = totalIndex_++;
        skill_          = null;

		// メッセージ
		msgSkill_		= null;
		msgCanvasSize_	= Vector2.zero;
		isUIEnable_		= true;
		// The static counter gives each instance a distinct control name, such as "MsgTSD_0" then
		// "MsgTSD_1", so that the lookup by name below finds this instance's control.
		msgModifiedName_                    = g_msgInfoList[0].name_ + "_" + time;
		isMsgRefresh_	= false;

		// 操作情報
		manualItemID_	= null;
		manualPos_		= Vector3.zero;

		// 表示位置
		baseDispPos_	= Vector3.zero;
		baseDispSize_	= Vector2.zero;
		dispRangeZ_		= 0.0f;

		// 背景
		bg_ = new TimelineSkillBg();
		solritor.Debug.Assert(bg_ != null);

		// テキスト
        UIMessageBuildInfo msgInfo = g_msgInfoList[0].Clone();
		// The name is set on the clone, leaving the g_msgInfoList entry with its base name for
		// later instances.
		msgInfo.name_	= msgModifiedName_;
        UIMng.GetInstance().AddMessage(msgInfo);
        // If no control is found, msgCtrl_ stays null and the text steps in SetUIEnable, SetDisp
        // and SetupMessageDisp are skipped.
        msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(msgModifiedName_);
		if(msgCtrl_ != null) {
			msgCtrl_.SetPitch(g_msgPitch);
            msgCtrl_.SetColor(g_msgColor);
		}

		// カテゴリアイコン
		categoryIcon_ = new solritor.Sprite(0);
		solritor.Debug.Assert(categoryIcon_ != null);
		categoryIcon_.Load("common_battle/common_battle.uss", "");
		categoryIconHeadPos_	= Vector3.zero;

		// 当たり判定
		atariInfoes_ = new List<AtariInfo>();

		// 文字列パーサ
		CreateTagParser();
	}

	// 終了
	void Term() {

		// 文字列パーサ
		DestroyTagParser();

		// 当たり判定
		if(atariInfoes_ != null) {
			atariInfoes_			= null;
		}

		// カテゴリアイコン
		if(categoryIcon_ != null) {
			categoryIcon_.PreDestroy(false);
			categoryIcon_			= null;
		}

		// テキスト
        if (msgCtrl_ != null) {
            // Removes the control registered under this instance's name from UIMng.
            UIMng.GetInstance().DeleteControl(msgCtrl_);
            msgCtrl_        = null;
        }

		// 背景
		if(bg_ != null) {
            bg_.PreDestroy();
            bg_				= null;
		}
	}

    // 操作処理
    void ProcOperate() {

		// 当たり判定
        if(solritor.Pad.IsTouched()) {
            // The touch is converted to world space, the space in which the boxes are stored.
            Vector2 dispPos = GameConst.GetWorldPosByScreenPos(solritor.Pad.GetTouchPoint());
			for(int i = 0, iNum = atariInfoes_.Count; i < iNum; ++i) {
				// Half-open test around the box centre: left and bottom edges count, right and top
				// do not. A box at (0,100) sized (200,40) covers x in [-100,100) and y in
				// [80,120); the first matching box wins.
				if((atariInfoes_[i].pos.x + atariInfoes_[i].size.x * -0.5f <= dispPos.x)
				&& (atariInfoes_[i].pos.x + atariInfoes_[i].size.x * 0.5f > dispPos.x)
				&& (atariInfoes_[i].pos.y + atariInfoes_[i].size.y * -0.5f <= dispPos.y)
				&& (atariInfoes_[i].pos.y + atariInfoes_[i].size.y * 0.5f > dispPos.y)) {
					manualItemID_		= atariInfoes_[i].itemID;
					manualPos_.x		= dispPos.x + baseDispSize_.x * MANUAL_DISP_OFS_RATIO_X;
					// With height 600 and ratio 0.05, the stored y is 30 above the touch.
					manualPos_.y		= dispPos.y + baseDispSize_.y * MANUAL_DISP_OFS_RATIO_Y;
					manualPos_.z		= 0.0f;
					break;
				}
			}
        }
    }

	// 表示位置取得
	Vector3 GetSuitableDispPos() {

		Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
		Vector2 tabSize = HomeTab.GetSuitableDispSize();

		Vector3 pos;
		pos.x =  0.0f;
		// Shifts the centre by half the difference of the tab and navigation bar heights: tab 100
		// and bar 60 give y = 20.
		pos.y = (tabSize.y - naviBarSize.y) * 0.5f;
		pos.z = WIN_POS_Z;
		return pos;
	}

	// 表示サイズ取得
	Vector2 GetSuitableDispSize() {

		Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
		Vector2 tabSize     = HomeTab.GetSuitableDispSize();

		Vector2 s;
		Vector2 res = GameConst.GetResolution();
        float ratio	= GameConst.GetResolutionRatio();
		s.x = res.x / ratio;
		// Width is the full screen width in display units and height drops both bars: resolution
		// 1536x2048 at ratio 2 with bars 60 and 100 gives 768 x 864.
		s.y = res.y / ratio - (naviBarSize.y + tabSize.y);
        return s;
	}

	// 背景の表示処理
    void SetupBgDisp() {
        if (bg_ == null) {
            return;
        }

		bg_.SetDisp(isDisp_);

		bg_.Update();
	}

	// メッセージの表示処理
	void SetupMessageDisp() {
		UIMessageCtrl msgCtrl = msgCtrl_;
		if(msgCtrl == null) {
			return;
		}

		// ディスプレイサイズからの補正
		float ratio		= baseDispSize_.y / MSG_RES_SIZE_Y;

		// The x offset ratio is 0, so the text is centred on the panel.
		Vector3 basePos	= new Vector3(baseDispPos_.x + baseDispSize_.x * MSG_DISP_OFS_RATIO_X, baseDispPos_.y, baseDispPos_.z + dispRangeZ_ * 0.3f);
		// Scale maps a canvas 768 units high onto the display height: a height of 864 gives ratio
		// 1.125.
		Vector3 addScale = new Vector3(ratio, ratio, 1.0f);

		Vector2 canvasSize;
		// Removes 15% margins on each side, then undoes the scale: width 768 at ratio 1.125 gives
		// (768 - 230.4) / 1.125 = 477.9. Height works out to 768 for any nonzero display height,
		// so only a width change alters the canvas size.
		canvasSize.x	= (baseDispSize_.x - baseDispSize_.x * (MSG_DISP_MARGIN_RATIO_LX + MSG_DISP_MARGIN_RATIO_RX)) / ratio;
		canvasSize.y	= baseDispSize_.y / ratio;

		// サイズが異なっていたら再描画
		if((skill_ != msgSkill_) || isMsgRefresh_ || (canvasSize != msgCanvasSize_)) {
			StringBuilder builder = new StringBuilder();
			solritor.Font font = msgCtrl.GetMessage().GetFont();
			font.ClearDraw();

			// Boxes are cleared together with the drawn text so that hits match what is on screen;
			// with no skill the canvas is left empty and no touch can hit.
			atariInfoes_.Clear();

			if(skill_ != null) {

				// データがある
				Vector2 strSize;
				// With a 40 pitch and 32-unit glyphs this is 4, which centres text within each
				// row.
				float subOfsY = (g_msgPitch.y - 32.0f) * 0.5f;

				//=====================
				// 片側
				// 上

				// スキルデータの名称(スキルカテゴリをアイコンとして表示するためここには含ません)
				{
					builder.Length = 0;
					builder.Append("<size=120>");
					builder.Append(skill_.GetDispName());
					builder.Append("</size>");
					if(builder.Length > 0) {
						string wordWrapped = builder.ToString();
						strSize = font.GetStringDrawSize(wordWrapped);
						wordWrapped = TimelineDataHelper.GetSizeReducedString(wordWrapped, strSize.x, canvasSize.x);
						// Measured again after reduction so that centring uses the reduced width.
						strSize = font.GetStringDrawSize(wordWrapped);
						// Canvas y grows downward from -384 at the top: the name sits at -384 + 8
						// + 4 = -372, centred horizontally.
						Vector2 strDispPos = new Vector2(strSize.x * -0.5f, canvasSize.y * -0.5f + g_msgPitch.y * 0.2f + subOfsY);
						font.DrawString(wordWrapped, strDispPos, true);

						// 当たり判定
						AtariInfo info = new AtariInfo();
						// Box centre is the string's top-left plus half its size, scaled and added
						// to the panel centre; y is negated because canvas y grows downward while
						// world y grows upward.
						info.pos.x			= baseDispPos_.x + (strDispPos.x + strSize.x * 0.5f) * ratio;
						info.pos.y			= baseDispPos_.y - (strDispPos.y + strSize.y * 0.5f) * ratio;
						info.size			= strSize * ratio;
						info.itemID			= skill_.ID;
						atariInfoes_.Add(info);

						// カテゴリアイコンの表示位置
						categoryIconHeadPos_.x	= baseDispPos_.x + strDispPos.x * ratio;
						categoryIconHeadPos_.y	= baseDispPos_.y + -strDispPos.y * ratio;
						categoryIconHeadPos_.z	= 0.0f;
					}
				}
				// チャージターン
				{
					builder.Length = 0;
					builder.Append("<size=70>");
					// The charge turn count fills preset slot 0, which the localized template then
					// takes in through ParseText.
					parser_.SetPresetText(0, skill_.ChargeTurns.ToString());
					builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Skill_ChargeTurn").GetDispText(0)));
					builder.Append("</size>");
					if(builder.Length > 0) {
						string wordWrapped = builder.ToString();
						strSize = font.GetStringDrawSize(wordWrapped);
						wordWrapped = TimelineDataHelper.GetSizeReducedString(wordWrapped, strSize.x, canvasSize.x * 0.28f);
						strSize = font.GetStringDrawSize(wordWrapped);
						// Right-aligned: the text ends at 0.45 of the canvas width, limited to 28%
						// of it, on the row 2.5 pitches (100 units) below the top.
						font.DrawString(wordWrapped, new Vector2(canvasSize.x * 0.45f - strSize.x, canvasSize.y * -0.5f + g_msgPitch.y * 2.5f + subOfsY), true);
					}
				}

				// 属性
				{
					builder.Length = 0;
					builder.Append("<size=70>");
					// The text key is built from the element's enum name.
					builder.Append(TextMng.GetTextObj("MES_SkillElement_" + skill_.Element.ToString() + "_S").GetDispText(0));
					builder.Append("</size>");
					if(builder.Length > 0) {
						string wordWrapped = builder.ToString();
						strSize = font.GetStringDrawSize(wordWrapped);
						wordWrapped = TimelineDataHelper.GetSizeReducedString(wordWrapped, strSize.x, canvasSize.x * 0.28f);
						strSize = font.GetStringDrawSize(wordWrapped);
						font.DrawString(wordWrapped, new Vector2(canvasSize.x * 0.45f - strSize.x, canvasSize.y * -0.5f + g_msgPitch.y * 3.3f + subOfsY), true);
					}
				}

				//=====================
				// 反対側
				// スキル発動タイプ
				{
					builder.Length = 0;
					builder.Append("<size=80>");
					parser_.SetPresetText(0, TextMng.GetTextObj("MES_SkillType_" + skill_.Type.ToString()).GetDispText(0));
					builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Skill_Type").GetDispText(0)));
					builder.Append("</size>");
					if(builder.Length > 0) {
						string wordWrapped = builder.ToString();
						strSize = font.GetStringDrawSize(wordWrapped);
						wordWrapped = TimelineDataHelper.GetSizeReducedString(wordWrapped, strSize.x, canvasSize.x * 0.60f);
						// Left-aligned at -0.45 of the width, so no second measurement is needed.
						font.DrawString(wordWrapped, new Vector2(canvasSize.x * -0.45f, canvasSize.y * -0.5f + g_msgPitch.y * 2.5f + subOfsY), true);
					}
				}

				// スキル発動対象
				{
					builder.Length = 0;
					builder.Append("<size=80>");
					parser_.SetPresetText(0, TextMng.GetTextObj("MES_SkillTarget_" + skill_.Target.ToString()).GetDispText(0));
					builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Skill_Target").GetDispText(0)));
					builder.Append("</size>");
					if(builder.Length > 0) {
						string wordWrapped = builder.ToString();
						strSize = font.GetStringDrawSize(wordWrapped);
						wordWrapped = TimelineDataHelper.GetSizeReducedString(wordWrapped, strSize.x, canvasSize.x * 0.60f);
						font.DrawString(wordWrapped, new Vector2(canvasSize.x * -0.45f, canvasSize.y * -0.5f + g_msgPitch.y * 3.3f + subOfsY), true);
					}
				}

				//=====================
				// 中
				// スキルの説明文
				{
					builder.Length = 0;
					builder.Append("<size=87.5>");
					builder.Append(skill_.GetDispManual());
					builder.Append("</size>");
					if(builder.Length > 0) {
						string wordWrapped = builder.ToString();
						strSize = font.GetStringDrawSize(wordWrapped);
						// Reduced in both width and height: 0.8 of the width and 384 - 244 = 140
						// units of height, starting 4.7 pitches below the top.
						wordWrapped = TimelineDataHelper.GetSizeReducedString(wordWrapped, strSize, new Vector2(canvasSize.x * 0.8f, canvasSize.y * 0.5f - g_msgPitch.y * 6.1f));
						font.DrawString(wordWrapped, new Vector2(canvasSize.x * -0.4f, canvasSize.y * -0.5f + g_msgPitch.y * 4.7f + subOfsY), true);
					}
				}

				//=====================
				// 下
				// 保有モンスター等のデータ参照
				{
					builder.Length = 0;
					builder.Append(TextMng.GetTextObj("MES_Prop_Skill_ReverseLookup").GetDispText(0));
					if(builder.Length > 0) {
						string wordWrapped = builder.ToString();
						strSize = font.GetStringDrawSize(wordWrapped);
						wordWrapped = TimelineDataHelper.GetSizeReducedString(wordWrapped, strSize.x, canvasSize.x * 0.9f);
						// 0.5 x 768 - 380 places this header 4 units below the canvas centre.
						font.DrawString(wordWrapped, new Vector2(canvasSize.x * -0.45f, canvasSize.y * 0.5f + g_msgPitch.y * -9.5f), true);
					}

					// 保有者
					List<OwnerInfo> ownerInfoes = new List<OwnerInfo>();
					// 装備
					{
						// Every equipment item whose skill list holds the ID is added as type 0,
						// without duplicate checks.
						IList<EquipmentItemData> enumeList = DataLoader.GetDataAll<EquipmentItemData>();
						foreach(EquipmentItemData data in enumeList) {
							if(!data.Skills.Contains(skill_.ID)) {
								continue;
							}

							OwnerInfo info		= new OwnerInfo();
							info.itemTypeIndex	= 0;
							info.itemID			= data.ID;
							info.itemName		= EquipmentItemData.GetDispName(data.ID);
							ownerInfoes.Add(info);
						}
					}

					// モンスター
					{
						IList<MonsterData> enumeList = DataLoader.GetDataAll<MonsterData>();
						foreach(MonsterData data in enumeList) {
							if(!data.Skills.Contains(skill_.ID)) {
								continue;
							}

							string itemID		= data.ID;
							// Monsters are checked by display name against all entries so far,
							// equipment included, so a name already listed is skipped.
							string itemName		= EnemyData.GetDispName(itemID, false);
							bool bFind = false;
							for(int i = 0, iNum = ownerInfoes.Count; i < iNum; ++i) {
								if(ownerInfoes[i].itemName == itemName) {
									bFind = true;
									break;
								}
							}
							if(bFind) {
								continue;
							}

							OwnerInfo info		= new OwnerInfo();
							info.itemTypeIndex	= 1;
							info.itemID			= itemID;
							info.itemName		= itemName;
							ownerInfoes.Add(info);
						}
					}

					// Equipment before monsters, then by ID, ordinal and case-insensitive.
					ownerInfoes.Sort((OwnerInfo info1, OwnerInfo info2) => {
						if(info1.itemTypeIndex != info2.itemTypeIndex) {
							return info1.itemTypeIndex - info2.itemTypeIndex;
						}
						return string.Compare(info1.itemID, info2.itemID, System.StringComparison.OrdinalIgnoreCase);
					});

					// 整形
					int index			= 0;
					const int perNum	= 9;
					int lineNum			= (ownerInfoes.Count > perNum) ? 2 : 1;
					// Up to 9 owners fill one column at full size. 10 owners give two columns of
					// max(5, 9) = 9 rows, so index 9 starts column 1. 20 owners give max(10, 9) =
					// 10 rows and a view ratio of 0.9.
					int perColNum		= (ownerInfoes.Count > perNum) ? Mathf.Max((ownerInfoes.Count + lineNum - 1) / lineNum, perNum) : ownerInfoes.Count;
					float viewRatio		= (perColNum > perNum) ? ((float)perNum / (float)perColNum) : 1.0f;
					foreach(OwnerInfo ownerInfo in ownerInfoes) {
						int colIndex		= index / perColNum;
						int rowIndex		= index % perColNum;

						builder.Length = 0;
						builder.Append("<size=80,");
						// The size tag carries a second value scaled by the view ratio, 72 for a
						// ratio of 0.9.
						builder.Append((80.0f * viewRatio).ToString());
						builder.Append(">");
						builder.Append(ownerInfo.itemName);
						builder.Append("</size>");
						if(builder.Length > 0) {
							string wordWrapped = builder.ToString();
							strSize = font.GetStringDrawSize(wordWrapped);
							if(lineNum > 1) {
								wordWrapped = TimelineDataHelper.GetSizeReducedString(wordWrapped, strSize.x, canvasSize.x * 0.40f);
								// Columns start at -0.4 and 0.05 of the width, each limited to
								// 40%; rows start 56 units below the centre and step 32 x
								// viewRatio.
								font.DrawString(wordWrapped, new Vector2(canvasSize.x * (-0.4f + 0.45f * colIndex), canvasSize.y * 0.5f + g_msgPitch.y * (-8.2f + 0.8f * viewRatio * rowIndex)), true);
							}else{
								wordWrapped = TimelineDataHelper.GetSizeReducedString(wordWrapped, strSize.x, canvasSize.x * 0.85f);
								font.DrawString(wordWrapped, new Vector2(canvasSize.x * -0.4f, canvasSize.y * 0.5f + g_msgPitch.y * (-8.2f + 0.8f * viewRatio * rowIndex)), true);
							}
						}

						++index;
					}

					// データがない
					if(index <= 0) {
						builder.Length = 0;
						builder.Append("<size=80>");
						builder.Append(TextMng.GetTextObj("MES_Shop_Item_NoEnemyOwn").GetDispText(0));
						builder.Append("</size>");
						if(builder.Length > 0) {
							string wordWrapped = builder.ToString();
							strSize = font.GetStringDrawSize(wordWrapped);
							wordWrapped = TimelineDataHelper.GetSizeReducedString(wordWrapped, strSize.x, canvasSize.x * 0.9f);
							font.DrawString(wordWrapped, new Vector2(canvasSize.x * -0.4f, canvasSize.y * 0.5f + g_msgPitch.y * -8.2f), true);
						}
					}
				}

			}

			// 描画状態保存
			msgSkill_		= skill_;
			msgCanvasSize_	= canvasSize;
			isMsgRefresh_	= false;
		}

		// 設定
        msgCtrl.SetEnable(isUIEnable_);
        msgCtrl.SetDisp(isDisp_);
		msgCtrl.SetPos(basePos);
		msgCtrl.SetScale(addScale);
	}

	// カテゴリアイコンの表示処理
	void SetupCategoryIconDisp() {
		if(categoryIcon_ != null) {
			bool isDisp = isDisp_ && IsCategoryIconValid();
			// The icon centre sits 14 + 4 = 18 units left of the name's left edge and 14 below its
			// top. The anchor keeps its last value when no skill is set, but the icon is then
			// hidden.
			Vector3 dispPos = new Vector3(
				categoryIconHeadPos_.x + (CATEGORY_ICON_DISP_SIZE_X * 0.5f + CATEGORY_ICON_DISP_MARGIN_X) * -1.0f,
				categoryIconHeadPos_.y + CATEGORY_ICON_DISP_SIZE_Y * -0.5f,
				baseDispPos_.z + dispRangeZ_ * 0.2f);

			categoryIcon_.SetDisp(isDisp);

			if(isDisp) {
				// 場所設定
				SkillDataHelper.SkillCategoryAnimInfo animInfo = SkillDataHelper.SearchSkillCategoryAnimInfoBySkillCategory(GetCategory());
				categoryIcon_.SetPos(dispPos);
				// Shrinks frames built at 48 units to 28 units, a factor of about 0.583.
				categoryIcon_.SetScale((Vector3)new Vector2(CATEGORY_ICON_DISP_SIZE_X / CATEGORY_ICON_RES_SIZE_X, CATEGORY_ICON_DISP_SIZE_Y / CATEGORY_ICON_RES_SIZE_Y));
				categoryIcon_.SetAnimNo(animInfo.offAnimName);
			}
			// The sprite is updated whether shown or hidden.
			categoryIcon_.Update();
		}
	}

	bool IsCategoryIconValid() {
		return (skill_ != null);
	}

	SkillCategory GetCategory() {
		if(skill_ != null) {
			return skill_.Category;
		}
		// None is returned when no skill is set.
		return SkillCategory.None;
	}


	// テキストタグパーサ作成
	void CreateTagParser() {
		parser_ = new TextTagParser();
		solritor.Debug.Assert(parser_ != null);
	}
	void DestroyTagParser() {
		if(parser_ != null) {
			parser_.PreDestroy();
			parser_		= null;
		}
	}

    //========================================================================

	static Vector2 g_msgPitch	= new Vector2(0.0f, 40.0f);
    static Color   g_msgColor   = Color.black;

	static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[1] {
		new UIMessageBuildInfo("MsgTSD",	Vector3.zero, Vector2.one, null),
	};

	/// <summary>
	/// Shared by all instances and only ever incremented, giving each one a distinct name suffix.
	/// </summary>
	static int totalIndex_ = 0;

	const float WIN_POS_Z		= -17.0f;
	/// <summary>
	/// Reference canvas height; the display's real height divided by this gives the text scale.
	/// </summary>
	const float MSG_RES_SIZE_Y	= 768.0f;
	const float MSG_DISP_MARGIN_RATIO_LX	= 0.15f;	// 左からの余白
	const float MSG_DISP_MARGIN_RATIO_RX	= 0.15f;	// 右からの余白
	const float MSG_DISP_OFS_RATIO_X		= 0.0f;		// 右寄せに見せるためのx座標のオフセット

	// カテゴリアイコン
	const float CATEGORY_ICON_DISP_SIZE_X	= 28.0f;	// 表示サイズ
	const float CATEGORY_ICON_DISP_SIZE_Y	= 28.0f;
	const float CATEGORY_ICON_DISP_MARGIN_X	= 4.0f;		// アイコンの表示位置をスキル名の左端に合わせるのでマージンを足して表示する
	const float CATEGORY_ICON_RES_SIZE_X	= 48.0f;	// アニメーション作成時のサイズ
	const float CATEGORY_ICON_RES_SIZE_Y	= 48.0f;

	// 手動配置
	const float MANUAL_DISP_OFS_RATIO_X		= 0.0f;		// タッチされた位置から配置するためのオフセット
	const float MANUAL_DISP_OFS_RATIO_Y		= 0.05f;

	// 文字表示周り
	TextTagParser parser_;

	// データ関連
	SkillData skill_;		// 現在描いているスキル
	/// <summary>
	/// Compared against skill_ by reference to decide whether to redraw.
	/// </summary>
	SkillData msgSkill_;	// 最後に描いていたスキル
	Vector2 msgCanvasSize_;	// キャンバスのサイズ
	string  msgModifiedName_;	// メッセージコントロールに指定する名前をインスタンス毎に自動生成するために使用
	/// <summary>
	/// Set by Refresh for changes that keep the same skill object but need different text.
	/// </summary>
	bool isMsgRefresh_;	// 無理やりリフレッシュしたか(昇格のように中身が同じでもステータスが変わっていて、表示を変更する必要がある処理でフラグを変更する)

	// 操作情報
	string manualItemID_;	// 手動指定された項目のID
	Vector3 manualPos_;		// 手動で指定された位置

	// 背景
	TimelineSkillBg bg_;

	// メッセージ
	UIMessageCtrl msgCtrl_;
	bool isUIEnable_;	// UI操作の有効状態

	// カテゴリアイコン
	solritor.Sprite categoryIcon_;
	/// <summary>
	/// World-space top-left of the drawn skill name, set during each redraw that has a skill.
	/// </summary>
	Vector3 categoryIconHeadPos_;

	// 表示位置
	Vector3 baseDispPos_;
	Vector2 baseDispSize_;
	float dispRangeZ_;

	// 当たり判定
	struct AtariInfo {
		/// <summary>
		/// pos is the box centre and size its full extent, both in world units.
		/// </summary>
		public Vector2 pos;
		public Vector2 size;
		public string itemID;
	}
	List<AtariInfo> atariInfoes_;

	// 保有者ソート
	struct OwnerInfo {
		/// <summary>
		/// 0 marks equipment and 1 a monster; this is the first sort key.
		/// </summary>
		public int itemTypeIndex;
		public string itemID;
		public string itemName;
	}
}

} // namespace Pelrania
