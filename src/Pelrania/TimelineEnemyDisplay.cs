/*
 * Builds and refreshes a battle timeline panel showing one enemy's status, with all parts parented
 * under one root GameObject. The parts are a background, a text block (name, essence, battle
 * stats, skills, resistance and weakness headings), the enemy model, and rows of essence,
 * resistance and weakness icons. Update drives each frame: it recomputes the panel rectangle from
 * the two bar sizes, handles touch when operation is enabled, then runs the Setup methods in a
 * fixed order. SetupMessageDisp rebuilds the text only when the enemy, the canvas size or a
 * Refresh request changes; a rebuild also writes the icon anchors and clears the touch rectangles,
 * which the icon Setup methods then refill. A touch inside a rectangle exposes that rectangle's
 * item ID, and a point offset from the touch, through GetManualItemID and GetManualPos for that
 * frame only.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using solritor;

namespace Pelrania
{
    // TimelineEnemyDisplay
    // バトル　敵のステータス表示
    public class TimelineEnemyDisplay : TimelinePartsBase
    {
        // 定数
        //------------------------------------------------------
        private const float WIN_POS_Z = -17f;
        /// <summary>
        /// Reference height of the text canvas. SetupMessageDisp divides the panel height by it to
        /// get its scale, so the canvas height in text units always comes out as this value.
        /// </summary>
        private const float MSG_RES_SIZE_Y = 768f;
        /// <summary>
        /// Left and right margins as fractions of the panel width; together they take 30% of the
        /// width away from the text canvas.
        /// </summary>
        private const float MSG_DISP_MARGIN_RATIO_LX = 0.15f;
        private const float MSG_DISP_MARGIN_RATIO_RX = 0.15f;
        private const float MSG_DISP_OFS_RATIO_X = 0.0f;
        /// <summary>
        /// Model offset as fractions of the panel size; with Y at 0.05, a 1120-high panel moves the
        /// model 56 units in +y from the panel centre.
        /// </summary>
        private const float MODEL_DISP_OFS_RATIO_X = 0f;
        private const float MODEL_DISP_OFS_RATIO_Y = 0.05f;
        /// <summary>
        /// Fixed model scale of 0.6875 on x and y, independent of the panel size.
        /// </summary>
        private const float MODEL_DISP_SCALE = 11.0f / 16.0f;
        /// <summary>
        /// Icons are drawn 32 units wide from 64-unit sources, which is why the icon Setup methods
        /// use a sprite scale of 0.5 before any shrinking.
        /// </summary>
        private const float ESSENCE_ICON_DISP_SIZE_X = 32.0f;
        private const float ESSENCE_ICON_DISP_SIZE_Y = 32.0f;
        private const float ESSENCE_ICON_RES_SIZE_X = 64.0f;
        private const float ESSENCE_ICON_RES_SIZE_Y = 64.0f;
        private const float RESIST_ICON_DISP_SIZE_X = 32.0f;
        private const float RESIST_ICON_DISP_SIZE_Y = 32.0f;
        private const float RESIST_ICON_RES_SIZE_X = 64.0f;
        private const float RESIST_ICON_RES_SIZE_Y = 64.0f;
        /// <summary>
        /// Offset of the reported touch point as fractions of the panel size, applied in
        /// ProcOperate.
        /// </summary>
        private const float MANUAL_DISP_OFS_RATIO_X = 0f;
        private const float MANUAL_DISP_OFS_RATIO_Y = 0.05f;
        /// <summary>
        /// Slot count for both the resistance and weakness sprite arrays; counts above this get no
        /// extra sprites.
        /// </summary>
        private const int RESIST_ICON_NUM_MAX = 12;

        // static
        //------------------------------------------------------
        private static readonly Vector2 g_msgPitch = new Vector2(0f, 40f);
        /// <summary>
        /// Text colour for the message control; the 40-unit pitch above is also the row unit for
        /// every y position in SetupMessageDisp.
        /// </summary>
        private static readonly Color g_msgColor = Color.black;
        /// <summary>
        /// Template for the message control. Init clones entry 0 and renames it with an instance
        /// suffix before registering it, so the template itself is not registered here.
        /// </summary>
        private static readonly UIMessageBuildInfo[] g_msgInfoList = {
            new UIMessageBuildInfo("MsgTED", Vector3.zero, Vector2.one, (string)null)
        };
        // 次の固有名
        private static int totalIndex_ = 0;

        // メンバ変数
        //------------------------------------------------------
        private TextTagParser parser_;

        /// <summary>
        /// Enemy currently shown, set by SetEnemyData and read each frame; null leaves the panel
        /// with no text, no icons and a hidden model.
        /// </summary>
        private EnemyData enemy_;
        /// <summary>
        /// Enemy the text was last built for; a mismatch with enemy_ is one of the three triggers
        /// for a text rebuild.
        /// </summary>
        private EnemyData msgEnemy_;
        /// <summary>
        /// Enemy the current model was created for; a different non-null enemy_ makes
        /// SetupModelDisp replace the model.
        /// </summary>
        private EnemyData modelEnemy_;
        /// <summary>
        /// Canvas size used for the last text build; a change in panel size alters the canvas and
        /// forces a rebuild.
        /// </summary>
        private Vector2 msgCanvasSize_;
        /// <summary>
        /// Unique control name built in Init and used both to register and to find the message
        /// control.
        /// </summary>
        private string msgModifiedName_;
        /// <summary>
        /// Set by Refresh and cleared at the end of the next text rebuild.
        /// </summary>
        private bool isMsgRefresh_;
        /// <summary>
        /// True only from a text rebuild to the end of the same Update, telling the icon Setup
        /// methods to add their touch rectangles once.
        /// </summary>
        private bool isIconAtariRefresh_;
        /// <summary>
        /// Item ID of the rectangle touched this frame; reset to null at the start of every Update.
        /// </summary>
        private string manualItemID_;
        /// <summary>
        /// World point reported with the touched item; it keeps its last value on frames with no
        /// hit.
        /// </summary>
        private Vector3 manualPos_;

        /// <summary>
        /// Root object that parents every visual part; Term destroys it last.
        /// </summary>
        GameObject base_;
        TimelineEnemyBg bg_;
        UIMessageCtrl msgCtrl_;
        private EnemyModel model_;
        /// <summary>
        /// Essence sprite; the resistance and weakness sprites are all Clones of it after its
        /// resource is loaded.
        /// </summary>
        private solritor.Sprite essenceIcon_;
        /// <summary>
        /// World-space anchor for the essence icon, written during text rebuilds from the essence
        /// text position.
        /// </summary>
        private Vector3 essenceIconHeadPos_;
        private Vector2 essenceIconRegionSize_;
        /// <summary>
        /// Resistance sprites, one per slot; slot i shows the i-th resistance in the flattened
        /// count order of GetResistanceElement.
        /// </summary>
        private solritor.Sprite[] resistIcons_;
        /// <summary>
        /// World anchor of the resistance icon row, set below the resistance heading during text
        /// rebuilds; it stays zero until the first rebuild with an enemy.
        /// </summary>
        private Vector3 resistIconHeadPos_;
        /// <summary>
        /// Width and height available to the resistance row; the width limits how far the icons may
        /// spread before they are shrunk.
        /// </summary>
        private Vector2 resistIconRegionSize_;
        /// <summary>
        /// Weakness sprites, laid out like the resistance ones from their own anchor and region.
        /// </summary>
        private solritor.Sprite[] weakIcons_;
        private Vector3 weakIconHeadPos_;
        private Vector2 weakIconRegionSize_;

        // 最終的なゲーム面積（解像度）
        private Vector3 baseDispPos_;
        /// <summary>
        /// Panel position and size, recomputed at the start of every Update from the resolution and
        /// the two bar sizes.
        /// </summary>
        private Vector2 baseDispSize_;
        /// <summary>
        /// Depth span shared among the parts: Update sets -0.2, giving z offsets of -0.06 for the
        /// text, -0.04 for icons and -0.02 for the model.
        /// </summary>
        private float dispRangeZ_;

        /// <summary>
        /// Touch rectangles in world units, each a centre, a size and an item ID. The list is
        /// cleared and refilled only on a text rebuild, so ProcOperate tests rectangles built in
        /// earlier frames.
        /// </summary>
        private List<AtariInfo> atariInfoes_;


        // メンバ関数
        //------------------------------------------------------

        // 構築・破棄
        //------------------------------------------------------
        // TimelineEnemyDisplay
        // コンストラクタ
        public TimelineEnemyDisplay()
        {
            // 初期化
            Init();
        }

        // PreDestroy
        // 破棄前処理
        public void PreDestroy()
        {
            // Update must not run after this call, because Term nulls the touch list that
            // ProcOperate reads.
            Term();
        }

        // Update
        // 制御更新
        public void Update()
        {
            // The panel rectangle is recomputed every frame, so changes in bar sizes or resolution
            // are picked up; through the canvas size, they also trigger a text rebuild.
            baseDispPos_ = GetSuitableDispPos();
            baseDispSize_ = GetSuitableDispSize();
            // Ｚ方向描画範囲
            dispRangeZ_ = -0.2f;
            // Cleared every frame so that a touched item ID is reported only on the frame
            // ProcOperate finds a hit.
            manualItemID_ = null;
            // 操作
            if (isOperate_)
            {
                // Runs before the Setup calls, so hits are tested against rectangles from earlier
                // frames, not the ones rebuilt below.
                ProcOperate();
            }
            // 表示
            SetupBgDisp();
            // Must precede the icon calls: a rebuild here sets the icon anchors, clears the touch
            // list and raises isIconAtariRefresh_ for them.
            SetupMessageDisp();
            SetupModelDisp();
            SetupEssenceIconDisp();
            SetupResistanceIconDisp();
            SetupWeaknessIconDisp();
            // Lowered after all icon calls, so icon touch rectangles are added only on the rebuild
            // frame.
            isIconAtariRefresh_ = false;
        }

        public GameObject GetGameObject()
        {
            return base_;
        }

        // SetUIEnable
        // UIの操作有効設定
        public void SetUIEnable(bool isUIEnable)
        {
            // Only the background and the message control take the UI enable flag; the model and
            // icons are left as they are.
            if (bg_ != null)
            {
                bg_.SetUIEnable(isUIEnable);
            }
            if (msgCtrl_ != null)
            {
                msgCtrl_.SetEnable(isUIEnable);
            }
        }

        public override void SetDisp(bool isDisp)
        {
            // Uses the non-immediate form.
            SetDisp(isDisp, false);
        }

        public override void SetDisp(bool isDisp, bool isImmediately)
        {
            // The stored flag is applied again by each Setup method every frame, so it persists
            // after this call.
            isDisp_ = isDisp;
            if (bg_ != null)
            {
                bg_.SetDisp(isDisp_, isImmediately);
            }
            if (msgCtrl_ != null)
            {
                msgCtrl_.SetDisp(isDisp_, isImmediately);
            }
            if (model_ != null)
            {
                model_.SetDisp(isDisp_, isImmediately);
            }
            if (essenceIcon_ != null)
            {
                // Icons are shown only when they have data: the essence icon needs an enemy, and
                // slot i needs more than i resistances or weaknesses.
                essenceIcon_.SetDisp(isDisp_ && IsEssenceIconValid(), isImmediately);
            }
            if (resistIcons_ != null)
            {
                for (int i = 0; i < RESIST_ICON_NUM_MAX; ++i)
                {
                    if (resistIcons_[i] != null)
                    {
                        resistIcons_[i].SetDisp(isDisp_ && IsResistanceIconValid(i), isImmediately);
                    }
                }
            }
            if (weakIcons_ != null)
            {
                for (int i = 0; i < RESIST_ICON_NUM_MAX; ++i)
                {
                    if (weakIcons_[i] != null)
                    {
                        weakIcons_[i].SetDisp(isDisp_ && IsWeaknessIconValid(i), isImmediately);
                    }
                }
            }
        }

        public bool IsDisp()
        {
            return isDisp_;
        }

        public void SetEnemyData(EnemyData enemy)
        {
            enemy_ = enemy;
        }
        public EnemyData GetEnemyData()
        {
            return enemy_;
        }

        public void Refresh()
        {
            // Forces the next Update to rebuild the text even when the enemy and canvas size are
            // unchanged.
            isMsgRefresh_ = true;
        }

        /// <summary>
        /// Non-null only during an Update in which a touch hit a rectangle. It holds either a raw
        /// skill ID or a Status_ prefixed essence, resistance or weakness ID.
        /// </summary>
        public string GetManualItemID()
        {
            return manualItemID_;
        }
        /// <summary>
        /// Meaningful only when GetManualItemID returned non-null in the same frame.
        /// </summary>
        public Vector3 GetManualPos()
        {
            return manualPos_;
        }

        //処理
        //------------------------------------------------------
        // Init
        // 初期化
        private void Init()
        {
            // 固有名の取得
            int totalIndex = totalIndex_++;

            // データの初期化
            enemy_ = null;
            msgEnemy_ = null;
            // Starts at zero, so the first Update always rebuilds the text, because the computed
            // canvas differs from it.
            msgCanvasSize_ = Vector2.zero;
            // Appending the counter gives names such as MsgTED_0 and MsgTED_1, so each instance
            // registers its own control.
            msgModifiedName_ = g_msgInfoList[0].name_ + "_" + totalIndex;
            isMsgRefresh_ = false;
            isIconAtariRefresh_ = false;
            manualItemID_ = null;
            manualPos_ = Vector3.zero;
            model_ = null;
            baseDispPos_ = Vector3.zero;
            baseDispSize_ = Vector2.zero;
            dispRangeZ_ = 0.0f;


            // 本体の作成
            //------------------------------------------------------
            base_ = new GameObject("TimelineEnemyDisplay");
            solritor.Debug.Assert(base_ != null);

            // 背景
            bg_ = new TimelineEnemyBg();
            solritor.Debug.Assert(bg_ != null);
            if (base_ != null)
            {
                bg_.SetParentGameObject(base_);
            }

            // メッセージ
            UIMessageBuildInfo msgUIInfo = g_msgInfoList[0].Clone();
            msgUIInfo.name_ = msgModifiedName_;
            // The control is registered under the unique name and then fetched back by that name;
            // if the search fails, msgCtrl_ stays null and the text setup is skipped every frame.
            UIMng.GetInstance().AddMessage(msgUIInfo);
            msgCtrl_ = (UIMessageCtrl)(object)UIMng.GetInstance().SearchControlByName(msgModifiedName_);
            if (msgCtrl_ != null)
            {
                msgCtrl_.SetPitch(g_msgPitch);
                msgCtrl_.SetColor(g_msgColor);
                if (base_ != null)
                {
                    msgCtrl_.SetParentGameObject(base_);
                }
            }
            // Loaded once here; the resistance and weakness sprites below are Clones of it, so
            // they must come after this Load.
            essenceIcon_ = new solritor.Sprite(0);
            solritor.Debug.Assert(essenceIcon_ != null);
            essenceIcon_.Load("status_icon/status_icon.uss", string.Empty);
            if (base_ != null)
            {
                essenceIcon_.SetParentGameObject(base_);
            }
            // Anchors start at zero and are set only by a text rebuild with an enemy; until then
            // the icons are hidden because there is no enemy.
            essenceIconHeadPos_ = Vector3.zero;
            essenceIconRegionSize_ = Vector2.zero;

            resistIcons_ = new solritor.Sprite[RESIST_ICON_NUM_MAX];
            solritor.Debug.Assert(resistIcons_ != null);
            for (int i = 0; i < RESIST_ICON_NUM_MAX; ++i)
            {
                // Each slot is a Clone of the loaded essence sprite and is parented to the root
                // like the original.
                resistIcons_[i] = essenceIcon_.Clone();
                solritor.Debug.Assert(resistIcons_[i] != null);
                if (base_ != null)
                {
                    resistIcons_[i].SetParentGameObject(base_);
                }
            }
            resistIconHeadPos_ = Vector3.zero;
            resistIconRegionSize_ = Vector2.zero;

            weakIcons_ = new solritor.Sprite[RESIST_ICON_NUM_MAX];
            solritor.Debug.Assert(weakIcons_ != null);
            for (int i = 0; i < RESIST_ICON_NUM_MAX; ++i)
            {
                weakIcons_[i] = essenceIcon_.Clone();
                solritor.Debug.Assert(weakIcons_[i] != null);
                if (base_ != null)
                {
                    weakIcons_[i].SetParentGameObject(base_);
                }
            }
            weakIconHeadPos_ = Vector3.zero;
            weakIconRegionSize_ = Vector2.zero;

            atariInfoes_ = new List<AtariInfo>();
            
            // The tag parser is created with the object and is the first thing released in Term.
            CreateTagParser();
        }

        // Term
        // 解放
        private void Term()
        {
            DestroyTagParser();

            atariInfoes_ = null;

            // プライベートデータの解放
            if (model_ != null)
            {
                // Parts are released roughly in reverse order of creation: the cloned sprites are
                // freed before the sprite they came from, and the root goes last.
                model_.PreDestroy();
                model_ = null;
            }
            if (weakIcons_ != null)
            {
                for (int i = RESIST_ICON_NUM_MAX - 1; i >= 0; --i)
                {
                    if (weakIcons_[i] != null)
                    {
                        weakIcons_[i].PreDestroy(false);
                        weakIcons_[i] = null;
                    }
                }
                weakIcons_ = null;
            }
            if (resistIcons_ != null)
            {
                for (int i = RESIST_ICON_NUM_MAX - 1; i >= 0; --i)
                {
                    if (resistIcons_[i] != null)
                    {
                        resistIcons_[i].PreDestroy(false);
                        resistIcons_[i] = null;
                    }
                }
                resistIcons_ = null;
            }
            if (essenceIcon_ != null)
            {
                essenceIcon_.PreDestroy(false);
                essenceIcon_ = null;
            }
            if (msgCtrl_ != null)
            {
                // Removes the control registered in Init through the UI manager rather than
                // destroying it directly.
                UIMng.GetInstance().DeleteControl(msgCtrl_);
                msgCtrl_ = null;
            }
            if (bg_ != null)
            {
                bg_.PreDestroy();
                bg_ = null;
            }

            // 本体の解放
            if (base_ != null)
            {
                // Destroying the root also destroys any child objects still attached to it.
                UnityEngine.GameObject.Destroy(base_);
                base_ = null;
            }
        }

        // ProcOperate
        // 操作
        private void ProcOperate()
        {
            // Only the current touch point is tested, converted by GameConst to the same world
            // units as the rectangles.
            if (solritor.Pad.IsTouched())
            {
                Vector2 rate = GameConst.GetWorldPosByScreenPos(solritor.Pad.GetTouchPoint());
                for (int i = 0; i < atariInfoes_.Count; ++i)
                {
                    // Half-open test around the rectangle centre: a box at (100, 50) sized (40,
                    // 20) accepts x in [80, 120) and y in [40, 60). The first match in list order
                    // wins, so text rectangles added during the rebuild take precedence over icon
                    // rectangles added after them.
                    if (rate.x >= atariInfoes_[i].pos.x + atariInfoes_[i].size.x * -0.5f && rate.x < atariInfoes_[i].pos.x + atariInfoes_[i].size.x * 0.5f
                        && rate.y >= atariInfoes_[i].pos.y + atariInfoes_[i].size.y * -0.5f && rate.y < atariInfoes_[i].pos.y + atariInfoes_[i].size.y * 0.5f)
                    {
                        manualItemID_ = atariInfoes_[i].itemID;
                        // The reported point sits 5% of the panel height in +y from the touch,
                        // e.g. 56 units for a 1120-high panel; the x offset ratio is zero.
                        manualPos_.x = rate.x + baseDispSize_.x * MANUAL_DISP_OFS_RATIO_X;
                        manualPos_.y = rate.y + baseDispSize_.y * MANUAL_DISP_OFS_RATIO_Y;
                        manualPos_.z = 0.0f;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the panel centre by half the height difference of the two bars: with a 100-high
        /// tab and a 60-high bar, y = (100 - 60) / 2 = 20. x is 0 and z is the fixed WIN_POS_Z.
        /// </summary>
        private Vector3 GetSuitableDispPos()
        {
            Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 homeTabSize = HomeTab.GetSuitableDispSize();

            Vector3 pos;
            pos.x = 0f;
            pos.y = (homeTabSize.y - naviSize.y) * 0.5f;
            pos.z = WIN_POS_Z;

            return pos;
        }
        /// <summary>
        /// The panel fills the screen in world units minus both bar heights: a 1080x1920 resolution
        /// at ratio 1.5 gives 720 by 1280, and bars of 100 and 60 leave 720 by 1120.
        /// </summary>
        private Vector2 GetSuitableDispSize()
        {
            Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 homeTabSize = HomeTab.GetSuitableDispSize();
            Vector2 size;
            Vector2 res = GameConst.GetResolution();
            float resRatio = GameConst.GetResolutionRatio();
            size.x = res.x / resRatio;
            size.y = res.y / resRatio - (naviSize.y + homeTabSize.y);

            return size;
        }

        // SetupBgDisp
        // 背景の表示
        private void SetupBgDisp()
        {
            if (bg_ == null)
            {
                return;
            }

            // Background visibility follows the stored flag each frame, before its own Update.
            bg_.SetDisp(isDisp_);

            bg_.Update();
        }
        
        // SetupMessageDisp
        // メッセージの表示
        private void SetupMessageDisp()
        {
            UIMessageCtrl ctrl = msgCtrl_;
            if (ctrl == null)
            {
                return;
            }

            // 正規化
            float normalizeRate = baseDispSize_.y / MSG_RES_SIZE_Y;
            // normalizeRate is the panel height / 768; for a 720x1120 panel it is about 1.458. The
            // canvas is then 504 / 1.458 ≈ 345.6 wide and always 768 high. A zero panel height
            // would make the rate zero and these divisions non-finite. The control sits at the
            // panel centre, offset -0.06 in z (-0.2 * 0.3).
            Vector3 modelBasePos = new Vector3(baseDispPos_.x + baseDispSize_.x * MSG_DISP_OFS_RATIO_X, baseDispPos_.y, baseDispPos_.z + dispRangeZ_ * 0.3f);
            // Scaling the control by the same rate maps canvas units back to world units.
            Vector3 modelBaseScale = new Vector3(normalizeRate, normalizeRate, 1.0f);
            Vector2 canvasSize;
            canvasSize.x = (baseDispSize_.x - baseDispSize_.x * (MSG_DISP_MARGIN_RATIO_LX + MSG_DISP_MARGIN_RATIO_RX)) / normalizeRate;
            canvasSize.y = baseDispSize_.y / normalizeRate;

            // メッセージ設定
            if (enemy_ != msgEnemy_ || isMsgRefresh_ || canvasSize != msgCanvasSize_)
            {
                // Rebuild path: the font's earlier drawing and every touch rectangle are
                // discarded, then every text element is drawn again in canvas units. Canvas y
                // grows downward, which is why world y is computed below as base y minus canvas y
                // times the rate.
                StringBuilder builder = new StringBuilder();
                solritor.Font font = ctrl.GetMessage().GetFont();
                font.ClearDraw();
                atariInfoes_.Clear();

                // With no enemy the text stays cleared and no rectangles are added, but the cached
                // state at the end of the block is still updated.
                if (enemy_ != null)
                {
                    Vector2 textAreaSize;
                    // Half of the pitch left over above a 32-unit line: (40 - 32) * 0.5 = 4.
                    float pitchMargiY = (g_msgPitch.y - 32) * 0.5f;
                    //名前
                    {
                        builder.Length = 0;
                        builder.Append("<size=120>");
                        builder.Append(enemy_.GetDispName());
                        builder.Append("</size>");
                        if (builder.Length > 0)
                        {
                            string msg = builder.ToString();
                            // Each element is measured, passed with its width and the allowed
                            // width to GetSizeReducedString, then measured again because the
                            // returned string can differ. For the name, the allowed width is the
                            // whole canvas.
                            textAreaSize = font.GetStringDrawSize(msg);
                            msg = TimelineDataHelper.GetSizeReducedString(msg, textAreaSize.x, canvasSize.x);
                            textAreaSize = font.GetStringDrawSize(msg);
                            // Centred horizontally by starting at minus half the measured width; y
                            // = -384 + 8 + 4 = -372 from the canvas centre.
                            font.DrawString(msg, new Vector2(textAreaSize.x * -0.5f, canvasSize.y * -0.5f + g_msgPitch.y * 0.2f + pitchMargiY), true);
                        }
                    }

                    // 属性
                    {
                        builder.Length = 0;
                        builder.Append("<size=80>");
                        // The essence label is looked up by a text key built from the enemy's
                        // essence value.
                        builder.Append(TextMng.GetTextObj("MES_Essence_" + enemy_.GetBattleStatus().Essence).GetDispText(0));
                        builder.Append("</size>");
                        if (builder.Length > 0)
                        {
                            string msg = builder.ToString();
                            //許容領域内でテキスト短縮
                            Vector2 areaPos;
                            // The essence line starts 45% of the width left of centre and two
                            // pitches below the top: y = -384 + 80 + 4 = -300.
                            areaPos = new Vector2(canvasSize.x * -0.45f, canvasSize.y * -0.5f + g_msgPitch.y * 2f + pitchMargiY);
                            Vector2 iconSizeRate;
                            // The text is shifted right by the icon width converted to canvas
                            // units, leaving room for the essence icon; y gets no shift.
                            iconSizeRate.x = ESSENCE_ICON_DISP_SIZE_X / normalizeRate;
                            iconSizeRate.y = 0.0f;
                            textAreaSize = font.GetStringDrawSize(msg);
                            // Allowed width is 90% of the canvas minus that icon room.
                            msg = TimelineDataHelper.GetSizeReducedString(msg, textAreaSize.x, canvasSize.x * 0.9f - iconSizeRate.x);
                            textAreaSize = font.GetStringDrawSize(msg);
                            font.DrawString(msg, areaPos + iconSizeRate, true);

                            // The anchor is converted to world units with the y sign flipped,
                            // using the unshifted area position so the icon occupies the space the
                            // text was moved away from.
                            essenceIconHeadPos_.x = baseDispPos_.x + areaPos.x * normalizeRate;
                            essenceIconHeadPos_.y = baseDispPos_.y + -(areaPos.y + 16) * normalizeRate;
                            essenceIconHeadPos_.z = 0.0f;
                            essenceIconRegionSize_.x = ESSENCE_ICON_DISP_SIZE_X;
                            essenceIconRegionSize_.y = ESSENCE_ICON_DISP_SIZE_Y;

                            AtariInfo atari = new AtariInfo();
                            // Touch rectangle centred on the drawn text, in world units. Its ID
                            // uses the same Status_Essence_ prefix as the icon's rectangle, so a
                            // touch on either reports the same item.
                            atari.pos.x = baseDispPos_.x + (areaPos.x + iconSizeRate.x + textAreaSize.x * 0.5f) * normalizeRate;
                            atari.pos.y = baseDispPos_.y - (areaPos.y + iconSizeRate.y + textAreaSize.y * 0.5f) * normalizeRate;
                            atari.size = textAreaSize * normalizeRate;
                            atari.itemID = "Status_Essence_" + enemy_.GetBattleStatus().Essence;
                            atariInfoes_.Add(atari);
                        }
                    }
                    // ステータス
                    {
                        builder.Length = 0;
                        builder.Append(TextMng.GetTextObj("MES_Prop_BattlePower").GetDispText(0));
                        if (builder.Length > 0)
                        {
                            string msg = builder.ToString();
                            textAreaSize = font.GetStringDrawSize(msg);
                            msg = TimelineDataHelper.GetSizeReducedString(msg, textAreaSize.x, canvasSize.x * 0.275f);
                            // The heading sits at y = 384 - 40 * 8.45 = 46. The stat rows below
                            // start at 384 - 288 = 96 and step by 0.8 pitch (32 units) to 128,
                            // 160, 192 and 224.
                            font.DrawString(msg, new Vector2(canvasSize.x * -0.45f, canvasSize.y * 0.5f + g_msgPitch.y * -8.45f), true);
                        }
                        // HP
                        builder.Length = 0;
                        builder.Append("<size=80>");
                        builder.Append(TextMng.GetTextObj("MES_Prop_HP").GetDispText(0));
                        // A smaller-size space tag separates the label from the value; this row's
                        // value is the enemy's maximum HP.
                        builder.Append(":<size=25> </size>");
                        builder.Append(enemy_.GetBattlePower().MaxHp);
                        builder.Append("</size>");
                        if (builder.Length > 0)
                        {
                            string msg = builder.ToString();
                            textAreaSize = font.GetStringDrawSize(msg);
                            // Stat rows are limited to a quarter of the canvas width and are
                            // indented slightly right of the heading (-0.425 versus -0.45 of the
                            // width).
                            msg = TimelineDataHelper.GetSizeReducedString(msg, textAreaSize.x, canvasSize.x * 0.25f);
                            font.DrawString(msg, new Vector2(canvasSize.x * -0.425f, canvasSize.y * 0.5f + g_msgPitch.y * -7.2f), true);
                        }
                        // 攻撃
                        builder.Length = 0;
                        builder.Append("<size=80>");
                        builder.Append(TextMng.GetTextObj("MES_Prop_Attack_S").GetDispText(0));
                        builder.Append(":<size=25> </size>");
                        builder.Append(enemy_.GetBattlePower().Attack);
                        builder.Append("</size>");
                        if (builder.Length > 0)
                        {
                            string msg = builder.ToString();
                            textAreaSize = font.GetStringDrawSize(msg);
                            msg = TimelineDataHelper.GetSizeReducedString(msg, textAreaSize.x, canvasSize.x * 0.25f);
                            font.DrawString(msg, new Vector2(canvasSize.x * -0.425f, canvasSize.y * 0.5f + g_msgPitch.y * -6.4f), true);
                        }
                        // 防御
                        builder.Length = 0;
                        builder.Append("<size=80>");
                        builder.Append(TextMng.GetTextObj("MES_Prop_Defense_S").GetDispText(0));
                        builder.Append(":<size=25> </size>");
                        builder.Append(enemy_.GetBattlePower().Defense);
                        builder.Append("</size>");
                        if (builder.Length > 0)
                        {
                            string msg = builder.ToString();
                            textAreaSize = font.GetStringDrawSize(msg);
                            msg = TimelineDataHelper.GetSizeReducedString(msg, textAreaSize.x, canvasSize.x * 0.25f);
                            font.DrawString(msg, new Vector2(canvasSize.x * -0.425f, canvasSize.y * 0.5f + g_msgPitch.y * -5.6f), true);
                        }
                        // 魔力
                        builder.Length = 0;
                        builder.Append("<size=80>");
                        builder.Append(TextMng.GetTextObj("MES_Prop_Magic_S").GetDispText(0));
                        builder.Append(":<size=25> </size>");
                        builder.Append(enemy_.GetBattlePower().Magic);
                        builder.Append("</size>");
                        if (builder.Length > 0)
                        {
                            string msg = builder.ToString();
                            textAreaSize = font.GetStringDrawSize(msg);
                            msg = TimelineDataHelper.GetSizeReducedString(msg, textAreaSize.x, canvasSize.x * 0.25f);
                            font.DrawString(msg, new Vector2(canvasSize.x * -0.425f, canvasSize.y * 0.5f + g_msgPitch.y * -4.8f), true);
                        }
                        // 俊敏
                        builder.Length = 0;
                        builder.Append("<size=80>");
                        builder.Append(TextMng.GetTextObj("MES_Prop_Agility_S").GetDispText(0));
                        builder.Append(":<size=25> </size>");
                        builder.Append(enemy_.GetBattlePower().Agility);
                        builder.Append("</size>");
                        if (builder.Length > 0)
                        {
                            string msg = builder.ToString();
                            textAreaSize = font.GetStringDrawSize(msg);
                            msg = TimelineDataHelper.GetSizeReducedString(msg, textAreaSize.x, canvasSize.x * 0.25f);
                            font.DrawString(msg, new Vector2(canvasSize.x * -0.425f, canvasSize.y * 0.5f + g_msgPitch.y * -4f), true);
                        }
                    }
                    //　スキル
                    int skillRow = 0;
                    {
                        builder.Length = 0;
                        builder.Append(TextMng.GetTextObj("MES_Prop_Skill").GetDispText(0));
                        if (builder.Length > 0)
                        {
                            string msg = builder.ToString();
                            textAreaSize = font.GetStringDrawSize(msg);
                            msg = TimelineDataHelper.GetSizeReducedString(msg, textAreaSize.x, canvasSize.x * 0.55f);
                            // The skill heading shares the stats heading's row at y = 46, but
                            // starts 10% of the width left of centre and may use up to 55% of the
                            // width.
                            font.DrawString(msg, new Vector2(canvasSize.x * -0.1f, canvasSize.y * 0.5f + g_msgPitch.y * -8.45f), true);
                        }

                        
                        // One row per entry of the action table, in its enumeration order; rows
                        // start at the same y as the HP row (96) and step 32 units.
                        foreach (KeyValuePair<int, ActionInfo> actionInfo in enemy_.GetActionStatus().ActionInfos)
                        {
                            ActionInfo info = actionInfo.Value;
                            string skillID = info.SkillID;
                            // Entries without a skill ID draw nothing but still advance skillRow
                            // below, leaving a blank row.
                            bool isValid = !string.IsNullOrEmpty(skillID);
                            if (isValid)
                            {
                                builder.Length = 0;
                                builder.Append("<size=80>");
                                builder.Append(SkillData.GetDispName(skillID));
                                builder.Append("</size>");
                                if (builder.Length > 0)
                                {
                                    string msg = builder.ToString();
                                    // For row k, y = 384 + 40 * (-7.2 + 0.8k): 96 for k = 0 and
                                    // 160 for k = 2.
                                    Vector2 areaPos = new Vector2(canvasSize.x * -0.05f, canvasSize.y * 0.5f + g_msgPitch.y * (-7.2f + 0.8f * skillRow));
                                    textAreaSize = font.GetStringDrawSize(msg);
                                    msg = TimelineDataHelper.GetSizeReducedString(msg, textAreaSize.x, canvasSize.x * 0.5f);
                                    font.DrawString(msg, areaPos, true);

                                    AtariInfo atari = new AtariInfo();
                                    atari.pos.x = baseDispPos_.x + (areaPos.x + textAreaSize.x * 0.5f) * normalizeRate;
                                    atari.pos.y = baseDispPos_.y - (areaPos.y + textAreaSize.y * 0.5f) * normalizeRate;
                                    atari.size = textAreaSize * normalizeRate;
                                    // Skill rectangles carry the raw skill ID, unlike the Status_
                                    // prefixed IDs of the essence and element rectangles.
                                    atari.itemID = skillID;
                                    atariInfoes_.Add(atari);
                                }
                            }
                            ++skillRow;
                        }
                    }

                    // 耐性・弱点
                    {
                        builder.Length = 0;
                        builder.Append(TextMng.GetTextObj("MES_Prop_Resist").GetDispText(0));
                        if (builder.Length > 0)
                        {
                            string msg = builder.ToString();
                            // The resistance heading sits at y = 384 - 100 = 284 on the left. The
                            // weakness heading uses the same row starting 5% right of centre. Each
                            // is limited to 40% of the width.
                            Vector2 areaPos = new Vector2(canvasSize.x * -0.45f, canvasSize.y * 0.5f + g_msgPitch.y * -2.5f);
                            textAreaSize = font.GetStringDrawSize(msg);
                            msg = TimelineDataHelper.GetSizeReducedString(msg, textAreaSize.x, canvasSize.x * 0.4f);
                            font.DrawString(msg, areaPos, true);

                            resistIconHeadPos_.x = baseDispPos_.x + areaPos.x * normalizeRate;
                            // The icon row starts one pitch below the heading, and its region is
                            // 40% of the canvas width by one pitch, both in world units; for a
                            // 720x1120 panel the width is 345.6 * 0.4 * 1.458 ≈ 201.6.
                            resistIconHeadPos_.y = baseDispPos_.y + -(areaPos.y + g_msgPitch.y * 1f) * normalizeRate;
                            resistIconHeadPos_.z = 0.0f;
                            resistIconRegionSize_.x = canvasSize.x * 0.4f * normalizeRate;
                            resistIconRegionSize_.y = g_msgPitch.y * 1f * normalizeRate;
                        }

                        builder.Length = 0;
                        builder.Append(TextMng.GetTextObj("MES_Prop_Weakness").GetDispText(0));
                        if (builder.Length > 0)
                        {
                            string msg = builder.ToString();
                            Vector2 areaPos = new Vector2(canvasSize.x * 0.05f, canvasSize.y * 0.5f + g_msgPitch.y * -2.5f);
                            textAreaSize = font.GetStringDrawSize(msg);
                            msg = TimelineDataHelper.GetSizeReducedString(msg, textAreaSize.x, canvasSize.x * 0.4f);
                            font.DrawString(msg, areaPos, true);

                            weakIconHeadPos_.x = baseDispPos_.x + areaPos.x * normalizeRate;
                            weakIconHeadPos_.y = baseDispPos_.y + -(areaPos.y + g_msgPitch.y * 1f) * normalizeRate;
                            weakIconHeadPos_.z = 0.0f;
                            weakIconRegionSize_.x = canvasSize.x * 0.4f * normalizeRate;
                            weakIconRegionSize_.y = g_msgPitch.y * 1f * normalizeRate;
                        }
                    }
                }

                // Records what this build used, so later frames skip the rebuild until something
                // changes. It also raises the flag that lets the icon Setup methods add their
                // rectangles to the freshly cleared list.
                msgEnemy_ = enemy_;
                msgCanvasSize_ = canvasSize;
                isMsgRefresh_ = false;
                isIconAtariRefresh_ = true;
            }

            // Enable, visibility, position and scale are applied every frame, whether or not the
            // text was rebuilt.
            ctrl.SetEnable(true);
            ctrl.SetDisp(isDisp_);
            ctrl.SetPos(modelBasePos);
            ctrl.SetScale(modelBaseScale);
        }

        private void SetupModelDisp()
        {
            // A new model is created only when a non-null enemy differs from the one the current
            // model was built for; setting enemy_ to null keeps the old model, which the SetDisp
            // below hides.
            if (enemy_ != null && enemy_ != modelEnemy_)
            {
                if (model_ != null)
                {
                    // The previous model is released before its replacement, so only one model
                    // exists under the root.
                    model_.PreDestroy();
                    model_ = null;
                }

                model_ = new EnemyModel(enemy_, null, 0);
                solritor.Debug.Assert(model_ != null);

                if (base_ != null && model_.GetGameObject() != null)
                {
                    // Parenting under the root ties the model's object to the panel's root.
                    model_.GetGameObject().transform.parent = base_.transform;
                }

                model_.StartAnim(BattleModel.AnimType.Status);
                modelEnemy_ = enemy_;
            }
            if (model_ != null)
            {
                // The model sits at the panel centre, moved by 5% of the height in +y and -0.02 in
                // z (-0.2 * 0.1), e.g. 56 units for a 1120-high panel.
                Vector3 modelPos = new Vector3(baseDispPos_.x + baseDispSize_.x * MODEL_DISP_OFS_RATIO_X, baseDispPos_.y + baseDispSize_.y * MODEL_DISP_OFS_RATIO_Y, baseDispPos_.z + dispRangeZ_ * 0.1f);
                Vector3 modelScale = new Vector3(MODEL_DISP_SCALE, MODEL_DISP_SCALE, 1f);
                model_.SetDisp(isDisp_ && enemy_ != null);
                model_.SetPos(modelPos);
                model_.SetScale(modelScale);
                model_.Update();
            }
        }

        private void SetupEssenceIconDisp()
        {
            if (essenceIcon_ != null)
            {
                bool isDisp = isDisp_ && IsEssenceIconValid();
                Vector3 pos;
                // The icon centre is half its 32-unit width right of the anchor; z is offset -0.04
                // (-0.2 * 0.2), between the text and model offsets.
                pos.x = essenceIconHeadPos_.x + ESSENCE_ICON_DISP_SIZE_X * 0.5f;
                pos.y = essenceIconHeadPos_.y;
                pos.z = baseDispPos_.z + dispRangeZ_ * 0.2f;
                // Visibility is set every frame, but position, scale and animation are set only
                // while the icon is shown; the 0.5 scale matches 32 display units from a 64-unit
                // source.
                essenceIcon_.SetDisp(isDisp);
                if (isDisp)
                {
                    essenceIcon_.SetPos(pos);
                    essenceIcon_.SetScale(new Vector2(1.0f * 0.5f, 1.0f * 0.5f));
                    essenceIcon_.SetAnimNo("Essence_" + GetEssence().ToString());
                }
                essenceIcon_.Update();

                // Adds the icon's rectangle only on a rebuild frame, after the text rectangles the
                // rebuild already placed in the list.
                if (isIconAtariRefresh_ && IsEssenceIconValid())
                {
                    AtariInfo atari = new AtariInfo();
                    atari.pos.x = pos.x;
                    atari.pos.y = pos.y;
                    atari.size.x = ESSENCE_ICON_DISP_SIZE_X;
                    atari.size.y = ESSENCE_ICON_DISP_SIZE_X;
                    atari.itemID = "Status_Essence_" + GetEssence().ToString();
                    atariInfoes_.Add(atari);
                }
            }
        }
        /// <summary>
        /// The essence icon depends only on an enemy being set.
        /// </summary>
        private bool IsEssenceIconValid()
        {
            return enemy_ != null;
        }
        /// <summary>
        /// Falls back to Essence.None when there is no enemy.
        /// </summary>
        private Essence GetEssence()
        {
            if (enemy_ != null)
            {
                return enemy_.GetBattleStatus().Essence;
            }
            return Essence.None;
        }

        private void SetupResistanceIconDisp()
        {
            if (resistIcons_ != null)
            {
                int num = GetResistanceNum();
                float deltaRate = 1.0f;
                // Icons shrink uniformly when the row does not fit. With a 201.6-wide region and 8
                // resistances, 32 * 8 = 256 exceeds it, so deltaRate = 201.6 / 256 = 0.7875; 5
                // resistances need 160 and keep 1.0. The full count is used even past the 12
                // slots, and a zero region width keeps 1.0.
                if (num > 0 && resistIconRegionSize_.x > 0 && RESIST_ICON_DISP_SIZE_X * num > resistIconRegionSize_.x)
                {
                    deltaRate = resistIconRegionSize_.x / (RESIST_ICON_DISP_SIZE_X * num);
                }
                for (int i = 0; i < RESIST_ICON_NUM_MAX; ++i)
                {
                    if (resistIcons_[i] != null)
                    {
                        // アイコンの座標
                        bool isDisp = isDisp_ && IsResistanceIconValid(i);
                        Vector3 pos;
                        // Slot i is centred (i + 0.5) icon widths from the anchor, scaled by
                        // deltaRate (12.6 for slot 0 at rate 0.7875), and half a scaled icon
                        // height below the anchor.
                        pos.x = resistIconHeadPos_.x + RESIST_ICON_DISP_SIZE_X * (0.5f + 1.0f * i) * deltaRate;
                        pos.y = resistIconHeadPos_.y + -RESIST_ICON_DISP_SIZE_Y * 0.5f * deltaRate;
                        pos.z = baseDispPos_.z + dispRangeZ_ * 0.2f;
                        resistIcons_[i].SetDisp(isDisp);
                        if (isDisp)
                        {
                            resistIcons_[i].SetPos(pos);
                            // Sprite scale is 0.5 times deltaRate, so the drawn icon matches the
                            // scaled pitch.
                            resistIcons_[i].SetScale(new Vector2(0.5f * deltaRate, 0.5f * deltaRate));
                            resistIcons_[i].SetAnimNo("ResistUp_" + GetResistanceElement(i).ToString());
                        }
                        resistIcons_[i].Update();

                        //当たり判定用
                        if (isIconAtariRefresh_ && IsResistanceIconValid(i))
                        {
                            AtariInfo atari = new AtariInfo();
                            atari.pos.x = pos.x;
                            atari.pos.y = pos.y;
                            atari.size.x = RESIST_ICON_DISP_SIZE_X * deltaRate;
                            atari.size.y = RESIST_ICON_DISP_SIZE_Y * deltaRate;
                            atari.itemID = "Status_ResistUp_" + GetResistanceElement(i).ToString();
                            atariInfoes_.Add(atari);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Valid only below the total resistance count, so slots at or beyond the count are hidden.
        /// </summary>
        private bool IsResistanceIconValid(int index)
        {
            return index >= 0 && index < GetResistanceNum();
        }
        
        /// <summary>
        /// Maps a flat slot index onto the element counts. With element A counted 2 and B counted 1
        /// in enumeration order, indices 0 and 1 give A, 2 gives B, and 3 or more give
        /// SkillElement.None.
        /// </summary>
        private SkillElement GetResistanceElement(int index)
        {
            int current = 0;
            if (enemy_ != null)
            {
                foreach (KeyValuePair<SkillElement, int> pair in enemy_.GetBattleStatus().Resistances)
                {
                    if (index >= current && index < current + pair.Value)
                    {
                        return pair.Key;
                    }
                    current += pair.Value;
                }
            }
            return SkillElement.None;
        }

        /// <summary>
        /// Sum of all resistance counts, recomputed on every call, so each slot validity check
        /// walks the table again.
        /// </summary>
        private int GetResistanceNum()
        {
            int num = 0;
            if (enemy_ != null)
            {
                foreach (KeyValuePair<SkillElement, int> pair in enemy_.GetBattleStatus().Resistances)
                {
                    num += pair.Value;
                }
            }
            return num;
        }

        /// <summary>
        /// Same layout as the resistance row, anchored under the weakness heading and using the
        /// weakness counts, the ResistDown_ animation and the matching ID prefix.
        /// </summary>
        private void SetupWeaknessIconDisp()
        {
            if (weakIcons_ != null)
            {
                int num = GetWeaknessNum();
                float deltaRate = 1.0f;
                // The shrink rate is computed exactly as for resistances, from the weakness count
                // and region width.
                if (num > 0 && weakIconRegionSize_.x > 0 && RESIST_ICON_DISP_SIZE_X * num > weakIconRegionSize_.x)
                {
                    deltaRate = weakIconRegionSize_.x / (RESIST_ICON_DISP_SIZE_X * num);
                }
                for (int i = 0; i < RESIST_ICON_NUM_MAX; ++i)
                {
                    if (weakIcons_[i] != null)
                    {
                        bool isDisp = isDisp_ && IsWeaknessIconValid(i);
                        Vector3 pos;
                        pos.x = weakIconHeadPos_.x + RESIST_ICON_DISP_SIZE_X * (0.5f + 1.0f * i) * deltaRate;
                        pos.y = weakIconHeadPos_.y + -RESIST_ICON_DISP_SIZE_Y * 0.5f * deltaRate;
                        pos.z = baseDispPos_.z + dispRangeZ_ * 0.2f;
                        weakIcons_[i].SetDisp(isDisp);
                        if (isDisp)
                        {
                            weakIcons_[i].SetPos(pos);
                            weakIcons_[i].SetScale(new Vector2(0.5f * deltaRate, 0.5f * deltaRate));
                            weakIcons_[i].SetAnimNo("ResistDown_" + GetWeaknessElement(i).ToString());
                        }
                        weakIcons_[i].Update();

                        //当たり判定用
                        if (isIconAtariRefresh_ && IsWeaknessIconValid(i))
                        {
                            AtariInfo atari = new AtariInfo();
                            atari.pos.x = pos.x;
                            atari.pos.y = pos.y;
                            atari.size.x = RESIST_ICON_DISP_SIZE_X * deltaRate;
                            atari.size.y = RESIST_ICON_DISP_SIZE_Y * deltaRate;
                            atari.itemID = "Status_ResistDown_" + GetWeaknessElement(i).ToString();
                            atariInfoes_.Add(atari);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Valid only below the total weakness count.
        /// </summary>
        private bool IsWeaknessIconValid(int index)
        {
            return index >= 0 && index < GetWeaknessNum();
        }

        /// <summary>
        /// Flat index mapping over the weakness counts, with the same rule as GetResistanceElement.
        /// </summary>
        private SkillElement GetWeaknessElement(int index)
        {
            int current = 0;
            if (enemy_ != null)
            {
                foreach (KeyValuePair<SkillElement, int> pair in enemy_.GetBattleStatus().Weaknesses)
                {
                    if (index >= current && index < current + pair.Value)
                    {
                        return pair.Key;
                    }
                    current += pair.Value;
                }
            }
            return SkillElement.None;
        }

        /// <summary>
        /// Sum of all weakness counts, recomputed on every call.
        /// </summary>
        private int GetWeaknessNum()
        {
            int num = 0;
            if (enemy_ != null)
            {
                foreach (KeyValuePair<SkillElement, int> pair in enemy_.GetBattleStatus().Weaknesses)
                {
                    num += pair.Value;
                }
            }
            return num;
        }

        // テキストタグ解析クラス構築
        private void CreateTagParser()
        {
            parser_ = new TextTagParser();
            solritor.Debug.Assert(parser_ != null);
        }

        // テキストタグ解析クラス破棄
        private void DestroyTagParser()
        {
            // Releases the parser created in Init; safe to reach when it was never created, thanks
            // to the null check.
            if (parser_ != null)
            {
                parser_.PreDestroy();
                parser_ = null;
            }
        }

        /// <summary>
        /// Touch rectangle in world units: pos is the centre and size is the full width and height,
        /// as the half-size bounds in ProcOperate assume.
        /// </summary>
        private struct AtariInfo
        {
            public Vector2 pos;
            public Vector2 size;
            public string itemID;
        }

        //------------------------------------------------------
    }
    //------------------------------------------------------
}
