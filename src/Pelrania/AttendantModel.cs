/*
 * Sprite-based companion model that owns a sprite, a shadow bound to that sprite, and an optional
 * hit area. Setters mostly just store position, direction, scale and flags, and each Update pushes
 * them to the sprite, shadow and hit area. SetDisp and SetOperate also apply at once. Construction
 * loads the sprite, optionally sharing another model's sprite and shadow, and builds the shadow.
 * PreDestroy releases the hit area, shadow and sprite. Animations are picked by AnimType through a
 * data lookup and advanced by frame time.
 */
using solritor;
using UnityEngine;

namespace Pelrania {
    /// <summary>
    /// 随伴者モデル
    /// </summary>
    public class AttendantModel
    {
        /// <summary>
        /// アニメーションの種類
        /// </summary>
        public enum AnimType
        {
            /// <summary>
            /// Values are passed to the attendant data lookup; Num equals the count of entries
            /// above it (2).
            /// </summary>
            Wait = 0, // 待機
            Run,      // 走り

            //-----

            Num,
        }

        /// <summary>
        /// An empty path loads the default attendant sprite. A non-null shareAttendant passes its
        /// sprite and shadow as share sources. layer is the sprite's layer and is later reused for
        /// the hit area.
        /// </summary>
        public AttendantModel(string path="", AttendantModel shareAttendant=null, int layer=0) {
            Init(path, shareAttendant, layer);
        }
        /// <summary>
        /// After this all three parts are null, and Update, SetDisp, SetOperate and the animation
        /// queries check for null and do nothing.
        /// </summary>
        public void PreDestroy() {
            Term();
        }


        //-------------------------------------------------------------------------

        solritor.Sprite   spr_;
        /// <summary>
        /// Created in Init for every model; null again only after PreDestroy.
        /// </summary>
        AvatarShadow  shadow_;
        /// <summary>
        /// Absent until AddAtari; DeleteAtari and PreDestroy set it back to null.
        /// </summary>
        AvatarAtari   atari_;

        //-------------------------------------------------------------------------
        // パラメータ
        float fps_         = 60.0f;
        /// <summary>
        /// Scales the 60 fps animation rate in SetupSpriteDisp: 0.5 halves playback speed and 0
        /// freezes it.
        /// </summary>
        float animSpeedRatio_ = 1.0f;

        //-------------------------------------------------------------------------
        // フラグ
        bool isDisp_       = false;        // 表示中か
        /// <summary>
        /// Forwarded to the hit area on every Update.
        /// </summary>
        bool isOperate_    = false;        // 操作中か
        /// <summary>
        /// The shadow shows only while both this and isDisp_ are true.
        /// </summary>
        bool isShadowDisp_ = false;        // 影を表示中か

        //-------------------------------------------------------------------------
        // 座標
        Vector3  pos_      = new Vector3();  // モデルを配置している座標
        /// <summary>
        /// This class reads only the sign of x, which decides the horizontal flip.
        /// </summary>
        Vector3  dir_      = new Vector3();  // 方向
        /// <summary>
        /// Set to one in Init, so the sprite starts at its loaded size.
        /// </summary>
        Vector3  scale_    = new Vector3();  // 拡大率
        
        //-------------------------------------------------------------------------

        //-------------------------------------------------------------------------
        // パブリック関数：制御
        //-------------------------------------------------------------------------
        /// <summary>
        /// 更新
        /// </summary>
        public void Update()
        {
            // 表示
            SetupDisp();

            // 影の表示
            if (shadow_ != null)
            {
                // Runs after SetupDisp, so the shadow and hit area update once the sprite has this
                // frame's position, scale and animation.
                shadow_.Update();
            }

            // アタリの表示
            if(atari_ != null)
            {
                atari_.Update();
            }
        }

        /// <summary>
        /// 表示ON/OFF
        /// </summary>
        public void SetDisp(bool isDisp) 
        {
            SetDisp(isDisp, false);
        }
        /// <summary>
        /// Applies to whichever parts exist now. Update re-applies the stored flag every frame, so
        /// the value also governs later frames.
        /// </summary>
        public void SetDisp(bool isDisp, bool isImmediately) 
        {
            // 表示
            isDisp_ = isDisp;
            if (spr_ != null)
            {
                spr_.SetDisp(isDisp_, isImmediately);
            }

            if (shadow_ != null)
            {
                // For example, isDisp true with isShadowDisp false hides only the shadow.
                shadow_.SetDisp(isDisp_ && isShadowDisp_, isImmediately);
            }

            if (atari_ != null)
            {
                atari_.SetDisp(isDisp_, isImmediately);
            }

        }

        /// <summary>
        /// 操作ON/OFF
        /// </summary>
        public void SetOperate(bool isOperate) 
        {
            // 操作
            isOperate_ = isOperate;
           
            if (atari_ != null)
            {
                // The hit area is the only part that takes the operate flag.
                atari_.SetOperate(isOperate_);
            }
        }

        /// <summary>
        /// 影表示ON/OFF
        /// </summary>
        public void SetShadowDisp(bool isShadowDisp)
        {
            // Not pushed at once; the shadow picks it up on the next Update through
            // SetupShadowDisp.
            isShadowDisp_ = isShadowDisp;
        }
        public bool IsShadowDisp()
        {
            return isShadowDisp_;
        }

        /// <summary>
        /// 座標指定
        /// </summary>
        public void SetPos(Vector3 pos) 
        {
            // Stored only; the sprite receives it in the next Update.
            pos_ = pos;
        }
        /// <summary>
        /// 座標取得
        /// </summary>
        public Vector3 GetPos() 
        {
            return pos_;
        }

        /// <summary>
        /// 方向指定
        /// </summary>
        public void SetDir(Vector3 dir)
        {
            dir_ = dir;
        }
        /// <summary>
        /// 方向取得
        /// </summary>
        public Vector3 GetDir()
        {
            return dir_;
        }

        /// <summary>
        /// 拡大スケール指定
        /// </summary>
        public void SetScale(Vector3 scale)
        {
            scale_ = scale;
        }
        /// <summary>
        /// 拡大スケール取得
        /// </summary>
        public Vector3 GetScale()
        {
            return scale_;
        }

        /// <summary>
        /// アニメーション開始
        /// </summary>
        public void StartAnim(AttendantModel.AnimType type) 
        {
            // Switches with an interpolation time of 0.
            StartAnim(type, 0);
        }
        public void StartAnim(AttendantModel.AnimType type, int intpTime) 
        {
            // スプライトアニメを開始
            StartSpriteAnim(type, intpTime);
        }

        /// <summary>
        /// アニメーションループ判定
        /// </summary>
        public bool IsAnimLoop()
        {
            // False when the sprite is gone.
            return IsSpriteAnimLoop();
        }

        /// <summary>
        /// アニメーション終了判定
        /// </summary>
        public bool IsAnimEnd()
        {
            return IsSpriteAnimEnd();
        }

        /// <summary>
        /// スプライト取得
        /// </summary>
        public solritor.Sprite GetSprite()
        {
            return spr_;
        }

        /// <summary>
        /// 影取得
        /// </summary>
        public AvatarShadow GetShadow()
        {
            return shadow_;
        }

        /// <summary>
        /// アタリ取得
        /// </summary>
        public AvatarAtari GetAtari()
        {
            return atari_;
        }

        /// <summary>
        /// アタリ追加
        /// </summary>
        public void AddAtari(AvatarModel shareAvatar=null)
        {
            // Replaces any existing hit area. The sprite must still exist, since CreateAtari reads
            // its layer.
            CreateAtari(shareAvatar);
        }

        /// <summary>
        /// アタリ削除
        /// </summary>
        public void DeleteAtari()
        {
            DestroyAtari();
        }

        public float animSpeedRatio {
            get {
                return animSpeedRatio_;
            }
            set {
                animSpeedRatio_ = value;
            }
        }

        /// <summary>
        /// Passed to the sprite as its Z spacing per priority step.
        /// </summary>
        const  float INTV_PER_PRIO = -0.002f;
        /// <summary>
        /// The Y ratio is chosen so the shadow's height is a quarter of its width: 0.46875 / 1.875
        /// = 0.25.
        /// </summary>
        const  float SHADOW_SCALE_RATIO_X = 1.875f;
        const  float SHADOW_SCALE_RATIO_Y = 0.46875f; // 1.875 x 5.25 / 21 = 0.46875

        //-------------------------------------------------------------------------
        // 処理：初期化・終了
        //-------------------------------------------------------------------------
        /// <summary>
        /// 初期化
        /// </summary>
        private void Init(string path, AttendantModel shareAttendant, int layer)
        {
            // スプライト
            // 影
            CreateSprite(path, shareAttendant, layer);
            // Must follow CreateSprite, because the shadow is built against spr_.
            CreateShadow(shareAttendant);

            // No hit area until AddAtari is called.
            atari_ = null;

            // フラグ
            isDisp_ = true;
            isOperate_ = false;
            isShadowDisp_ = true;

            // A zero direction has x not positive, so the sprite starts unflipped; flags above
            // make it visible, shadowed and not operable.
            pos_ = Vector3.zero; // 座標
            dir_ = Vector3.zero; // 方向
            scale_ = Vector3.one; // 拡大スケール
        }

        /// <summary>
        /// 終了
        /// </summary>
        private void Term()
        {
            // Reverse of creation: the hit area and shadow, both built on the sprite, are released
            // before it.
            DestroyAtari();

            // 影
            DestroyShadow();
            DestroySprite();
        }

        //-------------------------------------------------------------------------
        // 処理：制御
        //-------------------------------------------------------------------------
        /// <summary>
        /// 表示
        /// </summary>
        private void SetupDisp()
        {
            // スプライト
            SetupSpriteDisp();

            // 影
            SetupShadowDisp();

            // アタリ
            SetupAtariDisp();
        }

        //-------------------------------------------------------------------------
        // スプライト処理：初期化・終了
        //-------------------------------------------------------------------------
        /// <summary>
        /// スプライト生成
        /// </summary>
        private void CreateSprite(string path, AttendantModel shareAttendant, int layer)
        {
            // This layer is read back via GetLayer when a hit area is created.
            spr_ = new solritor.Sprite(layer);
            solritor.Debug.Assert(spr_ != null);

            if(string.IsNullOrEmpty(path)) {
                // Default sprite used when the caller gives no path.
                path = "attendant/attendant_01.uss";
            }
            // With a share model, its sprite is passed as the share source; otherwise null.
            spr_.LoadShare(path, shareAttendant != null ? shareAttendant.spr_ : null, string.Empty);
            spr_.SetPosZIntervalPerPriority(INTV_PER_PRIO);

            // Starts on animation 0 until StartAnim selects one by type.
            spr_.SetAnimNo(0);
        }

        /// <summary>
        /// スプライト破棄
        /// </summary>
        private void DestroySprite()
        {
            if (spr_ != null) 
            {
                spr_.PreDestroy(false);
                // Nulling the field lets the later null checks skip the sprite.
                spr_ = null;
            }
        }

        //-------------------------------------------------------------------------
        // スプライト処理：制御
        //-------------------------------------------------------------------------
        /// <summary>
        /// 表示
        /// </summary>
        private void SetupSpriteDisp()
        {
            if (spr_ == null) 
            {
                return;
            }

            // All stored state is re-pushed every frame, so any setters called between Updates
            // take effect here together.
            spr_.SetDisp(isDisp_);
            spr_.SetPos(pos_);
            spr_.SetScale(scale_);
            // Flips only when x is strictly positive; an x of 0 or below keeps the default facing.
            spr_.SetFlipH((dir_.x > 0.0f));
            // Frames advanced per Update = fps × ratio × seconds, e.g. 60 × 1.0 × 0.0167 ≈ 1 frame
            // at a 60 Hz frame rate, or about 2 at 30 Hz.
            spr_.TickAnim(fps_ * animSpeedRatio_ * Time.deltaTime, false);
            // Called after every setting above, so it sees this frame's values.
            spr_.Update();
        }

        /// <summary>
        /// スプライトアニメ開始
        /// </summary>
        private void StartSpriteAnim(AttendantModel.AnimType type, int intpTime) 
        {
            if (spr_ == null) 
            {
                return;
            }

            // モデルアニメ情報取得
            var animInfo = AttendantDataHelper.SearchModelAnimInfoByAnimType(type);

            // アニメ開始
            spr_.SetAnimNo(animInfo.animName, intpTime);
            // Loop mode comes from the same data record as the animation name.
            spr_.SetAnimLoop(animInfo.isLoop);
            // Restarted after name and loop mode are set, so playback begins from the start with
            // both applied.
            spr_.RestartAnim();
        }
        
        /// <summary>
        /// アニメーションループ判定
        /// </summary>
        private bool IsSpriteAnimLoop()
        {
            if (spr_ == null) 
            {
                return false;
            }

            return spr_.IsAnimLoop();
        }

        /// <summary>
        /// アニメーション終了判定
        /// </summary>
        private bool IsSpriteAnimEnd()
        {
            if (spr_ == null) 
            {
                return false;
            }

            return spr_.IsAnimEnd();
        }

        //-------------------------------------------------------------------------
        // 影処理：初期化・終了
        //-------------------------------------------------------------------------
        /// <summary>
        /// 影生成
        /// </summary>
        private void CreateShadow(AttendantModel shareAttendant)
        {
            // The shadow is bound to this model's sprite and shares the other model's shadow when
            // one is given.
            shadow_ = new AvatarShadow(spr_, shareAttendant != null ? shareAttendant.shadow_ : null);
            solritor.Debug.Assert(shadow_!= null);
            // Z ratio is 1, so only the shadow's width and height are changed.
            shadow_.SetScaleRatio(new Vector3(SHADOW_SCALE_RATIO_X, SHADOW_SCALE_RATIO_Y, 1.0f));
        }

        /// <summary>
        /// 影破棄
        /// </summary>
        private void DestroyShadow()
        {
            if (shadow_ != null)
            {
                shadow_.PreDestroy();
                shadow_ = null;
            }

        }

        //-------------------------------------------------------------------------
        // 影処理：制御
        //-------------------------------------------------------------------------
        /// <summary>
        /// 影表示
        /// </summary>
        private void SetupShadowDisp()
        {
            if (shadow_ != null)
            {
                shadow_.SetDisp(isDisp_ && isShadowDisp_);
            }
        }

        //-------------------------------------------------------------------------

        //-------------------------------------------------------------------------
        // アタリ処理：初期化・終了
        //-------------------------------------------------------------------------
        /// <summary>
        /// アタリ生成
        /// </summary>
        private void CreateAtari(AvatarModel shareAvatar)
        {
            // 再生成のケースも考慮して、ここで一度クリア
            DestroyAtari();

            // Uses the same layer as the sprite. The share source here comes from an AvatarModel's
            // hit area, not from an attendant.
            atari_ = new AvatarAtari(spr_, shareAvatar != null ? shareAvatar.GetAtari() : null, spr_.GetLayer());
            solritor.Debug.Assert(atari_ != null);
            // Offset 70 up in Y with a 100 × 160 size, the same for every attendant.
            atari_.SetPos(new Vector3(0.0f, 70.0f, 0.0f));
            atari_.SetSize(new Vector2(100.0f, 160.0f));
        }

        /// <summary>
        /// アタリ破棄
        /// </summary>
        private void DestroyAtari()
        {
            if (atari_ != null)
            {
                atari_.PreDestroy();
                // Nulling lets CreateAtari call this safely even when no hit area exists.
                atari_ = null;
            }
        }

        //-------------------------------------------------------------------------
        // アタリ処理：制御
        //-------------------------------------------------------------------------
        /// <summary>
        /// アタリ表示
        /// </summary>
        private void SetupAtariDisp()
        {
            if (atari_ != null)
            {
                // Re-applied each frame, so a hit area added later follows the current flags
                // without extra calls.
                atari_.SetDisp(isDisp_);
                atari_.SetOperate(isOperate_);
            }
        }
    //-------------------------------------------------------------------------
    }
}
