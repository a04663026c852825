/*
 * Base for battle models: it keeps position, direction, scale, offsets and display flags, and
 * pushes them each frame onto an optional sprite, shadow, atari and item icon. Update calls
 * SetupDisp, which refreshes each part from the stored fields, and then updates the shadow, atari
 * and icon. The sprite's own Update happens inside its setup step. The base creates only the
 * sprite; the hooks that start animations or create the shadow, atari and icon are empty here.
 * Most setters just store values that reach the parts on the next Update.
 */
using UnityEngine;

namespace Pelrania
{
    /// <summary>
    /// Battle用モデルを扱うクラス
    /// </summary>
    public class BattleModel
    {
        /// <summary>
        /// Num is a count, not an animation; the six values just before it are the only ones in
        /// BattleDataHelper's orb table.
        /// </summary>
        public enum AnimType
        {
            Wait = 0,
            Run,
            BattleWait,
            Attack,
            ChantBegin,
            ChantMain,
            ChantEnd,
            Damage,
            Down,
            DownDamage,
            Wait_BH,
            Run_BH,
            BattleWait_BH,
            Attack_BH,
            Damage_BH,
            Down_BH,
            Status,
            Orb_Alive,
            Orb_Knockout,
            Orb_Collected,
            OrbFrame_Empty,
            OrbFrame_Acquiring,
            OrbFrame_Acquired,
            Num,
        }

        /// <summary>
        /// Multiplying a priority by this gives a z offset for a part, so a larger priority moves
        /// it further toward negative z.
        /// </summary>
        protected const float INTV_PER_IDX  = -0.0001f;
        protected const float INTV_PER_PRIO = -0.0020f;
        /// <summary>
        /// Yields a z offset of -10 × -0.002 = 0.02 for the shadow.
        /// </summary>
        protected const float SHADOW_PRIO   = -10.0f;
        /// <summary>
        /// Yields a z offset of 10 × -0.002 = -0.02 for the atari, the opposite sign from the
        /// shadow.
        /// </summary>
        protected const float ATARI_PRIO    =  10.0f;

        protected solritor.Sprite           spr_;               // スプライト
        protected AvatarShadow          shadow_;            // 影
        protected AvatarAtari           atari_;             // 当たり
        protected ShopStockItemIcon     itemIcon_;          // 在庫表示
        /// <summary>
        /// Master visibility: the shadow and item icon show only when this and their own flag are
        /// both true.
        /// </summary>
        protected bool                  isDisp_;            // 表示
        /// <summary>
        /// Passed to the atari as is, but to the item icon only while the icon is flagged visible.
        /// </summary>
        protected bool                  isOperate_;         // 入力処理させるかどうか
        protected bool                  isShadowDisp_;      // 影を表示するかどうか
        protected bool                  isItemIconDisp_;    // アイテムアイコンを表示するかどうか
        protected AnimType              curAnimType_;       // アニメ状態
        protected Vector3               pos_;               // 座標
        /// <summary>
        /// Only the sign of x is read by the shown code: a negative x mirrors the sprite.
        /// </summary>
        protected Vector3               dir_;               // 方向
        /// <summary>
        /// Besides scaling the sprite, its x and y divide the shadow and atari offsets, so both
        /// must be nonzero.
        /// </summary>
        protected Vector3               scale_;             // 拡縮
        protected Vector2               size_;              // 大きさ
        protected Vector3               headPos_;           // 頭の部位
        protected Vector3               bodyPos_;           // 体の部位
        protected Vector3               shadowOfs_;         // 影のオフセット
        protected Vector3               atariOfs_;          // 当たりのオフセット
        protected int                   layer_;             // レイヤー(アイテムアイコン作成に必要な処理の暫定)


        /// <summary>
        /// This is the animation frame rate; SetupSpriteDisp advances the sprite at this rate,
        /// scaled by animSpeedRatio_.
        /// </summary>
        protected float fps_ = 60.0f;
        /// <summary>
        /// Applied to the sprite advance in SetupSpriteDisp.
        /// </summary>
        protected float animSpeedRatio_ = 1.0f; //アニメーション速度の割合


        public BattleModel()
        {
        }

        /// <summary>
        /// アニメーション速度割合を設定する
        /// （0〜1.0でアニメーション再生速度を遅くしたい場合に使用）
        /// </summary>
        public float animSpeedRatio
        {
            get { return this.animSpeedRatio_; }
            // Stored without clamping; 0 stops the automatic advance in SetupSpriteDisp.
            set { this.animSpeedRatio_ = value; }
        }

        /// <summary>
        /// 破棄の直前
        /// </summary>
        public virtual void PreDestroy()
        {
        }

        /// <summary>
        /// 更新
        /// </summary>
        public virtual void Update()
        {
            // 状態に応じて表示を更新
            SetupDisp();

            // 影
            if (shadow_ != null)
            {
                // Parts are updated after SetupDisp, so they act on the positions, flags and
                // offsets set this frame.
                shadow_.Update();
            }

            // 当たり
            if (atari_ != null)
            {
                atari_.Update();
            }

            // アイテムアイコン
            if (itemIcon_ != null)
            {
                itemIcon_.Update();
            }
        }

        /// <summary>
        /// 表示非表示設定
        /// </summary>
        public virtual void SetDisp(bool isDisp)
        {
            // Uses the non-immediate form of every part's SetDisp.
            SetDisp(isDisp, false);
        }

        /// <summary>
        /// 表示非表示設定
        /// </summary>
        public virtual void SetDisp(bool isDisp, bool isImmediately)
        {
            // 表示設定
            isDisp_ = isDisp;

            // スプライト
            if (spr_ != null)
            {
               // Pushed here at once and again on every Update through SetupDisp, which keeps the
               // parts in line with the flags.
               spr_.SetDisp(isDisp_, isImmediately);
            }

            // 影
            if (shadow_ != null)
            {
                // The shadow needs both flags, so calling SetShadowDisp alone changes nothing
                // visible until the next SetDisp or Update.
                shadow_.SetDisp(isDisp_ && isShadowDisp_, isImmediately);
            }

            // 当たり
            if (atari_ != null)
            {
                atari_.SetDisp(isDisp_, isImmediately);
            }

            // アイテムアイコン
            if (itemIcon_ != null)
            {
                // Follows the same two-flag rule as the shadow.
                itemIcon_.SetDisp(isDisp_ && isItemIconDisp_, isImmediately);
            }
        }

        /// <summary>
        /// 入力設定
        /// </summary>
        public void SetOperate(bool isOperate)
        {
            isOperate_ = isOperate;
            if (atari_ != null)
            {
                // SetupAtariDisp re-applies this on every Update, so isOperate_ also overrides any
                // direct change made to the atari between frames.
                atari_.SetOperate(isOperate_);
            }

            // アイテムアイコン
            if (itemIcon_ != null)
            {
                // A hidden icon never takes input, even while the model is operable.
                itemIcon_.SetOperate(isOperate_ && isItemIconDisp_);
            }
        }

        /// <summary>
        /// 影表示フラグの設定
        /// </summary>
        public void SetShadowDisp(bool isShadowDisp)
        {
            // Only stored; the flag reaches the shadow at the next SetDisp or Update.
            isShadowDisp_ = isShadowDisp;
        }

        ///<summary>
        ///影表示フラグを取得
        ///</summary>
        public bool IsShadowDisp()
        {
            return isShadowDisp_;
        }

        /// <summary>
        /// アイテムアイコン表示フラグの設定
        /// </summary>
        public void SetItemIconDisp(bool isItemIconDisp)
        {
            // Only stored; it affects the icon's display and input at the next SetDisp, SetOperate
            // or Update.
            isItemIconDisp_ = isItemIconDisp;
        }

        ///<summary>
        ///アイテムアイコン表示フラグを取得
        ///</summary>
        public bool IsItemIconDisp()
        {
            return isItemIconDisp_;
        }

        ///<summary>
        ///位置を設定
        ///</summary>
        public void SetPos(Vector3 pos)
        {
            pos_ = pos;
        }

        ///<summary>
        ///位置を取得
        ///</summary>
        public Vector3 GetPos()
        {
            return pos_;
        }

        ///<summary>
        ///向きを設定
        ///</summary>
        public void SetDir(Vector3 dir)
        {
            dir_ = dir;
        }

        ///<summary>
        ///向きを取得
        ///</summary>
        public Vector3 GetDir()
        {
            return dir_;
        }

        ///<summary>
        ///拡縮を設定
        ///</summary>
        public void SetScale(Vector3 scale)
        {
            scale_ = scale;
        }

        ///<summary>
        ///拡縮を取得
        ///</summary>
        public Vector3 GetScale()
        {
            return scale_;
        }

        ///<summary>
        ///大きさを設定
        ///</summary>
        public void SetSize(Vector2 size)
        {
            size_ = size;
        }

        ///<summary>
        ///大きさを取得
        ///</summary>
        public Vector2 GetSize()
        {
            return size_;
        }

        ///<summary>
        ///頭のオフセット設定
        ///</summary>
        public void SetHeadPos(Vector3 headPos)
        {
            headPos_ = headPos;
        }

        ///<summary>
        ///頭のオフセット取得
        ///</summary>
        public Vector3 GetHeadPos()
        {
            return headPos_;
        }

        ///<summary>
        ///体のオフセット設定
        ///</summary>
        public void SetBodyPos(Vector3 bodyPos)
        {
            bodyPos_ = bodyPos;
        }

        ///<summary>
        ///体のオフセット取得
        ///</summary>
        public Vector3 GetBodyPos()
        {
            return bodyPos_;
        }

        ///<summary>
        ///影のオフセット設定
        ///</summary>
        public void SetShadowOffset(Vector3 shadowOfs)
        {
            shadowOfs_ = shadowOfs;
        }

        ///<summary>
        ///影のオフセット取得
        ///</summary>
        public Vector3 GetShadowOffset()
        {
            return shadowOfs_;
        }

        ///<summary>
        ///当たりのオフセット設定
        ///</summary>
        public void SetAtariOffset(Vector3 atariOfs)
        {
            atariOfs_ = atariOfs;
        }

        ///<summary>
        ///当たりのオフセット取得
        ///</summary>
        public Vector3 GetAtariOffset()
        {
            return atariOfs_;
        }

        /// <summary>
        /// アニメーション開始
        /// </summary>
        public void StartAnim(AnimType type)
        {
            StartAnim(type, 0);
        }

        /// <summary>
        /// アニメーション開始
        /// </summary>
        public void StartAnim(AnimType type, int intpTime)
        {
            // スプライトアニメーション
            StartSpriteAnim(type, intpTime);
        }

        /// <summary>
        /// アニメーション進行
        /// </summary>
        public void TickAnim(float frame, bool isWithoutIntp = false)
        {
            // スプライトアニメーション
            TickSpriteAnim(frame, isWithoutIntp);
        }

        /// <summary>
        /// アニメ状態(ループするかどうか)
        /// </summary>
        public bool IsAnimLoop()
        {
            // スプライトアニメーション
            return IsSpriteAnimLoop();
        }

        /// <summary>
        /// アニメ状態(終了しているかどうか)
        /// </summary>
        public bool IsAnimEnd()
        {
            // スプライトアニメーション
            return IsSpriteAnimEnd();
        }

        /// <summary>
        /// スプライトの取得
        /// </summary>
        public solritor.Sprite GetSprite()
        {
            return spr_;
        }

        /// <summary>
        /// 影の参照を取得
        /// </summary>
        public AvatarShadow GetShadow()
        {
            return shadow_;
        }
        
        /// <summary>
        /// 当たりの取得
        /// </summary>
        public AvatarAtari GetAtari()
        {
            return atari_;
        }

        /// <summary>
        /// 当たり追加
        /// </summary>
        public void AddAtari(BattleModel shareModel)
        {
            // Uses the stored layer_. In the base class CreateAtari is empty, so atari_ stays null
            // unless an override fills it.
            CreateAtari(shareModel, layer_);
        }

        /// <summary>
        /// 当たり削除
        /// </summary>
        public void DeleteAtari()
        {
            // Does nothing once atari_ is already null, so repeated calls are harmless.
            DestroyAtari();
        }

        /// <summary>
        /// 影格納用ゲームオブジェクト取得
        /// </summary>
        public virtual GameObject GetShadowAttachGameObject()
        {
            // Null in the base class; the method is virtual so a derived model can supply an
            // object.
            return null;
        }

        /// <summary>
        /// 当たり格納用ゲームオブジェクト取得
        /// </summary>
        public virtual GameObject GetAtariAttachGameObject()
        {
            return null;
        }

        /// <summary>
        /// アイテムアイコンの取得
        /// </summary>
        public ShopStockItemIcon GetItemIcon()
        {
            return itemIcon_;
        }

        /// <summary>
        /// アイテムアイコン追加
        /// </summary>
        public void AddItemIcon()
        {
            // Uses layer_; the base CreateItemIcon is empty, so itemIcon_ stays null unless an
            // override sets it.
            CreateItemIcon(layer_);
        }

        /// <summary>
        /// アイテムアイコン削除
        /// </summary>
        public void DeleteItemIcon()
        {
            DestroyItemIcon();
        }

        /// <summary>
        /// 状態への表示の設定
        /// </summary>
        protected virtual void SetupDisp()
        {
            // スプライト
            SetupSpriteDisp();

            // 影
            SetupShadowDisp();

            // 当たり
            SetupAtariDisp();

            // アイテムアイコン
            SetupItemIconDisp();
        }

        /// <summary>
        /// スプライト作成
        /// </summary>
        protected virtual void CreateSprite(BattleModel shareModel, string id, int layer)
        {
            // Creates the sprite on the given layer, and the assert checks that creation produced
            // an object.
            spr_ = new solritor.Sprite(layer);
            solritor.Debug.Assert(spr_ != null);
        }

        /// <summary>
        /// スプライト破棄
        /// </summary>
        protected virtual void DestroySprite(bool unloadAssets = false)
        {
            if (spr_ != null)
            {
                // unloadAssets is handed to the sprite's own PreDestroy. The reference is then
                // cleared, so later setup and tick steps skip the sprite.
                spr_.PreDestroy(unloadAssets);
                spr_ = null;
            }
        }

        /// <summary>
        /// 表示への反映
        /// </summary>
        protected virtual void SetupSpriteDisp()
        {
            // With no sprite the whole step is skipped, including the automatic tick. Otherwise
            // the tick advances fps_ × animSpeedRatio_ × Time.deltaTime frames, e.g. 60 × 0.5 ×
            // (1/30 s) = 1 frame, on top of any manual TickAnim. The sprite's own Update runs
            // last, so it sees every value just set.
            if (spr_ == null)
            {
                return;
            }

            // 表示設定
            spr_.SetDisp(isDisp_);

            // 位置
            spr_.SetPos(pos_);

            // 拡縮
            spr_.SetScale(scale_);

            // 水平反転
            spr_.SetFlipH(dir_.x < 0);

            // アニメ進行
            spr_.TickAnim(fps_ * animSpeedRatio_ * Time.deltaTime, false);

            // 更新
            spr_.Update();
        }

        /// <summary>
        /// スプライトアニメ開始
        /// </summary>
        protected virtual void StartSpriteAnim(AnimType type, int intpTime)
        {
        }

        /// <summary>
        /// スプライトアニメ進行
        /// </summary>
        private void TickSpriteAnim(float frame, bool isWithoutIntp)
        {
            // A manual tick with no sprite returns quietly.
            if (spr_ == null)
            {
                return;
            }

            // アニメ進行
            spr_.TickAnim(frame, isWithoutIntp);
        }

        /// <summary>
        /// スプライトアニメ状態(ループするかどうか)
        /// </summary>
        private bool IsSpriteAnimLoop()
        {
            if (spr_ == null)
            {
                // Without a sprite this reports not looping.
                return false;
            }

            return spr_.IsAnimLoop();
        }

        /// <summary>
        /// スプライトアニメ状態(終了しているかどうか)
        /// </summary>
        private bool IsSpriteAnimEnd()
        {
            if (spr_ == null)
            {
                // Without a sprite this reports not finished.
                return false;
            }

            return spr_.IsAnimEnd();
        }

        /// <summary>
        /// 影(待機)作成
        /// </summary>
        protected virtual void CreateShadow(BattleModel shareModel, solritor.Sprite shareSpr = null)
        {
        }


        /// <summary>
        /// 影破棄
        /// </summary>
        protected void DestroyShadow()
        {
            if (shadow_ != null)
            {
                // PreDestroy runs before the reference is dropped; once null, the shadow's setup
                // and update steps skip it.
                shadow_.PreDestroy();
                shadow_ = null;
            }
        }

        /// <summary>
        /// 影表示反映
        /// </summary>
        protected void SetupShadowDisp()
        {
            if (shadow_ != null)
            {
                // Offsets are divided by scale: shadowOfs (0, -20) with scale (2, 2) becomes (0,
                // -10).
                Vector3 headScale = GetScale();
                shadow_.SetDisp(isDisp_ && isShadowDisp_);
                // The z value is fixed at SHADOW_PRIO × INTV_PER_PRIO = 0.02, whatever the scale.
                shadow_.SetDispOffset(new Vector3(shadowOfs_.x / headScale.x, shadowOfs_.y / headScale.y, SHADOW_PRIO * INTV_PER_PRIO));
            }
        }

        /// <summary>
        /// 当たり(待機)作成
        /// </summary>
        protected virtual void CreateAtari(BattleModel shareModel, int layer)
        {
        }

        /// <summary>
        /// 当たり破棄
        /// </summary>
        protected void DestroyAtari()
        {
            if (atari_ != null)
            {
                // Same pattern as the shadow: PreDestroy first, then the reference is cleared so
                // setup skips it.
                atari_.PreDestroy();
                atari_ = null;
            }
        }
        /// <summary>
        /// 当たり表示反映
        /// </summary>
        protected void SetupAtariDisp()
        {
            if (atari_ != null)
            {
                // Divides like the shadow: atariOfs (10, 30) with scale (2, 2) becomes (5, 15).
                Vector3 headScale = GetScale();
                atari_.SetDisp(isDisp_);
                atari_.SetOperate(isOperate_);
                // The z is fixed at ATARI_PRIO × INTV_PER_PRIO = -0.02, the opposite sign from the
                // shadow.
                atari_.SetDispOffset(new Vector3(atariOfs_.x / headScale.x, atariOfs_.y / headScale.y, ATARI_PRIO * INTV_PER_PRIO));

            }
        }


        /// <summary>
        /// アイテムアイコンの作成
        /// </summary>
        protected virtual void CreateItemIcon(int layer)
        {
        }

        /// <summary>
        /// アイテムアイコンの破棄
        /// </summary>
        protected void DestroyItemIcon()
        {
            if (itemIcon_ != null)
            {
                // PreDestroy first, then the reference is cleared so the icon's setup and update
                // steps skip it.
                itemIcon_.PreDestroy();
                itemIcon_ = null;
            }
        }

        /// <summary>
        /// アイテムアイコンの表示反映
        /// </summary>
        protected void SetupItemIconDisp()
        {
            if (itemIcon_ != null)
            {
                // Repeats the combined rules of SetDisp and SetOperate on every Update, so a
                // change to isItemIconDisp_ shows within one frame.
                itemIcon_.SetDisp(isDisp_ && isItemIconDisp_);
                itemIcon_.SetOperate(isOperate_ && isItemIconDisp_);
            }
        }
    }
}
