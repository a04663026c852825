/*
 * Builds the enemy form of the status display. It has a message panel with the name and the skill
 * lines with their readiness, status icons below that panel, and turn counts and effect values
 * drawn over each icon. The constructor and Reinitialize both fill each skill list with four empty
 * SkillInfo entries and prepare the status lists and essence holders. Each of these has a
 * msg-prefixed twin. Reinitialize runs base.Reinitialize first, then clears and refills these,
 * then calls InitParam. Message lines stack from y = canvasSize.y * -0.5, and each drawn line adds
 * its height to basePos.y.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace Pelrania {
    /// <summary>
    /// 敵ステータス用表示管理.
    /// </summary>
    public class EnemyStatusDisplay : CharacterStatusDisplay {

        //===============================================
        // メソッド
        //===============================================

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="actor">ターゲット.</param>
        public EnemyStatusDisplay(IBattleActor actor) : base(actor) {

            // Capacity 4 sets the number of skill slots. The loop reads Capacity and adds one
            // SkillInfo per slot to each list, so each holds four entries.
            skillInfoes_ = new List<SkillInfo>(4);
            msgSkillInfoes_ = new List<SkillInfo>(4);

            for (int i = 0; i < skillInfoes_.Capacity; i++) {
                skillInfoes_.Add(new SkillInfo());
                msgSkillInfoes_.Add(new SkillInfo());
            }

            statusInfoes_    = new List<StatusInfo>();
            msgStatusInfoes_ = new List<StatusInfo>();

            // The essence holders are created once here. Reinitialize clears them in place rather
            // than replacing them.
            essenceInfo_    = new StatusInfo();
            msgEssenceInfo_ = new StatusInfo();

            Init();
        }

        /// <summary>
        /// 再初期化.
        /// </summary>
        /// <param name="actor">ターゲット</param>
        public override void Reinitialize(IBattleActor actor) {
            base.Reinitialize(actor);

            // Clear comes before setting Capacity back to 4, then the lists are refilled. The loop
            // bound reads Capacity, so each list again holds exactly four fresh entries.
            skillInfoes_.Clear();
            msgSkillInfoes_.Clear();
            skillInfoes_.Capacity    = 4;
            msgSkillInfoes_.Capacity = 4;

            for (int i = 0; i < skillInfoes_.Capacity; i++) {
                skillInfoes_.Add(new SkillInfo());
                msgSkillInfoes_.Add(new SkillInfo());
            }

            statusInfoes_.Clear();
            msgStatusInfoes_.Clear();
            essenceInfo_.Clear();
            msgEssenceInfo_.Clear();

            InitParam();
        }

        /// <summary>
        /// メッセージ・ディスプレイの設定。実装部.
        /// </summary>
        /// <param name="font">フォント.</param>
        /// <param name="builder">文字列バッファ.</param>
        /// <param name="canvasSize">キャンパスサイズ(ピクセル単位).</param>
        /// <param name="scaleRatio">スケール比率.</param>
        protected override void SetupMessageDispImpl(solritor.Font font, StringBuilder builder, Vector2 canvasSize, float scaleRatio) {

            // basePos.y holds the total height of lines drawn so far, pushing each next line
            // further along.
            Vector2 basePos = Vector2.zero;
            Vector2 drawSize = Vector2.zero;

            // 名前.
            if (builder.Length > 0) {
                string message = builder.ToString();
                drawSize = font.GetStringDrawSize(message);
                // The name goes through GetSizeReducedString with its width and the canvas width,
                // then is measured again so the height added matches the drawn text.
                message = TimelineDataHelper.GetSizeReducedString(message, drawSize.x, canvasSize.x);
                drawSize = font.GetStringDrawSize(message);
                font.DrawString(message, new Vector2(0.0f, canvasSize.y * -0.5f), true);

                basePos.y += drawSize.y;

                Vector2 drawSizeReal = drawSize * scaleRatio;
                // msgHpMaxDrawSize_ keeps the largest name size seen, scaled by scaleRatio, per
                // axis. It is reset when the canvas size differs from msgCanvasSize_. For example,
                // a name 40 wide at scaleRatio 2 gives 80, which replaces a stored width of 60.
                if (canvasSize != msgCanvasSize_) {
                    msgHpMaxDrawSize_ = Vector2.zero;
                }
                if (drawSizeReal.x > msgHpMaxDrawSize_.x) {
                    msgHpMaxDrawSize_.x = drawSizeReal.x;
                }
                if (drawSizeReal.y > msgHpMaxDrawSize_.y) {
                    msgHpMaxDrawSize_.y = drawSizeReal.y;
                }
            }

            // スキル情報.
            foreach (SkillInfo info in skillInfoes_) {
                string skillId = info.skillID;
                // A slot with a null or empty skillID draws nothing and adds no height.
                if (!string.IsNullOrEmpty(skillId)) {
                    // The builder is reused for each skill line, which also drops the name it
                    // held.
                    builder.Length = 0;     // string.Emptyは使わないほうがいい.
                    builder.Append(SkillData.GetDispName(skillId));

                    // Induction-effect skills show only their name, with no turn suffix.
                    if (!BattleUty.IsInductionEffectSkillID(skillId)) {
                        builder.Append(" ");
                        int restTurnNum = info.restTurnNum;
                        // A rest turn count of 0 or less shows the ready text. Otherwise the count
                        // goes into preset slot 0 of parser_, which then parses the not-ready
                        // text.
                        if (restTurnNum <= 0) {
                            builder.Append(TextMng.GetTextObj("MES_Battle_SkillWin_Turn_Ready").GetDispText());
                        } else {
                            parser_.SetPresetText(0, restTurnNum.ToString());
                            builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Battle_SkillWin_Turn_NotReady").GetDispText()));
                        }
                    }

                    string message = builder.ToString();
                    drawSize = font.GetStringDrawSize(message);
                    float angle1 = drawSize.x;
                    float angle2 = canvasSize.x;

                    builder.Length = 0;
                    // angle1 is the text width and angle2 the canvas width. Only lines wider than
                    // the canvas are shortened.
                    if (angle1 > angle2) {
                        message = TimelineDataHelper.GetSizeReducedString(message, angle1, angle2);
                    }
                    builder.Append(message);

                    // A line is drawn only if the builder is non-empty after shortening, and its
                    // height is added so the next line does not overlap.
                    if (builder.Length > 0) {
                        message = builder.ToString();
                        drawSize = font.GetStringDrawSize(message);
                        font.DrawString(message, new Vector2(0.0f, canvasSize.y * -0.5f + basePos.y), true);
                        basePos.y += drawSize.y;
                    }
                }
            }
        }

        /// <summary>
        /// ステータスアイコンの配置。メッセージの下に並べる.
        /// </summary>
        protected override void SetupStatusDispImpl(bool badStatus, bool goodStatus, ref Vector3 iconBaseOfs, ref Vector3 cursorBad, ref Vector3 cursorGood, ref Vector3 cursorMove, ref bool separate) {
            // The row is offset by -(baseDispSize_.y + STICON_DISP_SIZE_Y * iconScale_) * 0.5,
            // which is half the panel height plus half a scaled icon height.
            SetupStatusRows(badStatus, goodStatus, -(baseDispSize_.y + STICON_DISP_SIZE_Y * iconScale_) * 0.5f, -1.0f, ref iconBaseOfs, ref cursorBad, ref cursorGood, ref cursorMove, ref separate);
        }

        /// <summary>
        /// ステータス表示メッセージの設定。実装部.
        /// </summary>
        /// <param name="font">フォント.</param>
        /// <param name="scaleRatio">スケール比率.</param>
        protected override void SetupMessageStatusDispImpl(solritor.Font font, float scaleRatio) {
            foreach (StatusInfo info in statusInfoes_) {
                if (info.Disp == null) continue;

                if (!info.IsPermanent()) {
                    // The turn count is shifted left by its full measured width rather than a
                    // quarter of it. Otherwise the anchor is the same as in the other displays.
                    string message = "<size=75>" + info.RestTurnNum.ToString() + "</size>";
                    Vector2 drawSize = font.GetStringDrawSize(message);
                    font.DrawString(message,
                        new Vector2((((float)info.Disp.DispPos.x  +  32.0f * iconScale_ * 0.5f) / scaleRatio) - drawSize.x,
                                    -((float)info.Disp.DispPos.y  +  32.0f * iconScale_ * 0.5f) / scaleRatio),
                        true);
                }

                if (info.Effect.IsObservable()) {
                    // Observable effect values use the same placement as the bonus and timeline
                    // displays.
                    string message = "<size=75>" + info.GetValue().ToString() + "</size>";
                    Vector2 drawSize = font.GetStringDrawSize(message);
                    font.DrawString(message,
                        new Vector2(((float)info.Disp.DispPos.x + 32.0f * iconScale_ * (-0.5f)) / scaleRatio,
                                    -(((float)info.Disp.DispPos.y + 32.0f * iconScale_ * (-0.5f)) / scaleRatio + drawSize.y)),
                        true);
                }
            }
        }

    }   // EnemyStatusDisplay.

}   // namespace Pelrania.
