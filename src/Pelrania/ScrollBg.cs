/*
 * Draws a textured background quad sized to its texture and moves the shared world camera over it:
 * the camera's x and y follow scrollPos_, and its orthographic size is 400 times pinchRatio_. Each
 * UpdateScrollBg refreshes the resolution factors, runs touch and pinch input through two small
 * state machines when operation is enabled, advances any timed scroll or pinch animation, then
 * pushes the quad transform and the camera state. Input, animation and the setters feed
 * ApplyPinchLimit and SetupScrollLimit, which clamp the ratio and the position against the
 * background size and the space taken by the navigation bar and tab. Other public methods report
 * tap ("decide") results and convert between screen and world coordinates.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelrania
{
    /*
     *  スクロールBGの描画
     */


    /// <summary>
    /// 背景
    /// </summary>
    public class ScrollBg : MonoBehaviour
    {
        /// <summary>
        /// Drag distance in world units that a touch must reach on either axis before it becomes a
        /// scroll. ProcTouchOperate turns it into pixels with resoCo_. A release before this
        /// distance is reached counts as a decide (tap).
        /// </summary>
        private const float TOUCH_SCROLL_THRES = 8.0f;
        /// <summary>
        /// Number of per-frame scroll deltas kept; their mean becomes the coasting velocity after
        /// release.
        /// </summary>
        private const int SCROLL_HISTORY_MAX = 8;
        /// <summary>
        /// Per-frame factor applied to the coasting velocity, so a velocity of 10 becomes 9, then
        /// 8.1, until each component drops below 0.01 and is snapped to zero.
        /// </summary>
        private const float SCROLL_DUMP_CO = 0.9f;

        /// <summary>
        /// Clamp range for pinchRatio_. Since the camera size is 400 times the ratio, the
        /// orthographic size stays between 80 and 800, or lower if ApplyPinchLimit finds a smaller
        /// maximum for the background.
        /// </summary>
        private const float PINCH_RATIO_MIN = 0.2f;
        private const float PINCH_RATIO_MAX = 2.0f;
        private const float PINCH_DIST_TO_RATIO_CO = -0.0025f;

        /// <summary>
        /// Holds the GameObject, transform, mesh, filter and renderer that CreateBgDisp attaches to
        /// this same GameObject; DestroyBgDisp releases them and sets this to null.
        /// </summary>
        private solritor.DispObject dispObj_;
        private Camera worldCamera_;
        private Transform worldCamTransform_;
        private bool isDisp_;
        private bool isOperate_;
        /// <summary>
        /// Transform of the quad, applied by SetupBgDisp only while isDisp_ is true. The scale is
        /// set to the texture size in pixels.
        /// </summary>
        private Vector3 pos_;
        private Vector3 rot_;
        private Vector3 scale_;

        [SerializeField]
        private Vector2 bgSize_;
        /// <summary>
        /// 0 means idle or coasting on scrollVelo_, and 1 means a touch is held. ProcMove and
        /// SetOperate(false) reset it to 0.
        /// </summary>
        private int touchState_;
        [SerializeField]
        private Vector2 scrollPos_;
        private Vector2 scrollVelo_;
        /// <summary>
        /// Drag anchors: during a scroll, scrollPos_ = scrollOnPos_ - (touch - touchOnPos_) /
        /// resoCo_, so the content follows the finger from where the drag started.
        /// </summary>
        private Vector2 scrollOnPos_;
        private Vector2 touchOnPos_;
        /// <summary>
        /// Screen position of the last tap. isDecide_ stays true until SetDecide(false) or the next
        /// touch start clears it.
        /// </summary>
        private Vector2 decidePos_;
        private bool isDecide_;
        private bool isScrollDone_;
        /// <summary>
        /// Sliding window of per-frame scroll deltas. The count grows to SCROLL_HISTORY_MAX, then
        /// older entries are shifted out.
        /// </summary>
        private Vector2[] scrollDiffHistory_;
        private int scrollDiffHistoryCount_;

        private int pinchState_;
        [SerializeField]
        private float pinchRatio_;
        /// <summary>
        /// Ratio and finger distance captured when a pinch starts. The current ratio is derived
        /// from these and the current distance.
        /// </summary>
        private float pinchOnRatio_;
        private float pinchOnDist_;
        /// <summary>
        /// Pinch center normalized so that the screen center is (0,0) and the edges are ±0.5.
        /// ApplyPinchLimit uses the last stored value on every ratio change, including animated and
        /// set ratios.
        /// </summary>
        private Vector2 pinchOnCenter_;
        private bool isPinchDone_;

        /// <summary>
        /// Screen resolution in pixels, pixels per world unit vertically, and width/height aspect.
        /// SetupResolution refreshes them each update.
        /// </summary>
        private Vector2 reso_;
        private float resoCo_;
        private float aspectX_;

        /// <summary>
        /// Allowed range for scrollPos_, rebuilt by SetupScrollLimit whenever the position or
        /// camera size changes.
        /// </summary>
        [SerializeField]
        private Rect scrollLimit_;
        /// <summary>
        /// World-space rectangle visible between the tab (bottom) and the navigation bar (top),
        /// rebuilt together with scrollLimit_.
        /// </summary>
        [SerializeField]
        private Rect dispArea_;

        /// <summary>
        /// Timed scroll animation state that ProcMove advances. When movingTransform_ is set, the
        /// end point tracks that transform.
        /// </summary>
        [SerializeField]
        private bool isMovingScrollPos_;
        private Vector2 scrollPosStart_;
        private Vector2 scrollPosEnd_;
        [SerializeField]
        private float scrollPosTime_;
        [SerializeField]
        private float scrollPosEndTime_;
        private Transform movingTransform_;

        /// <summary>
        /// Timed pinch ratio animation state that ProcMove advances with the same easing as the
        /// scroll.
        /// </summary>
        [SerializeField]
        private bool isMovingPinchRatio_;
        private float pinchRatioStart_;
        private float pinchRatioEnd_;
        [SerializeField]
        private float pinchRatioTime_;
        [SerializeField]
        private float pinchRatioEndTime_;

        /// <summary>
        /// When set, a held touch neither moves the view nor updates the velocity, but a release
        /// without dragging is still reported as a decide.
        /// </summary>
        private bool isForbidTouchScroll_;

        /// <summary>
        /// ScrollBg作成
        /// </summary>
        public static ScrollBg CreateScrollBg(string resPath)
        {
            // PrintDump finds this object by the name "ScrollBg_". If the component cannot be
            // added, the new object is destroyed and null is returned.
            GameObject go = new GameObject("ScrollBg_");
            if (go) {
                go.layer = 8;
                ScrollBg scrollBg = go.AddComponent<ScrollBg>();
                if (scrollBg) {
                    // Init must run before any UpdateScrollBg because it fetches the world camera
                    // that every later step reads.
                    scrollBg.Init(resPath);
                    return scrollBg;
                } else {
                    GameObject.Destroy(go);
                }
            }
            return null;
        }

        /// <summary>
        /// ScrollBg破棄
        /// </summary>
        public static void DestroyScrollBg(ScrollBg scrollBg)
        {
            if (scrollBg) {
                // Term releases the mesh and the material before the GameObject itself is
                // destroyed.
                scrollBg.Term();
                GameObject.Destroy(scrollBg.gameObject);
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void UpdateScrollBg()
        {
            // Order matters: resolution factors come first so input uses the current camera size,
            // and ProcMove follows input so an animation overrides touch and cancels it. SetupDisp
            // runs last so the camera and quad show this frame's final values.
            SetupResolution();
            if (isOperate_) {
                ProcOperate();
            }
            ProcMove();
            SetupDisp();
        }

        /// <summary>
        /// 表示のセット
        /// </summary>
        public void SetDisp(bool isDisp)
        {
            SetDisp(isDisp, false);
        }

        /// <summary>
        /// 表示のセット
        /// </summary>
        public void SetDisp(bool isDisp, bool isImmediately)
        {
            isDisp_ = isDisp;
            // Without isImmediately, the renderer is switched on the next UpdateScrollBg through
            // SetupBgDisp.
            if (isImmediately) {
                if (dispObj_ != null) {
                    dispObj_.GetMeshRenderer().enabled = isDisp_;
                }
            }
        }

        /// <summary>
        /// 操作のセット
        /// </summary>
        public void SetOperate(bool isOperate)
        {
            isOperate_ = isOperate;
            // Disabling drops any held touch and pinch so that re-enabling starts from idle.
            // scrollVelo_ is left as is, so coasting resumes once operation is re-enabled.
            if (!isOperate_) {
                touchState_ = 0;
                pinchState_ = 0;
            }
        }

        /// <summary>
        /// ポジションのセット
        /// </summary>
        public void SetPos(Vector3 pos)
        {
            pos_ = pos;
        }

        /// <summary>
        /// 回転のセット
        /// </summary>
        public void SetRot(Vector3 rot)
        {
            rot_ = rot;
        }

        /// <summary>
        /// スケールのセット
        /// </summary>
        public void SetScale(Vector3 scale)
        {
            scale_ = scale;
        }

        /// <summary>
        /// タッチスクロールを禁止
        /// </summary>
        public void ForbidTouchScroll(bool forbid = true)
        {
            isForbidTouchScroll_ = forbid;
        }

        /// <summary>
        /// スクロール位置のセット
        /// </summary>
        public void SetScrollPos(Vector2 scrollPos)
        {
            // A direct set cancels any running scroll animation and is then clamped to the current
            // limits.
            scrollPos_ = scrollPos;
            MoveScrollPos(false);
            SetupAndApplyScrollLimit();
        }

        /// <summary>
        /// スクロール位置の移動
        /// </summary>
        public void MoveScrollPos(Vector2 scrollPos, float sec)
        {
            // The target is clamped by briefly writing it into scrollPos_, keeping the clamped
            // value as the end point, and restoring the start. For example, a target x of 150 with
            // xMax 100 animates to 100. With sec at zero or below, the first ProcMove snaps
            // straight to the end.
            scrollPosStart_ = scrollPos_;
            scrollPos_ = scrollPos;
            SetupAndApplyScrollLimit();
            scrollPosEnd_ = scrollPos_;
            scrollPos_ = scrollPosStart_;
            scrollPosTime_ = 0;
            scrollPosEndTime_ = sec;
            isMovingScrollPos_ = true;
            movingTransform_ = null;
        }

        /// <summary>
        /// スクロール位置の移動
        /// </summary>
        public void MoveScrollPos(Transform movingTransform, float sec)
        {
            // The start target is the transform's local position; ProcMove then re-reads that
            // position each frame. While a transform is tracked, the animation stays active past
            // its end time until MoveScrollPos(false).
            MoveScrollPos((Vector2)movingTransform.localPosition, sec);
            movingTransform_ = movingTransform;
        }

        /// <summary>
        /// スクロール位置の移動終了
        /// </summary>
        public void MoveScrollPos(bool moving)
        {
            // Only false has an effect: it stops the animation and releases the tracked transform.
            if (!moving) {
                movingTransform_ = null;
                isMovingScrollPos_ = false;
            }
        }

        /// <summary>
        /// スクロール位置の移動中か
        /// </summary>
        public bool isMovingScrollPos
        {
            get { return isMovingScrollPos_; }
        }

        /// <summary>
        /// スクロール位置の取得
        /// </summary>
        public Vector2 GetScrollPos()
        {
            return scrollPos_;
        }

        /// <summary>
        /// ピンチ比率のセット
        /// </summary>
        public void SetPinchRatio(float pinchRatio)
        {
            // SetupWorldCameraSize applies the new size first, so the old size seen by
            // ApplyPinchLimit is already the requested one. The scroll shift around the pinch
            // center then covers only the difference caused by clamping.
            pinchRatio_ = pinchRatio;
            SetupWorldCameraSize();
            ApplyPinchLimit();
        }
    
        /// <summary>
        /// スクロール速度の取得
        /// </summary>
        public Vector2 GetScrollVelocity()
        {
            return scrollVelo_;
        }

        /// <summary>
        /// ピンチ比率の移動
        /// </summary>
        public void MovePinchRatio(float pinchRatio, float sec)
        {
            // The target is not clamped here; ApplyPinchLimit clamps the ratio each frame of the
            // animation in ProcMove.
            pinchRatioStart_ = pinchRatio_;
            pinchRatioEnd_ = pinchRatio;
            pinchRatioTime_ = 0;
            pinchRatioEndTime_ = sec;
            isMovingPinchRatio_ = true;
        }

        /// <summary>
        /// ピンチ比率の移動中か
        /// </summary>
        public bool isMovingPinchRatio
        {
            get { return isMovingPinchRatio_; }
        }

        /// <summary>
        /// ピンチ比率の取得
        /// </summary>
        public float GetPinchRatio()
        {
            return pinchRatio_;
        }

        /// <summary>
        /// BGのサイズの取得
        /// </summary>
        public Vector2 GetBgSize()
        {
            return bgSize_;
        }


        /// <summary>
        /// 初期化
        /// </summary>
        private void Init(string resPath)
        {
            // The world camera is shared through GameConst. This component writes its position and
            // orthographic size.
            worldCamera_ = GameConst.worldCamera;
            worldCamTransform_ = worldCamera_.transform;
            isDisp_ = true;
            pos_ = Vector3.zero;
            rot_ = Vector3.zero;
            scale_ = Vector3.one;
            bgSize_ = Vector2.zero;
            touchState_ = 0;
            scrollPos_ = Vector2.zero;
            scrollVelo_ = Vector2.zero;
            isDecide_ = false;
            isScrollDone_ = false;
            scrollDiffHistory_ = new Vector2[SCROLL_HISTORY_MAX];
            scrollDiffHistoryCount_ = 0;
            pinchState_ = 0;
            // A ratio of 1 means an orthographic size of 400, so the view is 800 world units tall.
            pinchRatio_ = 1.0f;
            isPinchDone_ = false;
            // CreateBgDisp sets bgSize_, and SetupResolution sets aspectX_, before the limits are
            // computed, because both feed SetupAndApplyScrollLimit.
            CreateBgDisp(resPath);
            SetupResolution();
            SetupAndApplyScrollLimit();
            SetupDisp();
        }

        /// <summary>
        /// 終了
        /// </summary>
        private void Term()
        {
            DestroyBgDisp();
            scrollDiffHistory_ = null;
        }

        /// <summary>
        /// 表示のセットアップ
        /// </summary>
        private void SetupDisp()
        {
            SetupBgDisp();
            SetupWorldCamera();
        }

        /// <summary>
        /// 背景の表示物の作成
        /// </summary>
        private void CreateBgDisp(string resPath)
        {
            dispObj_ = new solritor.DispObject();
            solritor.Debug.Assert(null != dispObj_);

            GameObject dispGameObject = gameObject;
            dispObj_.SetGameObject(dispGameObject);
            dispObj_.SetTransform(dispGameObject.transform);
            MeshFilter dispMeshFilter = dispGameObject.AddComponent<MeshFilter>();
            dispMeshFilter.mesh = new Mesh();
            dispObj_.SetMesh(dispMeshFilter.mesh);
            dispObj_.SetMeshFilter(dispMeshFilter);
            MeshRenderer dispMeshRenderer = dispGameObject.AddComponent<MeshRenderer>();
            // Each instance creates its own material, which DestroyBgDisp destroys. The loaded
            // texture is not destroyed there.
            dispMeshRenderer.sharedMaterial = 
                new Material(Shader.Find("Custom/OpaqueTex_VtxColor"));
            dispMeshRenderer.sharedMaterial.mainTexture =
                DataLoader.GetAsset<Texture2D>(resPath);
            dispMeshRenderer.sharedMaterial.mainTexture.wrapMode = 
                TextureWrapMode.Clamp;
            dispMeshRenderer.sharedMaterial.mainTexture.filterMode = 
                FilterMode.Bilinear;
            dispMeshRenderer.sharedMaterial.color = Color.white;
            dispObj_.SetMeshRenderer(dispMeshRenderer);
            // The texture size in pixels becomes the background size in world units, because the
            // unit quad is scaled by it, giving one world unit per texel.
            bgSize_.x = dispMeshRenderer.sharedMaterial.mainTexture.width;
            bgSize_.y = dispMeshRenderer.sharedMaterial.mainTexture.height;
            
            SetScale(new Vector3(bgSize_.x, bgSize_.y, 1.0f));
            
            InitBgDisp();
        }

        /// <summary>
        /// 背景の表示物の破棄
        /// </summary>
        private void DestroyBgDisp()
        {
            // TermBgDisp runs first while dispObj_ still references the mesh and renderer. The
            // GameObject itself is only detached here; DestroyScrollBg destroys it.
            TermBgDisp();
            if (dispObj_ != null) {
                MeshRenderer dispMeshRenderer = dispObj_.GetMeshRenderer();
                if (dispMeshRenderer != null) {
                    Object.Destroy(dispMeshRenderer.sharedMaterial);
                    dispMeshRenderer.sharedMaterial = null;
                    Object.Destroy(dispMeshRenderer);
                    dispObj_.SetMeshRenderer(null);
                }
                MeshFilter dispMeshFilter = dispObj_.GetMeshFilter();
                if (dispMeshFilter != null) {
                    Object.Destroy(dispMeshFilter.mesh);
                    dispMeshFilter.mesh = null;
                    dispObj_.SetMesh(null);
                    Object.Destroy(dispMeshFilter);
                    dispObj_.SetMeshFilter(null);
                }
                GameObject dispGameObject = dispObj_.GetGameObject();
                if (dispGameObject != null) {
                    dispObj_.SetGameObject(null);
                    dispObj_.SetTransform(null);
                }
                dispObj_ = null;
            }
        }

        /// <summary>
        /// 背景の表示物の初期化
        /// </summary>
        private void InitBgDisp()
        {
            if (dispObj_ == null) {
                return;
            }
            Mesh mesh = dispObj_.GetMesh();
            mesh.Clear();
            MeshRenderer dispMeshRenderer = dispObj_.GetMeshRenderer();
            // The renderer stays hidden until SetupBgDisp enables it according to isDisp_.
            dispMeshRenderer.enabled = false;
            // Unit quad centered on the origin. Vertices run bottom-left, top-left, bottom-right,
            // top-right to match the UVs, and triangles (0,1,2) and (2,1,3) cover it.
            mesh.vertices = new Vector3[] {
                new Vector3(-0.5f, -0.5f, 0.0f),
                new Vector3(-0.5f, 0.5f, 0.0f),
                new Vector3(0.5f, -0.5f, 0.0f),
                new Vector3(0.5f, 0.5f, 0.0f)
            };
            mesh.uv = new Vector2[] {
                new Vector2(0.0f, 0.0f),
                new Vector2(0.0f, 1.0f),
                new Vector2(1.0f, 0.0f),
                new Vector2(1.0f, 1.0f)
            };
            mesh.colors = new Color[] {
                new Color(1.0f, 1.0f, 1.0f, 1.0f),
                new Color(1.0f, 1.0f, 1.0f, 1.0f),
                new Color(1.0f, 1.0f, 1.0f, 1.0f),
                new Color(1.0f, 1.0f, 1.0f, 1.0f)
            };
            mesh.triangles = new int[] {
                0, 1, 2,
                2, 1, 3
            };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.Optimize();
            mesh.MarkDynamic();
        }

        /// <summary>
        /// 背景の表示物の終了
        /// </summary>
        private void TermBgDisp()
        {
            // Clears the mesh and hides the renderer but keeps the components; DestroyBgDisp
            // removes them afterwards.
            if (dispObj_ == null) {
                return;
            }
            Mesh mesh = dispObj_.GetMesh();
            mesh.Clear();
            MeshRenderer dispMeshRenderer = dispObj_.GetMeshRenderer();
            dispMeshRenderer.enabled = false;
        }

        /// <summary>
        /// 背景の表示物のセットアップ
        /// </summary>
        private void SetupBgDisp()
        {
            if (dispObj_ == null) {
                return;
            }
            MeshRenderer dispMeshRenderer = dispObj_.GetMeshRenderer();
            dispMeshRenderer.enabled = isDisp_;
            if (isDisp_) {
                // The transform is updated only while displayed, so a hidden background keeps its
                // last transform.
                dispObj_.SetupTransformTRS(pos_, rot_, scale_, false);
            }
        }

        /// <summary>
        /// World Cameraのセットアップ
        /// </summary>
        private void SetupWorldCamera()
        {
            // Only x and y follow the scroll position; the camera's z is kept. The inequality
            // checks avoid rewriting unchanged values.
            Vector3 worldCamPos = new Vector3(scrollPos_.x, scrollPos_.y,
                                              worldCamTransform_.localPosition.z);
            if (worldCamTransform_.localPosition != worldCamPos) {
                worldCamTransform_.localPosition = worldCamPos;
            }
            SetupWorldCameraSize();
        }

        /// <summary>
        /// World Cameraのサイズのセットアップ
        /// </summary>
        private void SetupWorldCameraSize()
        {
            // For example, a ratio of 0.5 gives size 200, so the view is 400 world units tall and
            // the content appears twice as large.
            float worldCamSize = 400.0f * pinchRatio_;
            if (worldCamera_.orthographicSize != worldCamSize) {
                worldCamera_.orthographicSize = worldCamSize;
            }
        }

        /// <summary>
        /// 移動処理
        /// </summary>
        private void ProcMove()
        {
            // The state is captured before advancing so that the frame on which an animation
            // finishes still cancels touch and re-clamps below.
            bool isOldMovingScrollPos = isMovingScrollPos_;
            if (isMovingScrollPos_) {
                scrollPosTime_ += Time.deltaTime;
                if (scrollPosTime_ < scrollPosEndTime_) {
                    if (movingTransform_) {
                        scrollPosEnd_ = movingTransform_.localPosition;
                    }
                    // Sine ease-out: at half the duration, sin(π/4) ≈ 0.707 of the distance has
                    // been covered. While tracking a transform, only the end point moves and the
                    // start stays fixed.
                    scrollPos_ = Vector2.Lerp(scrollPosStart_,
                                              scrollPosEnd_,
                                              Mathf.Sin(0.5f * Mathf.PI * scrollPosTime_
                                                        / scrollPosEndTime_));
                } else {
                    if (movingTransform_) {
                        // When tracking, the view keeps snapping to the transform after the end
                        // time, and isMovingScrollPos_ stays true.
                        scrollPos_ = movingTransform_.localPosition;
                    } else {
                        scrollPos_ = scrollPosEnd_;
                        isMovingScrollPos_ = false;
                    }
                }
            }
            bool isOldMovingPinchRatio = isMovingPinchRatio_;
            if (isMovingPinchRatio_) {
                pinchRatioTime_ += Time.deltaTime;
                if (pinchRatioTime_ < pinchRatioEndTime_) {
                    float rate = Mathf.Sin(0.5f * Mathf.PI * pinchRatioTime_
                                           / pinchRatioEndTime_);
                    // Same easing applied to the ratio, so going from 1 to 2 gives about 1.707 at
                    // half the duration.
                    pinchRatio_ = pinchRatioStart_ * (1 - rate) + pinchRatioEnd_ * rate;
                } else {
                    pinchRatio_ = pinchRatioEnd_;
                    isMovingPinchRatio_ = false;
                }
            }
            // While an animation runs, and on its last frame, coasting stops and any held touch is
            // dropped. ApplyPinchLimit then clamps the ratio, resizes the camera and clamps the
            // position.
            if (isOldMovingScrollPos || isOldMovingPinchRatio) {
                scrollVelo_ = Vector2.zero;
                touchState_ = 0;
                ApplyPinchLimit();
            }
        }

        /// <summary>
        /// 操作処理
        /// </summary>
        private void ProcOperate()
        {
            // Touch runs before pinch. A touch in state 1 is abandoned as soon as a pinch is
            // reported.
            ProcTouchOperate();
            ProcPinchOperate();
        }

        /// <summary>
        /// タッチ操作処理
        /// </summary>
        private void ProcTouchOperate()
        {
            switch (touchState_) {
                case 0: 
                    // Coasting: the velocity decays, small components snap to zero, and the
                    // position advances and is clamped. Reaching a limit zeroes the velocity
                    // inside SetupScrollLimit.
                    if (scrollVelo_.x != 0.0f || scrollVelo_.y != 0.0f) {
                        scrollVelo_ *= SCROLL_DUMP_CO;
                        if (Mathf.Abs(scrollVelo_.x) < 0.01f) {
                            scrollVelo_.x = 0.0f;
                        }
                        if (Mathf.Abs(scrollVelo_.y) < 0.01f) {
                            scrollVelo_.y = 0.0f;
                        }
                        scrollPos_ += scrollVelo_;
                        SetupAndApplyScrollLimit();
                    }
                    // A new touch stops coasting and anchors the drag at the current position.
                    if (solritor.Pad.IsTouchOn()) {
                        scrollVelo_ = Vector2.zero;
                        touchOnPos_ = solritor.Pad.GetTouchOnPoint();
                        scrollOnPos_ = scrollPos_;
                        decidePos_ = Vector2.zero;
                        isDecide_ = false;
                        isScrollDone_ = false;
                        scrollDiffHistoryCount_ = 0;
                        touchState_ = 1;
                    }
                    break;
                case 1:
                    if (solritor.Pad.IsPinched()) {
                        scrollVelo_ = Vector2.zero;
                        touchState_ = 0;
                    } else {
                        if (solritor.Pad.IsTouchOff()) {
                            // A release before the drag threshold was crossed is a tap, reported
                            // at the touch-on screen position.
                            if (!isScrollDone_) {
                                isDecide_ = true;
                                decidePos_ = touchOnPos_;
                                scrollVelo_ = Vector2.zero;
                            }
                            touchState_ = 0;
                        } else {
                            if (!isForbidTouchScroll_) {
                                Vector2 touchPos = solritor.Pad.GetTouchPoint();
                                Vector2 oldScrollPos = scrollPos_;
                                Vector2 moveDiff = touchPos - touchOnPos_;
                                if (!isScrollDone_) {
                                    // For example, with a 1600-pixel-tall screen and a camera size
                                    // of 400, resoCo_ is 2, so the threshold is 16 pixels.
                                    float scrollThres = TOUCH_SCROLL_THRES * resoCo_;
                                    if (Mathf.Abs(moveDiff.x) >= scrollThres ||
                                        Mathf.Abs(moveDiff.y) >= scrollThres) {
                                        // Re-anchoring at the point where the threshold is crossed
                                        // makes the scroll start from zero instead of jumping by
                                        // the threshold distance.
                                        isScrollDone_ = true;
                                        touchOnPos_ = touchPos;
                                        moveDiff = Vector2.zero;
                                    }
                                }
                                if (isScrollDone_) {
                                    // Divides the pixel drag by resoCo_ to get world units, and
                                    // subtracts it so the content follows the finger. For example,
                                    // a 20-pixel drag right with resoCo_ 2 lowers x by 10.
                                    scrollPos_ = scrollOnPos_ - moveDiff / resoCo_;
                                }
                                // Each delta is recorded before clamping. Frames before the
                                // threshold add zero deltas. Once full, entries shift left and the
                                // newest is stored last.
                                if (scrollDiffHistoryCount_ >= SCROLL_HISTORY_MAX) {
                                    for (int i = 0; i < SCROLL_HISTORY_MAX - 1; ++i) {
                                        scrollDiffHistory_[i] = scrollDiffHistory_[i + 1];
                                    }
                                    scrollDiffHistory_[SCROLL_HISTORY_MAX - 1] = scrollPos_ - oldScrollPos;
                                } else {
                                    scrollDiffHistory_[scrollDiffHistoryCount_] = scrollPos_ - oldScrollPos;
                                    scrollDiffHistoryCount_++;
                                }
                                // The velocity is the mean of the window. For example, deltas 4,
                                // 4, 4, 0 give 3 per frame, which is what coasting starts from on
                                // release.
                                scrollVelo_ = Vector2.zero;
                                if (scrollDiffHistoryCount_ > 0) {
                                    for (int i = 0; i < scrollDiffHistoryCount_; ++i) {
                                        scrollVelo_ += scrollDiffHistory_[i];
                                    }
                                    scrollVelo_ /= scrollDiffHistoryCount_;
                                }
                                SetupAndApplyScrollLimit();
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// ピンチ操作処理
        /// </summary>
        private void ProcPinchOperate()
        {
            switch (pinchState_) {
                case 0:
                    // A pinch start counts only when the finger distance exceeds 1. That start
                    // distance later multiplies the ratio.
                    if (solritor.Pad.IsPinchOn()) {
                        Vector2 pinchOnPos = solritor.Pad.GetPinchOnCenter();
                        pinchOnDist_ = solritor.Pad.GetPinchOnDistance();
                        if (pinchOnDist_ > 1.0f) {
                            pinchOnRatio_ = pinchRatio_;
                            // For example, a center x of 900 on a 1080-wide screen gives 900/1080
                            // - 0.5 ≈ 0.333.
                            pinchOnCenter_ = new Vector2(pinchOnPos.x / reso_.x - 0.5f,
                                                         pinchOnPos.y / reso_.y - 0.5f);
                            pinchState_ = 1;
                            // isPinchDone_ stays true until SetPinchDone(false).
                            isPinchDone_ = true;
                        }
                    }
                    break;
                case 1:
                    // On release the state returns to 0, but the ratio is still updated once more
                    // with the final distance.
                    if (solritor.Pad.IsPinchOff()) {
                        pinchState_ = 0;
                    }
                    float pinchDist = solritor.Pad.GetPinchDistance();
                    // A distance below 1 is replaced by the start distance, which restores the
                    // start ratio and ends the pinch instead of dividing by a tiny value.
                    if (pinchDist < 1.0f) {
                        pinchDist = pinchOnDist_;
                        pinchState_ = 0;
                    }
                    // Spreading the fingers lowers the ratio and zooms in. For example, a start
                    // ratio of 1, a start distance of 200 and a current distance of 400 give 0.5.
                    pinchRatio_ = pinchOnRatio_ * pinchOnDist_ / pinchDist;
                    ApplyPinchLimit();
                    break;
            }
        }

        /// <summary>
        /// 解像度のセットアップ
        /// </summary>
        private void SetupResolution()
        {
            reso_ = GameConst.GetResolution();
            // Pixels per world unit vertically: the screen height divided by the full view height
            // of 2 × orthographicSize.
            resoCo_ = reso_.y / (worldCamera_.orthographicSize * 2);
            aspectX_ = reso_.x / reso_.y;
            // A resolution change changes aspectX_, so the ratio and position are re-clamped.
            if (GameConst.changeResolution) {
                ApplyPinchLimit();
            }
        }

        /// <summary>
        /// ピンチのリミットを適用
        /// </summary>
        private void ApplyPinchLimit()
        {
            Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 tabSize = HomeTab.GetSuitableDispSize();
            // The largest ratio keeps the view no larger than the background. Vertically, the
            // 800-unit reference height minus the bars is compared with the background height;
            // horizontally, the 800 × aspect width is compared with its width. For example, a
            // 2000×1600 background, aspect 0.5625 and 100-unit bars give dispY 600, Y 2.67 and X
            // 4.44, so the maximum is 2.67, then clamped to 2.0.
            float dispY = 800.0f - navSize.y - tabSize.y;
            if (dispY < 1.0f) {
                dispY = 1.0f;
            }
            float pinchRatioY = bgSize_.y / dispY;
            float pinchRatioX = bgSize_.x / (400.0f * aspectX_ * 2.0f);
            float pinchRatioMax = Mathf.Min(pinchRatioX, pinchRatioY);
            if (pinchRatio_ > pinchRatioMax) {
                pinchRatio_ = pinchRatioMax;
            }
            // The clamp to PINCH_RATIO_MIN runs after the background limit, so a small background
            // cannot push the ratio below 0.2.
            pinchRatio_ = Mathf.Clamp(pinchRatio_, PINCH_RATIO_MIN, PINCH_RATIO_MAX);

            float oldWorldCamSize = worldCamera_.orthographicSize;
            float worldCamSize = 400.0f * pinchRatio_;
            worldCamera_.orthographicSize = worldCamSize;

            // Shifts the position so the pinch center stays put. For example, a size going from
            // 400 to 200 gives a view height change of -400; with center y 0.25, scrollPos_.y
            // rises by 100, moving toward the pinch point.
            float dispYDiff = (worldCamSize - oldWorldCamSize) * 2.0f;
            float dispXDiff = dispYDiff * aspectX_;
            scrollPos_ -= new Vector2(pinchOnCenter_.x * dispXDiff,
                                      pinchOnCenter_.y * dispYDiff);
            SetupAndApplyScrollLimit();
        }

        /// <summary>
        /// スクロールのリミットをセットアップして適用
        /// </summary>
        private void SetupAndApplyScrollLimit()
        {
            // Delegates to SetupScrollLimit, which both rebuilds the limits and clamps.
            SetupScrollLimit();
        }

        /// <summary>
        /// スクロールのリミットのセットアップ
        /// </summary>
        private void SetupScrollLimit()
        {
            float halfWorldCamY = worldCamera_.orthographicSize;
            float halfWorldCamX = halfWorldCamY * aspectX_;
            // Scales the bar sizes from main camera units into world units by the ratio of the two
            // camera sizes.
            float uiCamSize = worldCamera_.orthographicSize / GameConst.mainCameraSize;
            Vector2 navSize = HomeNaviBar.GetSuitableDispSize() * uiCamSize;
            Vector2 tabSize = HomeTab.GetSuitableDispSize() * uiCamSize;
            // Half-extents so that the camera edges stay inside the background. The range is then
            // widened by the tab height at the bottom and the nav height at the top, so content
            // can be scrolled out from under the bars. For example, a width of 2000 and a half
            // view of 225 give limitX 775.
            float limitX = bgSize_.x * 0.5f - halfWorldCamX;
            float limitY = bgSize_.y * 0.5f - halfWorldCamY;
            scrollLimit_ = Rect.MinMaxRect(-limitX, -(limitY + tabSize.y), limitX, limitY + navSize.y);
            // Hitting a limit stops coasting.
            if (ApplyScrollLimit()) {
                scrollVelo_ = Vector2.zero;
            }

            // Visible world rectangle around the camera center, reduced by the tab at the bottom
            // and the navigation bar at the top.
            dispArea_ =Rect.MinMaxRect(scrollPos_.x - halfWorldCamX, scrollPos_.y - halfWorldCamY + tabSize.y,
                                       scrollPos_.x + halfWorldCamX, scrollPos_.y + halfWorldCamY - navSize.y);
        }

        /// <summary>
        /// スクロールのリミットの適用
        /// </summary>
        private bool ApplyScrollLimit()
        {
            // Each axis is clamped on its own, and the result reports whether any clamping
            // happened.
            bool isOver = false;
            if (scrollPos_.x < scrollLimit_.xMin) {
                scrollPos_.x = scrollLimit_.xMin;
                isOver = true;
            } else if (scrollPos_.x > scrollLimit_.xMax) {
                scrollPos_.x = scrollLimit_.xMax;
                isOver = true;
            }
            if (scrollPos_.y < scrollLimit_.yMin) {
                scrollPos_.y = scrollLimit_.yMin;
                isOver = true;
            } else if (scrollPos_.y > scrollLimit_.yMax) {
                scrollPos_.y = scrollLimit_.yMax;
                isOver = true;
            }
            return isOver;
        }
        
        /// <summary>
        /// 表示領域の取得
        /// </summary>
        public Rect dispArea
        {
            get { return dispArea_; }
        }

        /// <summary>
        /// スクロール操作してるか
        /// </summary>
        public bool IsTouching()
        {
            return touchState_ != 0;
        }

        /// <summary>
        /// スクロールONをする
        /// </summary>
        public void SetScrollDone(bool isScrollDone)
        {
            isScrollDone_ = isScrollDone;
        }
        
        /// <summary>
        /// スクロールしてるか
        /// </summary>
        public bool IsScrollDone()
        {
            return isScrollDone_;
        }

        /// <summary>
        /// スクロール中か
        /// </summary>
        public bool IsScrolling()
        {
            // True only while a touch is held and has passed the drag threshold.
            return touchState_ != 0 && isScrollDone_;
        }

        /// <summary>
        /// ピンチONをする
        /// </summary>
        public void SetPinchDone(bool isPinchDone)
        {
            isPinchDone_ = isPinchDone;
        }

        /// <summary>
        /// ピンチしてるか
        /// </summary>
        public bool IsPinchDone()
        {
            return isPinchDone_;
        }

        /// <summary>
        /// ピンチ中か
        /// </summary>
        public bool IsPinching()
        {
            return pinchState_ != 0;
        }

        /// <summary>
        /// 決定をセットする
        /// </summary>
        public void SetDecide(bool isDecide)
        {
            isDecide_ = isDecide;
        }

        /// <summary>
        /// 決定されたか
        /// </summary>
        public bool IsDecide()
        {
            // Stays true after a tap until SetDecide(false) or the next touch start clears it.
            return isDecide_;
        }

        /// <summary>
        /// 決定した画面上の座標の取得
        /// </summary>
        public Vector2 GetDecideScreenPos()
        {
            return decidePos_;
        }

        /// <summary>
        /// 決定したワールド座標の取得
        /// </summary>
        public Vector2 GetDecideWorldPos()
        {
            // The tap position is converted with the current camera position and size, which may
            // have changed since the tap.
            return GetWorldPosByScreenPos(decidePos_);
        }

        /// <summary>
        /// タッチ中のワールド座標の取得
        /// </summary>
        public Vector2 GetTouchWorldPos()
        {
            return GetWorldPosByScreenPos(solritor.Pad.GetTouchPoint());
        }

        /// <summary>
        /// 画面上の座標からワールド座標の取得
        /// </summary>
        public Vector2 GetWorldPosByScreenPos(Vector2 screenPos)
        {
            // halfWorldCamY holds the full view height here. The screen rate runs from -0.5 to 0.5
            // and is multiplied by the full extent. For example, size 400, 1600 pixels tall and
            // screen y 1200 give a rate of 0.25, which is +200 world units.
            float halfWorldCamY = worldCamera_.orthographicSize * 2;
            float halfWorldCamX = halfWorldCamY * aspectX_;
            float worldPosRateX = screenPos.x / reso_.x - 0.5f;
            float worldPosRateY = screenPos.y / reso_.y - 0.5f;

            return scrollPos_ + new Vector2(halfWorldCamX * worldPosRateX,
                                            halfWorldCamY * worldPosRateY);
        }

        /// <summary>
        /// ワールド座標から画面上の座標の取得
        /// </summary>
        public Vector2 GetScreenPosByWorldPos(Vector2 worldPos)
        {
            // Inverse of GetWorldPosByScreenPos. For example, a point 200 units above scrollPos_
            // with size 400 gives a rate of 0.25, which is 1200 pixels on a 1600-pixel screen.
            float halfWorldCamY = worldCamera_.orthographicSize * 2;
            float halfWorldCamX = halfWorldCamY * aspectX_;
            Vector2 screenPosRate = worldPos - scrollPos_;

            float worldPosRateX = screenPosRate.x / halfWorldCamX;
            float worldPosRateY = screenPosRate.y / halfWorldCamY;
            
            return reso_ * 0.5f +
                   new Vector2(reso_.x * worldPosRateX,
                               reso_.y * worldPosRateY);
        }

        /// <summary>
        /// 状態のダンプ表示
        /// </summary>
        public static void PrintDump()
        {
            ScrollBg scrollBg = null;
            // Looks the instance up by the name CreateScrollBg gives it; with several instances,
            // GameObject.Find returns one of them.
            GameObject go = GameObject.Find("ScrollBg_");
            if (go) {
                scrollBg = go.GetComponent<ScrollBg>();
            }
            if (!scrollBg) {
                Debug.Log("ScrollBgが見つかりません");
                return;
            }

            scrollBg.PrintDumpLocal();
        }

        /// <summary>
        /// 状態のダンプ表示
        /// </summary>
        public void PrintDumpLocal()
        {
            // Logs the camera, scroll, pinch and decide state to the console.
            Debug.Log("world cam pos=" + worldCamTransform_.localPosition);
            Debug.Log("world cam size=" + worldCamera_.orthographicSize);
            Debug.Log("scroll pos=" + scrollPos_);
            Debug.Log("pinch ratio=" + pinchRatio_);
            Debug.Log("pinch on ratio=" + pinchOnRatio_);
            Debug.Log("pinch on dist=" + pinchOnDist_);

            Debug.Log("scroll on pos=" + scrollOnPos_);
            Debug.Log("scroll velo=" + scrollVelo_);
            Debug.Log("touch on pos=" + touchOnPos_);

            Debug.Log("decide pos=" + decidePos_);
        }
    }
}
