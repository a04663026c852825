/*
 * Abstract MonoBehaviour base for the network services, holding the state they share: request
 * queues, the running-GET and blocking counters, the wait dialog, per-endpoint callbacks and the
 * auth token. Subclasses supply SendRequest and FinalizeRequest. The blocking count opens the wait
 * dialog on its first increment and cancels it when it returns to zero. Setting TokenExpiration
 * starts a coroutine that sends a refresh request four hours before expiry; its callback parses
 * the new token, and that reschedules the next refresh.
 */
namespace Pelrania
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// 通信システムの大本のクラス
    /// </summary>
    public abstract class NetService : MonoBehaviour
    {
        /// <summary>
        ///　ネットワークサービスのデフォルトURL。
        /// </summary>
        public const string DefaultUrlBase = "https://game-server.example/";

        /// <summary>
        /// Getの最大数
        /// </summary>
        public const int MaxGetRequests = 50;

        /// <summary>
        /// リクエストを送信する
        /// </summary>
        public abstract void SendRequest(NetRequest request);

        /// <summary>
        /// 後処理語の通信終了
        /// </summary>
        /// <param name="request"></param>
        public abstract void FinalizeRequest(NetRequest request);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected NetService()
        {
            // Created here so subclasses can enqueue from their first SendRequest; Unity runs this
            // constructor when AddComponent creates the service.
            ServerResponses = new Queue<string>();
            GetQueue = new Queue<NetRequest>();
            PostQueue = new Queue<NetRequest>();
            Callbacks = new Dictionary<NetRequestURL, NetRequest.NetCallback>();
        }

        #region プロパティ宣言

        /// <summary>
        ///　Urlベースを格納するプロパティ。
        /// </summary>
        public string UrlBase { get; protected set; }

        /// <summary>
        /// サーバーから返ってきたデータを格納するバッファ。
        /// </summary>
        public Queue<string> ServerResponses { get; protected set; }
        #endregion

        #region トークン

        /// <summary>
        /// リクエスト対象の認証トークン文字列。
        /// </summary>
        public string Token { get; protected set; }

        /// <summary>
        /// 認証トークンの有効期限。
        /// </summary>
        private DateTime _TokenExpiration;

        /// <summary>
        /// 認証トークンの有効期限を設定する。
        /// </summary>
        public DateTime TokenExpiration
        {
            get
            {
                return _TokenExpiration;
            }

            set
            {
                _TokenExpiration = value;
                // Every assignment tries to reschedule, but ScheduleTokenRefresh returns early
                // while a refresh is already pending.
                ScheduleTokenRefresh();
            }
        }

        /// <summary>
        /// レスポンスでくるトークンをパースしてプロパティにセットする。
        /// </summary>
        public void ParseToken(IDictionary<string, object> data)
        {
            // A missing or null token entry leaves Token and TokenExpiration unchanged; if the
            // entry is not a dictionary, the as cast gives null and the next ContainsKey throws.
            if (data.ContainsKey("token") && data["token"] != null)
            {
                IDictionary<string, object> response_data = data["token"] as IDictionary<string, object>;
                if (response_data.ContainsKey("tokenString") && response_data["tokenString"] != null)
                {
                    // Writes to the service NetServiceLocator returns, which can be a different
                    // instance from this one.
                    NetServiceLocator.GetService().Token = response_data["tokenString"].ToString();
                }

                if (response_data.ContainsKey("expiration") && response_data["expiration"] != null)
                {
                    // Goes through the property setter, so parsing an expiry also schedules a
                    // refresh.
                    NetServiceLocator.GetService().TokenExpiration = TimelineDataHelper.GetDateTimeByNetString(response_data["expiration"].ToString());
                }
            }
        }
        #endregion

        #region 通信キュー

        /// <summary>
        /// GETとPOSTのキュー。これは潜在的に異なるキューになる可能性がある。
        /// </summary>
        protected System.Collections.Generic.Queue<NetRequest> GetQueue;
        /// <summary>
        /// In the queuing subclasses the head of PostQueue is the POST in flight.
        /// </summary>
        protected System.Collections.Generic.Queue<NetRequest> PostQueue;
        #endregion
        #region コールバック

        /// <summary>
        /// リクエストのコールバック
        /// </summary>
        public Dictionary<NetRequestURL, NetRequest.NetCallback> Callbacks { get; protected set; }
        #endregion

        #region ダイアログ

        /// <summary>
        /// ネットワークダイアログのインスタンス。
        /// </summary>
        protected DialogWindow NetDialog;

        /// <summary>
        /// 現在のブロック数。
        /// </summary>
        protected int BlockCount { get; set; }

        /// <summary>
        /// 現在のGETカウント
        /// </summary>
        protected int GetCount { get; set; }

        /// <summary>
        /// ネットワークログ
        /// </summary>
        public virtual void LogNetworkResponse(string url, WWW www, bool success = true)
        {
            // No-op.
        }

        public virtual void HandleNetworkError(NetRequest request)
        {
        }

        /// <summary>
        /// ネットワークダイアログのエントリポイントを開始
        /// </summary>
        public void StartNetDialog()
        {
            // Reference count: among overlapping callers, only the first opens the dialog.
            if (BlockCount == 0) // run the real StartNetDialog rarely
            {
                StartNetDialogImpl();
            }

            BlockCount++;
        }

        /// <summary>
        /// ネットワークダイアログのエントリポイントを終了する
        /// </summary>
        public void EndNetDialog()
        {
            // Each call must pair with a StartNetDialog; an unmatched call drives the count below
            // zero, after which the open and close steps no longer land on zero.
            BlockCount--;
            if (BlockCount == 0)
            {
                EndNetDialogImpl();
            }
        }

        /// <summary>
        /// Null until StartNetDialogImpl has created the dialog.
        /// </summary>
        public DialogWindow GetNetDialog()
        {
            return NetDialog;
        }

        /// <summary>
        /// ネットワークダイアログを開始する。
        /// </summary>
        protected void StartNetDialogImpl()
        {
            // The wait dialog is created once and reused; if creation fails nothing is shown, yet
            // callers still raise BlockCount.
            if (NetDialog == null)
            {
                NetDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
                if (NetDialog == null)
                {
                    return;
                }
            }

            NetDialog.SetFullWidth(false);
            NetDialog.StartDialog(DialogWindow.DlgType.Net_WaitResponse, string.Empty, null, null, null, string.Empty);
            NetDialog.SetPos(Vector3.zero);
            NetDialog.SetTailAlign(DialogWindow.TailAlign.Center);
            NetDialog.SetTailDisp(false);
            NetDialog.SetForefront(true);
            NetDialog.SetTransparent(false);
            NetDialog.SetEnterType(DialogWindow.EnterType.None);
        }
        protected void EndNetDialogImpl()
        {
            if (NetDialog != null)
            {
                // Cancels instead of destroying, so StartNetDialogImpl can restart the same
                // instance.
                NetDialog.CancelDialog();
            }
        }
        #endregion

        #region 認証トークンのリフレッシュ処理

        /// <summary>
        /// 認証トークンのリフレッシュが現在スケジューリングされている最中かどうか
        /// </summary>
        protected bool RefreshScheduled;

        /// <summary>
        /// 認証トークンのリフレッシュをスケジューリングする
        /// </summary>
        protected void ScheduleTokenRefresh()
        {
            // Only one refresh is pending at a time, and none is scheduled until GameSave reports
            // a valid player ID.
            if (RefreshScheduled || !GameSave.IsPlayerIDValid()) return;

            // Fires four hours before expiry: with 10 hours left, 36000 - 14400 = 21600 seconds;
            // with under four hours left the value is negative.
            float seconds = (float)(TokenExpiration.AddHours(-4) - System.DateTime.UtcNow).TotalSeconds;

            // The coroutine runs on this component, so destroying it through RegisterService or
            // UnregisterService stops the pending refresh.
            StartCoroutine(TokenRefreshCoroutine(seconds));

            RefreshScheduled = true;
        }

        /// <summary>
        /// 認証トークンのリフレッシュタイマを開始する
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        protected IEnumerator TokenRefreshCoroutine(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            var refreshRequest = NetRequestFactory.BuildRefreshTokenRequest();
            // ParseToken's expiry assignment calls ScheduleTokenRefresh while the flag is still
            // set, so on this instance it returns early; clearing the flag and calling again then
            // schedules from the new expiry.
            refreshRequest.Callback += (response) =>
            {
                ParseToken(response);
                RefreshScheduled = false;
                ScheduleTokenRefresh();
            };

            // Sent through the located service, which can differ from the instance running this
            // coroutine.
            NetServiceLocator.GetService().SendRequest(refreshRequest);
        }
        #endregion

    }
}
