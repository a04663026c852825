/*
 * Draws the timeline's status-icon overlay, with no message panel and its icons on the centre row.
 * For each placed icon it draws a remaining-turn count and, for observable effects, the effect
 * value. Like the other displays here, it creates its lists and then calls Init, making only the
 * two status lists. It differs from the bonus display only in drawing the turn count at 87.5% size
 * instead of 75%.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace Pelrania {
    /// <summary>
    /// タイムライン・ステータス用表示管理.
    /// </summary>
    public class TimelineStatusDisplay : CharacterStatusDisplay {

        //===============================================
        // メソッド
        //===============================================

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="actor">ターゲット.</param>
        public TimelineStatusDisplay(IBattleActor actor) : base(actor) {

            // Only the status lists are needed. This display has no skill lines or essence holder.
            statusInfoes_ = new List<StatusInfo>();
            msgStatusInfoes_ = new List<StatusInfo>();

            Init();
        }
 
        /// <summary>
        /// メッセージ・ディスプレイの設定。実装部.
        /// </summary>
        /// <param name="font">フォント.</param>
        /// <param name="builder">文字列バッファ.</param>
        /// <param name="canvasSize">キャンバスサイズ.</param>
        /// <param name="scaleRatio">スケール比率.</param>
        protected override void SetupMessageDispImpl(solritor.Font font, StringBuilder builder, Vector2 canvasSize, float scaleRatio) {
        }

        /// <summary>
        /// ステータスアイコンの配置。中央の行に並べる.
        /// </summary>
        protected override void SetupStatusDispImpl(bool badStatus, bool goodStatus, ref Vector3 iconBaseOfs, ref Vector3 cursorBad, ref Vector3 cursorGood, ref Vector3 cursorMove, ref bool separate) {
            // A row offset of 0.0f keeps the icons centred. The -1.0f argument is passed
            // unchanged.
            SetupStatusRows(badStatus, goodStatus, 0.0f, -1.0f, ref iconBaseOfs, ref cursorBad, ref cursorGood, ref cursorMove, ref separate);
        }

        /// <summary>
        /// ステータス表示メッセージの設定。実装部.
        /// </summary>
        /// <param name="font">フォント.</param>
        /// <param name="scaleRatio">スケール比率.</param>
        protected override void SetupMessageStatusDispImpl(solritor.Font font, float scaleRatio) {
            foreach (StatusInfo info in statusInfoes_) {
                // A status whose icon was not placed is skipped, since there is no DispPos to
                // anchor its text.
                if (info.Disp == null) continue;

                if (!info.IsPermanent()) {
                    // Turn counts use the larger 87.5% size. The x is (DispPos.x + 16 *
                    // iconScale_) / scaleRatio minus a quarter of the text width. For example,
                    // DispPos.x 64, iconScale_ 1, scaleRatio 1 and a text width of 20 give 80 - 5
                    // = 75.
                    string message = "<size=87.5>" + info.RestTurnNum.ToString() + "</size>";
                    Vector2 drawSize = font.GetStringDrawSize(message);
                    font.DrawString(message,
                        new Vector2((((float)info.Disp.DispPos.x  +  32.0f * iconScale_ * 0.5f) / scaleRatio) - drawSize.x * 0.25f,
                                    -((float)info.Disp.DispPos.y  +  32.0f * iconScale_ * 0.5f) / scaleRatio),
                        true);
                }

                if (info.Effect.IsObservable()) {
                    // The value sits half an icon back from DispPos on both axes. Its y is moved
                    // by the text height before negation.
                    string message = "<size=75>" + info.GetValue().ToString() + "</size>";
                    Vector2 drawSize = font.GetStringDrawSize(message);
                    font.DrawString(message,
                        new Vector2(((float)info.Disp.DispPos.x + 32.0f * iconScale_ * (-0.5f)) / scaleRatio,
                                    -(((float)info.Disp.DispPos.y + 32.0f * iconScale_ * (-0.5f)) / scaleRatio + drawSize.y)),
                        true);
                }
            }
        }

    }   // TimelineStatusDisplay.

}   // namespace Pelrania.
