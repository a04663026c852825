/*
 * Shows a dialog window that hangs at an offset from an avatar, or at a fixed spot under the
 * "World" object, and keeps it placed and scaled each frame. Create builds the GameObject and
 * calls Init, which gets a DialogWindow from DialogWindowMng, parents it here and places it.
 * Update follows the referenced avatar, finds it again by tag or player ID after it is destroyed,
 * applies the pinch zoom, and passes the visible area to the window's FixPos. Message, Selector
 * and IconPopup restart the same window with new content, and Destroy must be used to release it
 * so the window goes back to the manager.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
    /// <summary>
    /// メッセージウィンドウ
    /// </summary>
    public class MessageWindow : MonoBehaviour
    {
        /// <summary>
        /// メッセージWindowの作成
        /// </summary>
        /// <param name='pos'>
        /// NPCからの相対ポジション
        /// </param>
        public static MessageWindow Create(AvatarController refAC, Vector3 pos, string label = "",
            IList<string> presetText = null, int w = 13, int h = 3, bool cursor = true, bool inCamera = true, string group = "")
        {
            // The layer is set before the component is added because Init passes
            // this.gameObject.layer to CreateDialogWindow, so the dialog window is created on the
            // same layer.
            GameObject gobj = new GameObject("MessageWindow");
            if (gobj) {
                gobj.layer = 8;
                MessageWindow mesWin = (MessageWindow)gobj.AddComponent<MessageWindow>();
                if (mesWin) {
                    mesWin.Init(refAC, pos, label, presetText, w, h, cursor, inCamera, group);
                    return mesWin;
                }
                else {
                    // When the component cannot be added, the empty GameObject is removed and the
                    // caller gets null.
                    Object.Destroy(gobj);
                }
            }

            return null;
        }
        
        /// <summary>
        /// 参照オブジェクトの再指定
        /// </summary>
        public void SetReference(AvatarController refAC, Vector3 pos)
        {
            // pos_ is always an offset in x and y; z is dropped whenever a position is built from
            // it.
            pos_ = pos;
            if (refAC) {
                // The tag and player ID are copied so that Update can find the avatar again if
                // refAC_ is later destroyed; isRefAC_ records that a reference was ever given.
                isRefAC_ = true;
                refAC_ = refAC;
                refTransform_ = refAC.transform;
                refTag_ = refAC.gameObject.tag;
                refPlayerID_ = refAC.playerID;
            }
            else {
                isRefAC_ = false;
                refAC_ = null;
                refTransform_ = null;
                refTag_ = string.Empty;
                refPlayerID_ = string.Empty;
                // With no avatar, pos_ becomes the absolute local position under the parent, and
                // Update will not move the object again.
                transform_.localPosition = new Vector3(pos_.x, pos_.y, 0);
            }
        }
        
        public void SetLayer(int layer)
        {
            solritor.Util.SetLayer(this.gameObject, layer);
        }
        
        /// <summary>
        /// 初期化
        /// </summary>
        void Init(AvatarController refAC, Vector3 pos, string label, 
            IList<string> presetText, int w, int h, bool cursor, bool inCamera, string group)
        {
            w_			= w;
            h_			= h;
            // transform_ has to be cached before SetReference, because its null-reference branch
            // writes transform_.localPosition.
            transform_	= transform;
            inCamera_	= inCamera;
            label_		= label;
            
            SetReference(refAC, pos);
            GameObject worldObj	= GameObject.Find("World");
            if (worldObj) {
                worldTransform_	= worldObj.transform;
                transform_.parent	= worldTransform_;
            }
            
            // An empty label only creates the window; content is started later by Message,
            // Selector or IconPopup.
            window_		= DialogWindowMng.GetInstance().CreateDialogWindow(this.gameObject.layer, group);
            if (window_ != null) {
                if (label_ != string.Empty) {
                    window_.StartDialog(DialogWindow.DlgType.Message, label_, null, null, presetText, string.Empty, string.Empty, w, h, cursor, true);
                }
                // The dialog sits at this object's origin, and SetParentGameObject ties it to this
                // object so that moving the object moves the window.
                window_.SetPos(Vector3.zero);
                window_.Update();
                
                window_.SetParentGameObject(this.gameObject);
            }

            Vector3 workPos;
            // The first position is worked out here so the window does not show at the origin for
            // a frame; the same sum is repeated in Update.
            if (refTransform_) {
                workPos	= refTransform_.localPosition;
                transform_.localPosition	= new Vector3(workPos.x + pos_.x, workPos.y + pos_.y, 0);
            }
            else {
                transform_.localPosition	= new Vector3(pos_.x, pos_.y, 0);
            }
            // This replaces the serialized default scale_ of 0.8 with the screen-size value;
            // Update multiplies it by the pinch ratio.
            scale_		= GameConst.scaleByScreenInch;
            Update();
        }
            
        /// <summary>
        /// オブジェクトの解放
        /// </summary>
        public static void Destroy(MessageWindow mesWin)
        {
            if (mesWin) {
                // Term runs while the GameObject still exists so the dialog window is detached and
                // handed back to DialogWindowMng before the object is destroyed.
                mesWin.Term();
                Object.Destroy(mesWin.gameObject);
            }
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        void OnDestroy()
        {
        }
        
        /// <summary>
        /// 終了処理
        /// </summary>
        void Term()
        {
            if (window_ != null) {
                window_.SetParentGameObject(null);
                // The manager call is skipped when GetInstance returns null, yet window_ is still
                // cleared so Term does nothing on a second call.
                if (DialogWindowMng.GetInstance() != null) {
                    DialogWindowMng.GetInstance().DestroyDialogWindow(window_);
                }
                window_		= null;
            }
        }
        
        /// <summary>
        /// 表示の更新
        /// </summary>
        public void Update()
        {
            // The Unity null test is true for a destroyed avatar, so this branch runs only when a
            // reference was given and has since been destroyed. A candidate is taken only if its
            // playerID matches the stored one, so another avatar with the same tag is never picked
            // up.
            if (isRefAC_ && !refAC_) {
                if (refTag_ != string.Empty) {
                    GameObject refObj	= GameObject.FindGameObjectWithTag(refTag_);
                    if (refObj) {
                        AvatarController refAC	= refObj.GetComponent<AvatarController>();
                        if (refAC && refAC.playerID == refPlayerID_) {
                            refAC_			= refAC;
                            refTransform_	= refAC.transform;
                        }
                    }
                }
                else {
                    AvatarController refAC	= AvatarController.FindWithPlayerID(refPlayerID_);
                    if (refAC && refAC.playerID == refPlayerID_) {
                        refAC_			= refAC;
                        refTransform_	= refAC.transform;
                    }
                }
            }
            Vector3 workPos;
            // Example: an avatar at (100, 50) with pos_ (0, 40) puts the window at (100, 90, 0)
            // each frame.
            if (refTransform_) {
                workPos	= refTransform_.localPosition;
                transform_.localPosition	= new Vector3(workPos.x + pos_.x, workPos.y + pos_.y, 0);
            }
            float windowScale	= scale_;
            // With a pinch ratio of 1.5 and scale_ 0.8, the window is drawn at scale 1.2.
            if (WorldController.GetScrollBg()) {
                windowScale	*= WorldController.GetScrollBg().GetPinchRatio();
            }
            if (window_ != null) {
                window_.SetPos(Vector3.zero);
                window_.SetScale(new Vector3(windowScale, windowScale, 1));
                if (WorldController.GetScrollBg()) {
                    Rect dispArea;
                    // With inCamera_, the camera's display area is used; subtracting this object's
                    // position moves it into the window's local frame, which is what FixPos gets.
                    if (inCamera_) {
                        dispArea		= WorldController.GetScrollBg().dispArea;
                        dispArea.center	-= new Vector2(transform_.localPosition.x, transform_.localPosition.y);
                    }
                    else {
                        // Otherwise the whole background size is used, centred on the parent's
                        // origin as seen from this object, so the window only has to stay on the
                        // background.
                        dispArea		= new Rect();
                        dispArea.size	= WorldController.GetScrollBg().GetBgSize();
                        dispArea.center	= new Vector2(-transform_.localPosition.x, -transform_.localPosition.y);
                    }
                    // The window is updated a second time only when FixPos returns true.
                    if (window_.FixPos(dispArea)) {
                        window_.Update();
                    }
                }
            }
        }
        
        /// <summary>
        /// メッセージウィンドウの開始
        /// </summary>
        public void Message(string label, IList<string> presetText = null, int w = -1, int h = -1, bool cursor = true,
            bool inCamera = true, bool isTailDisp = true)
        {
            if (window_ != null) {
                // A negative width or height means the values given to Create are reused.
                if (w < 0) {
                    w	= w_;
                } 
                if (h < 0) {
                    h	= h_;
                }
                label_	= label;
                window_.StartDialog(DialogWindow.DlgType.Message, label_, null, null, presetText, string.Empty, string.Empty, w, h, cursor, true);
                window_.SetTailDisp(isTailDisp);
                window_.Update();
            }
            
            // inCamera_ is stored even when there is no dialog window, so it takes effect in the
            // next Update.
            inCamera_ = inCamera;
        }

        public bool inCamera
        {
            get	{ return inCamera_; }
            set	{ inCamera_ = value; }
        }

        public string GetMessage()
        {
            if(window_ == null)
            {
                return(null);
            }

            // Returns the ID of the current dialog message, or null once the window has been
            // released.
            return(window_.GetDialogMessageID());
        }
        
        /// <summary>
        /// セレクターウィンドウの開始
        /// </summary>
        public void Selector(string label, IList<string> presetText = null, string choices = "", bool inCamera = true,
            bool isTailDisp = true)
        {
            if (window_ != null) {
                label_	= label;
                // Selectors take their size from the choices, so width and height are passed as 0,
                // and the cursor is always on.
                window_.StartDialog(DialogWindow.DlgType.Selector, label_, null, null, presetText, choices, string.Empty, 0, 0, true, true);
                window_.SetTailDisp(isTailDisp);
                window_.Update();
            }
            
            inCamera_ = inCamera;
        }

        /// <summary>
        /// アイコンポップアップの開始
        /// </summary>
        public void IconPopup(string label, bool inCamera = true, bool isTailDisp = true)
        {
            if (window_ != null) {
                label_	= label;
                // An icon popup has no preset text and no choices.
                window_.StartDialog(DialogWindow.DlgType.IconPopup, label_, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
                window_.SetTailDisp(isTailDisp);
                window_.Update();
            }
            
            inCamera_ = inCamera;
        }
        
        /// <summary>
        /// ダイアログウィンドウ
        /// </summary>
        public DialogWindow dialogWindow	{ get { return window_; } }
        /// <summary>
        /// Same value as dialogWindow.
        /// </summary>
        public DialogWindow dw				{ get { return window_; } }
        
        /// <summary>
        /// ダイアログ終了フラグ
        /// </summary>
        public bool isEnd
        {
            get {
                // Having no window counts as ended, so code that waits on isEnd still moves on
                // after Destroy.
                if (window_ == null) {
                    return true;
                }
                else {
                    return window_.IsDialogEnd();
                }
            }
        }
        
        /// <summary>
        /// ダイアログ結果
        /// </summary>
        public DialogWindow.DlgResult dlgResult
        {
            get {
                if (window_ == null) {
                    // With no window the result is None, and isDisp and isOperate below report
                    // false.
                    return DialogWindow.DlgResult.None;
                }
                else {
                    return window_.GetDialogResult();
                }
            }
        }
        
        /// <summary>
        /// 表示ON/OFFを設定
        /// </summary>
        public void SetDisp(bool isDisp)
        {
            if (window_ == null) {
                return;
            }
            window_.SetDisp(isDisp);
        }
        
        /// <summary>
        /// 表示中フラグを取得
        /// </summary>
        public bool isDisp
        {
            get {
                if (window_ == null) {
                    return false;
                }
                else {
                    return window_.IsDisp();
                }
            }
        }
        
        /// <summary>
        /// 操作ON/OFFを設定
        /// </summary>
        public void SetOperate(bool isOperate)
        {
            if (window_ == null) {
                return;
            }
            window_.SetOperate(isOperate);
        }
        
        /// <summary>
        /// 操作中フラグを取得
        /// </summary>
        public bool isOperate
        {
            get {
                if (window_ == null) {
                    return false;
                }
                else {
                    return window_.IsOperate();
                }
            }
        }
        
        /// <summary>
        /// 入力優先順を設定
        /// </summary>
        public void SetInputPriority(int inputPrio)
        {
            if (window_ == null) {
                return;
            }
            window_.SetInputPriority(inputPrio);
        }
        
        /// <summary>
        /// ダイアログキャンセル
        /// </summary>
        public void Cancel()
        {
            if (window_ == null) {
                return;
            }
            window_.CancelDialog();
        }
        
        /// <summary>
        /// メンバ変数
        /// </summary>
        DialogWindow		window_;
        Vector3				pos_;

        /// <summary>
        /// Parent of this object when a GameObject named "World" is found in Init; otherwise the
        /// object stays at the scene root.
        /// </summary>
        Transform			worldTransform_;	// ワールドのトランスフォーム
        Transform			refTransform_;
        string				refTag_			= string.Empty;
        string				refPlayerID_	= string.Empty;
        bool				isRefAC_;
        AvatarController	refAC_;

        Transform			transform_;
        [SerializeField]
        float				scale_				= 0.8f;
        [SerializeField]
        string				label_				= string.Empty;
        
        bool				inCamera_;			// カメラ追従フラグ
        int					w_;					// メッセージウィンドウの横マス数
        int					h_;					// メッセージウィンドウの縦マス数
    }
}
